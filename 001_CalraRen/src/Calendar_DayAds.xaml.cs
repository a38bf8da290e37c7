/*
 * Shows the ads for one calendar day as a list, and lets the user open an ad's location on a map
 * preview. The constructor takes the ad identifiers and the chosen date and fills the date labels.
 * Each OnAppearing or pull-to-refresh then runs LoadAdsAsync, which fetches the ads one at a time
 * through GetAdDetailsAsync, collects a Person row for each into people, and binds that list to
 * AdListView. Tapping an ad image either offers to edit an expired ad or calls ShowMap, which gets
 * the location from GetAdLocationAsync and fades in the map overlay. CurOverlay records which
 * overlay is open so the back handlers close one layer at a time, and isClicked blocks further
 * taps while a fetch runs. Every server call goes through ServerGetAsync, which POSTs a JSON body
 * to a URL built by MakeRequest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalraRen.Helper;
using Xamarin.Forms.Maps;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using CalraRen.DependencyServices;
using Syncfusion.SfPullToRefresh.XForms;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calendar_DayAds : ContentPage
    {
        ActivityIndicator iosLoadingSpinner = new ActivityIndicator
        {
            Scale = 2.5,

            Color = Color.FromHex("#C90707"),
            IsEnabled = true,
            IsRunning = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        /// <summary>
        /// Rows bound to AdListView. LoadAdsAsync clears the list, and GetAdDetailsAsync appends
        /// one row for each ad whose reply is ACK. An ad whose fetch or parse fails has no row at
        /// all; there is no empty placeholder row.
        /// </summary>
        List<Person> people = new List<Person>();
        /// <summary>
        /// The ad identifiers given to the constructor. The first load, pull-to-refresh and the
        /// reloads after activating or deactivating an ad all reuse this same list.
        /// </summary>
        List<string> mainAds = new List<string>();
        /// <summary>
        /// When true, GetAdDetailsAsync fills RSVPImageList and calls GetTableAsync instead of
        /// adding a list row. It is set back to false after that branch and after the last failed
        /// retry.
        /// </summary>
        bool FromImageClick;
        /// <summary>
        /// Set to the number of images in the ad when GetAdDetailsAsync runs in its FromImageClick
        /// mode.
        /// </summary>
        int CurMaxImages;
        List<string> RSVPImageList = new List<string>();
        int CurrentRSVPImageSwipe;
        /// <summary>
        /// Tap guard. It is set while a map fetch or an edit navigation runs and cleared when that
        /// ends or fails. While it is set, an image tap only shows isClickedMessage as a toast.
        /// </summary>
        bool isClicked;
        /// <summary>
        /// The text of the toast shown for a tap that is ignored; it is set to describe the fetch
        /// that is currently running.
        /// </summary>
        string isClickedMessage = "";
        double adWeight;
        int adHeight;
        List<Label> statLabels = new List<Label>();
        /// <summary>
        /// Which overlay is open: "" for none, "Stat", "Map" or "Image". The back handlers read it
        /// to decide whether to close one layer or leave the page.
        /// </summary>
        private string CurOverlay = "";

        /// <summary>
        /// Returning true stops the system from popping the page by itself. OnBackProxy then
        /// decides between closing an overlay and popping.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnBackProxy();
            return true;
        }


        /// <summary>
        /// Closes one layer per back press. From the stats overlay it returns to the image state.
        /// From any other overlay it fades out the big picture and the map preview and returns to
        /// no overlay. With no overlay open, it pops the page.
        /// </summary>
        protected async void OnBackProxy()
        {

            if (CurOverlay == "")
            {
                Application.Current.MainPage.Navigation.PopAsync();
            }
            else if (CurOverlay == "Stat")
            {
                CurOverlay = "Image";
                // The stats frame slides down by the full grid height before it is hidden, so it
                // leaves the screen instead of vanishing in place.
                await StatsOverlayFrameLayout.TranslateTo(0, mainGrid.Height, 200);
                StatsOverlayFrameLayout.IsVisible = false;
                MapOverlayFramePreviewLayout.IsVisible = false;
                BigPicViewStatsButton.IsVisible = true;
            }
            else
            {
                CurOverlay = "";
                if (BigPicFrameLayout.IsVisible)
                {
                    // Opacity is set back to 1 first so that the fade always starts from fully
                    // visible, whatever an earlier fade left behind.
                    BigPicFrameLayout.Opacity = 1;
                    BigPicFrameLayout.IsVisible = true;
                    await BigPicFrameLayout.FadeTo(0, 100, Easing.BounceIn);
                    BigPicFrameLayout.IsVisible = false;
                }

                StatsOverlayFrameLayout.IsVisible = false;
                BigPicViewStatsButton.IsVisible = true;
                // Drops the enlarged image that was shown in the big-picture overlay.
                BigPhoto.Source = null;
                if (MapOverlayFramePreviewLayout.IsVisible)
                {
                    await MapOverlayFramePreviewLayout.FadeTo(0, 75);
                    MapOverlayFramePreviewLayout.IsVisible = false;
                }
              
            }
        }

        /// <summary>
        /// Follows the same layering as OnBackProxy, but without animations. With no overlay open
        /// it pushes a new Calendar_Simple page rather than popping this one, and from the stats
        /// overlay it leaves the map preview as it is.
        /// </summary>
        private void Back_Button_Image_Tapped(object sender, EventArgs e)
        {
            if (CurOverlay == "")
            {
                Application.Current.MainPage.Navigation.PushAsync(new Calendar_Simple());
            }
            else if (CurOverlay == "Stat")
            {
                CurOverlay = "Image";
                StatsOverlayFrameLayout.IsVisible = false;
                BigPicViewStatsButton.IsVisible = true;
            }
            else
            {
                CurOverlay = "";
                BigPicFrameLayout.IsVisible = false;
                StatsOverlayFrameLayout.IsVisible = false;
                BigPicViewStatsButton.IsVisible = true;
                BigPhoto.Source = null;
                MapOverlayFramePreviewLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Expects the list of ad identifiers and a date that is not null. Ads are not fetched
        /// here; the fetch waits for OnAppearing.
        /// </summary>
        public Calendar_DayAds(List<string> ads, DateTime? selectedDate)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            // Called while this instance is being built, before it is pushed. The new page is
            // therefore not yet on the stack, and every match that ClearDupeNavStack finds is an
            // older copy.
            ClearDupeNavStack();
            // The refresh handler reloads the same mainAds list and ends the spinner only after
            // the whole reload finishes.
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;

            Bug("Calendar Day Ads: " + ads.Count.ToString());

            // This requires a non-null date; .Value throws on null. A date that is already local
            // (Unspecified, from the month cells) keeps its day.
            if (selectedDate.Value.Kind == DateTimeKind.Utc)
            {
                selectedDate = selectedDate.Value.ToLocalTime();
            }

            mainAds = ads;

            // MonthLabel joins IntToMonth and the day. For example, month 3 and day 5 give "March
            // 5".
            WeekDayLabel.Text = selectedDate.Value.DayOfWeek.ToString();
            MonthLabel.Text = IntToMonth(selectedDate.Value.Month) + " " + selectedDate.Value.Day.ToString();
            YearLabel.Text = selectedDate.Value.Year.ToString();

            // Kept so that GetAdDetailsAsync can compare each ad's meeting time, converted to
            // local time, with this day.
            TempSelectedDay = selectedDate.Value;

             // On iOS only, the map preview starts with a pin and a circle of radius
             // AdSearchRadius at a fixed position, zoomed to one mile. ShowMap later replaces both
             // with the ad's own location.
             if (Device.RuntimePlatform == Device.iOS)
            {
                CustomPinUnMove CurUserPin = new CustomPinUnMove
                {
                    Type = PinType.Place,
                    Position = new Position(37.79752, -122.40183),
                    Label = "Ad",
                    Address = "394 Pacific Ave, San Francisco CA",
                    Id = "Xamarin",
                    Url = "http://xamarin.com/about/"
                };

                customMapPreview.Circle = new CustomCircleStatic
                {
                    Position = new Position(37.79752, -122.40183),
                    Radius = Settings.AdSearchRadius
                };

                customMapPreview.CustomPins = new List<CustomPinUnMove>
                {
                    CurUserPin
                };

                customMapPreview.Pins.Add(CurUserPin);

                customMapPreview.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(37.79752, -122.40183), Distance.FromMiles(1)));
            }
        }

        /// <summary>
        /// Matches pages by their ToString text, which for a page is its type name. Any page of the
        /// same type as this one is removed. The stack is copied with ToList so that RemovePage
        /// changes the live stack and not the list being looped over.
        /// </summary>
        void ClearDupeNavStack()
        {
            List<Page> navStack = Application.Current.MainPage.Navigation.NavigationStack.ToList<Page>();
            var CurrentPage = this.ToString();
            Bug("Page Name: " + CurrentPage);
            foreach (Page p in navStack)
            {
                string pName = p.ToString();
                Bug("Navigation Stack: " + pName);
                if (pName == CurrentPage)
                {
                    Bug("Found Duplicate Page: " + p.ToString());
                    Application.Current.MainPage.Navigation.RemovePage(p);
                }
            }
        }

        /// <summary>
        /// Pairs with the subscription in OnAppearing, so a page that is no longer showing does not
        /// react to "Push" messages.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App, string>(this, "Push");
        }

        /// <summary>
        /// Runs on every appearance, including a return from a pushed page. Each time it subscribes
        /// again, shows the loading overlay, sets the calendar badge and reloads all the ads.
        /// </summary>
        protected override void OnAppearing()
        {


            // For each "Push" message, the unread count is fetched from the server again before
            // the letter icon is refreshed.
            MessagingCenter.Subscribe<App, string>(this, "Push", async (sender, arg) => {
                Settings.UnReadMessageCount = await HelperMethods.Instance.GetUnreadMessageCount(false);
                UpdateUnreadCount();
            });
            // overlayBV stays visible until LoadAdsAsync has fetched every ad.
            overlayBV.IsVisible = true;
            isClickedMessage = "Fetching Ads. Please wait...";
            // Badge image by expired-ad count. 0 gives "calendaricon_on", 4 gives
            // "calendaricon_on_4", 9 gives "calendaricon_on_9" and 12 gives
            // "calendaricon_on_9_plus". LoadAdsAsync replaces this image with the result of
            // GetExpiredAds once loading ends.
            if (Constants.expired_ads_ids.Count <= 9)
            {
                if (Constants.expired_ads_ids.Count == 0)
                    calendarIcon.Source = "calendaricon_on";
                else
                    calendarIcon.Source = "calendaricon_on_" + Constants.expired_ads_ids.Count.ToString();
            }
            else
            {
                calendarIcon.Source = "calendaricon_on_9_plus";

            }
            UpdateUnreadCount();
            LoadAdsAsync(mainAds);

        }

        /// <summary>
        /// Chooses the letter icon from the stored unread count. For example, 0 or less gives
        /// "letter_menu", 3 gives "unread3", 9 gives "unread9", and 15 gives "unread10".
        /// </summary>
        private void UpdateUnreadCount()
        {
            Bug("Push Update Unread Message Count: " + Settings.UnReadMessageCount.ToString());
            string unread = "";
            if (Settings.UnReadMessageCount < 1)
            {
                LetterIcon.Source = "letter_menu";
            }
            else
            {
                if (Settings.UnReadMessageCount > 9)
                {
                    unread = "10";
                }
                else
                {
                    unread = Settings.UnReadMessageCount.ToString();
                }
                LetterIcon.Source = "unread" + unread;
            }
        }

        /// <summary>
        /// Fetches the ads strictly one after another, because each GetAdDetailsAsync is awaited.
        /// The list is bound only after all of them finish, so a slow ad delays the whole list.
        /// </summary>
        async Task LoadAdsAsync(List<string> ads)
        {
            people.Clear();
         
            foreach (string ad in ads)
            {
                await GetAdDetailsAsync(ad);
            }
          
            overlayBV.IsVisible = false;
            calendarIcon.Source = await HelperMethods.Instance.GetExpiredAds(true);
            // ItemsSource is set to null first. Assigning the same people instance again would not
            // count as a change, and the ListView would not redraw the new rows.
            AdListView.ItemsSource = null;
            AdListView.ItemsSource = people;
            // Clearing the guard here also ends the tap block after ActivateAdAsync or
            // DeactivateAdAsync succeed, because those start this reload instead of clearing
            // isClicked themselves.
            isClicked = false;
        }

        /// <summary>
        /// The tapped image carries its data on itself. The first gesture recognizer's
        /// CommandParameter holds the expired flag as a boxed bool, and ClassId holds the ad
        /// identifier, which may be followed by a comma and more text.
        /// </summary>
        private async void TravelHostImage_Tapped(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                CachedImage curPic = sender as CachedImage;
                if ((bool)((TapGestureRecognizer)curPic.GestureRecognizers[0]).CommandParameter)
                {
                    bool answer = await this.DisplayAlert("This Ad is Expired", "Edit & Repost your Ad for it to become Live again.", "Edit & Repost", "Cancel");
                    if (answer)
                    {
                        // Checked again after the dialog is awaited, because another tap can set
                        // the guard while the alert is open.
                        if (!isClicked)
                        {
                            isClicked = true;
                            await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Edit_Confirm(curPic.ClassId.ToString(), false, false));
                            // Keeps the guard up for 1.5 seconds after the push, so taps during
                            // the page transition are ignored.
                            await Task.Delay(1500);
                            isClicked = false;
                        }

                    }
                }
                else
                {
                    isClicked = true;
                    isClickedMessage = "Fetching location. Please wait...";
                    try
                    {
                        // Only the part before the first comma is used as the ad identifier. For
                        // example, "abc,1" gives "abc", and a ClassId with no comma is used whole.
                        ShowMap(curPic.ClassId.Split(',')[0]);
                    }
                    catch (Exception ex)
                    {
                        ShowMap(curPic.ClassId);
                    }
                }
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        /// <summary>
        /// Shared across rows. GetAdDetailsAsync overwrites it for each ad, so afterwards it holds
        /// the hidden state of the last ad it processed.
        /// </summary>
        bool ChangeVis_IsAdHid = false;
        DateTime TempSelectedDay;
        Position UserAdMapPreviewCurrentLocation;


        /// <summary>
        /// Tapping the map preview closes both the map and the stats overlays and returns
        /// CurOverlay to none.
        /// </summary>
        private async void MapOverlayFramePreview_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "";
            StatsOverlayFrameLayout.IsVisible = false;
            if (MapOverlayFramePreviewLayout.IsVisible)
            {
                await MapOverlayFramePreviewLayout.FadeTo(0, 75);
                MapOverlayFramePreviewLayout.IsVisible = false;
            }
        }

        private async void PullToRefresh_Refreshing(object sender, EventArgs e)
        {
            await LoadAdsAsync(mainAds);
            pullToRefresh.IsRefreshing = false;
        }

        private void OnTapGestureRecognizerTapped(object sender, EventArgs e)
        {
            Bug("Loading Overlay Tapped");
        }

        /// <summary>
        /// Centres the map on the first pin, with UserAdRadius in metres as the radius. It does
        /// nothing when the map has no pins.
        /// </summary>
        private void ChooseLocation_MyLocation_Tapped(object sender, EventArgs e)
        {
            if (customMapPreview.Pins.Count > 0)
            {
                customMapPreview.MoveToRegion(MapSpan.FromCenterAndRadius(customMapPreview.Pins[0].Position, Distance.FromMeters(Settings.UserAdRadius)));
            }
        }

        /// <summary>
        /// Returns the ad's position, or null when it fails. On ACK it also stores the latitude,
        /// longitude and radius in Settings and saves a circular thumbnail before returning.
        /// ShowLoading(true) is called again on each retry, and every exit path calls
        /// ShowLoading(false).
        /// </summary>
        public async Task<Position?> GetAdLocationAsync(string AdID, int retry = 0)
        {
            ShowLoading(true);
            string responseContent = "";
            string originalQueryURL = APIs.GET_ADVERT + "&aid=" + AdID;
            var jsonObject = new Newtonsoft.Json.Linq.JObject();
            jsonObject.Add("encUserGUID", Settings.UserGuid);
            Bug(" Query: " + originalQueryURL);
            Bug(" Query Json: " + jsonObject.ToString());
            try
            {
                // Only an exception, such as a timeout or a lost connection, leads to a retry. Any
                // reply body, whatever its HTTP status, goes on to parsing.
                responseContent = await this.ServerGetAsync(originalQueryURL, jsonObject);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                // Retries for retry values 0, 1 and 2. The call with retry 3 gives up, so there
                // are four attempts in all.
                if (retry < 3)
                {
                    await this.WaitForRetry();
                    return await GetAdLocationAsync(AdID, retry + 1);
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the location. Please check your internet connection.");
                return null;
            }
            Bug(" Response: " + responseContent);
            try
            {
                AdDetailsObject Response = JsonConvert.DeserializeObject<AdDetailsObject>(responseContent);
                var serverStatus = Response.Status;
                var serverProc = Response.ProcName;
                Bug("Server Response: " + serverStatus);
                Bug("Server Response: " + serverProc);
                if (serverStatus == "ACK")//success
                {
                    Bug(" Success");
                    // Latitude and longitude are stored as strings, while the radius keeps its
                    // numeric type.
                    Settings.UserAdLat = Response.Lat.ToString();
                    Settings.UserAdLon = Response.Lng.ToString();
                    Settings.UserAdRadius = Response.Radius;
                    // The ad's first thumbnail and its Host flag select the image and ring colours
                    // for the saved circle. An ad with no thumbnails throws here and lands in the
                    // error dialog.
                    await SaveCircularImage(Response.ThumbImages[0].Url, Response.Host);
                    ShowLoading(false);
                    return new Position(Response.Lat, Response.Lng);
                   
                }
                else
                {
                    Bug(" Did Not Return ACK");
                    await this.DisplayAlert("Error", "There was an Error viewing this Map.", "OK");
                    ShowLoading(false);
                    return null;
                }
            }
            catch (Exception e)
            {
                await this.DisplayAlert("Error", "There was an Error viewing this Map.", "OK");
                ShowLoading(false);
                return null;
            }
        }

        /// <summary>
        /// Draws the ad's pin and radius circle, zooms the map, then fades in the map overlay.
        /// isClicked is cleared both when the location fetch fails and when the overlay has been
        /// shown.
        /// </summary>
        private async void ShowMap(string AdID)
        {
           

            Position? curLoc = await GetAdLocationAsync(AdID);
            if (curLoc == null)
            {
                isClicked = false;
                return;
            }

            Position UserAdMapPreviewCurrentLocation = curLoc.Value;

            CustomPinUnMove pinUserAd = new CustomPinUnMove
            {
                Type = PinType.Place,
                Position = UserAdMapPreviewCurrentLocation,
                Label = "Ad",
                Address = "",
                Id = "",
                Url = ""
            };

            customMapPreview.Circle = new CustomCircleStatic
            {
                Position = UserAdMapPreviewCurrentLocation,
                Radius = Settings.UserAdRadius
            };

            // Old pins are cleared so that the preview shows only this ad's pin, and
            // MapStaticPreviewMode is set before the new pin and circle are added.
            customMapPreview.Pins.Clear();
            Settings.MapStaticPreviewMode = true;

            customMapPreview.CustomPins = new List<CustomPinUnMove>
            {
                pinUserAd
            };

            customMapPreview.Pins.Add(pinUserAd);
            Bug("AdSearchRadius: " + Settings.UserAdRadius.ToString());
            double ChangeZoomLevel = 0;
            // The zoom radius has a lower limit on each platform: at least 50 m on Android and 200
            // m elsewhere. For example, a UserAdRadius of 30 zooms to 50 m on Android and to
            // 200 m on iOS.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (Settings.UserAdRadius < 50)
                {
                    ChangeZoomLevel = 50;
                }
                else
                {
                    ChangeZoomLevel = Settings.UserAdRadius;
                }
            }
            else
            {
                if (Settings.UserAdRadius < 200)
                {
                    ChangeZoomLevel = 200;
                }
                else
                {
                    ChangeZoomLevel = Settings.UserAdRadius;
                }
            }
            customMapPreview.MoveToRegion(MapSpan.FromCenterAndRadius(UserAdMapPreviewCurrentLocation, Distance.FromMeters(ChangeZoomLevel)));

            // The one-second pause lets the map move to the new region before the overlay fades in
            // over it.
            await Task.Delay(1000);
            CurOverlay = "Map";
            StatsOverlayFrameLayout.IsVisible = false;
            // Opacity starts at 0 before the layout is made visible, so the fade to 1 does not
            // begin with a flash of the fully opaque overlay.
            MapOverlayFramePreviewLayout.Opacity = 0;
            MapOverlayFramePreviewLayout.IsVisible = true;
            MapOverlayFramePreviewLayout.FadeTo(1, 100);

            isClicked = false;
        }

        /// <summary>
        /// Loads the image from the URL, applies two circle transformations and writes the result
        /// as a PNG to a new file in MyDocuments. The path is stored in both AdSearchTempFirstPic
        /// and UserAdFirstImageCircleNewFile. A host gets a red outer ring, and anyone else gets a
        /// light grey one.
        /// </summary>
        internal static async Task SaveCircularImage(string imageURL, bool IsHost)
        {
            string libraryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            Random r = new Random();
            // Random.Next gives a non-negative int, so each call makes a name such as
            // "tempfirstpic123456.png" instead of writing over one fixed file.
            string localFilename = "tempfirstpic" + r.Next().ToString() + ".png";
            string localPath = Path.Combine(libraryPath, localFilename);
            Settings.AdSearchTempFirstPic = localPath;
            List<ITransformation> mapTheme;
            if (IsHost)
            {
                mapTheme = new List<ITransformation>
                {
                    new CircleTransformation(45,"#CC2326"),
                    new CircleTransformation(1, "#ff0000")
                };
            }
            else
            {
                mapTheme = new List<ITransformation>
                {
                    new CircleTransformation(45,"#F8F8F8"),
                    new CircleTransformation(1, "#FF0000")
                };
            }

            byte[] picArray = ReadFully(await FFImageLoading.ImageService.Instance.LoadUrl(imageURL).Transform(mapTheme).AsPNGStreamAsync());

            File.WriteAllBytes(localPath, picArray);
            Settings.UserAdFirstImageCircleNewFile = localPath;
            Bug("Saved Circle Image To: " + localPath);
        }

        /// <summary>
        /// Copies the stream from its current position to its end into a byte array. The input
        /// stream is left open; disposing it is up to the caller.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Month number to English name: 1 gives "January" and 12 gives "December". Any other value
        /// gives "Error".
        /// </summary>
        string IntToMonth(int month)
        {
            switch (month)
            {
                case 1: return "January";
                case 2: return "February";
                case 3: return "March";
                case 4: return "April";
                case 5: return "May";
                case 6: return "June";
                case 7: return "July";
                case 8: return "August";
                case 9: return "September";
                case 10: return "October";
                case 11: return "November";
                case 12: return "December";
            }
            return "Error";
        }

        /// <summary>
        /// Works in two modes. In the FromImageClick mode it loads the ad's image URLs and calls
        /// GetTableAsync. Otherwise it appends a Person row to people. Retries follow the same
        /// pattern as GetAdLocationAsync: four attempts, with only exceptions retried.
        /// </summary>
        public async Task GetAdDetailsAsync(string AdToFind, int retry = 0)
        {
            ShowLoading(true);
            string responseContent = "";
            string originalQueryURL = APIs.GET_ADVERT + "&aid=" + AdToFind;
            var jsonObject = new Newtonsoft.Json.Linq.JObject();
            jsonObject.Add("encUserGUID", Settings.UserGuid);
            Bug(" Query: " + originalQueryURL);
            Bug(" Query Json: " + jsonObject.ToString());
            try
            {
                responseContent = await this.ServerGetAsync(originalQueryURL, jsonObject);
            }
            catch(Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                // The retry is awaited, so LoadAdsAsync binds the list only after the retried ad is in
                // people. After three retries the ad is left out and the user is told.
                if (retry < 3)
                {
                    await this.WaitForRetry();
                    await GetAdDetailsAsync(AdToFind, retry + 1);
                    return;
                }
                FromImageClick = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the Ad. Please check your internet connection.");
                return;
            } 
            Bug(" Response: " + responseContent);
            try
            {
                AdDetailsObject Response = JsonConvert.DeserializeObject<AdDetailsObject>(responseContent);
                var serverStatus = Response.Status;
                var serverProc = Response.ProcName;
                Bug("Server Response: " + serverStatus);
                Bug("Server Response: " + serverProc);
                if (serverStatus == "ACK")//success
                {
                    Bug(" Success");

                    if ((Response.MeetTime.Value.ToLocalTime().Day == TempSelectedDay.Day) && (Response.MeetTime.Value.ToLocalTime().Month == TempSelectedDay.Month))
                    {

                    }

                    if (FromImageClick)
                    {
                        Bug("From User Clicked Get Ad Details Running GetTable");
                        // The image list is rebuilt from scratch, so images from a previously
                        // opened ad do not remain.
                        CurMaxImages = Response.Images.Count;
                        RSVPImageList.Clear();
                        foreach (ServerImage image in Response.Images)
                        {
                            Bug("GetUserMessageDetails adding Image URL: " + image.Url.ToString());
                            RSVPImageList.Add(image.Url.ToString());
                        }
                        FromImageClick = false;


                        GetTableAsync();
                        return;
                    }

                    string IndicatorColor = "";
                    string HostTravelImage = "";
                    // Hosts get a red headline and the house image, and anyone else gets white and
                    // the legs image.
                    if (Response.Host)
                    {
                        IndicatorColor = "#FF0000";
                        HostTravelImage = "house.png";
    
                    }
                    else
                    {
                        IndicatorColor = "#FFFFFF";
                        HostTravelImage = "legs.png";
    
                    }

                    // The count shows the extra images beyond the first. For example, 1 image
                    // gives "", 4 images give "+3", and 0 images also gives "".
                    string PhotoCount = "";
                    if (Response.Images.Count <= 1)
                    {
                        PhotoCount = "";
                    }
                    else
                    {
                        PhotoCount = "+" + (Response.Images.Count - 1).ToString();
                    }

                    // A blank ServerImage is added so that Images[0] below exists for an ad
                    // without images. PhotoCount was computed before this, so the placeholder does
                    // not change it.
                    if (Response.Images.Count < 1)
                    {
                        Response.Images.Add(new ServerImage());
                    }
                    // The ad starts as hidden and is switched to visible only when the server
                    // marks it Active.
                    string hideAdButtonSource = "cal_day_visibility_hid";
    
                    ChangeVis_IsAdHid = true;
                    bool hidden = true;
                    if (Response.Active)
                    {
                        ChangeVis_IsAdHid = false;
                        hideAdButtonSource = "cal_day_visibility";
    
                       hidden = false;
                    }
                    int MsgCounts = Response.MessageUserCnt;
                    
                    // Rows are appended in the order of the ads list because LoadAdsAsync awaits each
                    // fetch before starting the next. The ad GUID serves as both AdID and
                    // MessageID.
                    people.Add(new Person
                    {
                        HeadlineTextColor = IndicatorColor,
                        HostTravelImage = HostTravelImage,
                        M4MBadge = Response.Category.ToLower() + "badge.png",
                        Headline = Response.Headline,
                        Description = Response.Description,
                        AdImage = Response.Images[0].Url,
                        ImageLocked = "imagelock.png",
                        PhotoCount = PhotoCount,
                        AdID = Response.encAdvertGUID,
                        MessageID = Response.encAdvertGUID,
                        IsHidden = hidden,
                        HideAdLabelText = ChangeVis_IsAdHid,
                        Owner = Response.Owner,
                        HideAdButtonSource = hideAdButtonSource,
                        TotalReplies = "Total Replies: " + MsgCounts.ToString(),
                        Expired = Response.Expired
                    });

    

                    ShowLoading(false);

                }
                else
                {
                    Bug(" Did Not Return ACK");
                    // A non-ACK reply or a parse failure for any one ad pops the whole page. LoadAdsAsync
                    // still runs the loop for the remaining ads, so only a failure while this page
                    // is on top reports and pops; later ones must not pop the pages below it.
                    if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() != this)
                    {
                        return;
                    }
                    await this.DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                    ShowLoading(false);
                    Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() != this)
                {
                    return;
                }
                await this.DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Asks the server to make the ad visible again. Retries follow the same four-attempt,
        /// exception-only pattern. On ACK it reloads the whole list, and that reload clears
        /// isClicked. On any failure it clears isClicked directly and shows an error.
        /// </summary>
        public async Task ActivateAdAsync(string AdToFind, int retry = 0)
        {
            ShowLoading(true);
            string responseContent = "";
            string originalQueryURL = APIs.ACTIVATE_ADVERT + "&aid=" + AdToFind;
            var jsonObject = new Newtonsoft.Json.Linq.JObject();
            jsonObject.Add("encUserGUID", Settings.UserGuid);
            try
            {
                responseContent = await this.ServerGetAsync(originalQueryURL, jsonObject);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await this.WaitForRetry();
                    await ActivateAdAsync(AdToFind, retry + 1);
                    return;
                }
                isClicked = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to change the visibility of the Ad. Please check your internet connection.");
                return;
            }
            Bug(" Response: " + responseContent);
            try
            {
                AdDetailsObject Response = JsonConvert.DeserializeObject<AdDetailsObject>(responseContent);
                var serverStatus = Response.Status;
                var serverProc = Response.ProcName;
                Bug("Server Response: " + serverStatus);
                Bug("Server Response: " + serverProc);
                if (serverStatus == "ACK")//success
                {
                    Bug(" Success");
                    LoadAdsAsync(mainAds);
                    ShowLoading(false);
                }
                else
                {
                    Bug(" Did Not Return ACK");
                    await this.DisplayAlert("Error", "There was an Error Unhiding this Ad.", "OK");
                    isClicked = false;
                    ShowLoading(false);
                }
            }
            catch (Exception e)
            {
                await this.DisplayAlert("Error", "There was an Error Unhiding this Ad.", "OK");
                isClicked = false;
                ShowLoading(false);
            }
        }

        /// <summary>
        /// Mirrors ActivateAdAsync, using the deactivate endpoint to hide the ad, with its own
        /// messages for hiding.
        /// </summary>
        public async Task DeactivateAdAsync(string AdToFind, int retry = 0)
        {
            ShowLoading(true);
            string responseContent = "";
            string originalQueryURL = APIs.DEACTIVATE_ADVERT + "&aid=" + AdToFind;
            var jsonObject = new Newtonsoft.Json.Linq.JObject();
            jsonObject.Add("encUserGUID", Settings.UserGuid);
            Bug("Query Json: " + jsonObject.ToString());
            try
            {
                responseContent = await this.ServerGetAsync(originalQueryURL, jsonObject);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await this.WaitForRetry();
                    await DeactivateAdAsync(AdToFind, retry + 1);
                    return;
                }
                isClicked = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to change the visibility of the Ad. Please check your internet connection.");
                return;
            }
            Bug("Response: " + responseContent);
            try
            {
                AdDetailsObject Response = JsonConvert.DeserializeObject<AdDetailsObject>(responseContent);
                var serverStatus = Response.Status;
                var serverProc = Response.ProcName;
                Bug("Server Response: " + serverStatus);
                Bug("Server Response: " + serverProc);
                if (serverStatus == "ACK")//success
                {
                    Bug("Success");
                    LoadAdsAsync(mainAds);
                    ShowLoading(false);
                }
                else
                {
                    Bug("Did Not Return ACK");
                    await this.DisplayAlert("Error", "There was an Error Hiding this Ad.", "OK");
                    isClicked = false;
                    ShowLoading(false);
                }
            }
            catch (Exception e)
            {
                await this.DisplayAlert("Error", "There was an Error Hiding this Ad.", "OK");
                isClicked = false;
                ShowLoading(false);
            }
        }

        /// <summary>
        /// Creates a new HttpClient for each call, with a 20-second timeout, and POSTs the JSON as
        /// a UTF-8 application/json body. A timeout shows up as an exception, which the callers
        /// catch and retry. The body is returned whatever the HTTP status code.
        /// </summary>
        public async Task<string> ServerGetAsync(string originalUrl, Newtonsoft.Json.Linq.JObject oJson)
        {
            string serverUrl = MakeRequest(originalUrl);
            Bug("Final Query: " + serverUrl);

            var http = new HttpClient();
            http.Timeout = TimeSpan.FromSeconds(20);

            var httpContent = new StringContent(oJson.ToString(), Encoding.UTF8, "application/json");
            Bug("Json Query Length: " + oJson.ToString().Length.ToString());
            var response = await http.PostAsync(serverUrl, httpContent);
            return response.Content.ReadAsStringAsync().Result;
        }


        /// <summary>
        /// Appends ts and huid to the relative URL first, so that MakeHmac is given the URL that
        /// includes them. Its result is then added at the end, after MainServerURL has been put in
        /// front. If any step throws, it returns an empty string.
        /// </summary>
        public string MakeRequest(string url)
        {
            try
            {
                url = url + "&ts=" + getTimeStamp() + "&huid=" + Settings.UserGuid;
                string hmac = MakeHmac(url);
                return Settings.MainServerURL + url + hmac;
            }
            catch (Exception e)
            {
                Bug("Failed To Make Request Query" + e.ToString());
                return "";
            }
        }

    }
}
