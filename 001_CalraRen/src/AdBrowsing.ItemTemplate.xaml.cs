/*
 * Builds the row template for the ad list and routes taps on a row to that ad's details page. Each
 * row is a ViewCell around a grid whose views bind by name to the row's item, which the tap
 * handler reads as a Person. The photo cell stacks the ad photo with a photo count, an online dot,
 * a lock icon and a badge, and a host icon sits at the far right. A tap on the photo or on the
 * host icon goes through AdImage_Tapped. That method stores the item's AdID in Settings before it
 * pushes AdBrowsing_AdDetails.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.Helper;
using CalraRen.Renderers;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdBrowsing : ContentPage
    {
        /// <summary>
        /// This builds a 100-unit row with the photo on the left, the text in the middle and a
        /// 30-unit host icon on the right. A 1-unit row underneath holds the separator.
        /// </summary>
        private DataTemplate CreateAdItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // views and its own tap recognizers, all wired to this page's handlers.
            return new DataTemplate(() =>
            {
                // The row is 106 units tall: 1 unit of top padding, the 100-unit content row, the
                // 1-unit separator row and 5 units of bottom padding.
                var itemGrid = new Grid { Padding = new Thickness(0, 1, 0, 5) };
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                // The star column takes whatever width the fixed 100-unit photo column and 30-unit
                // icon column leave over.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                var photoFrame = new Frame
                {
                    Padding = new Thickness(2),
                    BackgroundColor = Color.Transparent
                };
                // The frame border uses the headline colour, so the photo outline matches the
                // headline text.
                Grid.SetRow(photoFrame, 0);
                Grid.SetColumn(photoFrame, 0);
                // Like every binding in this template, the path resolves against the
                // BindingContext that the cell passes down to the row's item.
                photoFrame.SetBinding(Frame.BorderColorProperty, "HeadlineTextColor");

                var photoGrid = new Grid();
                // These rows and columns give the overlays fixed corners: the count sits top right
                // (30 by 20), the online dot top left, the badge bottom left and the lock bottom
                // right (30 by 30).
                photoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                photoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                photoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                photoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                photoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

                // The photo spans all three rows and both columns of photoGrid. The count, online
                // dot, lock and badge sit on top of it.
                var adImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    BackgroundColor = Color.Transparent,
                    DownsampleToViewSize = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LoadingPlaceholder = "black",
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(adImage, 0);
                Grid.SetRowSpan(adImage, 3);
                Grid.SetColumn(adImage, 0);
                Grid.SetColumnSpan(adImage, 2);
                // ClassId carries MessageID so the tapped view identifies its ad.
                adImage.SetBinding(Element.ClassIdProperty, "MessageID");
                // Caching is off and the validity is zero, so the ad photo is fetched again each
                // time rather than served from cache.
                var adImageSource = new UriImageSource
                {
                    CacheValidity = TimeSpan.Zero,
                    CachingEnabled = false
                };
                // The source's Uri follows the AdImage property, so the photo changes when the
                // cell is bound to another item.
                adImageSource.SetBinding(UriImageSource.UriProperty, "AdImage");
                adImage.Source = adImageSource;
                var adImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // A single tap opens the ad; TravelHostImage_Tapped sends the host icon to the
                // same handler.
                adImageTap.Tapped += AdImage_Tapped;
                adImage.GestureRecognizers.Add(adImageTap);
                photoGrid.Children.Add(adImage);

                // The overlays are InputTransparent so that taps on them reach adImage underneath.
                var lblPhotoCount = new Label
                {
                    FontFamily = "SF-UI-Text-Regular",
                    FontSize = 18,
                    HorizontalTextAlignment = TextAlignment.End,
                    InputTransparent = true,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(lblPhotoCount, 0);
                Grid.SetColumn(lblPhotoCount, 1);
                // The count is bound straight into the label text, so whatever PhotoCount holds is
                // shown as it is.
                lblPhotoCount.SetBinding(Label.TextProperty, "PhotoCount");
                photoGrid.Children.Add(lblPhotoCount);

                var lockedImage = new CachedImage
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.End,
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(lockedImage, 2);
                Grid.SetColumn(lockedImage, 1);
                // The lock icon's source comes straight from ImageLocked, so the item decides
                // which picture, if any, is shown.
                lockedImage.SetBinding(CachedImage.SourceProperty, "ImageLocked");
                photoGrid.Children.Add(lockedImage);

                var onlineFrame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 10,
                    WidthRequest = 10,
                    CornerRadius = 5
                };
                Grid.SetRow(onlineFrame, 0);
                Grid.SetColumn(onlineFrame, 0);
                object colorConvert;
                // The converter is looked up in the page resources first, then in the application
                // resources. If neither has it, the cast yields null and the binding runs without
                // a converter.
                if (!Resources.TryGetValue("colorConvert", out colorConvert))
                    Application.Current.Resources.TryGetValue("colorConvert", out colorConvert);
                // If the key holds something that is not an IValueConverter, this cast throws
                // rather than yielding null.
                onlineFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsOnline", converter: (IValueConverter)colorConvert));
                // IsOnline is compared as the string "0". An offline dot keeps its converted
                // colour but is drawn at 25% opacity.
                var offlineTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsOnline"),
                    Value = "0"
                };
                // The setter applies only while the trigger's value matches; once IsOnline
                // changes, the opacity goes back to its normal value.
                offlineTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.25 });
                onlineFrame.Triggers.Add(offlineTrigger);
                photoGrid.Children.Add(onlineFrame);

                var badgeImage = new CachedImage
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(badgeImage, 2);
                Grid.SetColumn(badgeImage, 0);
                badgeImage.SetBinding(CachedImage.SourceProperty, "M4MBadge");
                photoGrid.Children.Add(badgeImage);

                // The overlays share photoGrid with the photo, and that grid becomes the frame's
                // single child.
                photoFrame.Content = photoGrid;
                itemGrid.Children.Add(photoFrame);

                var textGrid = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };
                Grid.SetRow(textGrid, 0);
                Grid.SetColumn(textGrid, 1);
                // The description row gets 1.5 times the height of the headline row, which leaves
                // room for its three lines.
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // With RowSpacing 0 and the 100-unit content row, the star shares are 1 and 1.5
                // out of 2.5. That gives the headline 40 units and the description 60.
                textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
                textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var lblHeadline = new Label
                {
                    FontFamily = "SF-UI-Text-Regular",
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetRow(lblHeadline, 0);
                Grid.SetColumn(lblHeadline, 0);
                lblHeadline.SetBinding(Label.TextProperty, "Headline");
                lblHeadline.SetBinding(Label.TextColorProperty, "HeadlineTextColor");
                textGrid.Children.Add(lblHeadline);

                var lblDescription = new Label
                {
                    FontFamily = "SF-UI-Text-Regular",
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.White,
                    MaxLines = 3,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(lblDescription, 1);
                Grid.SetColumn(lblDescription, 0);
                lblDescription.SetBinding(Label.TextProperty, "Description");
                textGrid.Children.Add(lblDescription);

                itemGrid.Children.Add(textGrid);

                var hostImage = new CachedImage
                {
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(hostImage, 0);
                Grid.SetColumn(hostImage, 2);
                // The host icon carries MessageID too, so either tappable view identifies the same
                // ad.
                hostImage.SetBinding(Element.ClassIdProperty, "MessageID");
                // The icon's source comes from HostTravelImage on the item.
                hostImage.SetBinding(CachedImage.SourceProperty, "HostTravelImage");
                var hostImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                hostImageTap.Tapped += TravelHostImage_Tapped;
                hostImage.GestureRecognizers.Add(hostImageTap);
                itemGrid.Children.Add(hostImage);

                var separator = new BoxView
                {
                    BackgroundColor = Color.Gray,
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.Fill,
                    Color = Color.Gray
                };
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 0);
                // The separator spans all three columns, so it runs the full width of the row
                // under the photo, text and icon.
                Grid.SetColumnSpan(separator, 3);
                itemGrid.Children.Add(separator);

                // Wrapping the grid in a ViewCell is what lets the list set the item as
                // BindingContext for the grid and all of its children.
                return new ViewCell { View = itemGrid };
            });
        }

        private async void AdImage_Tapped(System.Object sender, System.EventArgs e)
        {
            // The sender is the tapped view. Its BindingContext is the row's Person, which the
            // template sets through the ViewCell.
            Person person = (Person)((Xamarin.Forms.View)sender).BindingContext;
            // Both settings get the same AdID before the push, so they already hold it when
            // AdBrowsing_AdDetails is constructed.
            Settings.UserRequestedAdID = person.AdID;
            Settings.UserRequestedAdIDHolder = person.AdID;
            // The five flags are passed as they stand to the details page constructor.
            await Navigation.PushAsync(new AdBrowsing_AdDetails(false, false, false, true, false));
        }

        private void TravelHostImage_Tapped(System.Object sender, System.EventArgs e)
        {
            // The sender is the host icon, whose BindingContext is the same row item, so the same
            // ad opens. The call is not awaited.
            AdImage_Tapped(sender, e);
        }
    }
}
