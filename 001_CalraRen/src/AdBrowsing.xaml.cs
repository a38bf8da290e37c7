/*
 * Browses ads near the user: SearchAdAsync builds a JSON query from stored search settings and
 * either the device position or a saved custom location, posts it to a signed URL, maps each
 * result to a Person row and binds the rows to the Syncfusion list. Paging state (PageNo,
 * didReachedEnd), the isClicked tap guard and the loading spinner are shared between the search
 * and the UI handlers, and the location and calendar handlers reset PageNo to 1 before searching
 * again. MakeRequest signs each URL with a timestamp, user ID and an HMAC-SHA256 from MakeHmac.
 * The remaining handlers animate the calendar and map overlays and open a tapped ad's detail page.
 */
using FFImageLoading;
using FFImageLoading.Cache;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using XamForms.Controls;
using CalraRen.DependencyServices;
using CalraRen.Helper;
using CalraRen.PopupPages;

namespace CalraRen
{
    public partial class AdBrowsing : ContentPage
    {
        /// <summary>
        /// Static hook that the constructor points at this page's RemoveAdFromList, so other code
        /// can call RemoveDeletedAd(sender, adID) to drop a deleted ad from the visible list; each
        /// new AdBrowsing replaces the previous target.
        /// </summary>
        public static EventHandler<string> RemoveDeletedAd;

        /// <summary>
        /// Built in code rather than XAML because on iOS ShowLoading adds it to mainGrid and
        /// removes it again on demand.
        /// </summary>
        ActivityIndicator iosLoadingSpinner;
        /// <summary>
        /// Rows built from the latest server response only; SearchAdAsync empties it at the start
        /// of every call before refilling it.
        /// </summary>
        List<Person> people = new List<Person>();
        List<Person> tempPeople = new List<Person>();
        /// <summary>
        /// Collection that becomes the list's ItemsSource through the view model; on page 1 it is
        /// replaced by a new instance, on later pages rows are appended to it.
        /// </summary>
        ObservableCollection<Person> adsLVSource = new ObservableCollection<Person>();
        /// <summary>
        /// Last device position found by SearchAdAsync; it is set only when the device location is
        /// the search origin, not for a custom location.
        /// </summary>
        Position UserAdMapPreviewCurrentLocation;
        /// <summary>
        /// Page number sent as PageNo; the location and calendar handlers reset it to 1 so the next
        /// response replaces the list instead of extending it.
        /// </summary>
        int PageNo = 1;
        /// <summary>
        /// Sent unchanged as SortBy in every search request.
        /// </summary>
        int advertSort = 0;
        /// <summary>
        /// Counts consecutive failed search requests; it returns to 0 once any request gets a
        /// response, or after the final failure gives up.
        /// </summary>
        int retrySendCount = 0;
        /// <summary>
        /// Text copied into AdSearchDateTimeLabel whenever a search includes a stored time of day.
        /// </summary>
        string TempTimeSlotLabel = "";
        string isClickedMessage = "";
        string CurOverlay = "";
        /// <summary>
        /// Only when true does a stored time without a date produce a request window and the
        /// per-result hour and minute filter in SearchAdAsync.
        /// </summary>
        bool TimeWasSelected = false;
        /// <summary>
        /// Both default to true, so the first search asks for hosts and travellers together; with
        /// both false the search skips the request altogether.
        /// </summary>
        bool AdSearchHostSelected = true;
        bool AdSearchTravelSelected = true;
        /// <summary>
        /// Busy flag set while a search runs, a location is being chosen or a tapped ad is opening;
        /// the tap handlers check it so a second tap is refused until it clears.
        /// </summary>
        bool isClicked = false;
        /// <summary>
        /// Set when a page after the first comes back empty, marking that no further pages exist;
        /// the location and calendar handlers clear it together with resetting PageNo.
        /// </summary>
        bool didReachedEnd = false;
        bool isLoading = false;

