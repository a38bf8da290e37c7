/*
 * Builds, entirely in code, the data template for each row of a message list on this page. Each
 * row is a grid holding an optional reply image, a framed profile picture with a badge on top, a
 * headline and an HTML description, a fixed checkmark image and a one-unit gray separator. Almost
 * everything shown is bound by property name to the row's item: ShowUI, ShowReplyImage,
 * ReplyImage, AdImage, MessageID, M4MBadge, Headline and Description. Taps on the profile picture
 * go to MsgListView_UserAd_Clicked on this page, which can read the message's id from the tapped
 * view's ClassId.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Point = System.Drawing.Point;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        /// <summary>
        /// The returned template calls its lambda once per cell the list creates, so each cell gets
        /// its own views, definitions and tap recognizer; only the handler method is shared across
        /// cells.
        /// </summary>
        public DataTemplate LoadDataTemplate ()
        {
            return new DataTemplate (() => {
                // Each definition is added to exactly one grid: rows 1–2 and column 1 go to
                // cellGrid, row 3 and columns 2–4 to bodyGrid, rows 4–6 and columns 5–6 to
                // profileGrid, and rows 7–9 and columns 7–8 to textGrid.
                var rowDefinition1 = new RowDefinition();
                var rowDefinition2 = new RowDefinition();
                var columnDefinition1 = new ColumnDefinition();
                var rowDefinition3 = new RowDefinition();
                var columnDefinition2 = new ColumnDefinition();
                var columnDefinition3 = new ColumnDefinition();
                var columnDefinition4 = new ColumnDefinition();
                var rowDefinition4 = new RowDefinition();
                var rowDefinition5 = new RowDefinition();
                var rowDefinition6 = new RowDefinition();
                var columnDefinition5 = new ColumnDefinition();
                var columnDefinition6 = new ColumnDefinition();
                var rowDefinition7 = new RowDefinition();
                var rowDefinition8 = new RowDefinition();
                var rowDefinition9 = new RowDefinition();
                var columnDefinition7 = new ColumnDefinition();
                var columnDefinition8 = new ColumnDefinition();
                var cellGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                // GridLengthTypeConverter parses "Auto" as an auto length, a bare number such as
                // "1" as an absolute length and "*" as a star length. The outer grid thus has an
                // auto-sized content row over a 1-unit separator row.
                rowDefinition1.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
                cellGrid.RowDefinitions.Add(rowDefinition1);
                rowDefinition2.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1");
                cellGrid.RowDefinitions.Add(rowDefinition2);
                columnDefinition1.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                cellGrid.ColumnDefinitions.Add(columnDefinition1);
                // The body is one row of absolute height 100, with columns of 0, 100 and star
                // width for the reply image, the profile frame and the text.
                Grid bodyGrid = new Grid();
                bodyGrid.SetValue(Grid.RowProperty, 0);
                bodyGrid.SetValue(Grid.ColumnProperty, 0);
                bodyGrid.Padding = new Thickness(0, 5, 0, 5);
                // Hiding the body through ShowUI leaves the separator visible, because the
                // separator sits in cellGrid's row 1, outside bodyGrid.
                bodyGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));
                rowDefinition3.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("100");
                bodyGrid.RowDefinitions.Add(rowDefinition3);
                columnDefinition2.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("0");
                bodyGrid.ColumnDefinitions.Add(columnDefinition2);
                columnDefinition3.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("100");
                bodyGrid.ColumnDefinitions.Add(columnDefinition3);
                columnDefinition4.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                bodyGrid.ColumnDefinitions.Add(columnDefinition4);
                // The "black" placeholder is parsed by the FFImageLoading converter and shows
                // while the image loads. DownsampleToViewSize decodes the image at the view's size
                // rather than at full resolution.
                var replyImage = new CachedImage {
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("black"),
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 30,
                    Margin = new Thickness(15, 10, 0, 0),
                    DownsampleToViewSize = true,
                    HorizontalOptions = LayoutOptions.Fill
                };
                replyImage.SetValue(Grid.RowProperty, 0);
                replyImage.SetValue(Grid.ColumnProperty, 0);
                replyImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowReplyImage"));
                replyImage.SetBinding(CachedImage.SourceProperty, new Binding("ReplyImage"));
                bodyGrid.Children.Add(replyImage);
                // The transparent frame only adds 2 units of padding around the profile grid
                // inside the 100-wide column.
                var ProfileContentView = new Frame() { 
                    BackgroundColor = Color.Transparent,
                    BorderColor = Color.Transparent,
                    IsVisible = true, 
                    Padding = new Thickness(2)
                };
                ProfileContentView.SetValue(Grid.RowProperty, 0);
                ProfileContentView.SetValue(Grid.ColumnProperty, 1);

                // The profile grid has rows of 20, star and 30, and columns of star and 30. The
                // picture spans all of them as a background, and the badge is placed in the
                // bottom-left cell.
                var profileGrid = new Grid();
                profileGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowUI"));
                rowDefinition4.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("20");
                profileGrid.RowDefinitions.Add(rowDefinition4);
                rowDefinition5.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                profileGrid.RowDefinitions.Add(rowDefinition5);
                rowDefinition6.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30");
                profileGrid.RowDefinitions.Add(rowDefinition6);
                columnDefinition5.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                profileGrid.ColumnDefinitions.Add(columnDefinition5);
                columnDefinition6.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30");
                profileGrid.ColumnDefinitions.Add(columnDefinition6);
                // Caching is switched off and CacheValidity is zero, so the picture is not taken
                // from the UriImageSource cache. The Uri is bound to AdImage after construction by
                // casting Source back to UriImageSource, which works only while Source is still
                // the object set here.
                var ProfileImage = new CachedImage {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.Transparent,
                    LoadingPlaceholder = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("black"),
                    DownsampleToViewSize = true,
                    Source = new UriImageSource {
                        CacheValidity = new TimeSpan(0),
                        CachingEnabled = false,
                    }
                };
                ProfileImage.SetValue(Grid.RowProperty, 0);
                ProfileImage.SetValue(Grid.RowSpanProperty, 3);
                ProfileImage.SetValue(Grid.ColumnProperty, 0);
                ProfileImage.SetValue(Grid.ColumnSpanProperty, 2);
                ((UriImageSource)ProfileImage.Source).SetBinding(UriImageSource.UriProperty, new Binding("AdImage"));
                // The ClassId carries the message id. The Tapped event's sender is this image, so
                // the handler can read which message was tapped.
                ProfileImage.SetBinding(Grid.ClassIdProperty, new Binding("MessageID"));
                // A new recognizer and subscription are made for each cell, and each one fires on
                // a single tap.
                var profileImageTap = new TapGestureRecognizer();
                profileImageTap.NumberOfTapsRequired = 1;
                profileImageTap.Tapped += MsgListView_UserAd_Clicked;
                ProfileImage.GestureRecognizers.Add(profileImageTap);
                

                profileGrid.Children.Add(ProfileImage);
                // The badge is added after the picture, so it draws above it. InputTransparent
                // lets taps on the badge fall through to the picture's recognizer.
                Xamarin.Forms.Image badgeImage = new Xamarin.Forms.Image {
                    InputTransparent = true,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 0)
                };
                badgeImage.SetValue(Grid.RowProperty, 2);
                badgeImage.SetValue(Grid.ColumnProperty, 0);
                badgeImage.SetBinding(Xamarin.Forms.Image.SourceProperty, new Binding("M4MBadge"));
                profileGrid.Children.Add(badgeImage);
                ProfileContentView.Content = profileGrid;
                
                bodyGrid.Children.Add(ProfileContentView);
                

                // The text column splits its height 1:3:1 across rows of star, 3-star and star.
                // With the 100-unit body row and no row spacing, that gives 20, 60 and 20. A
                // 50-wide column on the right is reserved for the checkmark.
                Grid textGrid = new Grid { ColumnSpacing = 0, 
                    IsVisible = true, RowSpacing = 0,
                };
                textGrid.SetValue(Grid.RowProperty, 0);
                textGrid.SetValue(Grid.ColumnProperty, 2);
                rowDefinition7.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                textGrid.RowDefinitions.Add(rowDefinition7);
                rowDefinition8.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("3*");
                textGrid.RowDefinitions.Add(rowDefinition8);
                rowDefinition9.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                textGrid.RowDefinitions.Add(rowDefinition9);
                columnDefinition7.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*");
                textGrid.ColumnDefinitions.Add(columnDefinition7);
                columnDefinition8.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("50");
                textGrid.ColumnDefinitions.Add(columnDefinition8);
                // The headline takes the top star row and is bound to Headline.
                var Headline = new Label { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, FontSize = 14, TextColor = Color.White, FontFamily = "SF-UI-Text-Regular", IsVisible = true };
                Headline.SetValue(Grid.RowProperty, 0);
                Headline.SetValue(Grid.ColumnProperty, 0);
                Headline.SetBinding(Label.TextProperty, new Binding("Headline"));
                textGrid.Children.Add(Headline);
                // Description text is rendered as HTML, capped at three lines and cut with an
                // ellipsis at the end. It is top-aligned in the 3-star middle row.
                var Description = new Label { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.TailTruncation, TextColor = Color.White, TextType = TextType.Html, MaxLines = 3, FontSize = 14, FontFamily = "SF-UI-Text-Regular", VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start") };
                Description.SetValue(Grid.RowProperty, 1);
                Description.SetValue(Grid.ColumnProperty, 0);
                Description.SetBinding(Label.TextProperty, new Binding("Description"));
                textGrid.Children.Add(Description);
                // The image source is a fixed resource name and is not bound, so every row shows
                // the same image. No gesture recognizer is attached to it here.
                Xamarin.Forms.Image showTrashImage = new Xamarin.Forms.Image {
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(5, 0, 5, 0),
                    Source = (ImageSource)new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("trash_checkmark_off"),
                    IsVisible = true
                };
                // Spanning all three rows, the image is centred on the full height of the text
                // area rather than on a single line.
                showTrashImage.SetValue(Grid.RowProperty, 0);
                showTrashImage.SetValue(Grid.RowSpanProperty, 3);
                showTrashImage.SetValue(Grid.ColumnProperty, 1);
                textGrid.Children.Add(showTrashImage);

                bodyGrid.Children.Add(textGrid);
                
                cellGrid.Children.Add(bodyGrid);
                // Color and BackgroundColor are both gray, and HeightRequest of 1 matches the
                // 1-unit row it fills.
                var separatorBoxView = new BoxView {
                    Color = Color.Gray,
                    HeightRequest = 1,
                    BackgroundColor = Color.Gray,
                    HorizontalOptions = LayoutOptions.Fill
                };
                separatorBoxView.SetValue(Grid.RowProperty, 1);
                separatorBoxView.SetValue(Grid.ColumnProperty, 0);
                cellGrid.Children.Add(separatorBoxView);

                // Bindings resolve against the BindingContext that the list view sets on the
                // ViewCell, so any item given to this template needs the bound property names
                // listed above.
                return new ViewCell { View = cellGrid };
            });
        }
    }
}
