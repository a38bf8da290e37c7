/*
 * Builds the visual for one inbox row in code rather than XAML, as a DataTemplate whose views bind
 * to properties of each item. Each row is a bordered Frame around a two-row Grid with four
 * columns: an info icon, a thumbnail with an online dot and photo count laid over it, headline and
 * description text with a location line, and a stack of status icons. Most sizes, margins and font
 * sizes go through Scaled, which passes the whole item and a parameter string to a converter found
 * by FindConverter. CreateStatusIcon and HiddenWhenTrue factor out repeated view and trigger
 * setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.FirebasePushNotification;
using Syncfusion.SfPullToRefresh.XForms;
using Newtonsoft.Json.Linq;
using FFImageLoading.Forms;
using CalraRen.Helper;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        /// <summary>
        /// The returned template runs its lambda once for each row the list creates, so every row
        /// gets its own view tree and gesture recognizers.
        /// </summary>
        DataTemplate CreateInboxItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Converters are looked up inside the lambda, so each row creation repeats the
                // lookup.
                var scaleHelper = FindConverter("scaleHelper");
                var colorConverter = FindConverter("colorConverter");

                var frame = new Frame
                {
                    HasShadow = false,
                    BorderColor = Color.Gray,
                    IsClippedToBounds = true,
                    BackgroundColor = Color.Transparent
                };
                // A Scaled binding has path "." and takes the item itself as its value, so it is
                // evaluated when the row's BindingContext is set, not when one of the item's
                // properties changes.
                frame.SetBinding(Frame.CornerRadiusProperty, Scaled(scaleHelper, "height=4"));
                frame.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,2,0,2"));
                frame.SetBinding(Xamarin.Forms.Layout.PaddingProperty, Scaled(scaleHelper, "thickness=1,1,1,1"));

                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = Color.Transparent
                };
                grid.SetBinding(VisualElement.HeightRequestProperty, Scaled(scaleHelper, "height=85"));
                grid.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=4,0,4,0|0,0,0,0"));
                grid.SetBinding(Xamarin.Forms.Layout.PaddingProperty, Scaled(scaleHelper, "thickness=0,0,0,0"));

                // Columns from left to right: info icon (index 0), thumbnail (1), text (2, takes
                // the remaining width), status icons (3); both rows use default heights and views
                // mostly span both.
                var infoColumn = new ColumnDefinition();
                infoColumn.SetBinding(ColumnDefinition.WidthProperty, Scaled(scaleHelper, "width=35"));
                grid.ColumnDefinitions.Add(infoColumn);
                var thumbColumn = new ColumnDefinition();
                thumbColumn.SetBinding(ColumnDefinition.WidthProperty, Scaled(scaleHelper, "width=90"));
                grid.ColumnDefinitions.Add(thumbColumn);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                var iconsColumn = new ColumnDefinition();
                iconsColumn.SetBinding(ColumnDefinition.WidthProperty, Scaled(scaleHelper, "width=20"));
                grid.ColumnDefinitions.Add(iconsColumn);
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());

                // With no Grid.SetColumn call, this image sits in column 0.
                var infoImage = new CachedImage
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("black"),
                    DownsampleToViewSize = true,
                    Source = ImageSource.FromFile("black_i_icon.png")
                };
                Grid.SetRowSpan(infoImage, 2);
                infoImage.SetBinding(VisualElement.WidthRequestProperty, Scaled(scaleHelper, "width=18"));
                infoImage.SetBinding(VisualElement.HeightRequestProperty, Scaled(scaleHelper, "height=18"));
                grid.Children.Add(infoImage);

                // A transparent BoxView added after the image in column 0, so it is drawn on top
                // and takes the taps; ClassId carries the item's ThumbUrl on the tapped element.
                var infoIcon = new BoxView { Color = Color.Transparent, StyleId = "InfoIcon" };
                infoIcon.SetBinding(Element.ClassIdProperty, "ThumbUrl");
                var infoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                infoTap.Tapped += InfoIcon_Tapped;
                infoIcon.GestureRecognizers.Add(infoTap);
                grid.Children.Add(infoIcon);

                var thumbImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = ImageSource.FromFile("black"),
                    DownsampleToViewSize = true
                };
                Grid.SetColumn(thumbImage, 1);
                Grid.SetRowSpan(thumbImage, 2);
                // The thumbnail's ClassId holds ReplierID and its tap recognizer's
                // CommandParameter holds AdID, so both values are available from the sender of
                // UserThumbImage_Tapped.
                thumbImage.SetBinding(CachedImage.SourceProperty, "ThumbUrl");
                thumbImage.SetBinding(Element.ClassIdProperty, "ReplierID");
                thumbImage.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,5,5,5"));
                thumbImage.SetBinding(VisualElement.HeightRequestProperty, Scaled(scaleHelper, "height=85"));
                var thumbTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                thumbTap.Tapped += UserThumbImage_Tapped;
                thumbTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "AdID");
                thumbImage.GestureRecognizers.Add(thumbTap);
                grid.Children.Add(thumbImage);

                // Fixed 10 by 10 size with CornerRadius 5 makes a circle; unlike most views here
                // it is not scaled, and it sits in the top-left corner of the thumbnail cell.
                var onlineIndicator = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(5, 13, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 10,
                    WidthRequest = 10,
                    CornerRadius = 5
                };
                Grid.SetRow(onlineIndicator, 0);
                Grid.SetColumn(onlineIndicator, 1);
                // The dot's colour comes from colorConverter applied to IsOnline, with no
                // converter parameter.
                onlineIndicator.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsOnline", converter: colorConverter));
                // The dot is hidden when any of IsHidden, IsExpired or IsFlagged matches "true".
                onlineIndicator.Triggers.Add(HiddenWhenTrue("IsHidden"));
                onlineIndicator.Triggers.Add(HiddenWhenTrue("IsExpired"));
                onlineIndicator.Triggers.Add(HiddenWhenTrue("IsFlagged"));
                // When IsOnline matches "0" the dot is dimmed to 25% opacity; this sets Opacity,
                // not IsVisible, so it never clashes with the hiding triggers above.
                var offlineTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("IsOnline"), Value = "0" };
                offlineTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.25 });
                onlineIndicator.Triggers.Add(offlineTrigger);
                grid.Children.Add(onlineIndicator);

                // Drawn over the thumbnail in column 1; InputTransparent lets taps on the count
                // reach the thumbnail's tap recognizer underneath.
                var photoCountLabel = new Label
                {
                    TextColor = Color.White,
                    InputTransparent = true,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Start,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                Grid.SetColumn(photoCountLabel, 1);
                Grid.SetRowSpan(photoCountLabel, 2);
                photoCountLabel.SetBinding(Label.TextProperty, "PhotoCount");
                photoCountLabel.SetBinding(Label.FontSizeProperty, Scaled(scaleHelper, "height=15"));
                photoCountLabel.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,5,7,0"));
                grid.Children.Add(photoCountLabel);

                // Headline and description stack from the top of column 2, while locationLabel
                // below shares the same cell and is pinned to its bottom.
                var textStack = new StackLayout();
                Grid.SetColumn(textStack, 2);
                Grid.SetRowSpan(textStack, 2);

                var headlineLabel = new Label
                {
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                headlineLabel.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,0,0,0"));
                // The red "re: " prefix is a fixed span shown on every row before the bound
                // Headline; with MaxLines 1 and tail truncation, a long headline is cut at the end
                // while the prefix stays visible.
                var replyPrefix = new Span { Text = "re: ", TextColor = Color.Red, FontFamily = Constants.SF_UI_TEXT_REGULAR };
                replyPrefix.SetBinding(Span.FontSizeProperty, Scaled(scaleHelper, "fontSize=16"));
                var headlineSpan = new Span { TextColor = Color.White, FontFamily = Constants.SF_UI_TEXT_REGULAR };
                headlineSpan.SetBinding(Span.TextProperty, "Headline");
                headlineSpan.SetBinding(Span.FontSizeProperty, Scaled(scaleHelper, "fontSize=16"));
                var formattedHeadline = new FormattedString();
                formattedHeadline.Spans.Add(replyPrefix);
                formattedHeadline.Spans.Add(headlineSpan);
                headlineLabel.FormattedText = formattedHeadline;
                textStack.Children.Add(headlineLabel);

                // The description is limited to two lines and truncated at the end.
                var descriptionLabel = new Label
                {
                    MaxLines = 2,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                descriptionLabel.SetBinding(Label.FontSizeProperty, Scaled(scaleHelper, "fontSize=16"));
                descriptionLabel.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,0,0,0"));
                textStack.Children.Add(descriptionLabel);
                grid.Children.Add(textStack);

                // VerticalOptions End puts this label at the bottom of the two-row cell, under the
                // text stack; its 10-unit top margin leaves a gap when the rows are short.
                var locationLabel = new Label
                {
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontFamily = Constants.SF_UI_TEXT_REGULAR
                };
                Grid.SetColumn(locationLabel, 2);
                Grid.SetRowSpan(locationLabel, 2);
                locationLabel.SetBinding(Label.TextProperty, "ImgLocDescription");
                locationLabel.SetBinding(Label.FontSizeProperty, Scaled(scaleHelper, "fontSize=12"));
                locationLabel.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,10,0,5"));
                grid.Children.Add(locationLabel);

                // Three status icons stacked at the bottom of column 3; the location icon is asked
                // for height 17 and the other two for height 15.
                var iconStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Vertical
                };
                Grid.SetColumn(iconStack, 3);
                Grid.SetRowSpan(iconStack, 2);
                iconStack.SetBinding(Xamarin.Forms.View.MarginProperty, Scaled(scaleHelper, "thickness=0,0,5,5"));
                iconStack.Children.Add(CreateStatusIcon(scaleHelper, "LocationIconSrc", "height=17"));
                iconStack.Children.Add(CreateStatusIcon(scaleHelper, "ImageIconSrc", "height=15"));
                iconStack.Children.Add(CreateStatusIcon(scaleHelper, "MessageIconSrc", "height=15"));
                grid.Children.Add(iconStack);

                frame.Content = grid;
                return frame;
            });
        }

        /// <summary>
        /// Returns an Image whose Source is bound to the item property named by sourcePath; the
        /// width parameter is always "width=15" and only the height parameter varies per call.
        /// </summary>
        Image CreateStatusIcon(IValueConverter scaleHelper, string sourcePath, string heightParameter)
        {
            var icon = new Image
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true
            };
            icon.SetBinding(Image.SourceProperty, sourcePath);
            icon.SetBinding(VisualElement.WidthRequestProperty, Scaled(scaleHelper, "width=15"));
            icon.SetBinding(VisualElement.HeightRequestProperty, Scaled(scaleHelper, heightParameter));
            return icon;
        }

        /// <summary>
        /// Returns a new trigger on each call so each of the three hiding rules has its own
        /// instance; TargetType is Frame, so it fits only Frame views such as the online dot.
        /// </summary>
        static DataTrigger HiddenWhenTrue(string path)
        {
            // When the bound property matches "true" the Frame's IsVisible is set to false, and it
            // goes back to its previous value once the match ends.
            var trigger = new DataTrigger(typeof(Frame)) { Binding = new Binding(path), Value = "true" };
            trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            return trigger;
        }

        /// <summary>
        /// Binds to the BindingContext itself (path ".") and sends the parameter string, such as
        /// "height=85" or "thickness=0,5,5,5", to the converter; what the string means is up to the
        /// converter.
        /// </summary>
        static Binding Scaled(IValueConverter converter, string parameter)
        {
            return new Binding(".", converter: converter, converterParameter: parameter);
        }

        /// <summary>
        /// The page's own Resources are searched first, so a converter defined on the page
        /// overrides an application-wide one with the same key.
        /// </summary>
        IValueConverter FindConverter(string key)
        {
            // If the key is found on the page but its value is not an IValueConverter, the cast
            // gives null and the application resources are not searched.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;

            // A key missing from Application.Current.Resources makes the ResourceDictionary
            // indexer throw KeyNotFoundException rather than return null.
            return Application.Current.Resources[key] as IValueConverter;
        }
    }
}