        /// <summary>
        /// Sets up the spinner before InitializeComponent, installs the item template and the
        /// static RemoveDeletedAd hook, shows the stored search date and starts the first search.
        /// </summary>
        public AdBrowsing(bool fromAdCreation)
        {
            iosLoadingSpinner = new ActivityIndicator
            {
                Scale = 2.5,
                Color = Color.FromHex("#C90707"),
                IsEnabled = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            AdListView.ItemTemplate = CreateAdItemTemplate();
            RemoveDeletedAd = RemoveAdFromList;
            // Shows only the text before the first space of the stored date, so a value stored as
            // "D T" displays as "D"; an empty setting shows "---".
            AdSearchDateLabel.Text = Settings.AdSearchDate == "" ? "---" : Settings.AdSearchDate.Split(' ')[0];
            // Not awaited: the constructor returns while the location lookup and request run, and
            // SearchAdAsync fills the list when they finish.
            SearchAdAsync();
        }

        /// <summary>
        /// Finds the first row whose AdID matches and removes it from the bound collection, which
        /// the list view observes; an ID with no matching row changes nothing.
        /// </summary>
        private void RemoveAdFromList(object sender, string adID)
        {
            var deletedAd = adsLVSource.FirstOrDefault(p => p.AdID == adID);
            if (deletedAd != null)
            {
                adsLVSource.Remove(deletedAd);
            }
        }

        /// <summary>
        /// Asks for a best-accuracy fix and stores its coordinates in Settings as strings when one
        /// is found; a null fix or any exception returns null, which makes SearchAdAsync stop
        /// before sending a request.
        /// </summary>
        private async Task<Location> GetLocationAsync()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best));
                if (location != null)
                {
                    Settings.LastPositionLatitude = location.Latitude.ToString();
                    Settings.LastPositionLongitude = location.Longitude.ToString();
                }
                return location;
            }
            catch (Exception ex)
            {
                Bug("Get Location Failed: " + ex.ToString());
                return null;
            }
        }

        private void SettingsButton_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new UserSettings());
        }

        private void CalendarScreenButtonImage_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new CalendarProxy());
        }

        private void UserInbox_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new UserInbox());
        }

        private void ShowNoAdSearchTravelHostSelected(bool show)
        {
            EmptyBrowsingTut.IsVisible = show;
        }

        private void ShowAdCreationPopAlert(bool show)
        {
        }

        private void CheckCrash()
        {
        }

        /// <summary>
        /// Opens the banner row to a height of 50; ChooseLocationImage_Tapped collapses it again by
        /// setting the height to 0.
        /// </summary>
        private void ShowBanners()
        {
            BannerSpace.Height = 50;
        }

        /// <summary>
        /// Hides the calendar, map, map preview and stats overlays and clears CurOverlay;
        /// LockoutFrame is left as it is, and SearchAdAsync is what hides it.
        /// </summary>
        private void CloseAllOverlays()
        {
            CalendarOverlayFrameLayout.IsVisible = false;
            MapOverlayFrameLayout.IsVisible = false;
            MapOverlayFramePreviewLayout.IsVisible = false;
            StatsOverlayFrameLayout.IsVisible = false;
            CurOverlay = "";
        }

        /// <summary>
        /// Marks the custom location as active and restarts paging at page 1 so the new search
        /// replaces the list; being async void, callers continue before the search ends.
        /// </summary>
        private async void CustomLocationSet()
        {
            Settings.AdSearchUseCustomLoc = true;
            PageNo = 1;
            didReachedEnd = false;
            await SearchAdAsync();
        }

        /// <summary>
        /// Same as CustomLocationSet but switches the origin back to the device location.
        /// </summary>
        private async void CustomLocationClear()
        {
            Settings.AdSearchUseCustomLoc = false;
            PageNo = 1;
            didReachedEnd = false;
            await SearchAdAsync();
        }

        /// <summary>
        /// Runs one search: picks the origin, builds the JSON query from Settings and page state,
        /// posts it, retries transport failures, then maps each result to a Person and binds the
        /// merged rows to AdListView.
        /// </summary>
        public async Task SearchAdAsync(bool isScrollingList = false)
        {
            if (isScrollingList)
            {
                tempPeople.Clear();
                tempPeople = people;
            }

            // Each call starts with an empty result buffer, so rows from earlier pages live only
            // in adsLVSource.
            people.Clear();

            ShowLoading(true);
            // Hides and releases the lockout layer so the list can take input again while results
            // load.
            LockoutFrame.IsVisible = false;
            LockoutFrame.InputTransparent = true;

            double latToSearchFrom = 0;
            double LonToSearchFrom = 0;
            // A custom origin comes from the saved search coordinates; otherwise the device
            // location is used, and if none can be found the search stops with the spinner hidden
            // and no request sent.
            if (Settings.AdSearchUseCustomLoc)
            {
                latToSearchFrom = Settings.AdSearchFromLat;
                LonToSearchFrom = Settings.AdSearchFromLon;
            }
            else
            {
                Bug("Search Ads: Finding Location");

                var location = await GetLocationAsync();
                if(location != null)
                {
                    Bug("Search Ads: Found Location");

                    Position myLocationPosition = new Position(location.Latitude, location.Longitude);
                    UserAdMapPreviewCurrentLocation = myLocationPosition;

                    latToSearchFrom = myLocationPosition.Latitude;
                    LonToSearchFrom = myLocationPosition.Longitude;
                }
                else
                {
                    ShowLoading(false);
                    return;
                }
            }

            Bug("Search Ads: Finished Location Search: " + latToSearchFrom + ", " + LonToSearchFrom);

            int RadiusToSearchFrom = 0;
            if (Settings.AdSearchUseCustomLoc)
            {
                // Rounds the saved radius up to a whole number: 12.3 gives Math.Ceiling 13, its
                // string "13", and int.Parse 13.
                RadiusToSearchFrom = int.Parse(Math.Ceiling(Settings.AdSearchAdsInRadius).ToString());
            }
            else
            {
                // Fixed radius used whenever the device location is the origin.
                RadiusToSearchFrom = 75;
            }

            // Blocks ad taps until the search ends; it is cleared again once results are bound, an
            // error alert is shown or the retries give up.
            isClicked = true;

            string getCallResponse = "";

            string tempRequest = Helper.APIs.SEARCH_ADVERT;

            Bug("Query: " + tempRequest);

            //Json Data
            JObject oJson = new JObject();
            // Base fields sent on every search; the date, category, host and keyword fields below
            // are added only when their settings are set.
            oJson.Add("encUserGUID", Settings.UserGuid);
            oJson.Add("PageNo", PageNo);
            oJson.Add("NoExpired", true);
            oJson.Add("SortBy", advertSort);
            oJson.Add("Lat", latToSearchFrom);
            oJson.Add("Lng", LonToSearchFrom);
            oJson.Add("Radius", RadiusToSearchFrom);
            oJson.Add("PerPage", 50);
            oJson.Add("SearchType", 0);

            string TempTimeString = "";
            string thisAdSearchDateStart = "";
            string thisAdSearchDateEnd = "";
            // Three date cases: a date with a time searches that single moment, a date alone
            // searches from the stored value to 11:59:59 PM of that day, and a time alone with
            // TimeWasSelected searches today's time widened a year each way; with neither, no date
            // fields are sent.
            if (Settings.AdSearchDate != "")
            {
                if (Settings.AdSearchDateTime != "")
                {
                    TempTimeString = Settings.AdSearchDate;
                    // Start and end are the same instant, the stored date part plus the stored
                    // time, each parsed as local time and converted to UTC.
                    thisAdSearchDateStart = TempTimeString.Split(' ')[0] + " " + Settings.AdSearchDateTime;
                    thisAdSearchDateEnd = TempTimeString.Split(' ')[0] + " " + Settings.AdSearchDateTime;

                    AdSearchDateTimeLabel.Text = TempTimeSlotLabel;

                    oJson.Add("FromDateTime", DateTime.Parse(thisAdSearchDateStart).ToUniversalTime());
                    oJson.Add("ToDateTime", DateTime.Parse(thisAdSearchDateEnd).ToUniversalTime());
                }
                else
                {
                    TempTimeString = Settings.AdSearchDate;
                    // The start keeps the whole stored string, including its time part, while the
                    // end takes only the date part with 11:59:59 PM, so the window runs to the end
                    // of that day.
                    thisAdSearchDateStart = TempTimeString;
                    thisAdSearchDateEnd = TempTimeString.Split(' ')[0] + " " + "11:59:59 PM";

                    oJson.Add("FromDateTime", DateTime.Parse(thisAdSearchDateStart).ToUniversalTime());
                    oJson.Add("ToDateTime", DateTime.Parse(thisAdSearchDateEnd).ToUniversalTime());
                }
            }
            else
            {
                if (Settings.AdSearchDateTime != "")
                {
                    if (TimeWasSelected)
                    { //Time was selected
                        AdSearchDateTimeLabel.Text = TempTimeSlotLabel;

                        // Today's date as a string supplies the date part, split at its first
                        // space exactly like a stored date.
                        TempTimeString = DateTime.Now.Date.ToString();
                        thisAdSearchDateStart = TempTimeString.Split(' ')[0] + " " + Settings.AdSearchDateTime;
                        thisAdSearchDateEnd = TempTimeString.Split(' ')[0] + " " + Settings.AdSearchDateTime;

                        DateTime myDate = DateTime.Parse(thisAdSearchDateStart);
                        myDate = myDate.ToUniversalTime();
                        DateTime myDateE = DateTime.Parse(thisAdSearchDateEnd);
                        myDateE = myDateE.ToUniversalTime();

                        //Get More Nearby Ads for wider time slots
                        oJson.Add("FromDateTime", myDate.AddDays(-365));
                        // Example: a slot at 18:00 UTC today gives a window from 18:00 a year
                        // earlier to 18:00 a year later; the results loop then narrows the rows to
                        // the slot's exact hour and minute.
                        oJson.Add("ToDateTime", myDateE.AddDays(365));
                    }
                }
            }

            if (Settings.AdSearchCategory != "")
            {
                // Spaces are removed before sending, so a category "A B" is sent as "AB".
                oJson.Add("Category", Settings.AdSearchCategory.Replace(" ", ""));
            }

            // Host filter: both selected sends no Host field, hosts only sends "1", travellers
            // only sends "0", and neither clears the list and shows the empty view without any
            // request.
            if (!AdSearchTravelSelected && !AdSearchHostSelected)
            {
                ShowLoading(false);
                AdListView.ItemsSource = null;
                ShowNoAdSearchTravelHostSelected(true);
                return;
            }
            else if (AdSearchTravelSelected && AdSearchHostSelected)
            {
                ShowNoAdSearchTravelHostSelected(false);
                //Retrieve both Travellers and Host
            }
            else if (AdSearchHostSelected)
            {
                ShowNoAdSearchTravelHostSelected(false);
                oJson.Add("Host", "1");
            }
            else if (AdSearchTravelSelected)
            {
                ShowNoAdSearchTravelHostSelected(false);
                oJson.Add("Host", "0");
            }

            if(Settings.AdSearchKeyword != "")
            {
                oJson.Add("SearchWord", Settings.AdSearchKeyword);
            }

            Bug("Query Json: " + oJson.ToString());

            //api call
            try
            {
                // ServerGetAsync throws, for example on network failure or after its 20-second
                // timeout, and that is what drives the retry branch below.
                getCallResponse = await ServerGetAsync(tempRequest, oJson);
            }
            catch (Exception ex)
            {
                // Failed requests are retried by starting a new search after a 5 second pause.
                // After three retries the counter reaches 3, and the next failure waits 3 seconds,
                // shows a toast and resets the state.
                if(retrySendCount == 3)
                {
                    await Task.Delay(3000);
                    DependencyService.Get<IToast>().Show("Failed to fetch ads. Please check your internet connection.");

                    retrySendCount = 0;
                    isClicked = false;
                    ShowLoading(false);
                }
                else
                {
                    // Starting from 0, failures raise the counter to 1, 2 and 3 with a retry after
                    // each, so four requests are tried in total before the failure toast; each
                    // retry reruns the whole search, location lookup included, and isClicked stays
                    // set throughout.
                    retrySendCount = retrySendCount + 1;

                    await Task.Delay(5000);
                    DependencyService.Get<IToast>().Show(retrySendCount == 1 ? "Attempting to fetch Ads..." : "Fetching Ads...");
                    await SearchAdAsync(isScrollingList);
                }

                return;
            }

            // Any response that arrives, whatever its content, resets the failure count.
            retrySendCount = 0;

            Bug("Response: " + getCallResponse);

            try
            {
                // A parse error or a missing field lands in the catch at the end, which shows the
                // same alert as a non-ACK status.
                var Response = JsonConvert.DeserializeObject<AdSearchObject>(getCallResponse);

                string Status = Response.Status;
                string ProcName = Response.ProcName;
                Bug("Server Response: " + Status);
                Bug("Server Response: " + ProcName);

                // Only the status "ACK" counts as success; anything else shows an error alert and
                // leaves the list as it was.
                if (Status == "ACK")
                {
                    Bug("Success");

                    //Analytics
                    Dictionary<string, string> searchProperties = new Dictionary<string, string>();
                    // The combined analytics value joins email, keyword, category and the origin
                    // rounded to 4 decimals, e.g. a latitude of 12.345678 is sent as 12.3457.
                    searchProperties.Add("Email - Keyword - Category - LOC", Settings.UserEmail + " - " + 
                        Settings.AdSearchKeyword + " - " + 
                        Settings.AdSearchCategory + " - " + 
                        Math.Round(latToSearchFrom, 4) + "," + 
                        Math.Round(LonToSearchFrom, 4));

                    searchProperties.Add("Searched Keyword", Settings.AdSearchKeyword);
                    searchProperties.Add("Searched Category", Settings.AdSearchCategory);

                    Analytics.TrackEvent("Ad Search", searchProperties);

                    AdListView.ListViewCachingStrategy = Syncfusion.ListView.XForms.ListViewCachingStrategy.RecycleTemplate;

                    if (Response.Results.Count > 0)
                    {
                        if(PageNo == 1)
                        {
                            people.Clear();
                        }
                    }

                    // Shows the empty view when this page has no results and nothing is buffered;
                    // the binding step below sets the same view again from the final row count.
                    if (Response.Results.Count < 1 && people.Count < 1)
                    {
                        EmptyBrowsingTut.IsVisible = true;
                    }

                    // An empty page after the first marks the end of the results and tells the
                    // user with a toast.
                    if(Response.Results.Count < 1 && PageNo > 1)
                    {
                        DependencyService.Get<IToast>().Show("End of Nearby Ads.");
                        didReachedEnd = true;
                    }

                    for (int i = 0; i < Response.Results.Count; i++)
                    {
                        var thisRes = Response.Results[i];

                        string TempHostTravelUnlockPics = "";
                        string HostTravelColor = "";
                        string HostTravelPic = "";
                        // Host ads get a red headline, the house icon and host flag "true";
                        // traveller ads get white, the legs icon and "false".
                        if (thisRes.Host)
                        {
                            //Host
                            HostTravelColor = "#FF0000";
                            HostTravelPic = "house.png";
                            TempHostTravelUnlockPics = "true";
                        }
                        else
                        {
                            //Travel
                            HostTravelColor = "#FFFFFF";
                            HostTravelPic = "legs.png";
                            TempHostTravelUnlockPics = "false";
                        }

                        string PhotoCountText = "";
                        // Cnt drives the photo badge, showing how many exist beyond one: Cnt 1
                        // gives no badge text and Cnt 4 gives "+3".
                        if (thisRes.Cnt == 1)
                        {
                            PhotoCountText = "";
                        }
                        else
                        {
                            PhotoCountText = "+" + (thisRes.Cnt - 1).ToString();
                        }

                        //Images
                        await ImageService.Instance.InvalidateCacheEntryAsync(thisRes.ThumbUrl, CacheType.All, true);

                        // Owners get no lock icon and an empty unlock flag; for other users a
                        // locked ad shows the lock icon with flag "true" and an unlocked one shows
                        // the open icon with "false".
                        string LockIcon = "", TempUnlockPics = "";
                        if (thisRes.Owner)
                        {
                            LockIcon = "";
                        }
                        else
                        {
                            if (thisRes.ImagesUnlocked)
                            {
                                LockIcon = "imageunlocked.png";
                                TempUnlockPics = "false";
                            }
                            else
                            {
                                LockIcon = "imagelock.png";
                                TempUnlockPics = "true";
                            }
                        }

                        string IsMessaged = "";
                        // Any message count above zero marks the ad as already messaged in the
                        // packed MessageID.
                        if (thisRes.MessageCnt > 0)
                        {
                            IsMessaged = "true";
                        }
                        else
                        {
                            IsMessaged = "false";
                        }

                        // With a chosen time slot, only ads whose MeetTime hour and minute equal
                        // the slot's UTC hour and minute become rows; others are skipped with
                        // continue. Example: 7:30 PM on a device two hours ahead of UTC becomes
                        // 17:30, so an ad meeting at 17:30 is kept and one at 17:45 is dropped.
                        if (
                            Settings.AdSearchDateTime != "" && TimeWasSelected)
                        {
                            Bug("thisAdSearchDateStart: " + thisAdSearchDateStart);
                            // The slot start is parsed and converted twice, once to read the hour
                            // and once the minute; both come from the same UTC value.
                            var thisStartTime = DateTime.Parse(thisAdSearchDateStart);
                            thisStartTime = thisStartTime.ToUniversalTime();
                            int slotHour = thisStartTime.Hour;
                            thisStartTime = DateTime.Parse(thisAdSearchDateStart);
                            thisStartTime = thisStartTime.ToUniversalTime();
                            int slotMinute = thisStartTime.Minute;
                            if (thisRes.MeetTime.Value.Hour == slotHour)
                            {
                                if (thisRes.MeetTime.Value.Minute == slotMinute)
                                {
                                    // MessageID packs six comma-separated values in this order:
                                    // advert GUID, the result's encUserGUID, Cnt, messaged flag,
                                    // image unlock flag and host flag, e.g.
                                    // "a,u,3,false,true,true".
                                    people.Add(new Person()
                                    {
                                        HeadlineTextColor = HostTravelColor,
                                        HostTravelImage = HostTravelPic,
                                        M4MBadge = thisRes.Category.ToLower() + "badge.png",
                                        Headline = WebUtility.HtmlDecode(thisRes.Headline),
                                        Description = WebUtility.HtmlDecode(thisRes.Description),
                                        AdImage = thisRes.ThumbUrl,
                                        ImageLocked = LockIcon,
                                        PhotoCount = PhotoCountText,
                                        AdID = thisRes.encAdvertGUID,
                                        MessageID = thisRes.encAdvertGUID + "," + thisRes.encUserGUID + "," + thisRes.Cnt + "," + IsMessaged + "," + TempUnlockPics + "," + TempHostTravelUnlockPics,
                                        IsOnline = thisRes.IsOnline,
                                    });
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Without a chosen time slot every result becomes a row, built the
                            // same way as in the filtered branch above.
                            people.Add(new Person()
                            {
                                HeadlineTextColor = HostTravelColor,
                                HostTravelImage = HostTravelPic,
                                M4MBadge = thisRes.Category.ToLower() + "badge.png",
                                Headline = WebUtility.HtmlDecode(thisRes.Headline),
                                Description = WebUtility.HtmlDecode(thisRes.Description),
                                AdImage = thisRes.ThumbUrl,
                                ImageLocked = LockIcon,
                                PhotoCount = PhotoCountText,
                                AdID = thisRes.encAdvertGUID,
                                MessageID = thisRes.encAdvertGUID + "," + thisRes.encUserGUID + "," + thisRes.Cnt + "," + IsMessaged + "," + TempUnlockPics + "," + TempHostTravelUnlockPics,
                                IsOnline = thisRes.IsOnline,
                            });
                        }
                    }

                    // On page 1 rows are collected into a fresh collection that then replaces
                    // adsLVSource; later pages append straight to the existing one.
                    ObservableCollection<Person> tempObsColl = new ObservableCollection<Person>();
                    if (isScrollingList)
                    {
                        foreach (var thisPerson in people)
                        {
                            if(PageNo == 1)
                            {
                                tempObsColl.Add(thisPerson);
                            }
                            else
                            {
                                adsLVSource.Add(thisPerson);
                            }
                        }
                        if (PageNo == 1)
                        {
                            adsLVSource = tempObsColl;
                        }
                        // The empty view follows the final row count, overriding the earlier check
                        // on the raw response.
                        EmptyBrowsingTut.IsVisible = adsLVSource.Count == 0 ? true : false;
                    }
                    else
                    {
                        // Outside scrolling the current collection is emptied first, so a later
                        // page shown this way holds only that page's rows.
                        adsLVSource.Clear();
                        foreach (var thisPerson in people)
                        {
                            if (PageNo == 1)
                            {
                                tempObsColl.Add(thisPerson);
                            }
                            else
                            {
                                adsLVSource.Add(thisPerson);
                            }
                        }
                        if (PageNo == 1)
                        {
                            adsLVSource = tempObsColl;
                        }
                        EmptyBrowsingTut.IsVisible = adsLVSource.Count == 0 ? true : false;
                    }
                    (BindingContext as AdBrowsingVM).adsListView = adsLVSource;
                    AdListView.ItemsSource = (BindingContext as AdBrowsingVM).adsListView;

                    CheckCrash();

                    isClicked = false;
                    ShowLoading(false);
                }
                else
                {
                    Bug("Did Not Return ACK");
                    // Not awaited, so the busy flag and spinner are cleared while the alert is
                    // still open.
                    DisplayAlert("Error", "There was an Error Searching Ads.", "OK");
                    isClicked = false;
                    ShowLoading(false);
                }
            }
            catch (Exception ex)
            {
                Bug("Did Not Return ACK");
                DisplayAlert("Error", "There was an Error Searching Ads.", "OK");
                isClicked = false;
                ShowLoading(false);
                return;
            }
        }

        /// <summary>
        /// Fetches one ad by ID with a signed GET, retrying failures up to three times five seconds
        /// apart; on an ACK it only logs the headline and coordinates, and a non-ACK status or
        /// unreadable response shows an alert and pops the current page.
        /// </summary>
        private async Task DebugGetAdLocationAsync(string adIDToGet, int retry = 0)
        {
            ShowLoading(true);

            string getCallResponse = "";

            // The ad and user IDs go into the query string; MakeRequest then appends the
            // timestamp, user ID and signature.
            string tempRequest = 
                Helper.APIs.GET_ADVERT + 
                "&aid=" + adIDToGet + 
                "&uid=" + Settings.UserGuid;

            try
            {
                getCallResponse = await ServerGetRequestAsync(tempRequest);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                // retry counts 0, 1 and 2 each wait and call again with retry + 1, so at most four
                // requests are made before the toast.
                if (retry < 3)
                {
                    await WaitForRetry();
                    await DebugGetAdLocationAsync(adIDToGet, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the Ad. Please check your internet connection.");
                return;
            }

            try
            {
                var Response = JsonConvert.DeserializeObject<AdDetailsObject>(getCallResponse);

                string Status = Response.Status;
                string ProcName = Response.ProcName;

                if (Status == "ACK")
                {
                    Bug(Response.Headline + "," + Response.Lat + "," + Response.Lng);
                    ShowLoading(false);
                }
                else
                {
                    Bug(" Did Not Return ACK");

                    await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                    ShowLoading(false);

                    Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                ShowLoading(false);

                Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        
        //Overlay Tappers
        private async void MapOverlayFramePreview_Tapped(object sender, EventArgs e)
        {
            // Closes the map overlays and returns to the stats view, reopening the banner row when
            // banners are enabled.
            CurOverlay = "";

            StatsFrameLayout.IsVisible = true;
            StatsOverlayFrameLayout.IsVisible = false;

            if (Settings.UseBanners)
            {
                ShowBanners();
            }

            if (MapOverlayFrameLayout.IsVisible)
            {
                // The fade and both scale animations run together, about 200 ms in all; the layout
                // is hidden only after they finish so the animation stays visible.
                await Task.WhenAll(
                    MapOverlayFrameLayout.FadeTo(0, 200, Easing.BounceIn),
                    MapOverlayFrameLayout.ScaleYTo(0, 100, Easing.Linear),
                    MapOverlayFrameLayout.ScaleXTo(0, 100, Easing.Linear)
                    );

                MapOverlayFrameLayout.IsVisible = false;
            }
            if (MapOverlayFramePreviewLayout.IsVisible)
            {
                // The preview only fades, over 75 ms, before being hidden.
                await MapOverlayFramePreviewLayout.FadeTo(0, 75);
                MapOverlayFramePreviewLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Posts oJson as a UTF-8 JSON body to the URL signed by MakeRequest with a 20-second
        /// timeout and returns the response body as text, whatever its HTTP status; exceptions from
        /// the post reach the caller, where SearchAdAsync retries. silent suppresses only the
        /// logging.
        /// </summary>
        public async Task<string> ServerGetAsync(string originalUrl, JObject oJson, bool silent = false)
        {
            string RequestConstructed = MakeRequest(originalUrl);

            if (!silent)
            {
                Bug("Final Query: " + RequestConstructed);
            }

            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);

            HttpContent contentPost = new StringContent(oJson.ToString(), Encoding.UTF8, "application/json");

            if (!silent)
            {
                Bug("Json Query Length: " + oJson.ToString().Length.ToString());
            }

            HttpResponseMessage response = await client.PostAsync(RequestConstructed, contentPost);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Signed GET with a 20-second timeout that returns the body as text, or an empty string on
        /// any exception, so callers get no transport exception from it.
        /// </summary>
        public async Task<string> ServerGetRequestAsync(string originalUrl)
        {
            try
            {
                string RequestConstructed = MakeRequest(originalUrl);

                Bug("Final Query: " + RequestConstructed);
                HttpClient httpClient = new HttpClient();

                httpClient.Timeout = TimeSpan.FromSeconds(20);

                HttpResponseMessage httpResponse = await httpClient.GetAsync(RequestConstructed);

                Bug(httpResponse.ToString());

                string output = httpResponse.Content.ReadAsStringAsync().Result;

                Bug(output);

                return output;
            }
            catch(Exception ex)
            {
                return "";
            }
        }

        //Create Call that it will Make, signed
        public string MakeRequest(string url)
        {
            try
            {
                // ts and huid are appended before signing so the HMAC covers them, and the
                // signature is computed over the relative URL before the server base URL is
                // prefixed; the result ends with "&hmac=" and the hex digest. Any exception yields
                // an empty string.
                url = url + "&ts=" + getTimeStamp() + "&huid=" + Settings.UserGuid;
                string hmac = MakeHmac(url);
                return Settings.MainServerURL + url + hmac;
            }
            catch (Exception ex)
            {
                Bug("Failed To Make Request Query" + ex.ToString());
                return "";
            }
        }

        //Get Timestamp Now to 14 Digits YYYYMMDDHHMMSS
        private string getTimeStamp()
        {
            try
            {
                // UTC keeps the stamp independent of the device time zone.
                var dt = DateTime.UtcNow;

                string M = dt.Month.ToString();
                string D = dt.Day.ToString();
                string H = dt.Hour.ToString();
                string Mi = dt.Minute.ToString();
                string S = dt.Second.ToString();

                // Each part below 10 gets a leading zero, so month 3, day 7 at 9:05:04 UTC gives
                // the year followed by "0307090504", 14 digits in all for a four-digit year.
                if (M.Length < 2)
                {
                    M = "0" + M;
                }
                if (D.Length < 2)
                {
                    D = "0" + D;
                }
                if (H.Length < 2)
                {
                    H = "0" + H;
                }
                if (Mi.Length < 2)
                {
                    Mi = "0" + Mi;
                }
                if (S.Length < 2)
                {
                    S = "0" + S;
                }

                return dt.Year.ToString() +
                    M +
                    D +
                    H +
                    Mi +
                    S;
            }
            catch (Exception ex)
            {
                Bug("Failed To Get TimeStamp" + ex.ToString());
                return "";
            }
        }

        //Generate hmac
        public string MakeHmac(string data)
        {
            // HMAC-SHA256 keyed with the user's secret over the UTF-8 bytes of the data; the
            // 32-byte result is written as two hex digits per byte, giving 64 lowercase
            // characters.
            var key = Encoding.UTF8.GetBytes(Settings.UserSecret);
            var bytes = Encoding.UTF8.GetBytes(data);

            var provider = PCLCrypto.WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(PCLCrypto.MacAlgorithm.HmacSha256);
            var hasher = provider.CreateHash(key);
            hasher.Append(bytes);
            var unsignedByteArray = hasher.GetValueAndReset();

            var sb = new StringBuilder();
            for (int i = 0; i < unsignedByteArray.Length; i++)
            {
                sb.Append(unsignedByteArray[i].ToString("X2"));
            }

            string hsh = sb.ToString().Replace("-", "").ToLower();

            return "&hmac=" + hsh;
        }

        /// <summary>
        /// Fixed five-second pause between ad-fetch retries in DebugGetAdLocationAsync.
        /// </summary>
        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }

        /// <summary>
        /// On iOS the code-built spinner is added to mainGrid spanning six rows and removed on
        /// hide; elsewhere the XAML loadingSpinner is started and stopped. isLoading mirrors the
        /// current state either way.
        /// </summary>
        private void ShowLoading(bool show)
        {
            if (show)
            {
                isLoading = true;
                if (Device.RuntimePlatform == "iOS")
                {
                    Grid.SetRowSpan(iosLoadingSpinner, 6);
                    mainGrid.Children.Add(iosLoadingSpinner);
                }
                else
                {
                    loadingSpinner.IsRunning = true;
                }
            }
            else
            {
                isLoading = false;
                if (Device.RuntimePlatform == "iOS")
                {
                    mainGrid.Children.Remove(iosLoadingSpinner);
                }
                else
                {
                    loadingSpinner.IsRunning = false;
                }
                ShowAdCreationPopAlert(false);
            }
        }

        private void Bug(string msg)
        {
        }

        /// <summary>
        /// Opens the detail page for a tapped row, storing its AdID in two settings first;
        /// isClicked blocks further taps during navigation and for 1.5 seconds after, and a tap
        /// while blocked shows isClickedMessage as a toast instead.
        /// </summary>
        private async void AdListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (!isClicked)
            {
                if (e.ItemData == null)
                {
                    return;
                }
                if (e.ItemData is Person currentItem)
                {
                    isClicked = true;
                    isClickedMessage = "Fetching Ad Details. Please wait...";

                    Settings.UserRequestedAdID = currentItem.AdID;
                    Settings.UserRequestedAdIDHolder = currentItem.AdID;

                    // Clears the list selection before leaving the page.
                    AdListView.SelectedItem = null;

                    await Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing_AdDetails(false, false, false, true, false));
                    await Task.Delay(1500);
                    isClicked = false;
                }
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        /// <summary>
        /// Lets the user pick a search location in a popup: closes other overlays, hides the banner
        /// row, refreshes the device position, waits for the popup's answer, closes it, then sets
        /// or clears the custom location, which runs a new search from page 1. isClicked set here
        /// is cleared when that search finishes.
        /// </summary>
        private async void ChooseLocationImage_Tapped(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                ShowLoading(true);

                CloseAllOverlays();

                isClicked = true;

                BannerSpace.Height = 0;

                CurOverlay = "LocationSearch";
                await GetLocationAsync();

                SearchAdLocationPage searchAdLocationPage = new SearchAdLocationPage();
                // The popup's boolean result picks between the custom location and the device
                // location in the branch below.
                bool willSearch = await searchAdLocationPage.Show(Constants.zoomLevel);

                await PopupNavigation.Instance.PopAsync(true);

                CurOverlay = "";

                if (willSearch)
                {
                    CustomLocationSet();
                }
                else
                {
                    CustomLocationClear();
                }
            }
        }

        private void SearchLocationButton_Tapped(object sender, EventArgs e)
        {
            CustomLocationSet();
        }

        private void ClearSearchLocationButton_Tapped(object sender, EventArgs e)
        {
            CustomLocationClear();
        }

        /// <summary>
        /// Removes the date filter, collapses the calendar overlay over 200 ms, then searches again
        /// from page 1.
        /// </summary>
        private async void ClearCalendarButton_Tapped(object sender, EventArgs e)
        {
            Settings.AdSearchDate = "";
            AdSearchDateLabel.Text = "---";

            await Task.WhenAll(
                        CalendarOverlayFrameLayout.ScaleYTo(0, 200, Easing.Linear),
                        CalendarOverlayFrameLayout.ScaleXTo(0, 200, Easing.Linear),
                        CalendarOverlayFrameLayout.FadeTo(0, 200)
                    );

            CalendarOverlayFrameLayout.IsVisible = false;

            PageNo = 1;
            didReachedEnd = false;
            await SearchAdAsync();
        }

        /// <summary>
        /// Applies the calendar choice: the label shows the part before the first space, or "---"
        /// when nothing is selected, and the setting stores the full text, which is empty for no
        /// selection, so the next search drops the date filter.
        /// </summary>
        private async void SetCalendarButton_Tapped(object sender, EventArgs e)
        {
            await Task.WhenAll(
                        CalendarOverlayFrameLayout.ScaleYTo(0, 200, Easing.Linear),
                        CalendarOverlayFrameLayout.ScaleXTo(0, 200, Easing.Linear),
                        CalendarOverlayFrameLayout.FadeTo(0, 200)
                    );

            CalendarOverlayFrameLayout.IsVisible = false;

            AdSearchDateLabel.Text = AdDateCalendar.SelectedDate?.ToString().Split(' ')[0] ?? "---";
            Settings.AdSearchDate = AdDateCalendar.SelectedDate.ToString();

            PageNo = 1;
            didReachedEnd = false;
            await SearchAdAsync();
        }

        /// <summary>
        /// Opens the calendar overlay above a lockout layer that takes input, so taps outside the
        /// overlay don't reach the page.
        /// </summary>
        private async void ShowCalendarStackLayout_Tapped(object sender, EventArgs e)
        {
            CloseAllOverlays();
            CurOverlay = "Cal";

            LockoutFrame.IsVisible = true;
            LockoutFrame.InputTransparent = false;

            // Anchoring at 0,0 makes the scale animations grow from the top-left corner.
            CalendarOverlayFrameLayout.AnchorY = 0;
            CalendarOverlayFrameLayout.AnchorX = 0;

            // These 1 ms animations collapse and hide the overlay before it becomes visible, so it
            // doesn't appear at full size first.
            await CalendarOverlayFrameLayout.ScaleYTo(0, 1);
            await CalendarOverlayFrameLayout.ScaleXTo(0, 1);
            await CalendarOverlayFrameLayout.FadeTo(0, 1);

            CalendarOverlayFrameLayout.IsVisible = true;
            // Scale and fade to full size run together over 200 ms.
            await Task.WhenAll(
                CalendarOverlayFrameLayout.ScaleYTo(1, 200, Easing.Linear),
                CalendarOverlayFrameLayout.ScaleXTo(1, 200, Easing.Linear),
                CalendarOverlayFrameLayout.FadeTo(1, 200)
                );
        }
    }
}
