/*
 * Shows a read-only preview of an ad draft whose fields and up to five photo file paths are held
 * in Settings, and submits it to the server. The constructor fills labels from Settings and builds
 * the date and meet-time text, which also rewrites Settings.UserAdDate and
 * Settings.UserAdDateTime. It then loads the photo files that still exist into thumbnails and the
 * swipe list, and starts rendering a circular copy of the first image. Tapping a thumbnail opens a
 * large photo that swipes backward through RSVPImageList, while the stats and map overlays slide
 * or fade in, with CurOverlay naming the open one. The isClicked flag guards the Back, Discard and
 * Next buttons, and CreateAdAsync posts the ad with base64 photos and, on ACK, clears the draft
 * and replaces this page with the ad browsing page.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.DependencyServices;
using CalraRen.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalraRen
{
    public partial class AdCreation_Ad_Preview : ContentPage
    {
        /// <summary>
        /// Paths of the photos found on disk, appended in slot order 1 to 5 by
        /// LoadSavedPhotosAsync; the swipe index points into this list.
        /// </summary>
        List<string> RSVPImageList = new List<string>();
        /// <summary>
        /// Index into RSVPImageList of the photo shown large; AddPhotoImage_Tapped sets it from the
        /// thumbnail's slot number minus one and RightSwipe moves it.
        /// </summary>
        int CurrentRSVPImageSwipe;
        /// <summary>
        /// Last valid index of RSVPImageList (Count - 1), used as the wrap target when a swipe goes
        /// below index 0.
        /// </summary>
        int MaxImages;
        /// <summary>
        /// Names the open overlay: "Image", "Stat" or "Map", or empty when none is open.
        /// </summary>
        string CurOverlay = "";
        /// <summary>
        /// True while a button action runs; a tap on Back, Discard or Next meanwhile only shows
        /// isClickedMessage in a toast.
        /// </summary>
        bool isClicked;
        string isClickedMessage = "Please wait...";
        System.Timers.Timer TimeTillAd_Timer = new System.Timers.Timer();

        public AdCreation_Ad_Preview()
        {
            // The page hides the navigation bar and handles going back through
            // Back_Button_Clicked.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            AdHeadlineLabel.Text = "\"" + Settings.UserAdHeadline + "\"";
            AdHostTravelLabel.Text = "Looking To: " + Settings.UserHostOrTravel;
            HostOrTravelImage.Source = Settings.UserHostOrTravel == "Host" ? "house.png" : "legs.png";
            AdDescriptionLabel.Text = Settings.UserAdDescription;
            // ShowAdTime sets the date label and, for a timed ad, trims Settings.UserAdDate and
            // stores the parsed date and time in Settings.UserAdDateTime; GetMeetTime then gives
            // the time-of-day text.
            ShowAdTime();
            AdNearPostalCodeLabel.Text = GetMeetTime();
            // LoadSavedPhotosAsync is async void, so the constructor carries on before the
            // thumbnails are filled.
            LoadSavedPhotosAsync();
            // The returned task isn't awaited, but the new file path is stored in Settings before
            // the method's first await, so it is set by the time the constructor ends, even though
            // the file is written later.
            SaveCircularImage(Settings.UserHostOrTravel == "Host");
        }

        /// <summary>
        /// A right swipe shows the previous photo in RSVPImageList.
        /// </summary>
        private void CurrentRSVPImageSwipeRight(object sender, SwipedEventArgs e)
        {
            RightSwipe();
        }

        /// <summary>
        /// Builds the final request URL through the shared HelperMethods instance.
        /// </summary>
        string MakeRequest(string url)
        {
            return HelperMethods.Instance.MakeRequest(url);
        }

        /// <summary>
        /// Posts the ad held in Settings with its photos as base64 PNG data; on ACK the draft is
        /// cleared and the user's ads are shown.
        /// </summary>
        async Task CreateAdAsync()
        {
            // Every body field comes straight from Settings; "Host" is true only when
            // UserHostOrTravel is exactly "Host", and any other value is sent as false.
            JObject json = new JObject
            {
                { "encUserGUID", Settings.UserGuid },
                { "Headline", Settings.UserAdHeadline },
                { "Description", Settings.UserAdDescription },
                { "Category", Settings.UserAdCategory },
                { "Host", Settings.UserHostOrTravel == "Host" },
                { "Lat", Settings.UserAdLat },
                { "Lng", Settings.UserAdLon },
                { "Radius", Settings.AdSearchRadius },
                { "OpenTime", Settings.OpenTime }
            };
            JArray images = new JArray();
            try
            {
                // Called for its side effect: for a timed ad it rewrites Settings.UserAdDateTime,
                // which the next line parses; the returned text is dropped.
                GetMeetTime();
                // The stored local date and time is parsed in the device culture and sent as UTC,
                // e.g. a local 18:30 on a device at UTC+2 goes out as a value ending in
                // T16:30:00Z; a value that can't be parsed lands in the catch, which shows the
                // error alert, and nothing is sent.
                json.Add("MeetTime", DateTime.Parse(Settings.UserAdDateTime).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
                // Slots 1 to 5 are read in order; empty paths and missing files are skipped, so
                // Images can hold anywhere from zero to five entries.
                for (int i = 1; i < 6; i++)
                {
                    string photo = GetPhotoSavedSlot(i);
                    if (photo != "" && System.IO.File.Exists(photo))
                    {
                        // Each file is read whole and sent as base64 with ContentType image/png,
                        // whatever format the file's bytes are in.
                        images.Add(new JObject { { "ContentType", "image/png" }, { "ImageData", Convert.ToBase64String(System.IO.File.ReadAllBytes(photo)) } });
                    }
                }
                json.Add("Images", images);

                // The reply text is deserialized into AdDetailsObject; an exception from the
                // request or from reading result.Status goes to the catch below.
                var result = JsonConvert.DeserializeObject<AdDetailsObject>(await HelperMethods.Instance.ServerGetAsync(APIs.CREATE_ADVERT, json));
                Bug("Create Ad Response: " + result.Status);
                if (result.Status == "ACK")
                {
                    // On success the advert count is raised and the headline, description and
                    // photo paths are cleared before navigating, so the next draft starts without
                    // them.
                    Settings.AdvertCount++;
                    ClearAdDetails();
                    isClicked = false;
                    // The browsing page is pushed first, and the loop then removes this preview
                    // and any AdCreation page beneath it, so going back from browsing skips the
                    // creation flow; ToList copies the stack so the loop doesn't walk the
                    // collection that RemovePage changes.
                    await Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing(true));
                    foreach (var page in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                    {
                        if (page.ToString() == "CalraRen.AdCreation" || page == this)
                        {
                            Application.Current.MainPage.Navigation.RemovePage(page);
                        }
                    }
                    // Returns early because isClicked was already reset above.
                    return;
                }
                await DisplayAlert("Error", "There was an Error Creating this Ad.", "OK");
            }
            catch (Exception ex)
            {
                Bug("Create Ad Failed: " + ex.ToString());
                await DisplayAlert("Error", "There was an Error Creating this Ad.", "OK");
            }
            // Reached after either failure alert, so Next can be tapped again.
            isClicked = false;
        }

        /// <summary>
        /// Moves the large photo one place back and wraps from index 0 to MaxImages; with three
        /// photos and index 0, successive swipes show indices 2, 1, 0. With one photo nothing
        /// happens, and any indexing or loading exception is caught, leaving BigPhoto hidden.
        /// </summary>
        async void RightSwipe()
        {
            if (RSVPImageList.Count == 1)
            {
                return;
            }

            // The photo stays hidden while its source is replaced and is shown again after a
            // second 100 ms delay.
            BigPhoto.IsVisible = false;
            await Task.Delay(100);

            try
            {
                Bug("Current RSVP Swipe Right: " + CurrentRSVPImageSwipe);


                CurrentRSVPImageSwipe--;
                if (CurrentRSVPImageSwipe < 0)
                {
                    CurrentRSVPImageSwipe = MaxImages;
                }
                if (RSVPImageList[CurrentRSVPImageSwipe].StartsWith("http"))
                {
                    // The disk cache entry for the URL is dropped and the URL source has caching
                    // turned off, so the image is fetched from the network again rather than
                    // served from a cache.
                    await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(RSVPImageList[CurrentRSVPImageSwipe], FFImageLoading.Cache.CacheType.Disk, true);

                    BigPhoto.Source = new UriImageSource { Uri = new Uri(RSVPImageList[CurrentRSVPImageSwipe]), CachingEnabled = false, CacheValidity = new TimeSpan(0) };
                }
                else
                {
                    // Local paths also have their disk cache entry dropped before the path is set
                    // as the source.
                    await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(RSVPImageList[CurrentRSVPImageSwipe], FFImageLoading.Cache.CacheType.Disk, true);


                    BigPhoto.Source = RSVPImageList[CurrentRSVPImageSwipe];
                }
                await Task.Delay(100);

                BigPhoto.IsVisible = true;
            }
            catch (Exception)
            {
                Bug("Error Swiping Image");
            }
        }

        /// <summary>
        /// Parses text such as "5ft 10in": feet are the digits before the first 'f', and inches the
        /// second space-separated token up to its 'i'; 5 * 30.48 + 10 * 2.54 = 177.8, which gives
        /// 178. Text in any other shape throws.
        /// </summary>
        private int ConvertToCM(string height)
        {
            int ft = int.Parse(height.Split('f')[0]);
            int inch = int.Parse(height.Split(' ')[1].Split('i')[0]);

            // Math.Round uses banker's rounding, so an exact .5 goes to the even number; the
            // result is formatted and parsed back to an int.
            return int.Parse(Math.Round((ft * 30.48) + (inch * 2.54), 0).ToString());
        }
        private string ConvertToFT(int centimetres)
        {
            try
            {
                double decFootFeet;

                // Example: 178 / 30.48 = 5.84, so feet = 5 and 0.84 * 12 rounds to 10, giving "5ft
                // 10in"; 182 cm gives 5.97, whose 11.65 inches round to 12 and become "6ft 0in".
                decFootFeet = centimetres / 30.48;
                // The feet and the rest are taken from the number itself, not from its text, so
                // the culture's decimal separator and a whole quotient don't matter. Inches that
                // round up to 12 make one more foot.
                int feet = (int)Math.Floor(decFootFeet);
                double roundedInches;
                roundedInches = Math.Round((decFootFeet - feet) * 12, 0);
                if (roundedInches == 12)
                {
                    feet++;
                    roundedInches = 0;
                }
                int inches = int.Parse(roundedInches.ToString());

                return feet.ToString() + "ft " + inches.ToString() + "in";
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Multiplies by 2.2046 and rounds to whole pounds, e.g. 70 kg gives 154.3, shown as "154".
        /// </summary>
        public String ConvertToLB(double kg)
        {
            return Math.Round((kg * 2.2046), 0).ToString();
        }
        /// <summary>
        /// Divides without rounding, so 154 lb gives about 69.85 with many decimals, formatted with
        /// the current culture's decimal separator.
        /// </summary>
        public String ConvertToKG(double lb)
        {
            return (lb / 2.2046).ToString();
        }
        /// <summary>
        /// Builds the final URL with MakeRequest, sends a GET with a 20-second timeout and returns
        /// the body text whatever the HTTP status; a timeout surfaces to the caller as an
        /// exception.
        /// </summary>
        public async Task<string> LoginServerGetAsync(string originalUrl)
        {
            String query = MakeRequest(originalUrl);
            Bug("Final Query: " + query);
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            var response = await client.GetAsync(query);
            Bug(response.ToString());
            var content = response.Content.ReadAsStringAsync().Result;
            Bug(content);
            return content;
        }
        /// <summary>
        /// All five thumbnails are enabled first. Only when slot 5 is empty is each of slots 2 to 5
        /// disabled if its own path is empty, and slot 1 always stays enabled; if slot 5 holds a
        /// photo, every thumbnail stays enabled.
        /// </summary>
        void DisableEmptyImages()
        {
            AddPhoto1.IsEnabled = true;
            AddPhoto2.IsEnabled = true;
            AddPhoto3.IsEnabled = true;
            AddPhoto4.IsEnabled = true;
            AddPhoto5.IsEnabled = true;
            if (!CheckIfPhotoIsSet("AddPhoto5"))
            {
                if (!CheckIfPhotoIsSet("AddPhoto5"))
                {
                    AddPhoto5.IsEnabled = false;
                }
                if (!CheckIfPhotoIsSet("AddPhoto4"))
                {
                    AddPhoto4.IsEnabled = false;
                }
                if (!CheckIfPhotoIsSet("AddPhoto3"))
                {
                    AddPhoto3.IsEnabled = false;
                }
                if (!CheckIfPhotoIsSet("AddPhoto2"))
                {
                    AddPhoto2.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// The tapped CachedImage's ClassId picks which thumbnail's source is shown large and sets
        /// the swipe index to its slot minus one. An unknown ClassId keeps the previous source and
        /// index but still opens the overlay.
        /// </summary>
        private void AddPhotoImage_Tapped(object sender, EventArgs e)
        {
            // Raises the zoom reset event only if something has subscribed to it, so the large
            // view can start unscaled.
            ImageZoom.ResetScaleDetailsPage?.Invoke(this, new EventArgs());
            CurOverlay = "Image";
            var thisImg = (FFImageLoading.Forms.CachedImage)sender;
            Bug(thisImg.ClassId);
            if (thisImg.ClassId == "AddPhoto1")
            {
                BigPhoto.Source = AddPhoto1.Source;
                CurrentRSVPImageSwipe = 0;
            }
            else if (thisImg.ClassId == "AddPhoto2")
            {
                BigPhoto.Source = AddPhoto2.Source;
                CurrentRSVPImageSwipe = 1;
            }
            else if (thisImg.ClassId == "AddPhoto3")
            {
                BigPhoto.Source = AddPhoto3.Source;
                CurrentRSVPImageSwipe = 2;
            }
            else if (thisImg.ClassId == "AddPhoto4")
            {
                BigPhoto.Source = AddPhoto4.Source;
                CurrentRSVPImageSwipe = 3;
            }
            else if (thisImg.ClassId == "AddPhoto5")
            {
                BigPhoto.Source = AddPhoto5.Source;
                CurrentRSVPImageSwipe = 4;
            }

            BigPicFrameLayout.IsVisible = true;
        }
        /// <summary>
        /// Closing the large view also clears its source, so it holds no image until the next tap.
        /// </summary>
        private void BigPhotoTapped(object sender, EventArgs e)
        {
            CurOverlay = "";
            BigPicFrameLayout.IsVisible = false;
            BigPhoto.Source = null;
        }

        /// <summary>
        /// The stats overlay is placed at the grid's full height, just out of view below it, and
        /// then slides up over 300 ms to sit below the photo and headline frames plus 10 units. The
        /// animation isn't awaited, so CurOverlay changes at once.
        /// </summary>
        private void StatsFrame_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "Stat";
            StatsFrameLayout.IsVisible = false;
            StatsOverlayFrameLayout.TranslationY = mainGrid.Height;
            StatsOverlayFrameLayout.IsVisible = true;
            StatsOverlayFrameLayout.TranslateTo(0, 0 + PhotosFrame.Height + AdHeadlinesFrame.Height + 10, 300);

        }

        private void TravelHostImage_Tapped(object sender, EventArgs e)
        {
            // Latitude and longitude are stored as strings and parsed with the device culture;
            // text that doesn't parse throws out of the tap handler.
            var position = new Xamarin.Forms.Maps.Position(double.Parse(Settings.UserAdLat), double.Parse(Settings.UserAdLon)); // Latitude, Longitude

            var pin = new CustomPinUnMove
            {
                Type = Xamarin.Forms.Maps.PinType.Place,
                Position = position,
                Label = "Ad",
                Address = "394 Pacific Ave, San Francisco CA",
                Id = "Xamarin",
                Url = "http://xamarin.com/about/"
            };
            // The circle and the visible region both take Settings.AdSearchRadius as metres, so
            // the map frames the whole search radius around the ad position.
            customMap.Circle = new CustomCircleStatic
            {
                Position = position,
                Radius = Settings.AdSearchRadius
            };
            // CustomPins is replaced with a one-pin list, while the same pin is also added to the
            // map's Pins collection.
            customMap.CustomPins = new List<CustomPinUnMove> { pin };

            customMap.Pins.Add(pin);

            customMap.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMeters(Settings.AdSearchRadius)));

            CurOverlay = "Map";
            AdDescriptionFrameLayout.IsVisible = false;
            StatsFrameLayout.IsVisible = false;
            StatsOverlayFrameLayout.IsVisible = false;
            // The map overlay starts fully transparent and fades in over 100 ms, while the
            // description and stats frames are hidden beneath it.
            MapOverlayFrameLayout.Opacity = 0;
            MapOverlayFrameLayout.IsVisible = true;
            MapOverlayFrameLayout.FadeTo(1, 100);

        }

        /// <summary>
        /// The overlay slides back down to the grid's height before both overlays are hidden, so it
        /// isn't cut off mid-animation.
        /// </summary>
        private async void StatsOverlayFrame_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "";
            AdDescriptionFrameLayout.IsVisible = true;
            StatsFrameLayout.IsVisible = true;

            await StatsOverlayFrameLayout.TranslateTo(0, mainGrid.Height, 300);
            StatsOverlayFrameLayout.IsVisible = false;
            MapOverlayFrameLayout.IsVisible = false;
        }

        /// <summary>
        /// The fade-out only runs when the map overlay is showing, and the overlay is hidden once
        /// the 75 ms fade has finished.
        /// </summary>
        private async void MapOverlayFrame_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "";
            AdDescriptionFrameLayout.IsVisible = true;
            StatsFrameLayout.IsVisible = true;
            StatsOverlayFrameLayout.IsVisible = false;

            if (MapOverlayFrameLayout.IsVisible)
            {
                await MapOverlayFrameLayout.FadeTo(0, 75);
                MapOverlayFrameLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// For a timed ad, trims UserAdDate to its first 10 characters, removes " 1", appends the
        /// start time, stores the parsed value in Settings.UserAdDateTime and returns 12-hour text;
        /// e.g. 14:05 gives "Meet Time: 2:05pm", 00:00 gives "12:00am" and 12:30 gives "12:30pm".
        /// Open ads return "Meet Time: Open".
        /// </summary>
        private string GetMeetTime()
        {
            try
            {
                if (!Settings.OpenTime)
                {
                    if (Settings.UserAdDate.Length > 10)
                    {
                        Settings.UserAdDate = Settings.UserAdDate.Substring(0, 10);
                    }
                    Settings.UserAdDate = Settings.UserAdDate.Replace(" 1", "");

                    string dateString = Settings.UserAdDate + " " + Settings.UserAdStartTime;
                    DateTime dt = DateTime.Parse(Settings.UserAdDate);
                    DateTime dt2 = DateTime.Parse(dateString);
                    Settings.UserAdDateTime = dt2.ToString();

                    int hour = dt2.TimeOfDay.Hours;
                    // Minute 0 is marked "0" so that the branches below can write ":00"; other
                    // minutes get two digits, e.g. 5 becomes "05".
                    string min = dt2.Minute == 0 ? "0" : dt2.Minute.ToString("00");
                    string hourText = "";
                    // Hours 0 to 12 come here: 12 is pm, 0 is shown as 12am, and 1 to 11 are am;
                    // hours 13 to 23 have 12 subtracted and are pm.
                    if (hour < 13)
                    {
                        if (hour == 12)
                        {
                            hourText = hour.ToString();
                            if (min == "0")
                            {
                                min = ":00" + "pm";
                            }
                            else
                            {
                                min = ":" + min + "pm";
                            }
                        }
                        else if (hour == 0)
                        {
                            hourText = "12";
                            if (min == "0")
                            {
                                min = ":00" + "am";
                            }
                            else
                            {
                                min = ":" + min + "am";
                            }
                        }
                        else
                        {
                            hourText = hour.ToString();
                            if (min == "0")
                            {
                                min = ":00" + "am";
                            }
                            else
                            {
                                min = ":" + min + "am";
                            }
                        }

                    }
                    else
                    {
                        hourText = (hour - 12).ToString();
                        if (min == "0")
                        {
                            min = ":00" + "pm";
                        }
                        else
                        {
                            min = ":" + min + "pm";
                        }
                    }

                    return "Meet Time: " + hourText + min;
                }
                else
                {
                    // For an open ad with a date but no start time, the date alone is parsed and
                    // stored in UserAdDateTime; the label is "Open" in either case.
                    if (!String.IsNullOrEmpty(Settings.UserAdDate) && String.IsNullOrEmpty(Settings.UserAdStartTime))
                    {
                        string dateString = Settings.UserAdDate + " " + Settings.UserAdStartTime;
                        DateTime dt = DateTime.Parse(Settings.UserAdDate);
                        DateTime dt2 = DateTime.Parse(dateString);
                        Settings.UserAdDateTime = dt2.ToString();

                        return "Meet Time: Open";
                    }
                    else
                    {
                        return "Meet Time: Open";
                    }

                }
            }
            catch (Exception)
            {
                // Any parse failure stops the timer and returns a fixed fallback text made of
                // ones; the inner catch returns the same text if Stop itself throws.
                try
                {
                    TimeTillAd_Timer.Stop();
                }
                catch (Exception)
                {
                    return "Meet Time: " + 1.ToString() + ":" + 1.ToString() + ":" + 1.ToString() + ":" + 1.ToString();

                }
                return "Meet Time: " + 1.ToString() + ":" + 1.ToString() + ":" + 1.ToString() + ":" + 1.ToString();
            }

        }

        /// <summary>
        /// Labels the meet date relative to the device's current local date: Today, Yesterday or
        /// Tomorrow, or else the date formatted as dd-MMM-yyyy. Like GetMeetTime it normalizes
        /// UserAdDate and stores UserAdDateTime, but nothing here catches a parse failure, so that
        /// failure throws out of the constructor.
        /// </summary>
        private void ShowAdTime()
        {
            if (!Settings.OpenTime)
            {
                if (Settings.UserAdDate.Length > 10)
                {
                    Settings.UserAdDate = Settings.UserAdDate.Substring(0, 10);
                }
                Settings.UserAdDate = Settings.UserAdDate.Replace(" 1", "");

                string dateString = Settings.UserAdDate + " " + Settings.UserAdStartTime;
                DateTime dt = DateTime.Parse(Settings.UserAdDate);
                // DateTime.Now.Date is local midnight today; comparing it with dt.Date matches on
                // the calendar day only.
                DateTime date2 = DateTime.Now.Date;
                DateTime dt2 = DateTime.Parse(dateString);
                Settings.UserAdDateTime = dt2.ToString();
                Bug("Final Ad Date: " + dt.ToString());
                Bug("Final Ad Time: " + dt2.TimeOfDay.ToString());

                Bug("Today Date: " + date2.ToString() + ", Ad Date: " + dt.Date.ToString());

                if (date2 == dt.Date)
                {
                    Bug("Ad Is For Today");

                    AdTimeLabel.Text = "Meet Date: Today";
                }
                else if (date2.Date.AddDays(-1) == dt.Date)
                {
                    Bug("Ad Is For Yesterday");

                    AdTimeLabel.Text = "Meet Date: Yesterday";


                }
                else if (date2.Date.AddDays(1) == dt.Date)
                {
                    Bug("Ad Is For Tomorrow");

                    AdTimeLabel.Text = "Meet Date: Tomorrow";


                }
                else
                {
                    // The whole formatted date is shown, as a culture's month abbreviation may be
                    // longer than three letters.
                    AdTimeLabel.Text = "Meet Date: " + dt2.Date.ToString("dd-MMM-yyyy");
                }
                Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
            }
            else
            {
                // An open ad gets a relative date only when a date is set and the start time is
                // empty; in any other case the label reads "Open".
                if (!String.IsNullOrEmpty(Settings.UserAdDate) && String.IsNullOrEmpty(Settings.UserAdStartTime))
                {
                    if (Settings.UserAdDate.Length > 10)
                    {
                        Settings.UserAdDate = Settings.UserAdDate.Substring(0, 10);
                    }
                    Settings.UserAdDate = Settings.UserAdDate.Replace(" 1", "");

                    string dateString = Settings.UserAdDate;
                    DateTime dt = DateTime.Parse(Settings.UserAdDate);
                    DateTime date2 = DateTime.Now.Date;
                    DateTime dt2 = DateTime.Parse(dateString);
                    Settings.UserAdDateTime = dt2.ToString();
                    Bug("Final Ad Date: " + dt.ToString());
                    Bug("Final Ad Time: " + dt2.TimeOfDay.ToString());

                    Bug("Today Date: " + date2.ToString() + ", Ad Date: " + dt.Date.ToString());

                    if (date2 == dt.Date)
                    {
                        Bug("Ad Is For Today");

                        AdTimeLabel.Text = "Meet Date: Today";
                    }
                    else if (date2.Date.AddDays(-1) == dt.Date)
                    {
                        Bug("Ad Is For Yesterday");

                        AdTimeLabel.Text = "Meet Date: Yesterday";


                    }
                    else if (date2.Date.AddDays(1) == dt.Date)
                    {
                        Bug("Ad Is For Tomorrow");

                        AdTimeLabel.Text = "Meet Date: Tomorrow";


                    }
                    else
                    {
                        AdTimeLabel.Text = "Meet Date: " + dt2.Date.ToString("dd-MMM-yyyy");
                    }
                    Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
                }
                else
                {
                    AdTimeLabel.Text = "Meet Date: Open";
                }
            }


        }

        /// <summary>
        /// The ratio is computed only when both the page number and the page count are non-zero,
        /// which avoids dividing by zero.
        /// </summary>
        void SetProgressBar(double PageNumber)
        {
            double percNum = Settings.AppAdCreationPageCount;

            if (PageNumber != 0 && Settings.AppAdCreationPageCount != 0)
            {
                var num = PageNumber / percNum;
            }
        }

        /// <summary>
        /// After the user confirms, pushes the settings page; unlike Discard_Button_Clicked, it
        /// neither checks nor sets isClicked and leaves the draft in Settings.
        /// </summary>
        private async void SettingsButton_Tapped(object sender, EventArgs e)
        {
            var answer = await DisplayAlert("Discard this Ad?", "If you Discard this Ad all information entered will be Lost.", "Discard", "Cancel");
            Bug("Answer: " + answer.ToString());
            if (!answer)
            {
                return;
            }
            else
            {

                App.Current.MainPage.Navigation.PushAsync(new UserSettings());

            }


        }

        /// <summary>
        /// isClicked stays set during the pop and for 500 ms after it, so a tap in that window
        /// shows the toast instead of popping again.
        /// </summary>
        private async void Back_Button_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                isClicked = true;
                await App.Current.MainPage.Navigation.PopAsync();
                await Task.Delay(500);
                isClicked = false;
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);

            }
        }

        /// <summary>
        /// The confirmation dialog comes first; only on Discard are the headline, description and
        /// photo paths cleared and the browsing page pushed on top, with this page left in the
        /// stack.
        /// </summary>
        private async void Discard_Button_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                var answer = await DisplayAlert("Discard this Ad?", "If you Discard this Ad all information entered will be Lost.", "Discard", "Cancel");
                Bug("Answer: " + answer.ToString());
                if (answer)
                {

                    isClicked = true;
                    isClickedMessage = "Discarding Ad. Please wait...";
                    ClearAdDetails();
                    await App.Current.MainPage.Navigation.PushAsync(new AdBrowsing(true));
                    await Task.Delay(500);
                    isClicked = false;
                }
                else
                {
                    isClicked = false;

                }



            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        /// <summary>
        /// CreateAdAsync isn't awaited; isClicked stays true until that method resets it on success
        /// or failure.
        /// </summary>
        private void Next_Button_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                isClicked = true;
                isClickedMessage = "Creating Ad. Please wait...";
                CreateAdAsync();

            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);

            }

        }

        /// <summary>
        /// A slot counts as set when its Settings path isn't the empty string; a slot name outside
        /// AddPhoto1 to AddPhoto5 gives false.
        /// </summary>
        bool CheckIfPhotoIsSet(string PhotoIDSlot)
        {
            if (PhotoIDSlot == "AddPhoto1")
            {
                if (Settings.PhotoToAdd1 == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (PhotoIDSlot == "AddPhoto2")
            {
                if (Settings.PhotoToAdd2 == "")

                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (PhotoIDSlot == "AddPhoto3")
            {
                if (Settings.PhotoToAdd3 == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (PhotoIDSlot == "AddPhoto4")
            {
                if (Settings.PhotoToAdd4 == "")

                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (PhotoIDSlot == "AddPhoto5")
            {
                if (Settings.PhotoToAdd5 == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Initializes the media plugin, then for each slot 1 to 5: a set path whose file exists
        /// fills the thumbnail and is appended to RSVPImageList, and a set path whose file is gone
        /// is cleared and its thumbnail reset. Empty slots are left untouched, and an exception in
        /// one slot is swallowed so later slots still load.
        /// </summary>
        public async void LoadSavedPhotosAsync()
        {
            await CrossMedia.Current.Initialize();
            for (int i = 1; i < 6; i++)
            {
                Bug("Loading Image: " + i);
                try
                {
                    string savedPhotoToAdd = GetPhotoSavedSlot(i);
                    string PhotoSlotToFill = "AddPhoto" + i;
                    if (CheckIfPhotoIsSet(PhotoSlotToFill))
                    {
                        if (System.IO.File.Exists(savedPhotoToAdd))
                        {
                            Bug("Checking Photo: " + savedPhotoToAdd);
                            GetImageControl(PhotoSlotToFill).Source = ImageSource.FromFile(savedPhotoToAdd);
                            RSVPImageList.Add(savedPhotoToAdd);
                            // Tracks the last index as photos arrive; e.g. after slots 1 and 3
                            // load, Count is 2 and MaxImages is 1.
                            MaxImages = RSVPImageList.Count - 1;
                        }
                        else
                        {
                            ClearPhotoImage(PhotoSlotToFill);

                        }
                    }

                }
                catch (System.Exception)
                {

                }

            }

        }

        /// <summary>
        /// Maps slot numbers 1 to 5 to the matching PhotoToAdd setting; any other number gives "".
        /// </summary>
        string GetPhotoSavedSlot(int SavedSlot)
        {
            if (SavedSlot == 1)
            {
                return Settings.PhotoToAdd1;
            }
            else if (SavedSlot == 2)
            {
                return Settings.PhotoToAdd2;
            }
            else if (SavedSlot == 3)
            {
                return Settings.PhotoToAdd3;
            }
            else if (SavedSlot == 4)
            {
                return Settings.PhotoToAdd4;
            }
            else if (SavedSlot == 5)
            {
                return Settings.PhotoToAdd5;
            }
            return "";
        }

        /// <summary>
        /// Returns null for a name outside AddPhoto1 to AddPhoto5, so callers must pass one of
        /// those five names.
        /// </summary>
        CachedImage GetImageControl(string PhotoIDSlot)
        {
            CachedImage currentCachedImage = null;
            if (PhotoIDSlot == "AddPhoto1")
            {
                currentCachedImage = AddPhoto1;
            }
            else if (PhotoIDSlot == "AddPhoto2")
            {
                currentCachedImage = AddPhoto2;
            }
            else if (PhotoIDSlot == "AddPhoto3")
            {
                currentCachedImage = AddPhoto3;
            }
            else if (PhotoIDSlot == "AddPhoto4")
            {
                currentCachedImage = AddPhoto4;
            }
            else if (PhotoIDSlot == "AddPhoto5")
            {
                currentCachedImage = AddPhoto5;
            }
            return currentCachedImage;
        }

        /// <summary>
        /// Only the stored paths are emptied; the photo files on disk are not deleted.
        /// </summary>
        void ClearAllPhotos()
        {
            Settings.PhotoToAdd1 = "";
            Settings.PhotoToAdd2 = "";
            Settings.PhotoToAdd3 = "";
            Settings.PhotoToAdd4 = "";
            Settings.PhotoToAdd5 = "";
        }

        /// <summary>
        /// An unknown slot name returns before anything changes; otherwise the slot's path is
        /// emptied and its thumbnail shows the add-photo placeholder.
        /// </summary>
        void ClearPhotoImage(string PhotoIDSlot)
        {
            CachedImage currentCachedImage = null;
            if (PhotoIDSlot == "AddPhoto1")
            {
                Settings.PhotoToAdd1 = "";

                currentCachedImage = AddPhoto1;
            }
            else if (PhotoIDSlot == "AddPhoto2")
            {
                Settings.PhotoToAdd2 = "";

                currentCachedImage = AddPhoto2;
            }
            else if (PhotoIDSlot == "AddPhoto3")
            {
                Settings.PhotoToAdd3 = "";
                currentCachedImage = AddPhoto3;
            }
            else if (PhotoIDSlot == "AddPhoto4")
            {
                Settings.PhotoToAdd4 = "";

                currentCachedImage = AddPhoto4;
            }
            else if (PhotoIDSlot == "AddPhoto5")
            {
                Settings.PhotoToAdd5 = "";

                currentCachedImage = AddPhoto5;
            }
            else
            {
                return;
            }


            currentCachedImage.Source = "addphoto.png";


        }

        /// <summary>
        /// Empty sink for debug messages, so every Bug call has no effect beyond building its
        /// string.
        /// </summary>
        private static void Bug(string msg)
        {
        }


        /// <summary>
        /// Writes a circular PNG of Settings.UserAdFirstImageCircle to a randomly named file in
        /// MyDocuments and stores that path in Settings before any await. The source loads from a
        /// URL when the value starts with "http" and from a local file otherwise, and then goes
        /// through two circle transformations with border widths 45 and 1, whose colours depend on
        /// whether the ad is a host ad.
        /// </summary>
        internal static async Task SaveCircularImage(bool IsHost)
        {
            string PathFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            Random r = new Random();
            string PathResult = "tempfirstpic" + r.Next().ToString() + ".png";

            string localPath = System.IO.Path.Combine(PathFolder, PathResult);
            Settings.UserAdFirstImageCircleNewFile = localPath;

            List<ITransformation> transformations;
            if (IsHost)
            {
                transformations = new List<ITransformation> {
                new CircleTransformation(45, "#CC2326"),
                new CircleTransformation(1, "#ff0000")
            };
            }
            else
            {
                transformations = new List<ITransformation> {
                new CircleTransformation(45, "#F8F8F8"),
                new CircleTransformation(1, "#FF0000")
            };
            }


            var myConvertedResultStream = await (Settings.UserAdFirstImageCircle.StartsWith("http") ? ImageService.Instance.LoadUrl(Settings.UserAdFirstImageCircle) : ImageService.Instance.LoadFile(Settings.UserAdFirstImageCircle)).Transform(transformations).AsPNGStreamAsync();
            // The PNG stream is copied to a byte array, and the file is then written on a worker
            // thread.
            var data = Calendar_DayAds.ReadFully(myConvertedResultStream);

            await Task.Run(() =>
            {
                System.IO.File.WriteAllBytes(localPath, data);
            });


            Bug("Saved Preview Circle Image To: " + localPath);

        }

        /// <summary>
        /// Clears the headline, description and the five photo paths; the category, location,
        /// radius and date settings are kept.
        /// </summary>
        void ClearAdDetails()
        {
            Settings.UserAdHeadline = "";
            Settings.UserAdDescription = "";
            ClearAllPhotos();
        }
    }
}
