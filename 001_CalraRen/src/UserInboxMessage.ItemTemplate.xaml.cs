/*
 * Builds, in code, the visual tree for one row of the inbox message list: a ViewCell whose
 * three-row grid holds a date header, a shared middle band, and a divider. The middle band stacks
 * the unlock-request label, the "more replies" strip and the message row in the same cell, and
 * bound visibility decides which of them show. Nearly every property is bound by name to the row's
 * binding context, so visibility, column widths and column positions come from the item rather
 * than from this code. Taps on the unlock label, the sender photo and the picture message go to
 * handlers on the page held in root. FindResource supplies the online dot's color converter,
 * searching parentValues and then application resources.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FormsView = Xamarin.Forms.View;

namespace CalraRen {
    public partial class UserInboxMessage : ContentPage {

        private sealed partial class ListViewItemTemplate {

            /// <summary>
            /// Page whose handlers are attached to each cell's tap recognizers; it is dereferenced
            /// with no null check, so it must be assigned before LoadDataTemplate runs.
            /// </summary>
            public UserInboxMessage root;
            /// <summary>
            /// Elements searched in array order by FindResource, and the first match wins; the
            /// array is enumerated directly, so it must be non-null whenever a resource lookup
            /// happens.
            /// </summary>
            public object[] parentValues;

            /// <summary>
            /// Each call builds a brand-new cell and view tree and returns it as object. Handlers
            /// from root are subscribed afresh per cell, and the converter is resolved through
            /// FindResource during the build.
            /// </summary>
            internal object LoadDataTemplate() {
                // One color shared by the date header and the per-message date stamp, so both
                // dates always render alike.
                Color dateTextColor = Color.FromHex("#9C8888");

                var cell = new ViewCell();
                var nameScope = new NameScope();
                // Each cell gets its own name scope, so the names registered below stay local to
                // the cell and repeat in every row without clashing.
                NameScope.SetNameScope(cell, nameScope);

                var layoutGrid = new Grid {
                    ColumnSpacing = 0d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0d
                };
                // Margin and background are taken from the item, so the list can space and tint
                // rows individually.
                layoutGrid.SetBinding(FormsView.MarginProperty, "SpecialMargin");
                layoutGrid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                // Row 0 holds the date header. Row 1 holds the overlapping middle content. Row 2
                // is a fixed 1-unit row for the divider.
                layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                layoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Date header
                var dateHeaderLabel = new Label {
                    FontSize = 14d,
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = dateTextColor,
                    TextDecorations = TextDecorations.Underline
                };
                Grid.SetRow(dateHeaderLabel, 0);
                Grid.SetColumn(dateHeaderLabel, 0);
                // The header only appears when the item asks for it, so a run of rows can show the
                // date once.
                dateHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowTodayDateHeader");
                dateHeaderLabel.SetBinding(Label.TextProperty, "DateTodayText");
                layoutGrid.Children.Add(dateHeaderLabel);

                // Unlock request
                var unlockRequestMessageLabel = new Label {
                    Padding = new Thickness(0d, 30d, 0d, 30d),
                    FontFamily = "SF-UI-Text-Regular",
                    FontSize = 16d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Red,
                    TextDecorations = TextDecorations.Underline,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                ((INameScope)nameScope).RegisterName("UnlockRequestMessageLabel", unlockRequestMessageLabel);
                // The name is copied to StyleId only when StyleId is still unset, so a value
                // assigned earlier is kept.
                if (unlockRequestMessageLabel.StyleId == null) {
                    unlockRequestMessageLabel.StyleId = "UnlockRequestMessageLabel";
                }
                Grid.SetRow(unlockRequestMessageLabel, 1);
                // Spans rows 1 and 2, so the unlock label also covers the divider row.
                Grid.SetRowSpan(unlockRequestMessageLabel, 2);
                Grid.SetColumn(unlockRequestMessageLabel, 0);
                // Carries the item's UnlockRequestOwner on the label's ClassId, where it can be
                // read from the tapped view passed as sender.
                unlockRequestMessageLabel.SetBinding(Element.ClassIdProperty, "UnlockRequestOwner");
                unlockRequestMessageLabel.SetBinding(VisualElement.IsVisibleProperty, "UnLockLabelIsVisible");
                unlockRequestMessageLabel.SetBinding(Label.TextProperty, "UnlockLabelText");
                var unlockRequestTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Subscribes root's handler; because the recognizer is created per cell, every
                // built row holds its own subscription to the page.
                unlockRequestTap.Tapped += root.UnlockRequestMessageClicked;
                unlockRequestMessageLabel.GestureRecognizers.Add(unlockRequestTap);
                layoutGrid.Children.Add(unlockRequestMessageLabel);

                // More replies
                var moreRepliesLayout = new StackLayout {
                    BackgroundColor = Color.FromHex("#1E1313"),
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // Shares row 1 with the unlock label and the message grid; only the bound
                // IsVisible values keep them from drawing over one another.
                Grid.SetRow(moreRepliesLayout, 1);
                Grid.SetColumn(moreRepliesLayout, 0);
                moreRepliesLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreReplies");
                var extraReplyCountLabel = new Label { TextColor = Color.Red };
                extraReplyCountLabel.SetBinding(Label.TextProperty, "ExtraReplyCount");
                moreRepliesLayout.Children.Add(extraReplyCountLabel);
                var moreReplyTextLabel = new Label { TextColor = Color.White };
                moreReplyTextLabel.SetBinding(Label.TextProperty, "MoreReplyText");
                moreRepliesLayout.Children.Add(moreReplyTextLabel);
                layoutGrid.Children.Add(moreRepliesLayout);

                // Message row
                var messageGrid = new Grid {
                    Padding = new Thickness(0d, 5d, 0d, 5d),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // Third occupant of row 1. Whether it shows depends on ShowUI alone, independent
                // of the unlock and more-replies bindings.
                Grid.SetRow(messageGrid, 1);
                Grid.SetColumn(messageGrid, 0);
                messageGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowUI");
                messageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The second row is a fixed 1 unit and holds no child here, so it only adds a thin
                // gap below the content row.
                messageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                // Column 0 sizes to the 50-wide reply image. Columns 1 to 3 take their widths from
                // the item.
                messageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var adImageColumn = new ColumnDefinition();
                // The photo and body bind their Grid.Column below, so the item picks which of
                // columns 1 to 3 each uses; the widths here must agree with that choice.
                adImageColumn.SetBinding(ColumnDefinition.WidthProperty, "AdImageColWidth");
                messageGrid.ColumnDefinitions.Add(adImageColumn);
                var bodyColumn = new ColumnDefinition();
                bodyColumn.SetBinding(ColumnDefinition.WidthProperty, "BodyColWidth");
                messageGrid.ColumnDefinitions.Add(bodyColumn);
                var replyMsgColumn = new ColumnDefinition();
                replyMsgColumn.SetBinding(ColumnDefinition.WidthProperty, "ReplyMsgColWidth");
                messageGrid.ColumnDefinitions.Add(replyMsgColumn);

                // Fixed 50-unit width in the Auto column; when hidden, that column collapses.
                var replyImage = new CachedImage {
                    DownsampleToViewSize = true,
                    HorizontalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = "black",
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 50d
                };
                Grid.SetRow(replyImage, 0);
                Grid.SetColumn(replyImage, 0);
                replyImage.SetBinding(VisualElement.IsVisibleProperty, "ShowReplyImage");
                replyImage.SetBinding(CachedImage.SourceProperty, "ReplyImage");
                messageGrid.Children.Add(replyImage);

                // Sender photo and date stamp
                var adImageLayout = new StackLayout { Spacing = 0d };
                Grid.SetRow(adImageLayout, 0);
                // Column comes from AdImageCol, so the photo block can sit on either side of the
                // body depending on the item.
                adImageLayout.SetBinding(Grid.ColumnProperty, "AdImageCol");

                // Fixed 75 by 75 frame; its border uses HeadlineTextColor, the same value that
                // colors the headline text.
                var adImageFrame = new Frame {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(2d),
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 75d,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 75d
                };
                adImageFrame.SetBinding(Frame.BorderColorProperty, "HeadlineTextColor");
                adImageFrame.SetBinding(FormsView.HorizontalOptionsProperty, "AdImageHorizontalOptions");
                adImageFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowUI");

                var adImageGrid = new Grid();
                adImageGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowUI");
                // Four-by-four grid used as an overlay layout. Rows are star, 5, 15 and 5; columns
                // are 5, 5, 5 and star.
                adImageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                adImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                adImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
                adImageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                adImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                adImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                adImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                adImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Spans all four rows and columns, so the photo fills the whole frame and every
                // later child is drawn on top of it.
                var adImage = new CachedImage {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.Transparent,
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = "black",
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetRow(adImage, 0);
                Grid.SetRowSpan(adImage, 4);
                Grid.SetColumn(adImage, 0);
                Grid.SetColumnSpan(adImage, 4);
                // Stores the message ID on ClassId, where the tapped view passed to
                // MsgListView_UserAd_Clicked exposes it.
                adImage.SetBinding(Element.ClassIdProperty, "MessageID");
                adImage.SetBinding(CachedImage.SourceProperty, "AdImage");
                var adImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                adImageTap.Tapped += root.MsgListView_UserAd_Clicked;
                adImage.GestureRecognizers.Add(adImageTap);
                adImageGrid.Children.Add(adImage);

                var photoCountLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Rows 2 and 3 with columns 1 to 3 place the count in the bottom 20 units, inset 5
                // from the left edge.
                Grid.SetRow(photoCountLayout, 2);
                Grid.SetRowSpan(photoCountLayout, 2);
                Grid.SetColumn(photoCountLayout, 1);
                Grid.SetColumnSpan(photoCountLayout, 3);
                var photoCountIcon = new CachedImage {
                    BackgroundColor = Color.Black,
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = "black",
                    Source = "imagecount.png"
                };
                // Icon, count label and lock image all bind to ShowImageLocked, so they appear and
                // disappear together.
                photoCountIcon.SetBinding(VisualElement.IsVisibleProperty, "ShowImageLocked");
                photoCountLayout.Children.Add(photoCountIcon);
                var photoCountLabel = new Label {
                    FontFamily = "SF-UI-Text-Regular",
                    FontSize = 18d,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                photoCountLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowImageLocked");
                photoCountLabel.SetBinding(Label.TextProperty, "PhotoCount");
                photoCountLayout.Children.Add(photoCountLabel);
                adImageGrid.Children.Add(photoCountLayout);

                var lockedImage = new CachedImage {
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = "black"
                };
                // Rows 1 and 2 with columns 0 and 1 give the lock image a 20-high, 10-wide slot
                // next to the photo count.
                Grid.SetRow(lockedImage, 1);
                Grid.SetRowSpan(lockedImage, 2);
                Grid.SetColumn(lockedImage, 0);
                Grid.SetColumnSpan(lockedImage, 2);
                lockedImage.SetBinding(VisualElement.IsVisibleProperty, "ShowImageLocked");
                lockedImage.SetBinding(CachedImage.SourceProperty, "ImageLocked");
                adImageGrid.Children.Add(lockedImage);

                // Online indicator
                var bubbleImage = new Frame {
                    Padding = new Thickness(0d),
                    Margin = new Thickness(5d, 5d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 10d,
                    WidthRequest = 10d,
                    CornerRadius = 5f
                };
                ((INameScope)nameScope).RegisterName("BubbleImage", bubbleImage);
                // Same rule as for the unlock label: StyleId takes the registered name only when
                // it is still unset.
                if (bubbleImage.StyleId == null) {
                    bubbleImage.StyleId = "BubbleImage";
                }
                // Rows 0 and 1 with columns 0 to 2 anchor the 10-by-10 dot near the top-left,
                // offset by its 5-unit margin.
                Grid.SetRow(bubbleImage, 0);
                Grid.SetRowSpan(bubbleImage, 2);
                Grid.SetColumn(bubbleImage, 0);
                Grid.SetColumnSpan(bubbleImage, 3);
                // If "colorConvert" is found nowhere, FindResource returns null. The cast then
                // yields a null converter, and the binding passes IsOnline through unconverted.
                bubbleImage.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsOnline", converter: (IValueConverter)FindResource("colorConvert")));
                // Triggers act on top of the bindings. This one hides the dot whenever IsHidden
                // matches "true".
                var hiddenTrigger = new DataTrigger(typeof(Frame)) {
                    Binding = new Binding("IsHidden"),
                    Value = "true"
                };
                hiddenTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                bubbleImage.Triggers.Add(hiddenTrigger);
                var offlineTrigger = new DataTrigger(typeof(Frame)) {
                    Binding = new Binding("IsOnline"),
                    Value = "0"
                };
                // When IsOnline matches "0", the dot stays visible but drops to 0.25 opacity. Its
                // color still comes from the converter binding.
                offlineTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.25 });
                bubbleImage.Triggers.Add(offlineTrigger);
                adImageGrid.Children.Add(bubbleImage);

                // The overlay grid is the frame's only content. The frame is then stacked above
                // the date stamp in adImageLayout.
                adImageFrame.Content = adImageGrid;
                adImageLayout.Children.Add(adImageFrame);

                var msgDateLabel = new Label {
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    FontSize = 14d,
                    IsVisible = true,
                    TextColor = dateTextColor,
                    VerticalOptions = LayoutOptions.Start
                };
                // Alignment comes from DateStampLeft, so the date can follow whichever side the
                // photo is placed on.
                msgDateLabel.SetBinding(FormsView.HorizontalOptionsProperty, "DateStampLeft");
                msgDateLabel.SetBinding(Label.TextProperty, "MsgDate");
                adImageLayout.Children.Add(msgDateLabel);
                messageGrid.Children.Add(adImageLayout);

                // Message body
                var bodyGrid = new Grid {
                    ColumnSpacing = 0d,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0d
                };
                Grid.SetRow(bodyGrid, 0);
                // BodyCol picks the body's column just as AdImageCol does for the photo; the item
                // is expected to give them different columns.
                bodyGrid.SetBinding(Grid.ColumnProperty, "BodyCol");
                bodyGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowUI");
                bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Row 0 sizes to the headline. Row 1 is the only star row, so it takes all
                // remaining height; the 1.5 factor has no effect without another star row.
                bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
                bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var headlineLabel = new Label {
                    FontFamily = "SF-UI-Text-Regular",
                    FontSize = 14d,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(headlineLabel, 0);
                Grid.SetColumn(headlineLabel, 0);
                // A single truncated line whose visibility, text and color all come from the item.
                headlineLabel.SetBinding(VisualElement.IsVisibleProperty, "HeadlineVisible");
                headlineLabel.SetBinding(Label.TextProperty, "Headline");
                headlineLabel.SetBinding(Label.TextColorProperty, "HeadlineTextColor");
                bodyGrid.Children.Add(headlineLabel);

                // Fixed 150-unit height with a 20-unit margin on every side, so a picture message
                // takes at least 190 units of row height.
                var picMsgImage = new CachedImage {
                    Margin = new Thickness(20d),
                    DownsampleToViewSize = true,
                    HeightRequest = 150d,
                    MinimumHeightRequest = 150d,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(picMsgImage, 1);
                Grid.SetColumn(picMsgImage, 0);
                // PicMsgClassID rides on ClassId so the tapped view passed to
                // MsgListView_UserPicMsg_Clicked carries the picture message's identifier.
                picMsgImage.SetBinding(Element.ClassIdProperty, "PicMsgClassID");
                picMsgImage.SetBinding(VisualElement.IsVisibleProperty, "IsPicMsg");
                picMsgImage.SetBinding(CachedImage.SourceProperty, "PicMsgURL");
                var picMsgTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                picMsgTap.Tapped += root.MsgListView_UserPicMsg_Clicked;
                picMsgImage.GestureRecognizers.Add(picMsgTap);
                bodyGrid.Children.Add(picMsgImage);

                // Shares body row 1 with the picture image. The triggers below hide the whole text
                // area when Description is one of two fixed placeholder strings.
                var descriptionGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
                Grid.SetRow(descriptionGrid, 1);
                Grid.SetColumn(descriptionGrid, 0);
                // An exact string match: the location text must include its final period for the
                // trigger to fire.
                var locationTrigger = new DataTrigger(typeof(Grid)) {
                    Binding = new Binding("Description"),
                    Value = "You have received a location."
                };
                locationTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                descriptionGrid.Triggers.Add(locationTrigger);
                // Unlike the location string, this value has no trailing period, so Description
                // must match it character for character.
                var pictureTrigger = new DataTrigger(typeof(Grid)) {
                    Binding = new Binding("Description"),
                    Value = "You have received a picture"
                };
                pictureTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                descriptionGrid.Triggers.Add(pictureTrigger);

                var descriptionLabel = new Label {
                    FontFamily = "SF-UI-Text-Regular",
                    FontSize = 14d,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The label is shown when HideBody is true and hidden when it is false.
                descriptionLabel.SetBinding(VisualElement.IsVisibleProperty, "HideBody");
                // The line limit comes from the item, and TailTruncation ends the last visible
                // line with an ellipsis.
                descriptionLabel.SetBinding(Label.MaxLinesProperty, "MaxLines");
                descriptionLabel.SetBinding(Label.TextProperty, "Description");
                // Background comes from highlight_color, letting the item mark the text without
                // changing the row color.
                descriptionLabel.SetBinding(VisualElement.BackgroundColorProperty, "highlight_color");
                descriptionGrid.Children.Add(descriptionLabel);
                bodyGrid.Children.Add(descriptionGrid);
                messageGrid.Children.Add(bodyGrid);

                // Status icons
                var hostTravelImage = new CachedImage {
                    DownsampleToViewSize = true,
                    LoadingPlaceholder = "black",
                    VerticalOptions = LayoutOptions.Start
                };
                // Both status icons share row 0, column 3. One aligns to the top and the other to
                // the bottom, so they stack inside that single cell.
                Grid.SetRow(hostTravelImage, 0);
                Grid.SetColumn(hostTravelImage, 3);
                hostTravelImage.SetBinding(VisualElement.IsVisibleProperty, "ShowUI");
                hostTravelImage.SetBinding(CachedImage.SourceProperty, "HostTravelImage");
                messageGrid.Children.Add(hostTravelImage);

                var readMailImage = new CachedImage {
                    DownsampleToViewSize = true,
                    HorizontalOptions = LayoutOptions.Center,
                    LoadingPlaceholder = "black",
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(readMailImage, 0);
                // Column 3 is hard-coded here, while the photo and body columns are bound, so the
                // status icons stay in the last column whatever order the item chooses.
                Grid.SetColumn(readMailImage, 3);
                readMailImage.SetBinding(VisualElement.IsVisibleProperty, "ShowUI");
                readMailImage.SetBinding(CachedImage.SourceProperty, "ReadMailImage");
                messageGrid.Children.Add(readMailImage);
                layoutGrid.Children.Add(messageGrid);

                // Divider
                var dividerLine = new BoxView {
                    BackgroundColor = Color.Gray,
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.Fill,
                    Color = Color.Gray
                };
                // The divider sits in the 1-unit row; the unlock label's row span also reaches
                // this row.
                Grid.SetRow(dividerLine, 2);
                Grid.SetColumn(dividerLine, 0);
                dividerLine.SetBinding(VisualElement.IsVisibleProperty, "ShowDividerLine");
                layoutGrid.Children.Add(dividerLine);

                // The cell's view is only set after the full tree is built and bound, and the cell
                // itself is the returned template content.
                cell.View = layoutGrid;
                return cell;
            }

            /// <summary>
            /// Searches each entry of parentValues in order and skips any entry that is not a
            /// VisualElement or has no Resources. It then falls back to
            /// Application.Current.Resources and returns null when the key is found nowhere. If a
            /// page in parentValues and the application both define "colorConvert", the page's
            /// entry is returned because it is checked first.
            /// </summary>
            private object FindResource(string key) {
                object value;
                foreach (object parent in parentValues) {
                    var element = parent as VisualElement;
                    if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value)) {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                return null;
            }
        }
    }
}
