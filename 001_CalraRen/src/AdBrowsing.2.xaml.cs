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
        List<PeopleModelCustom> arrItems = null;
        List<ImageModelGallery> arrPhotoGallery = null;
        List<IdDescModel> arrageSelection = null;
        List<IdDescModel> arrHeightSelection = null;
        List<IdDescModel> arrSmokeSelection = null;
        List<IdDescModel> arrDrinkSelection = null;
        List<IdDescModel> arrPeopleType = null;
        List<CountryID> arrCountry = null;
        MemberLoginCustom memberInfo;
        AdBrowsingCustom TravelMatchObject;

        string eTag = null;
        public string AdID { get; set; }
        bool isScrolling;

        public AdBrowsing()
        {
            InitializeComponent();

            this.Title = "";

            arrItems = new List<PeopleModelCustom>();
            lstView.ItemsSource = arrItems;
            memberInfo = Settings.MemberInfo;
            
            arrageSelection = NewMember.getAgeSelection();
            arrHeightSelection = NewMember.getHeightSelection();
            arrDrinkSelection = NewMember.getDrinkSelection();
            arrPeopleType = NewMember.getPeopleTypeSelection();
            arrCountry = CountryID.getCountryList(); 
            arrSmokeSelection = NewMember.getSmokeSelection();

            lblLoadMore.IsVisible = false;
            if (arrItems.Count > 0)
            {
                loadDataToList();
            }
            else
            {
                loadData();
            }

            // The cell size is half of Zenmerex.Width.
            lstView.ItemSize = Zenmerex.Width / 2;
            lstView.ItemSize = Zenmerex.Width / 2;
            lstView.ItemSpacing = new Thickness(5);

            // This loads the next batch when the appearing item's one-based position equals the
            // number of records still held in arrItems. With no eTag, the batch comes from the
            // local buffer. With an eTag, it comes from the server.
            lstView.ItemAppearing += (sender, e) =>
            {
                // ItemIndex is zero-based, so 1 is added before comparing it with a count. For
                // example, index 23 becomes 24.
                var itemIndex = (e.ItemIndex + 1); 

                if (arrItems.Count == itemIndex)
                if (lstView.LoadMoreOption != LoadMoreOption.None)
                {
                    // An empty eTag means the server sent no continuation token, so only the local
                    // buffer is paged.
                    if (string.IsNullOrEmpty(eTag))
                        loadDataToList(true);
                    else
                        loadData();
                }
            };


        }

        /// <summary>
        /// This builds a 100-unit row with the photo on the left, the text in the middle and a
        /// 30-unit host icon on the right. A 1-unit row underneath holds the separator.
        /// </summary>
        private DataTemplate CreateAdItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid { Padding = new Thickness(0, 1, 0, 5) };
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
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
                photoFrame.SetBinding(Frame.BorderColorProperty, "HeadlineTextColor");

                var photoGrid = new Grid();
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
                adImageSource.SetBinding(UriImageSource.UriProperty, "AdImage");
                adImage.Source = adImageSource;
                var adImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                adImageTap.Tapped += MsgListView_UserAd_Clicked;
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
                onlineFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsOnline", converter: (IValueConverter)colorConvert));
                // IsOnline is compared as the string "0". An offline dot keeps its converted
                // colour but is drawn at 25% opacity.
                var offlineTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsOnline"),
                    Value = "0"
                };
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
                hostImage.SetBinding(Element.ClassIdProperty, "MessageID");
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
                Grid.SetColumnSpan(separator, 3);
                itemGrid.Children.Add(separator);

                return new ViewCell { View = itemGrid };
            });
        }

        /// <summary>
        /// Once this flag is set, taps in lstView_ItemTapped are ignored.
        /// </summary>
        private void lstView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            isScrolling = true;
        }

        /// <summary>
        /// This shows the next page from the records held in arrItems. With isForceLoad, every
        /// buffered record is shown at once. Otherwise, the page is 100 records on screens taller
        /// than 700 and 24 on smaller ones.
        /// </summary>
        private void loadDataToList(bool isLoadMore = false, bool isForceLoad = false)
        {
            // Without internet, automatic load-more is switched off so scrolling to the end does
            // not keep retrying.
            NetworkAccess networkStatus = Connectivity.NetworkAccess;
            if (networkStatus != NetworkAccess.Internet)
            {
                lstView.LoadMoreOption = LoadMoreOption.None;
                IndicatorView.IsVisible = false;
                Technical.DisplayAlertError(Resource.NoInternetConnectionText);
                return;
            }

            IndicatorView.IsVisible = true;

            // A fresh list starts at the top. This indexes arrItems[0], so at least one record
            // must be buffered when isLoadMore is false.
            if (!isLoadMore)
                lstView.ScrollTo(arrItems[0], Syncfusion.ListView.XForms.ScrollToPosition.Start, true);

            int count;
            if (isForceLoad)
                count = arrItems.Count;
            else
                count = (Zenmerex.Height > 700) ? 100 : 24;

            // Take returns at most count items. With 10 buffered and count 24, 10 are shown.
            var arrData = arrItems.Take(count);

            if (arrData.Count() > 0)
            {
                // ItemsSource is replaced rather than appended to, so the list shows only this
                // page.
                lstView.ItemsSource = arrData;
                lstView.LoadMoreOption = LoadMoreOption.Auto;

                if (arrData.Count() > 0)
                    arrItems.RemoveRange(0, arrData.Count());
                IndicatorView.IsVisible = false;
                lblLoadMore.IsVisible = false;
            }
            else
            {
                // An empty buffer falls back to the server only when a continuation eTag exists.
                // Otherwise loading stops.
                if (!string.IsNullOrEmpty(eTag))
                    loadData();
                else
                {
                    IndicatorView.IsVisible = false;
                }
                    
            }
        }

        /// <summary>
        /// This fetches the next batch from the server for AdID, passing the eTag from the previous
        /// response so the server can continue from there.
        /// </summary>
        private async void loadData()
        {
            NetworkAccess networkStatus = Connectivity.NetworkAccess;
            if (networkStatus != NetworkAccess.Internet)
            {
                lstView.LoadMoreOption = LoadMoreOption.None;
                IndicatorView.IsVisible = false;
                Technical.DisplayAlertError(Resource.NoInternetConnectionText);
                return;
            }
            IndicatorView.IsVisible = true;

            AdClass adClass = new AdClass();
            AdsModel result = await adClass.adBrowsingAPI(AdID,eTag);

            if (result != null)
            {
                string newData = result.membersXML;
                // membersXML arrives HTML-encoded and must be decoded before the XmlSerializer can
                // parse it.
                string newdata1 = HttpUtility.HtmlDecode(newData);
                // The new eTag is stored before parsing, so the next request continues even if
                // this batch turns out empty.
                eTag = result.eTag;
                // converting serialized string into Xml object                
                PeopleModelCustom.TravelMemberList arrRecords = null;

                XmlSerializer serializer = new XmlSerializer(typeof(PeopleModelCustom.TravelMemberList));
                using (TextReader reader = new StringReader(newdata1))
                {
                    arrRecords = (PeopleModelCustom.TravelMemberList)serializer.Deserialize(reader);
                }
                // This replaces the whole local buffer with the new batch. Records left over from
                // the previous batch are dropped.
                arrItems = (List<PeopleModelCustom>)arrRecords.TravelMemberDetails;
                List<PeopleModelCustom> arrRelevantProfile = null;
                if (arrItems != null && arrItems.Count > 0)
                {

                    // The most recently logged-in members are shown first.
                    arrRelevantProfile = arrItems.OrderByDescending(x => x.LastLoginDate).ToList();

                    if (App.isOnNotificationProceed)
                    {
                        App.isOnNotificationProceed = false;
                    }

                    // This cast assumes ItemsSource is a List<PeopleModelCustom>. Automatic
                    // load-more is turned on only when the list was empty before this batch.
                    bool isFirstLoad = ((this.lstView.ItemsSource == null) || ((List<PeopleModelCustom>)this.lstView.ItemsSource).Count == 0);
                    lstView.ItemsSource = arrRelevantProfile;

                    if (isFirstLoad)
                        lstView.LoadMoreOption = LoadMoreOption.Auto;

                    // The sorted list holds every record in the batch, so this empties arrItems.
                    // For example, a batch of 40 removes all 40.
                    if (arrRelevantProfile != null && arrRelevantProfile.Count > 0)
                        arrItems.RemoveRange(0, arrRelevantProfile.Count);

                    arrRelevantProfile = null;
                    arrRecords = null;
                    serializer = null;
                    IndicatorView.IsVisible = false;
                    lblLoadMore.IsVisible = false;
                }
                else
                {
                    IndicatorView.IsVisible = false;
                    lblLoadMore.IsVisible = false;

                    // When the batch is empty, any records still buffered are paged from arrItems
                    // instead.
                    if (arrItems.Count > 0)
                        loadDataToList();
                }
            }
            else
            {
                IndicatorView.IsVisible = false;
                lblLoadMore.IsVisible = false;
            }
        }
        
        private void lstView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Taps are ignored while isScrolling is set, so a scroll gesture does not open a
            // profile.
            if (isScrolling)
            {
                return;
            }
            PeopleModelCustom peopleObj = (PeopleModelCustom)e.DataItem;

            // Tapping a cell opens the profile without the third argument that the photo tap
            // passes.
            ZenmerexProfileTravel.Navigate(peopleObj.MemberID, this.Navigation);
        }

        void Btn_Clicked(System.Object sender, System.EventArgs e)
        {
            ToolbarItem tbtn = (ToolbarItem)sender;

            var temp = tbtn.ClassId;
        }

        void clsSearchDetails_CloseButtonTapped(System.Object sender, System.EventArgs e)
        {
        }

        private void btnMyAds_Clicked(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new AdIndex());
        }

        private void MsgListView_UserAd_Clicked(System.Object sender, System.EventArgs e)
        {
            // The sender is the tapped view. Its BindingContext is the row's PeopleModelCustom,
            // which the template sets through the ViewCell.
            PeopleModelCustom peopleObj = (PeopleModelCustom)((View)sender).BindingContext;
            ZenmerexProfileTravel.Navigate(peopleObj.MemberID, this.Navigation, true);
        }

        private void TravelHostImage_Tapped(System.Object sender, System.EventArgs e)
        {
            PeopleModelCustom peopleObj = (PeopleModelCustom)((View)sender).BindingContext;
            ZenmerexProfileTravel.Navigate(peopleObj.MemberID, this.Navigation);
        }

        /// <summary>
        /// Switching the option to None and back to Auto resets the list's load-more state. The
        /// forced load then shows every buffered record in one page.
        /// </summary>
        private void btnLoadMore_Clicked(System.Object sender, System.EventArgs e)
        {
            lblLoadMore.IsVisible = true;
            lstView.LoadMoreOption = LoadMoreOption.None;
            lstView.LoadMoreOption = LoadMoreOption.Auto;
            loadDataToList(true, true);
        }
    }
}
