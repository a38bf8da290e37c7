/*
 * Shows the details of one ad, chosen by the id passed to the constructor, and lets the user view
 * its photos, stats, meet time and map area. The constructor starts GetTableAsync, which builds
 * the stat rows into statLabels and then calls GetAdDetailsAsync. That method fetches the ad,
 * fills the labels, photo slots and one-line summary, moves the map, and starts a one-second timer
 * that redraws the meet time. It also starts SaveCircularImage, which downloads the first photo,
 * saves a ringed copy, enables the host/travel icon and re-pins the map. The page writes several
 * Settings values (search radius, position, owner, host/travel, temp picture path, map flags) for
 * other screens to read, and OnAppearing and OnDisappearing switch the map flags, the "Push"
 * subscription and the timer on and off in pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using CalraRen.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using CalraRen.View;
using FFImageLoading.Work;
using FFImageLoading.Transformations;
using System.Net.Http;
using Xamarin.Essentials;
using System.Net.Http.Headers;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using FFImageLoading.Forms;
using XamForms.Controls;
using Application = Xamarin.Forms.Application;
using Environment = System.Environment;
using Path = System.IO.Path;
using File = System.IO.File;
using FFImageLoading;


namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calendar_Ad_Hide_Confirm : ContentPage
    {

        /// <summary>
        /// Redraws the meet-time label once per second; its Elapsed handler is attached only after
        /// the ad has loaded.
        /// </summary>
        System.Timers.Timer TimeTillAd_Timer = new System.Timers.Timer();
        
        /// <summary>
        /// On iOS, ShowLoading adds this spinner to row 4 of mainGrid and removes it again; other
        /// platforms use the page's loadingSpinner instead.
        /// </summary>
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
        /// Parsed from the ad; 0 stands for "No Response" in both the detail labels and the
        /// summary, which only includes values above 0.
        /// </summary>
        double adWeight;
        int adHeight;
        /// <summary>
        /// Set from the ad before the first GetMeetTime call; when true, the meet time shows "Open"
        /// instead of a clock time.
        /// </summary>
        bool openTime;

        /// <summary>
        /// Replaced by GetTableAsync; each label's ClassId is an attribute id, which
        /// GetAdDetailsAsync matches against the ad's attribute list.
        /// </summary>
        List<Label> statLabels = new List<Label>();
        List<string> adImages = new List<string>();
        /// <summary>
        /// Photo URLs in server order; the swipe handlers index this list with
        /// CurrentRSVPImageSwipe, which wraps between 0 and MaxImages.
        /// </summary>
        List<string> RSVPImageList = new List<string>();
        int CurrentRSVPImageSwipe;

        bool LastImageQueryIsAd = true;
        int MaxImages;
        /// <summary>
        /// Ad id sent as the "aid" query value and passed to the expired-ad popups.
        /// </summary>
        string ThisAd;

        public Calendar_Ad_Hide_Confirm(string adToUse)
        {

            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Runs before the page is pushed, so any earlier instance of this page left in the
            // stack is removed and only the new one stays.
            ClearDupeNavStack();
            ThisAd = adToUse;

            // Stays disabled until SaveCircularImage has written the circular first-photo file.
            HostOrTravelImage.IsEnabled = false;

            // On iOS the map starts around a fixed point, with a circle of the last stored search
            // radius; GetAdDetailsAsync moves it to the ad later.
            if (Device.RuntimePlatform == Device.iOS)
            {

                CustomPinUnMove pin = new CustomPinUnMove
                {
                    Type = PinType.Place,
                    Position = new Position(37.79752, -122.40183),
                    Label = "Xamarin San Francisco Office",
                    Address = "394 Pacific Ave, San Francisco CA",
                    Id = "Xamarin",
                    Url = "http://xamarin.com/about/"
                };

                customMap.Circle = new CustomCircleStatic()
                {
                    Position = new Position(37.79752, -122.40183),
                    Radius = Settings.AdSearchRadius
                };

                customMap.CustomPins = new List<CustomPinUnMove>()
                {
                    pin
                };

                customMap.Pins.Add(pin);

                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                   new Position(37.79752, -122.40183), Distance.FromMiles(1)));

                // The placeholder pin is taken off again, so after this block only the circle and
                // the region stay on the map.
                customMap.Pins.Clear();

            }

            // Not awaited: the constructor returns at once, and the table and ad requests finish
            // later on their own.
            GetTableAsync();

        }

        /// <summary>
        /// Undoes everything OnAppearing set up: the "Push" subscription and the map flags.
        /// It also stops the countdown timer so it no longer writes to the label after the page has
        /// left.
        /// </summary>
        protected override void OnDisappearing()
        {

            MessagingCenter.Unsubscribe<App, string>(this, "Push");
            Settings.MapStaticPreviewMode = true;
            Settings.OnMapBrowsing = false;
            TimeTillAd_Timer.Stop();

        }

        protected override void OnAppearing()
        {

            // Both flags are set back to their other values in OnDisappearing.
            Settings.MapStaticPreviewMode = false;
            Settings.OnMapBrowsing = true;

            // Subscribe to sender and arg types
            MessagingCenter.Subscribe<App, string>(this, "Push", async (sender, arg) => {

                // Each "Push" message reads the unread count again from the server before
                // redrawing the icon.
                Settings.UnReadMessageCount = await HelperMethods.Instance.GetUnreadMessageCount(false);
                UpdateUnreadCount();

            });


            // Redraws from the stored count at once, without waiting for a push.
            UpdateUnreadCount();

            // Restarts the countdown that OnDisappearing stopped; before the ad has loaded the
            // timer has no handler yet, and GetAdDetailsAsync starts it as well.
            TimeTillAd_Timer.Start();

        }


        /// <summary>
        /// Pages are matched by ToString text; a page that doesn't override ToString gives its type
        /// name, so any page of this class already in the stack is removed.
        /// </summary>
        void ClearDupeNavStack()
        {
            // ToList copies the stack first, because RemovePage changes the stack while the loop
            // is still walking it.
            var pagelist = Application.Current.MainPage.Navigation.NavigationStack.ToList();
            string thispage = this.ToString();
            Bug("Page Name: " + thispage);
            foreach (var page in pagelist)
            {
                string thisstackpage = page.ToString();
                Bug("Navigation Stack: " + thisstackpage);
                if (thisstackpage == thispage)
                {
                    Bug("Found Duplicate Page: " + page.ToString());
                    Application.Current.MainPage.Navigation.RemovePage(page);
                }
            }
        }

        /// <summary>
        /// Picks the inbox icon from the stored count: below 1 gives "letter_menu", 1 to 9 give
        /// "unread1" to "unread9", and 10 or more all give "unread10".
        /// </summary>
        void UpdateUnreadCount()
        {
            Bug("Push Update Unread Message Count: " + Settings.UnReadMessageCount.ToString());
            string MsgIcon = "";
            if (Settings.UnReadMessageCount < 1)
            {
                LetterIcon.Source = "letter_menu";
                return;
            }
            if (Settings.UnReadMessageCount > 9)
            {
                MsgIcon = "10";
            }
            else
            {
                MsgIcon = Settings.UnReadMessageCount.ToString();
            }
            LetterIcon.Source = "unread" + MsgIcon;
        }


        private void UserInbox_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new UserInbox());
        }

        private void LookingLogo_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing(false));
        }

        private void AddPhotoImage_Tapped(object sender, EventArgs e)
        {
            var image = (CachedImage)sender;
            Bug(image.ClassId);
            if (image.ClassId == "AddPhoto1")
            {
                BigPhoto.Source = AddPhoto1.Source;
            }
            else if (image.ClassId == "AddPhoto2")
            {
                BigPhoto.Source = AddPhoto2.Source;
            }
            else if (image.ClassId == "AddPhoto3")
            {
                BigPhoto.Source = AddPhoto3.Source;
            }
            else if (image.ClassId == "AddPhoto4")
            {
                BigPhoto.Source = AddPhoto4.Source;
            }
            else if (image.ClassId == "AddPhoto5")
            {
                BigPhoto.Source = AddPhoto5.Source;
            }
            BigPicFrameLayout.IsVisible = true;
        }

        private void BigPhotoTapped(object sender, EventArgs e)
        {
            BigPicFrameLayout.IsVisible = false;
            BigPhoto.Source = null;
        }

        private void AdRSVPImage_Clicked(object sender, EventArgs e)
        {}

        /// <summary>
        /// Builds the time caption in 12-hour form. For example, 14:05 today gives "For:
        /// Today(2:05PM)", 19:00 today gives "For: Tonight(7PM)", and 14:05 on another day gives
        /// "For: &lt;short date&gt; 2:05PM".
        /// </summary>
        string GetAdTime(DateTime adTime)
        {
            var localtime = adTime.ToString();
            DateTime adDate = DateTime.Parse(adTime.Date.ToString());
            DateTime TodayDate = DateTime.Now.Date;
            DateTime adFinalTime = DateTime.Parse(localtime);
            Bug("Final Ad Date: " + adDate.ToString());
            Bug("Final Ad Time: " + adFinalTime.TimeOfDay.ToString());

            Bug("Today Date: " + TodayDate.ToString() + ", Ad Date: " + adDate.Date.ToString());
            int hour = adFinalTime.TimeOfDay.Hours;
            string CaptionTime = "";
            // "0" marks the whole hour, so the minutes are left out; any other minute is padded to
            // two digits, so 5 becomes "05".
            string theMin = adFinalTime.Minute == 0 ? "0" : adFinalTime.Minute.ToString("00");
            string AdHours = "";

            // Hours 0 to 11 get AM and 12 gets PM with no change to the number; hour 0 is shown as
            // "0". Hours 13 to 23 have 12 subtracted.
            if (hour < 13)
            {
                if (hour == 12)
                {
                    AdHours = hour.ToString();
                    if (theMin == "0")
                    {
                        theMin = "PM";
                    }
                    else if (theMin == "0")
                    {
                        theMin = "PM";
                    }
                    else
                    {
                        theMin = ":" + theMin + "PM";
                    }
                }
                else
                {
                    AdHours = hour.ToString();
                    if (theMin == "0")
                    {
                        theMin = "AM";
                    }
                    else
                    {
                        theMin = ":" + theMin + "AM";
                    }
                }
            }
            else
            {
                AdHours = (hour - 12).ToString();
                if (theMin == "0")
                {
                    theMin = "PM";
                }
                else
                {
                    theMin = ":" + theMin + "PM";
                }
            }

            // Only the date part is compared, so any time on the current local day counts as
            // today.
            if (TodayDate == adDate.Date)
            {
                Bug("Ad Is For Today");

                // From 17:00 on, the caption says "Tonight" instead of "Today".
                if (hour > 16)
                {
                    CaptionTime = "Tonight";
                }
                else
                {
                    CaptionTime = "Today";
                }

                Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);

                return "For: " + CaptionTime + "(" + AdHours + theMin + ")";

            }
            Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
            // For any other day the short date is used, so the shown date follows the device
            // culture's date format.
            return "For: " + adFinalTime.Date.ToString("d") + " " + AdHours + theMin;
        }

        /// <summary>
        /// Moves forward through RSVPImageList and wraps to 0 after MaxImages; for example, with
        /// three photos, MaxImages is 2, so index 2 goes to 0.
        /// </summary>
        private void CurrentRSVPImageSwipeLeft(object sender, SwipedEventArgs e)
        {
            try
            {
                Bug("Current RSVP Swipe Left: " + CurrentRSVPImageSwipe.ToString());
                CurrentRSVPImageSwipe++;
                // An index error when no photos have loaded is caught below and only logged.
                if (CurrentRSVPImageSwipe > MaxImages)
                {
                    CurrentRSVPImageSwipe = 0;
                }
                BigPhoto.Source = RSVPImageList[CurrentRSVPImageSwipe];
            }
            catch (Exception)
            {
                Bug("Error Swiping Image");
            }
        }
        private void CurrentRSVPImageSwipeRight(object sender, SwipedEventArgs e)
        {
            try
            {
                Bug("Current RSVP Swipe Right: " + CurrentRSVPImageSwipe.ToString());
                CurrentRSVPImageSwipe--;
                // Going below 0 wraps to the last photo at MaxImages.
                if (CurrentRSVPImageSwipe < 0)
                {
                    CurrentRSVPImageSwipe = MaxImages;
                }
                BigPhoto.Source = RSVPImageList[CurrentRSVPImageSwipe];
            }
            catch (Exception)
            {
                Bug("Error Swiping Image");
            }
        }

        private void SettingsButton_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new UserSettings());
        }

        private void Discard_Button_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopAsync();
        }

        private void Next_Button_Clicked(object sender, EventArgs e)
        {}


        void Bug(string msg)
        {
        }

        /// <summary>
        /// Fetches the ad for ThisAd with the user's GUID in a JSON body, then fills the page from
        /// the parsed response. A network failure is retried after a 5-second wait, for up to four
        /// tries in all. Any exception while filling the page shows an error alert and pops the
        /// page.
        /// </summary>
        public async Task GetAdDetailsAsync(int retry = 0)
        {

            ShowLoading(true);
            string response = "";

            string url = CalraRen.Helper.APIs.GET_ADVERT + "&aid=" + ThisAd;
            Bug(" Query: " + url);
            JObject queryJson = new JObject();
            queryJson.Add("encUserGUID", Settings.UserGuid);
            Bug(" Query Json: " + queryJson.ToString());

            try
            {
                response = await ServerGetAsync(url, queryJson);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                // retry counts 0 to 2 lead to a new try, so the fourth failure (retry 3) stops and
                // shows the toast.
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetAdDetailsAsync(retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<DependencyServices.IToast>().Show("Failed to fetch the Ad. Please check your internet connection.");
                return;
            }

            Bug(" Response: " + response);

            try
            {
                AdDetailsObject adDetails;

                // An unreadable response or a missing field throws here or below and goes to the
                // outer catch, which shows the alert and pops the page.
                adDetails = JsonConvert.DeserializeObject<AdDetailsObject>(response);
                
                string status = adDetails.Status;
                string proc_name = adDetails.ProcName;
    
                Bug("Server Response: " + status);
                Bug("Server Response: " + proc_name);

                if (status == "ACK")
                {
                    Bug(" Success");

                    string AdHostString = "";

                    // MeetTime is nullable; a null value throws and takes the error path.
                    // ToLocalTime treats a value of unspecified kind as UTC.
                    var OffsetTime = adDetails.MeetTime.Value.ToLocalTime();

                    // "No Response" becomes 0. Any other text must be numeric, or the parse throws
                    // and the page shows the error.
                    if (adDetails.Height == "No Response")
                    {
                        adHeight = 0;
                    }
                    else
                    {
                        adHeight = Int32.Parse(adDetails.Height);
                    }

                    if (adDetails.Weight == "No Response")
                    {
                        adWeight = 0;
                    }
                    else
                    {
                        adWeight = Double.Parse(adDetails.Weight);
                    }
                    Bug(Settings.UserMeasurementUnit);
                    // Any unit setting other than "Metric" uses the feet and pound conversions.
                    if (Settings.UserMeasurementUnit == "Metric")
                    {
                        if (adHeight == 0)
                        {
                            HeightLabel.Text = "No Response";
                            HeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            HeightLabel.Text = adHeight.ToString() + "cm";
                            HeightLabel.TextColor = Color.White;
                        }
                        if (adWeight == 0)
                        {
                            WeightLabel.Text = "No Response";
                            WeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            WeightLabel.Text = adWeight.ToString() + "kg";
                            WeightLabel.TextColor = Color.White;
                        }

                    }
                    else
                    {
                        if (adHeight == 0)
                        {
                            HeightLabel.Text = "No Response";
                            HeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            HeightLabel.Text = ConvertToFT(adHeight);
                            HeightLabel.TextColor = Color.White;
                        }
                        if (adWeight == 0)
                        {
                            WeightLabel.Text = "No Response";
                            WeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            WeightLabel.Text = ConvertToLB(adWeight) + "lb";
                            WeightLabel.TextColor = Color.White;
                        }
                    }
                    // Stored in Settings together with host/travel, radius and position, for other
                    // screens to read.
                    Settings.AdSearchOwnerGUID = adDetails.OwnerGUID;

                    if (adDetails.Host == true)
                    {
                        AdHostString = "Host";
                        Settings.AdSearchHostTravel = "Host";
                        HostOrTravelImage.Source = "house.png";
                    }
                    else
                    {
                        AdHostString = "Travel";
                        Settings.AdSearchHostTravel = "Travel";
                        AdHeadlineLabel.TextColor = Color.White;
                        HostOrTravelImage.Source = "legs.png";
                    }

                    // Appends to the text set in the XAML, so the label keeps its prefix; running
                    // this twice would add the text twice.
                    AdHostTravelLabel.Text = AdHostTravelLabel.Text + AdHostString;
                    AdHeadlineLabel.Text = AdHeadlineLabel.Text + "\"" + adDetails.Headline + "\"";
                    AdTimeLabel.Text = GetAdTime(OffsetTime);
                    AdDescriptionLabel.Text = adDetails.Description;
                    // Must be set before the first GetMeetTime call and before the timer starts,
                    // since GetMeetTime reads it.
                    openTime = adDetails.OpenTime;



                    AdNearPostalCodeLabel.Text = GetMeetTime(OffsetTime);

                    TimeTillAd_Timer.Interval = 1000;
                    // Timers.Timer raises Elapsed on a worker thread, so the label is updated
                    // through BeginInvokeOnMainThread.
                    TimeTillAd_Timer.Elapsed += (sender, e) => {

                        Device.BeginInvokeOnMainThread(() => {
                            AdNearPostalCodeLabel.Text = GetMeetTime(OffsetTime);
                        });
                    };

                    TimeTillAd_Timer.Start();


                    //Get Pictures
                    int imageCount = adDetails.Images.Count;
                    // Enables one photo slot per image first; the loop below then fills AddPhoto1
                    // to AddPhotoN in order.
                    DisableEmptyImages(imageCount);

                    for (int i = 0; i < adDetails.Images.Count; i++)
                    {

                        Bug("Image URL: " + adDetails.Images[i].Url);

                        // Only five slots exist; GetImageControl finds them by their XAML names.
                        var thisimage = GetImageControl("AddPhoto" + (i + 1).ToString());
                        thisimage.Source = new UriImageSource { Uri = new System.Uri(adDetails.Images[i].Url), CachingEnabled = false, CacheValidity = System.TimeSpan.Zero };
                    }
                 
                    // Not awaited. It needs at least one image, because with an empty list
                    // Images[0] throws and the page shows the error instead.
                    SaveCircularImage(adDetails.Images[0].Url, adDetails.Host);

                    //Get Stats
                    string adStats = "";

                    // Builds "id+value" pairs joined by commas; for example, two attributes give
                    // ",3+Blue,7+No Response" before the leading comma is trimmed.
                    for (int i = 0; i < adDetails.AttribList.Count; i++)
                    {
                        adStats = adStats + "," + adDetails.AttribList[i].Id.ToString() + "+" + adDetails.AttribList[i].Value.ToString();
                    }

                    // Removes the comma in front of the first pair, so Split gives one entry per
                    // attribute.
                    if (adStats.StartsWith(","))
                        adStats = adStats.TrimStart(',');

                    Bug("adStats Array: " + adStats);


                    // statSummary builds the one-line summary. The order is height, then weight, then
                    // each answered attribute, each followed by " | ", with the age placed in
                    // front if it is shown.
                    string[] arrStats = adStats.Split(',');
                    string statSummary = "";
                    if (Settings.UserMeasurementUnit == "Metric")
                    {
                        if (adHeight > 0)
                        {
                            statSummary = statSummary + adHeight.ToString() + "cm | ";
                        }
                        if (adWeight > 0)
                        {
                            statSummary = statSummary + adWeight.ToString() + "kg | ";
                        }

                    }
                    else
                    {
                        if (adHeight > 0)
                        {
                            statSummary = statSummary + ConvertToFT(adHeight) + " | ";
                        }
                        if (adWeight > 0)
                        {
                            statSummary = statSummary + ConvertToLB(adWeight) + "lb | ";
                        }

                    }

                    // Each entry sets the stat label with the matching ClassId: answered values in
                    // white, which also go into the summary, and "No Response" in grey. An empty
                    // attribute list leaves one empty entry; its missing "+" part throws and is
                    // skipped by the empty catch.
                    for (int j = 0; j < arrStats.Length; j++)
                    {
                        try
                        {
                             string[] statDetail = arrStats[j].Split('+');
                            Bug(statDetail[0] + "," + statDetail[1]);
                            if (statDetail[1] != ("No Response"))
                            {
                                for (int g = 0; g < statLabels.Count; g++)
                                {

                                    if (statLabels[g].ClassId == statDetail[0])
                                    {
                                        statLabels[g].Text = statDetail[1];
                                        statLabels[g].TextColor = Color.White;
                                    }
                                }
                                statSummary = statSummary + statDetail[1] + " | ";
                            }
                            else
                            {
                                for (int h = 0; h < statLabels.Count; h++)
                                {

                                    if (statLabels[h].ClassId == statDetail[0])
                                    {
                                        statLabels[h].Text = statDetail[1];
                                        statLabels[h].TextColor = Color.FromHex("#5D5B5B");
                                    }
                                }

                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    // Age in whole years: the time since the birthday is added to 1 January of
                    // year 1, and 1 is subtracted from the result year. For example, 30 years and
                    // 2 months lands in year 31, which gives 30.
                    DateTime dt = new DateTime();
                    DateTime adBirthday = adDetails.DOB;

                    TimeSpan span = DateTime.Now - adBirthday;
                    int userAge = (dt + span).Year - 1;
                    string userAgeString = (userAge).ToString() + " YO";

                    // The age goes in front of height, weight and the attributes, so the summary
                    // reads "30 YO | ...".
                    if (adDetails.ShowAge == true)
                    {
                        statSummary = userAgeString + " | " + statSummary;
                    }



                    if (adDetails.ShowAge == false)
                    {
                        AgeLabel.Text = "No Response";
                        AgeLabel.TextColor = Color.FromHex("#5D5B5B");
                    }
                    else
                    {
                        AgeLabel.Text = userAgeString;
                        AgeLabel.TextColor = Color.White;
                    }



                    AdStatsLabel.Text = statSummary;

                    //Get Location
                    Settings.AdSearchRadius = adDetails.Radius;
                    Settings.AdSearchLat = adDetails.Lat;
                    Settings.AdSearchLon = adDetails.Lng;
                    // The ad radius is used in metres to set the size of the map region around the
                    // ad's position.
                    Position adCenterLocation = new Position(adDetails.Lat, adDetails.Lng);
                    customMap.MoveToRegion(MapSpan.FromCenterAndRadius(adCenterLocation, Distance.FromMeters(adDetails.Radius)));

                    //Get Category
                    catpreviewbadge.Source = adDetails.Category.ToLower().Replace(" ", "") + "previewbadge.png";

                    // Refilled from the same images as the photo slots, so swiping starts over
                    // with this ad's photos.
                    RSVPImageList.Clear();

                    foreach (ServerImage image in adDetails.Images)
                    {
                        Bug("GetUserMessageDetails adding Image URL: " + image.Url.ToString());
                        RSVPImageList.Add(image.Url.ToString());
                    }

                    // The last valid index for the swipe wrap; with no images it is -1.
                    MaxImages = (adDetails.Images.Count) - 1;

                    ShowLoading(false);

                    // The expired popup comes after the page is filled, so the details stay
                    // visible underneath it; iOS and other platforms use different popup pages.
                    if (adDetails.Expired)
                    {
                        await PopupNavigation.Instance.PushAsync(Device.RuntimePlatform == Device.iOS ? (PopupPage)new View.PopupPages.AdExpiredPopupPage(ThisAd) : new View.PopupPages.AdExpiredAndroidPopupPage(ThisAd));
                    }

                }
                else
                {
                    Bug(" Did Not Return ACK");
                    await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                    ShowLoading(false);

                    // Not awaited; the page closes after the user dismisses the alert.
                    Application.Current.MainPage.Navigation.PopAsync();

                }
            }
            catch (Exception)
            {
                // Reached on parse errors, missing fields, a bad number and the like, all handled
                // the same way as a non-ACK status.
                Bug(" Did Not Return ACK");
                await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();



            }
        }

        /// <summary>
        /// Downloads the photo with WebClient and returns before the download ends; all the work is
        /// in the completion handler. The handler writes the raw bytes to a new file, loads it with
        /// FFImageLoading, adds two circle borders, and writes the PNG result back to the same
        /// path.
        /// </summary>
        async Task SaveCircularImage(string imageURL, bool IsHost)
        {

            WebClient client = new WebClient();
            // e.Result throws when the download failed, so the handler ends here without writing a
            // file.
            client.DownloadDataCompleted += async (s, e) =>
            {
                byte[] bytes;
                try
                {
                    bytes = e.Result; // get the downloaded data
                }
                catch (Exception ex)
                {
                    // A failed download leaves the icon disabled and the marker as it was.
                    Bug("Download First Picture Failed: " + ex.ToString());
                    return;
                }

                string libraryPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                Random random = new Random();
                // A random number in the name gives each run its own file name; the path is stored
                // in Settings so later screens can find it.
                string name = "tempfirstpic" + random.Next().ToString() + ".png";
                string localPath = Path.Combine(libraryPath, name);
                Settings.AdSearchTempFirstPic = localPath; //set the path for the next time.

                await Task.Run(() =>
                {
                    // File.Delete does nothing when the file doesn't exist, so these steps don't
                    // fail on a new name.
                    File.Delete(localPath);

                });

                await Task.Run(() =>
                {
                    File.Delete(localPath);

                });

                await Task.Run(() =>
                {
                    File.WriteAllBytes(localPath, bytes); // writes to local storage
                });

                List<ITransformation> transformation;

                if (IsHost)
                {
                    // The first CircleTransformation gives a 45-wide ring, red for hosts and
                    // off-white for travellers; the second adds a 1-wide red outer edge.
                    transformation = new List<ITransformation> { new CircleTransformation(45, "#CC2326"), new CircleTransformation(1, "#ff0000") };
                }
                else
                {
                    transformation = new List<ITransformation> { new CircleTransformation(45, "#F8F8F8"), new CircleTransformation(1, "#FF0000") };
                }

                // Loads the raw file saved above, so the raw bytes have to be on disk before this
                // step runs.
                var imgStream = await ImageService.Instance.LoadFile(localPath)
                                   .Transform(transformation)
                                    .AsPNGStreamAsync();
                var data = ReadFully(imgStream);

                await Task.Run(() =>
                {
                    File.WriteAllBytes(localPath, data);
                });

                Bug("Saved Circle Image To: " + localPath);
                // The circular file is complete at this point, so the host/travel icon can now be
                // enabled, and the map's marker can show it.
                HostOrTravelImage.IsEnabled = true;
                customMap.Pins.Clear();
                // The marker is placed at the ad position stored in Settings by GetAdDetailsAsync,
                // which runs before this handler.
                customMap.Pins.Add(new CustomPinUnMove { Type = PinType.Place, Position = new Position(Settings.AdSearchLat, Settings.AdSearchLon), Label = "Ad", Address = "" });

            };

            var url = new Uri(imageURL);
            // Starts the download in the background; the handler above runs when it ends.
            client.DownloadDataAsync(url);
        }

        /// <summary>
        /// Copies the rest of the stream into memory and returns the bytes; the caller still owns
        /// the input stream.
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
        /// Enables all five slots, then disables the slots above imageCount. For example, 2
        /// disables slots 3 to 5; a count of 0, or of 5 or more, leaves all five enabled.
        /// </summary>
        void DisableEmptyImages(int imageCount)
        {
            AddPhoto1.IsEnabled = true;
            AddPhoto2.IsEnabled = true;
            AddPhoto3.IsEnabled = true;
            AddPhoto4.IsEnabled = true;
            AddPhoto5.IsEnabled = true;

            if (imageCount < 5)
            {
                if (imageCount == 4)
                {
                    AddPhoto5.IsEnabled = false;
                }
                else
                {
                    if (imageCount == 3)
                    {
                        AddPhoto5.IsEnabled = false;
                        AddPhoto4.IsEnabled = false;
                    }
                    else
                    {
                        if (imageCount == 2)
                        {
                            AddPhoto5.IsEnabled = false;
                            AddPhoto4.IsEnabled = false;
                            AddPhoto3.IsEnabled = false;

                        }
                        else
                        {
                            if (imageCount == 1)
                            {
                                AddPhoto5.IsEnabled = false;
                                AddPhoto4.IsEnabled = false;
                                AddPhoto3.IsEnabled = false;
                                AddPhoto2.IsEnabled = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one stats row per lookup field, keeping the value labels in statLabels, then
        /// loads the ad whose attributes fill them.
        /// </summary>
        public async Task GetTableAsync()
        {
            ShowLoading(true);
            try
            {
                GetTablesObjects getTableObj = JsonConvert.DeserializeObject<GetTablesObjects>(await HelperMethods.Instance.ServerGetRequestAsync(APIs.GET_TABLES));
                if (getTableObj.Status == "ACK")
                {
                    // Each lookup field gets its own row under StatsOverylaySubStatsStacklayout;
                    // on failure, statLabels stays empty and the ad's attributes only appear in
                    // the summary.
                    statLabels = HelperMethods.Instance.AddStatRows(getTableObj, StatsOverylaySubStatsStacklayout);
                }
                else
                {
                    Bug("GetTable Did Not Return ACK");
                }
            }
            catch (Exception ex)
            {
                Bug("GetTable Failed: " + ex.ToString());
            }
            ShowLoading(false);
            // Runs even when the table request failed, so the ad still loads.
            await GetAdDetailsAsync();
        }

        /// <summary>
        /// On iOS, true adds the spinner to mainGrid and false removes it; on other platforms it
        /// just turns loadingSpinner on or off.
        /// </summary>
        private void ShowLoading(bool show)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (show)
                {
                    Grid.SetRow(iosLoadingSpinner, 4);
                    mainGrid.Children.Add(iosLoadingSpinner);
                }
                else
                {
                    mainGrid.Children.Remove(iosLoadingSpinner);
                }
            }
            else
            {
                loadingSpinner.IsRunning = show;
            }
        }

        private Task<string> ServerGetAsync(string url, JObject json)
        {
            return HelperMethods.Instance.ServerGetAsync(url, json);
        }

        private Task WaitForRetry()
        {
            // The fixed 5-second pause between fetch tries in GetAdDetailsAsync.
            return Task.Delay(5000);
        }

        private string ConvertToFT(int centimetres) => HelperMethods.Instance.ConvertToFT(centimetres);

        private string ConvertToLB(double kg) => HelperMethods.Instance.ConvertToLB(kg);

        /// <summary>
        /// Shows "Open" for open-time ads, otherwise a lower-case 12-hour time with the invariant
        /// culture; for example, 19:30 gives "Meet Time: 7:30pm".
        /// </summary>
        private string GetMeetTime(DateTime adTime)
        {
            return "Meet Time: " + (openTime ? "Open" : adTime.ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLower());
        }

        /// <summary>
        /// Looks up a named CachedImage from the XAML; a name with no matching control returns
        /// null.
        /// </summary>
        private CachedImage GetImageControl(string PhotoIDSlot)
        {
            return this.FindByName<CachedImage>(PhotoIDSlot);
        }



    }


}
