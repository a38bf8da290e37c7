/*
 * Builds, in code, the view for one row of the inbox message list. The result is a ViewCell whose
 * root grid puts a "more replies" strip and a message row in the same cell, with a one-unit
 * separator line underneath. Every changing property is bound by path to whatever object becomes
 * the cell's BindingContext, so the row reads all its state from that item. The nested class's
 * root field supplies the page's tap handlers and the page's InboxLabel element. Inside the
 * message row, four images in the ad frame overlap, and the item's flags show or hide them through
 * data triggers and multi-triggers, some of which also check the page label's text.
 */
using System;
using Xamarin.Forms;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        private sealed partial class MsgListViewItemTemplate
        {
            /// <summary>
            /// Owning page whose tap handlers and named InboxLabel element are wired into each
            /// cell. It is dereferenced while the cell is being built, so it must be assigned
            /// before LoadDataTemplate is called, or a NullReferenceException is thrown partway
            /// through.
            /// </summary>
            public UserInbox root;

            /// <summary>
            /// Returns a new ViewCell with its own view tree on every call, typed as object so it
            /// fits a DataTemplate factory. Nothing is cached between calls, so cells share no
            /// views with each other; they share only the page handlers and the page label they
            /// bind to.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell cell = new ViewCell();
                Grid rootGrid = new Grid();
                // The reply icon is created before the name scope so that it can be registered
                // under its name right away; every other view below is created at the point where
                // it is configured.
                FFImageLoading.Forms.CachedImage replyIcon = new FFImageLoading.Forms.CachedImage();

                // Name scope for this DataTemplate
                Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
                // Attaching a fresh scope to the cell keeps the names registered here local to
                // this cell, so many cells can each hold a "replyIcon" without the names clashing.
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);

                // Register runtime names for named elements
                nameScope.RegisterName("replyIcon", replyIcon);
                // StyleId gets the same name only when nothing has set it yet, so a lookup by
                // StyleId and a lookup through the name scope both find this icon.
                if (replyIcon.StyleId == null)
                {
                    replyIcon.StyleId = "replyIcon";
                }

                // Zero spacing lets the separator row sit directly against row 0. Row 0 sizes
                // itself to its content, and row 1 is fixed at one unit to hold the separator.
                rootGrid.ColumnSpacing = 0d;
                rootGrid.RowSpacing = 0d;
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The strip and messageGrid both sit in row 0, column 0, so they overlap. Each
                // one's visibility comes from its own item flag (ShowMoreReplies here, ShowUI on
                // messageGrid). When both flags are true, messageGrid is drawn over the strip
                // because it is added later.
                StackLayout moreRepliesLayout = new StackLayout();
                moreRepliesLayout.SetValue(Grid.RowProperty, 0);
                moreRepliesLayout.SetValue(Grid.ColumnProperty, 0);
                moreRepliesLayout.BackgroundColor = new Color(0.11764705926179886, 0.07450980693101883, 0.07450980693101883, 1);
                // A fixed height of 50 units gives the strip a definite size inside the Auto row,
                // which has no height of its own.
                moreRepliesLayout.HeightRequest = 50d;
                moreRepliesLayout.HorizontalOptions = LayoutOptions.Center;
                moreRepliesLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMoreReplies"));
                moreRepliesLayout.Orientation = StackOrientation.Horizontal;
                moreRepliesLayout.VerticalOptions = LayoutOptions.Center;

                // The three labels line up horizontally in this order: extra reply count,
                // more-replies text, no-reply text. Each is bound to its own item property, so an
                // item that leaves one of them null simply shows nothing in that slot.
                Label extraReplyCountLabel = new Label();
                extraReplyCountLabel.FontSize = 20d;
                extraReplyCountLabel.SetBinding(Label.TextProperty, new Binding("ExtraReplyCount"));
                extraReplyCountLabel.TextColor = Color.Red;
                extraReplyCountLabel.VerticalOptions = LayoutOptions.Fill;
                extraReplyCountLabel.VerticalTextAlignment = TextAlignment.Center;
                moreRepliesLayout.Children.Add(extraReplyCountLabel);

                Label moreReplyLabel = new Label();
                moreReplyLabel.FontSize = 20d;
                moreReplyLabel.SetBinding(Label.TextProperty, new Binding("MoreReplyText"));
                moreReplyLabel.TextColor = Color.White;
                moreReplyLabel.VerticalOptions = LayoutOptions.Fill;
                moreReplyLabel.VerticalTextAlignment = TextAlignment.Center;
                moreRepliesLayout.Children.Add(moreReplyLabel);

                Label noReplyLabel = new Label();
                noReplyLabel.FontSize = 20d;
                noReplyLabel.SetBinding(Label.TextProperty, new Binding("NoReplyYetText"));
                noReplyLabel.TextColor = Color.Red;
                noReplyLabel.VerticalOptions = LayoutOptions.Fill;
                noReplyLabel.VerticalTextAlignment = TextAlignment.Center;
                moreRepliesLayout.Children.Add(noReplyLabel);

                rootGrid.Children.Add(moreRepliesLayout);

                // messageGrid has one 100-unit row plus 5 units of padding at the top and bottom,
                // so a visible message row is 110 units tall. Its columns are Auto for the reply
                // icon, 100 for the ad frame, star for the text, and 30 for the status icons; the
                // star column takes whatever width remains after the other three.
                Grid messageGrid = new Grid();
                messageGrid.SetValue(Grid.RowProperty, 0);
                messageGrid.SetValue(Grid.ColumnProperty, 0);
                messageGrid.Padding = new Thickness(0d, 5d, 0d, 5d);
                messageGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));
                messageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                messageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                messageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                messageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                messageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                replyIcon.SetValue(Grid.RowProperty, 0);
                replyIcon.SetValue(Grid.ColumnProperty, 0);
                // The Auto column is sized from the icon's 30-unit width plus its 15-unit left
                // margin, so column 0 is 45 units wide while the icon is visible.
                replyIcon.Margin = new Thickness(15d, 10d, 0d, 0d);
                replyIcon.DownsampleToViewSize = true;
                replyIcon.HorizontalOptions = LayoutOptions.Fill;
                replyIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowReplyImage"));
                // The placeholder is built from a string through FFImageLoading's converter, the
                // same conversion XAML applies to an attribute value. The other cached images
                // below repeat this pattern.
                replyIcon.LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("black");
                replyIcon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("ReplyImage"));
                replyIcon.VerticalOptions = LayoutOptions.Start;
                replyIcon.WidthRequest = 30d;
                messageGrid.Children.Add(replyIcon);

                Frame adFrame = new Frame();
                adFrame.SetValue(Grid.RowProperty, 0);
                adFrame.SetValue(Grid.ColumnProperty, 1);
                adFrame.Padding = new Thickness(2d);
                adFrame.BackgroundColor = Color.Transparent;
                // The frame's border uses the same HeadlineTextColor as the headline label, so one
                // item property colors both. Padding 2 replaces the Frame default, so the ad grid
                // nearly fills the 100-unit column.
                adFrame.SetBinding(Frame.BorderColorProperty, new Binding("HeadlineTextColor"));
                adFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));

                // adGrid has rows of 20, star and 30 units and columns of star and 30 units. The
                // four images each span all rows and columns, so they cover one another exactly,
                // and children added later draw above earlier ones. The count label and the two
                // badges added last occupy corner cells on top of the images.
                Grid adGrid = new Grid();
                adGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));
                adGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                adGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                adGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                adGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                adGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                FFImageLoading.Forms.CachedImage adImage = new FFImageLoading.Forms.CachedImage();
                adImage.SetValue(Grid.RowProperty, 0);
                adImage.SetValue(Grid.RowSpanProperty, 3);
                adImage.SetValue(Grid.ColumnProperty, 0);
                adImage.SetValue(Grid.ColumnSpanProperty, 2);
                adImage.Aspect = Aspect.AspectFill;
                adImage.BackgroundColor = Color.Transparent;
                // ClassId carries the item's MessageID, so any handler that receives this image as
                // the sender can read which message was tapped. The mask, expired, flagged and
                // host-travel images bind ClassId the same way.
                adImage.SetBinding(Element.ClassIdProperty, new Binding("MessageID"));
                adImage.DownsampleToViewSize = true;
                adImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                adImage.LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("black");
                adImage.VerticalOptions = LayoutOptions.FillAndExpand;
                UriImageSource adImageSource = new UriImageSource();
                // A zero validity period with caching turned off keeps Xamarin.Forms from reusing
                // a stored copy of the AdImage URI. The URI itself is bound, so it changes
                // whenever the cell gets a different item.
                adImageSource.CacheValidity = new TimeSpan(0L);
                adImageSource.CachingEnabled = false;
                adImageSource.SetBinding(UriImageSource.UriProperty, new Binding("AdImage"));
                adImage.Source = adImageSource;
                // A single tap on the ad image, or on the mask image drawn above it, goes to the
                // same page handler.
                TapGestureRecognizer adImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                adImageTap.Tapped += root.MsgListView_UserAd_Clicked;
                adImage.GestureRecognizers.Add(adImageTap);
                adGrid.Children.Add(adImage);

                FFImageLoading.Forms.CachedImage maskImage = new FFImageLoading.Forms.CachedImage();
                maskImage.SetValue(Grid.RowProperty, 0);
                maskImage.SetValue(Grid.RowSpanProperty, 3);
                maskImage.SetValue(Grid.ColumnProperty, 0);
                maskImage.SetValue(Grid.ColumnSpanProperty, 2);
                maskImage.Aspect = Aspect.AspectFill;
                maskImage.BackgroundColor = Color.Transparent;
                maskImage.SetBinding(Element.ClassIdProperty, new Binding("MessageID"));
                maskImage.DownsampleToViewSize = true;
                maskImage.HeightRequest = 60d;
                maskImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The mask's visibility starts from IsHidden. Each DataTrigger below sets it to
                // false while its bound value (Expired or Flagged) matches the trigger's Value.
                maskImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHidden"));
                maskImage.LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("black");
                maskImage.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("mask.png");
                maskImage.VerticalOptions = LayoutOptions.FillAndExpand;
                maskImage.WidthRequest = 60d;
                TapGestureRecognizer maskImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                maskImageTap.Tapped += root.MsgListView_UserAd_Clicked;
                maskImage.GestureRecognizers.Add(maskImageTap);

                DataTrigger maskExpiredTrigger = new DataTrigger(typeof(FFImageLoading.Forms.CachedImage));
                maskExpiredTrigger.Binding = new Binding("Expired");
                maskExpiredTrigger.Value = "true";
                maskExpiredTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                maskImage.Triggers.Add(maskExpiredTrigger);

                DataTrigger maskFlaggedTrigger = new DataTrigger(typeof(FFImageLoading.Forms.CachedImage));
                maskFlaggedTrigger.Binding = new Binding("Flagged");
                maskFlaggedTrigger.Value = "true";
                maskFlaggedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                maskImage.Triggers.Add(maskFlaggedTrigger);
                adGrid.Children.Add(maskImage);

                FFImageLoading.Forms.CachedImage expiredImage = new FFImageLoading.Forms.CachedImage();
                expiredImage.SetValue(Grid.RowProperty, 0);
                expiredImage.SetValue(Grid.RowSpanProperty, 3);
                expiredImage.SetValue(Grid.ColumnProperty, 0);
                expiredImage.SetValue(Grid.ColumnSpanProperty, 2);
                expiredImage.Aspect = Aspect.AspectFill;
                expiredImage.BackgroundColor = Color.Transparent;
                expiredImage.SetBinding(Element.ClassIdProperty, new Binding("MessageID"));
                expiredImage.DownsampleToViewSize = true;
                expiredImage.HeightRequest = 60d;
                expiredImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The expired badge is hidden by default. The multi-trigger shows it only when all
                // three conditions hold at once: Expired matches True, ShowReplyImage matches
                // False, and the page's InboxLabel text equals the literal. For example, an
                // expired item with no reply image shows the badge while the label reads that
                // text, and the same item keeps the badge hidden under any other label text.
                expiredImage.IsVisible = false;
                expiredImage.LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("black");
                expiredImage.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("expired_icon.png");
                expiredImage.VerticalOptions = LayoutOptions.FillAndExpand;
                expiredImage.WidthRequest = 60d;

                MultiTrigger expiredTrigger = new MultiTrigger(typeof(FFImageLoading.Forms.CachedImage));
                expiredTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Expired"), Value = "True" });
                expiredTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("ShowReplyImage"), Value = "False" });
                // This condition binds to the page's InboxLabel element, looked up by name once
                // when the cell is built, rather than to the item. Changing that label's Text
                // therefore re-evaluates the condition in every cell already built.
                expiredTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("Text", source: root.FindByName("InboxLabel")),
                    Value = "Ads You Posted"
                });
                expiredTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                expiredImage.Triggers.Add(expiredTrigger);

                // A separate trigger on Flagged has a setter that hides the expired badge. It acts
                // against the multi-trigger above whenever both are active at the same time.
                DataTrigger expiredFlaggedTrigger = new DataTrigger(typeof(FFImageLoading.Forms.CachedImage));
                expiredFlaggedTrigger.Binding = new Binding("Flagged");
                expiredFlaggedTrigger.Value = "true";
                expiredFlaggedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                expiredImage.Triggers.Add(expiredFlaggedTrigger);
                adGrid.Children.Add(expiredImage);

                FFImageLoading.Forms.CachedImage flaggedImage = new FFImageLoading.Forms.CachedImage();
                flaggedImage.SetValue(Grid.RowProperty, 0);
                flaggedImage.SetValue(Grid.RowSpanProperty, 3);
                flaggedImage.SetValue(Grid.ColumnProperty, 0);
                flaggedImage.SetValue(Grid.ColumnSpanProperty, 2);
                flaggedImage.Aspect = Aspect.AspectFill;
                flaggedImage.BackgroundColor = Color.Transparent;
                flaggedImage.SetBinding(Element.ClassIdProperty, new Binding("MessageID"));
                flaggedImage.DownsampleToViewSize = true;
                flaggedImage.HeightRequest = 60d;
                flaggedImage.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The flagged badge follows the same scheme as the expired badge, keyed on Flagged
                // instead of Expired. No trigger on this image hides it again.
                flaggedImage.IsVisible = false;
                flaggedImage.LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("black");
                flaggedImage.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("flagged_icon.png");
                flaggedImage.VerticalOptions = LayoutOptions.FillAndExpand;
                flaggedImage.WidthRequest = 60d;

                MultiTrigger flaggedTrigger = new MultiTrigger(typeof(FFImageLoading.Forms.CachedImage));
                flaggedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("Flagged"), Value = "True" });
                flaggedTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("ShowReplyImage"), Value = "False" });
                flaggedTrigger.Conditions.Add(new BindingCondition
                {
                    Binding = new Binding("Text", source: root.FindByName("InboxLabel")),
                    Value = "Ads You Posted"
                });
                flaggedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                flaggedImage.Triggers.Add(flaggedTrigger);
                adGrid.Children.Add(flaggedImage);

                Label photoCountLabel = new Label();
                photoCountLabel.SetValue(Grid.RowProperty, 0);
                photoCountLabel.SetValue(Grid.ColumnProperty, 1);
                photoCountLabel.FontFamily = "SF-UI-Text-Regular";
                photoCountLabel.FontSize = 18d;
                photoCountLabel.HorizontalTextAlignment = TextAlignment.End;
                // InputTransparent lets taps on this overlay pass through to the views beneath it.
                // The locked and badge images below set the same flag.
                photoCountLabel.InputTransparent = true;
                photoCountLabel.SetBinding(Label.TextProperty, new Binding("PhotoCount"));
                photoCountLabel.TextColor = Color.White;
                photoCountLabel.VerticalTextAlignment = TextAlignment.Start;
                adGrid.Children.Add(photoCountLabel);

                // Cell positions within adGrid: the photo count is in the 30-by-20 top-right cell,
                // the locked image is in the bottom-right cell, and the badge is in the
                // bottom-left cell.
                Image lockedImage = new Image();
                lockedImage.SetValue(Grid.RowProperty, 2);
                lockedImage.SetValue(Grid.ColumnProperty, 1);
                lockedImage.Margin = new Thickness(0d, 0d, 0d, 0d);
                lockedImage.HorizontalOptions = LayoutOptions.End;
                lockedImage.InputTransparent = true;
                lockedImage.SetBinding(Image.SourceProperty, new Binding("ImageLocked"));
                lockedImage.VerticalOptions = LayoutOptions.End;
                adGrid.Children.Add(lockedImage);

                Image badgeImage = new Image();
                badgeImage.SetValue(Grid.RowProperty, 2);
                badgeImage.SetValue(Grid.ColumnProperty, 0);
                badgeImage.Margin = new Thickness(0d, 0d, 0d, 0d);
                badgeImage.HorizontalOptions = LayoutOptions.Start;
                badgeImage.InputTransparent = true;
                badgeImage.SetBinding(Image.SourceProperty, new Binding("M4MBadge"));
                badgeImage.VerticalOptions = LayoutOptions.End;
                adGrid.Children.Add(badgeImage);

                adFrame.Content = adGrid;
                messageGrid.Children.Add(adFrame);

                // textGrid's rows split 1:3:1 with zero spacing. Inside the 100-unit row this
                // gives 20, 60 and 20 units for the headline, description and unlock text.
                Grid textGrid = new Grid();
                textGrid.SetValue(Grid.RowProperty, 0);
                textGrid.SetValue(Grid.ColumnProperty, 2);
                textGrid.ColumnSpacing = 0d;
                textGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));
                textGrid.RowSpacing = 0d;
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Label headlineLabel = new Label();
                headlineLabel.SetValue(Grid.RowProperty, 0);
                headlineLabel.SetValue(Grid.ColumnProperty, 0);
                headlineLabel.FontFamily = "SF-UI-Text-Regular";
                headlineLabel.FontSize = 14d;
                headlineLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                headlineLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HeadlineVisible"));
                headlineLabel.SetBinding(Label.TextProperty, new Binding("Headline"));
                headlineLabel.SetBinding(Label.TextColorProperty, new Binding("HeadlineTextColor"));
                headlineLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                textGrid.Children.Add(headlineLabel);

                Label descriptionLabel = new Label();
                descriptionLabel.SetValue(Grid.RowProperty, 1);
                descriptionLabel.SetValue(Grid.ColumnProperty, 0);
                descriptionLabel.FontFamily = "SF-UI-Text-Regular";
                descriptionLabel.FontSize = 14d;
                descriptionLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
                // MaxLines comes from the item, and TailTruncation cuts off text beyond that limit
                // at the end. TextType Html makes the label parse Description as HTML markup
                // instead of showing the tags literally.
                descriptionLabel.SetBinding(Label.MaxLinesProperty, new Binding("MaxLines"));
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                descriptionLabel.TextColor = Color.White;
                descriptionLabel.TextType = TextType.Html;
                descriptionLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                descriptionLabel.VerticalTextAlignment = TextAlignment.Start;
                textGrid.Children.Add(descriptionLabel);

                Label picUnlockLabel = new Label();
                picUnlockLabel.SetValue(Grid.RowProperty, 2);
                picUnlockLabel.SetValue(Grid.ColumnProperty, 0);
                picUnlockLabel.FontFamily = "SF-UI-Text-Regular";
                picUnlockLabel.FontSize = 14d;
                picUnlockLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                picUnlockLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));
                // The unlock text uses the same item-driven MaxLines and tail truncation as the
                // description, but it is plain text aligned to the bottom of its 20-unit row.
                picUnlockLabel.LineBreakMode = LineBreakMode.TailTruncation;
                picUnlockLabel.SetBinding(Label.MaxLinesProperty, new Binding("MaxLines"));
                picUnlockLabel.SetBinding(Label.TextProperty, new Binding("DescriptionPicUnlock"));
                picUnlockLabel.TextColor = Color.White;
                picUnlockLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                picUnlockLabel.VerticalTextAlignment = TextAlignment.End;
                textGrid.Children.Add(picUnlockLabel);

                messageGrid.Children.Add(textGrid);

                // statusGrid's rows are weighted 1.7, 1, 1 and 1. RowSpacing is left at Grid's
                // default, so the gaps between rows are taken out of the 100 units first. The
                // remaining height then splits 1.7/4.7, about 36 percent, for the host-travel
                // image and about 21 percent for each of the other three rows.
                Grid statusGrid = new Grid();
                statusGrid.SetValue(Grid.RowProperty, 0);
                statusGrid.SetValue(Grid.ColumnProperty, 3);
                statusGrid.Margin = new Thickness(0d, 0d, 0d, 0d);
                statusGrid.Padding = new Thickness(0d);
                statusGrid.HorizontalOptions = LayoutOptions.Fill;
                statusGrid.VerticalOptions = LayoutOptions.Fill;
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.7, GridUnitType.Star) });
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                FFImageLoading.Forms.CachedImage hostTravelImage = new FFImageLoading.Forms.CachedImage();
                hostTravelImage.SetValue(Grid.RowProperty, 0);
                hostTravelImage.SetValue(Grid.ColumnProperty, 0);
                hostTravelImage.Aspect = Aspect.AspectFit;
                hostTravelImage.SetBinding(Element.ClassIdProperty, new Binding("MessageID"));
                hostTravelImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));
                hostTravelImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("HostTravelImage"));
                hostTravelImage.VerticalOptions = LayoutOptions.Start;
                TapGestureRecognizer hostTravelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                hostTravelTap.Tapped += root.TravelHostImage_Tapped;
                // The tap's CommandParameter is bound to the item's Status, so the handler
                // receives that value as the Parameter of the tapped event arguments, with the
                // image itself as the sender.
                hostTravelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("Status"));
                hostTravelImage.GestureRecognizers.Add(hostTravelTap);
                statusGrid.Children.Add(hostTravelImage);

                Image locationImage = new Image();
                locationImage.SetValue(Grid.RowProperty, 1);
                locationImage.SetValue(Grid.ColumnProperty, 0);
                locationImage.Aspect = Aspect.AspectFit;
                locationImage.HorizontalOptions = LayoutOptions.Center;
                // The location and unlock-request icons each have their own visibility flag rather
                // than ShowUI, so each can be hidden on its own while the rest of the row stays
                // visible.
                locationImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("LocationMessageIsVisible"));
                locationImage.SetBinding(Image.SourceProperty, new Binding("LocationPicSource"));
                locationImage.VerticalOptions = LayoutOptions.End;
                statusGrid.Children.Add(locationImage);

                Image picUnlockImage = new Image();
                picUnlockImage.SetValue(Grid.RowProperty, 2);
                picUnlockImage.SetValue(Grid.ColumnProperty, 0);
                picUnlockImage.HorizontalOptions = LayoutOptions.Center;
                picUnlockImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("PicUnlockReqVis"));
                picUnlockImage.SetBinding(Image.SourceProperty, new Binding("PicUnlockRequestSource"));
                picUnlockImage.VerticalOptions = LayoutOptions.End;
                statusGrid.Children.Add(picUnlockImage);

                Image readMailImage = new Image();
                readMailImage.SetValue(Grid.RowProperty, 3);
                readMailImage.SetValue(Grid.ColumnProperty, 0);
                readMailImage.Aspect = Aspect.AspectFit;
                readMailImage.HorizontalOptions = LayoutOptions.Center;
                readMailImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));
                readMailImage.SetBinding(Image.SourceProperty, new Binding("ReadMailImage"));
                readMailImage.VerticalOptions = LayoutOptions.End;
                statusGrid.Children.Add(readMailImage);

                messageGrid.Children.Add(statusGrid);
                rootGrid.Children.Add(messageGrid);

                BoxView separator = new BoxView();
                // The separator fills rootGrid's one-unit row 1 across the cell's full width.
                separator.SetValue(Grid.RowProperty, 1);
                separator.SetValue(Grid.ColumnProperty, 0);
                separator.BackgroundColor = Color.Gray;
                separator.HeightRequest = 1d;
                separator.HorizontalOptions = LayoutOptions.Fill;
                separator.Color = Color.Gray;
                rootGrid.Children.Add(separator);

                // The root grid becomes the cell's view. The BindingContext the list sets on the
                // cell flows down to every binding above, except the InboxLabel condition, which
                // has its own explicit source.
                cell.View = rootGrid;

                return cell;
            }
        }
    }
}
