/*
 * Builds a ViewCell in code that shows one ad. The cell's grid stacks a status strip, a 100-unit
 * row with an image tile and text, and a row of action icons. Every changing value comes from a
 * binding path or a data trigger evaluated against the cell's binding context, so each returned
 * cell takes its content from whatever item it is bound to. LoadAdTemplate does all the layout and
 * relies on three static helpers. Place sets the grid attached properties, CreateTrigger builds
 * one-setter data triggers, and CreateTap attaches a handler and can bind FinalAdStatus as the tap
 * parameter.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    public partial class Calendar_Simple : ContentPage
    {
        /// <summary>
        /// Each call builds a new, independent cell tree, and nothing is shared between calls
        /// except the handler methods wired to the taps.
        /// </summary>
        private ViewCell LoadAdTemplate()
        {
            var cell = new ViewCell();
            // The scope is attached to this cell only, so HideAdLabel and EditAdLabel are
            // registered once per cell. Registering the same name twice in one scope throws, which
            // is why every cell needs its own scope.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);

            // Outer rows from top to bottom: row 0 is spacing, row 1 is a 1-unit top line, row 2
            // is the 30-unit status strip, row 3 is 100 units of content, row 4 is a 1-unit bottom
            // line, and row 5 is the 37.5-unit action bar. Columns are 100 for the image, star for
            // the text and 30 for the travel image.
            var adGrid = new Grid { Padding = new Thickness(0, 0, 0, 5), RowSpacing = 0 };
            var spacingRow = new RowDefinition();
            // Only the first row's height varies per item, taken from EndOfAdSpacing, so an item
            // can add space above its ad while the other rows keep fixed sizes.
            spacingRow.SetBinding(RowDefinition.HeightProperty, "EndOfAdSpacing");
            adGrid.RowDefinitions.Add(spacingRow);
            adGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = 100 });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            adGrid.RowDefinitions.Add(new RowDefinition { Height = 37.5 });
            adGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
            adGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            adGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });

            var topLine = new BoxView
            {
                Margin = 0,
                BackgroundColor = Color.Gray,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Fill,
                Color = Color.Gray
            };
            // A column span of 3 makes the line cross all three outer columns.
            Place(topLine, 1, 0, columnSpan: 3);
            adGrid.Children.Add(topLine);

            // The status grid has text in row 0 and a 1-unit dashed divider in row 1. Column 0 is
            // star-sized for the status and column 1 is auto-sized for the expiry text.
            var statusGrid = new Grid { Margin = new Thickness(0, 0, 0, 4), Padding = 0, RowSpacing = 0 };
            Place(statusGrid, 2, 0, columnSpan: 3);
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            statusGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var expiryLabel = new Label
            {
                Margin = new Thickness(0, 0, 10, 0),
                Padding = 0,
                FontFamily = "SF-UI-Text-Regular",
                FontSize = 18,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.White
            };
            // The expiry sits in the auto column, which takes only its text width; the status
            // label in column 0 gets the remaining space.
            Place(expiryLabel, 0, 1);
            expiryLabel.SetBinding(Label.TextProperty, "ExpiryDate");
            statusGrid.Children.Add(expiryLabel);

            var statusLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                Padding = 0,
                FontFamily = "SF-UI-Text-Regular",
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.White
            };
            Place(statusLabel, 0, 0);
            statusLabel.SetBinding(Label.TextProperty, "FinalAdStatus");
            statusGrid.Children.Add(statusLabel);

            var statusDivider = new CachedImage
            {
                Margin = 0,
                Aspect = Aspect.Fill,
                DownsampleToViewSize = true,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "black",
                Source = "dashdiv",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The divider spans both status columns, so it runs under the status and expiry text
            // alike.
            Place(statusDivider, 1, 0, columnSpan: 2);
            statusGrid.Children.Add(statusDivider);
            adGrid.Children.Add(statusGrid);

            var adFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 4),
                Padding = 2,
                BackgroundColor = Color.Transparent
            };
            // The frame fills the 100-wide, 100-high cell at row 3, column 0. Its border colour is
            // bound to HeadlineTextColor, the same value that colours the headline text.
            Place(adFrame, 3, 0);
            adFrame.SetBinding(Frame.BorderColorProperty, "HeadlineTextColor");

            // The image grid's rows are 20, star and 30, and its columns are star and 30. Views
            // spanning all three rows and both columns overlap completely, and the ones added
            // later draw over the earlier ones.
            var imageGrid = new Grid();
            imageGrid.RowDefinitions.Add(new RowDefinition { Height = 20 });
            imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            imageGrid.RowDefinitions.Add(new RowDefinition { Height = 30 });
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });

            var adImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = Color.Transparent,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "black",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A row span of 3 and a column span of 2 make the ad image cover the whole tile, under
            // every overlay added after it.
            Place(adImage, 0, 0, 3, 2);
            adImage.SetBinding(Element.ClassIdProperty, "MessageID");
            // Caching on the UriImageSource itself is switched off, and its Uri is taken from the
            // item's AdImage.
            var adImageSource = new UriImageSource { CacheValidity = TimeSpan.Zero, CachingEnabled = false };
            adImageSource.SetBinding(UriImageSource.UriProperty, "AdImage");
            adImage.Source = adImageSource;
            // Tapping raises MsgListView_UserAd_Clicked with FinalAdStatus as the TappedEventArgs
            // parameter. The tapped view's ClassId carries the MessageID.
            adImage.GestureRecognizers.Add(CreateTap(MsgListView_UserAd_Clicked, true));
            imageGrid.Children.Add(adImage);

            var hiddenMask = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = Color.Transparent,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = true,
                LoadingPlaceholder = "black",
                Source = "mask.png",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Place(hiddenMask, 0, 0, 3, 2);
            hiddenMask.SetBinding(Element.ClassIdProperty, "MessageID");
            // Visibility normally follows IsHidden, but the trigger below overrides it while
            // FinalAdStatus equals "Status: Expired". For example, a hidden, expired ad shows the
            // expired icon without the mask over it.
            hiddenMask.SetBinding(VisualElement.IsVisibleProperty, "IsHidden");
            hiddenMask.Triggers.Add(CreateTrigger(typeof(CachedImage), "FinalAdStatus", "Status: Expired", VisualElement.IsVisibleProperty, false));
            hiddenMask.GestureRecognizers.Add(CreateTap(MsgListView_UserAd_Clicked, true));
            imageGrid.Children.Add(hiddenMask);

            var expiredIcon = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = Color.Transparent,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = true,
                IsVisible = false,
                LoadingPlaceholder = "black",
                Source = "new_expired_icon.png",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Place(expiredIcon, 0, 0, 3, 2);
            expiredIcon.SetBinding(Element.ClassIdProperty, "MessageID");
            // The icon starts invisible, and only an exact "Status: Expired" match shows it. The
            // second trigger sets it invisible for "Status: Flagged". Since one binding value can
            // match only one of the two strings, at most one of these triggers is active at a
            // time.
            expiredIcon.Triggers.Add(CreateTrigger(typeof(CachedImage), "FinalAdStatus", "Status: Expired", VisualElement.IsVisibleProperty, true));
            expiredIcon.Triggers.Add(CreateTrigger(typeof(CachedImage), "FinalAdStatus", "Status: Flagged", VisualElement.IsVisibleProperty, false));
            imageGrid.Children.Add(expiredIcon);

            var flaggedIcon = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = Color.Transparent,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = true,
                IsVisible = false,
                LoadingPlaceholder = "black",
                Source = "new_flagged_icon.png",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Place(flaggedIcon, 0, 0, 3, 2);
            flaggedIcon.SetBinding(Element.ClassIdProperty, "MessageID");
            // Only an exact "Status: Flagged" match shows this icon. It is added after the expired
            // icon, so it draws above it.
            flaggedIcon.Triggers.Add(CreateTrigger(typeof(CachedImage), "FinalAdStatus", "Status: Flagged", VisualElement.IsVisibleProperty, true));
            imageGrid.Children.Add(flaggedIcon);

            var badgeImage = new CachedImage
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.End
            };
            // This badge spans the three rows but only column 0, and its End vertical option pins
            // it to the bottom-left of the tile. The bottom badge further down binds the same
            // M4MBadge source.
            Place(badgeImage, 0, 0, 3, 1);
            badgeImage.SetBinding(CachedImage.SourceProperty, "M4MBadge");
            imageGrid.Children.Add(badgeImage);

            var photoCountLabel = new Label
            {
                FontFamily = "SF-UI-Text-Regular",
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.End,
                InputTransparent = true,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Start
            };
            // Row 0, column 1 is the 20 by 30 top-right corner of the tile, where the photo count
            // is drawn in top-aligned, right-aligned text.
            Place(photoCountLabel, 0, 1);
            photoCountLabel.SetBinding(Label.TextProperty, "PhotoCount");
            imageGrid.Children.Add(photoCountLabel);

            var lockedImage = new CachedImage
            {
                Margin = new Thickness(0, 0, 0, 0),
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = true,
                LoadingPlaceholder = "black",
                VerticalOptions = LayoutOptions.End
            };
            // Row 2, column 1 is the 30 by 30 bottom-right corner, so the lock icon sits there.
            Place(lockedImage, 2, 1);
            lockedImage.SetBinding(CachedImage.SourceProperty, "ImageLocked");
            imageGrid.Children.Add(lockedImage);

            var onlineDot = new Frame
            {
                Padding = 0,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 10,
                WidthRequest = 10,
                CornerRadius = 5,
                BackgroundColor = Color.FromHex("#3CFF00")
            };
            // The dot is green by default and sits at the top-left of the tile. The triggers below
            // change it per item: hidden when HideAdLabelText, Expired, Flagged or IsHidden
            // matches "true", dimmed when IsOnline is "0", and transparent when IsOnline is "2".
            Place(onlineDot, 0, 0);
            onlineDot.Triggers.Add(CreateTrigger(typeof(Frame), "HideAdLabelText", "true", VisualElement.IsVisibleProperty, false));
            var offlineTrigger = CreateTrigger(typeof(Frame), "IsOnline", "0", VisualElement.BackgroundColorProperty, Color.FromHex("#1E1313"));
            // CreateTrigger supports a single setter, so the offline trigger gets a second setter
            // here. An offline item shows a dark dot at 25% opacity.
            offlineTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.25 });
            onlineDot.Triggers.Add(offlineTrigger);
            // An IsOnline value of "2" makes the dot's background transparent while leaving it
            // visible.
            onlineDot.Triggers.Add(CreateTrigger(typeof(Frame), "IsOnline", "2", VisualElement.BackgroundColorProperty, Color.Transparent));
            onlineDot.Triggers.Add(CreateTrigger(typeof(Frame), "Expired", "true", VisualElement.IsVisibleProperty, false));
            onlineDot.Triggers.Add(CreateTrigger(typeof(Frame), "Flagged", "true", VisualElement.IsVisibleProperty, false));
            onlineDot.Triggers.Add(CreateTrigger(typeof(Frame), "IsHidden", "true", VisualElement.IsVisibleProperty, false));
            imageGrid.Children.Add(onlineDot);

            var bottomBadgeImage = new CachedImage
            {
                Margin = new Thickness(0, 0, 0, 0),
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = true,
                LoadingPlaceholder = "black",
                VerticalOptions = LayoutOptions.End
            };
            // Row 2, column 0 is the bottom-left strip of the tile, below the star row.
            Place(bottomBadgeImage, 2, 0);
            bottomBadgeImage.SetBinding(CachedImage.SourceProperty, "M4MBadge");
            imageGrid.Children.Add(bottomBadgeImage);

            // The image grid is assigned as the frame's content before the frame is added, so the
            // frame's 2-unit padding surrounds the whole tile.
            adFrame.Content = imageGrid;
            adGrid.Children.Add(adFrame);

            // The rows are sized 1, 1.5 and 1 star. The headline takes row 0 and the description
            // spans rows 1 and 2. For example, if the grid gets 100 units of height, the headline
            // row gets about 28.6 and the description gets about 71.4.
            var textGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            Place(textGrid, 3, 1);
            textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
            textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var headlineLabel = new Label
            {
                FontFamily = "SF-UI-Text-Regular",
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A single line with tail truncation keeps long headlines from pushing the description
            // down.
            Place(headlineLabel, 0, 0);
            headlineLabel.SetBinding(Label.TextProperty, "Headline");
            headlineLabel.SetBinding(Label.TextColorProperty, "HeadlineTextColor");
            textGrid.Children.Add(headlineLabel);

            var descriptionLabel = new Label
            {
                FontFamily = "SF-UI-Text-Regular",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                MaxLines = 3,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A row span of 2 gives the description the lower 2.5 of the 3.5 star units. MaxLines
            // set to 3 caps its height within that space.
            Place(descriptionLabel, 1, 0, rowSpan: 2);
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            textGrid.Children.Add(descriptionLabel);
            adGrid.Children.Add(textGrid);

            var hostTravelImage = new CachedImage
            {
                DownsampleToViewSize = true,
                LoadingPlaceholder = "black",
                VerticalOptions = LayoutOptions.Start
            };
            // The travel image sits in the narrow 30-unit third column beside the text. Its tap
            // calls TravelHostImage_Tapped with FinalAdStatus as the parameter and MessageID as
            // the ClassId.
            Place(hostTravelImage, 3, 2);
            hostTravelImage.SetBinding(Element.ClassIdProperty, "MessageID");
            hostTravelImage.SetBinding(CachedImage.SourceProperty, "HostTravelImage");
            hostTravelImage.GestureRecognizers.Add(CreateTap(TravelHostImage_Tapped, true));
            adGrid.Children.Add(hostTravelImage);

            var bottomLine = new BoxView
            {
                Margin = 0,
                BackgroundColor = Color.Gray,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Fill,
                Color = Color.Gray
            };
            // The bottom line mirrors the top line and closes off the content row before the
            // action bar.
            Place(bottomLine, 4, 0, columnSpan: 3);
            adGrid.Children.Add(bottomLine);

            // The action bar has three equal star columns for the delete, hide and edit icons. A
            // 1-unit dashed divider sits in row 1 under all three.
            var actionGrid = new Grid { Margin = 0, Padding = 0, ColumnSpacing = 0, RowSpacing = 0 };
            Place(actionGrid, 5, 0, columnSpan: 3);
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            actionGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            actionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var deleteButton = new CachedImage
            {
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "black",
                Source = "cal_day_delete",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Place(deleteButton, 0, 0);
            // Action icons carry AdID in their ClassId rather than the MessageID used by the image
            // views.
            deleteButton.SetBinding(Element.ClassIdProperty, "AdID");
            deleteButton.GestureRecognizers.Add(CreateTap(DeleteLabel_Clicked, true));
            actionGrid.Children.Add(deleteButton);

            // The hide icon's image comes from the item's HideAdButtonSource, so its look can
            // change per item. Its name registration, together with StyleId, lets named lookups
            // within this cell find it.
            var hideAdLabel = new CachedImage
            {
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "black",
                VerticalOptions = LayoutOptions.FillAndExpand,
                StyleId = "HideAdLabel"
            };
            ((INameScope)nameScope).RegisterName("HideAdLabel", hideAdLabel);
            Place(hideAdLabel, 0, 1);
            hideAdLabel.SetBinding(Element.ClassIdProperty, "AdID");
            hideAdLabel.SetBinding(CachedImage.SourceProperty, "HideAdButtonSource");
            // Passing false leaves CommandParameter unbound, so this tap's event args carry no
            // status, unlike the delete and edit taps.
            hideAdLabel.GestureRecognizers.Add(CreateTap(AddHide_Clicked, false));
            actionGrid.Children.Add(hideAdLabel);

            var editAdLabel = new CachedImage
            {
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "black",
                Source = "cal_day_edit",
                VerticalOptions = LayoutOptions.FillAndExpand,
                StyleId = "EditAdLabel"
            };
            ((INameScope)nameScope).RegisterName("EditAdLabel", editAdLabel);
            // The edit icon fills the third column. Its tap passes FinalAdStatus like the delete
            // tap does.
            Place(editAdLabel, 0, 2);
            editAdLabel.SetBinding(Element.ClassIdProperty, "AdID");
            editAdLabel.GestureRecognizers.Add(CreateTap(AddEdit_Clicked, true));
            actionGrid.Children.Add(editAdLabel);

            var actionDivider = new CachedImage
            {
                Margin = 0,
                Aspect = Aspect.Fill,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LoadingPlaceholder = "black",
                Source = "dashdiv",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // A column span of 3 runs the divider under all three action icons.
            Place(actionDivider, 1, 0, columnSpan: 3);
            actionGrid.Children.Add(actionDivider);
            adGrid.Children.Add(actionGrid);

            // The cell's view is assigned only after the whole tree is built, and the same cell is
            // returned to the caller.
            cell.View = adGrid;
            return cell;
        }

        /// <summary>
        /// Row and column are always set, while spans are set only when they differ from 1, the
        /// attached properties' default. For example, Place(view, 3, 0) leaves both spans at their
        /// defaults.
        /// </summary>
        private static void Place(Xamarin.Forms.View view, int row, int column, int rowSpan = 1, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            if (rowSpan != 1)
                Grid.SetRowSpan(view, rowSpan);
            if (columnSpan != 1)
                Grid.SetColumnSpan(view, columnSpan);
        }

        /// <summary>
        /// The binding path is resolved against the binding context of the element that owns the
        /// trigger. While the bound value equals the string Value, the single setter applies
        /// propertyValue, and when the match ends the property returns to its untriggered value.
        /// </summary>
        private static DataTrigger CreateTrigger(Type targetType, string path, string value, BindableProperty property, object propertyValue)
        {
            var trigger = new DataTrigger(targetType) { Binding = new Binding(path), Value = value };
            trigger.Setters.Add(new Setter { Property = property, Value = propertyValue });
            return trigger;
        }

        /// <summary>
        /// The recognizer fires on a single tap and calls the given handler. With passStatus true,
        /// CommandParameter is bound to FinalAdStatus from the view's inherited binding context,
        /// and Tapped delivers it as the TappedEventArgs parameter.
        /// </summary>
        private static TapGestureRecognizer CreateTap(EventHandler handler, bool passStatus)
        {
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += handler;
            if (passStatus)
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "FinalAdStatus");
            return tap;
        }
    }
}
