/*
 * Runs the app's global setup: banner rotation timers, location listening, the ad SDK key and a
 * NavigationPage root, then on start an iOS tracking-permission check, timer start and Firebase
 * push wiring. Banner ticks pick a random BannerList entry, store its parts in Settings and
 * announce "Banner"/"Update" through MessagingCenter, while a second timer toggles house ads.
 * Server calls go through ServerGetAsync, which uses MakeRequest to add a timestamp, the user id
 * and an HMAC-SHA256 signature before POSTing a JSON body. Opened pushes are routed by PushType to
 * inbox, ad details or browsing pages, with Constants.DidNavigate letting one tap navigate only
 * once, and received pushes become UserInbox events in ParsePushNotif.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.View;
using System.Linq;
using CalraRen.Helper;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Timers;
using CalraRen.DependencyServices;
using Plugin.Geolocator;
using CalraRen.Helper.Converters;

using CalraRen;
using System.Text;
using PCLCrypto;
using Syncfusion.Licensing;
using System.CodeDom;
using MarcTron.Plugin;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;

using System.Net;
using CalraRen.Interfaces;

namespace CalraRen
{
    public partial class App : Xamarin.Forms.Application
    {
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }
        public static float originalHeight { get; set; }
        public static float adjustedHeight { get; set; }
        public static float originalWidth { get; set; }
        public static float adjustedWidth { get; set; }
        public static float androidHeightPixels { get; set; }
        public static float appScale { get; set; }
        public static int DeviceType { get; set; }
        public static string Version { get; set; }

        public static bool isPhone { get; set; }

        public static List<Advert> CalendarAdList = new List<Advert>();
        public static bool ModalPopRequested = false;
        public static bool EditWasDiscarded = false;
        /// <summary>
        /// Each entry holds "name_seconds_target", split on '_' at every tick, so a name or target
        /// containing an underscore would be cut at that character. For example
        /// "creation_15_createAd" gives name "creation", 15 seconds and target "createAd".
        /// </summary>
        public static List<string> BannerList = new List<string>();

        /// <summary>
        /// Drives banner rotation: every tick resets Interval to the chosen entry's seconds, so
        /// each banner stays up for its own duration.
        /// </summary>
        System.Timers.Timer TimeTillAd_Timer = new System.Timers.Timer();
        /// <summary>
        /// Alternates between a 600000 ms wait and a 6000 ms showing; the current Interval value
        /// doubles as the show/hide state.
        /// </summary>
        System.Timers.Timer HouseAdsTimer = new System.Timers.Timer();

        public App()
        {
            // OnStart, OnSleep and OnResume start or stop both timers only when this flag is set.
            Settings.UseBanners = true;

            BannerList.Add("blog_15_https://www.datingapp.example/Blog.html");
            BannerList.Add("bug_15_mailto:admin@datingapp.example");
            BannerList.Add("creation_15_createAd");
            BannerList.Add("facebook_15_https://www.facebook.com/datingappexample/");
            BannerList.Add("instagram_15_https://www.instagram.com/datingappexample/");
            BannerList.Add("twitter_15_https://twitter.com/datingappexample");

            Settings.BannerHeight = 50;

            // The first tick comes 1.5 s after start so a banner appears quickly; later ticks use
            // the chosen entry's seconds.
            TimeTillAd_Timer.Interval = 1500;
            TimeTillAd_Timer.Elapsed += (sender, e) =>
            {
                // Elapsed fires on a thread-pool thread, so the work is marshalled to the main
                // thread, where MessagingCenter subscribers can update the UI.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Bug("Banner Tick");
                    Random r = new Random();
                    // Next's upper bound is exclusive, so with six entries the index is 0 to 5.
                    int chosen = r.Next(0, BannerList.Count);
                    //0 - Ad name
                    //1 - Time to show
                    //2 - URL

                    Settings.BannerCurrent = BannerList[chosen].Split('_')[0];
                    // Changing Interval on a running System.Timers.Timer restarts its count, so
                    // "15" here means the next banner comes 15000 ms after this tick.
                    TimeTillAd_Timer.Interval = (int.Parse(BannerList[chosen].Split('_')[1])) * 1000;
                    Settings.BannerCurrentURL = BannerList[chosen].Split('_')[2];

                    MessagingCenter.Send(this, "Banner", "Update");
                });
            };

            HouseAdsTimer.Interval = 600000;
            HouseAdsTimer.Elapsed += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Interval is read before it changes: 600000 means the long wait just ended,
                    // so house ads are shown; 6000 means the short showing ended, so they are
                    // hidden.
                    MessagingCenter.Send(this, "Banner", HouseAdsTimer.Interval == 600000 ? "ShowHouseAds" : "HideHouseAds");
                    // The toggle gives about 6 seconds of house ads every 10 minutes: 600000 →
                    // 6000 → 600000 and so on.
                    HouseAdsTimer.Interval = HouseAdsTimer.Interval == 600000 ? 6000 : 600000;
                });
            };

            // Registered before InitializeComponent loads the XAML resources, so it comes before
            // any Syncfusion control is created.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();

            LocationControl();

            // PushClicked is reset to "No" on every construction of the App.
            Settings.PushClicked = "No";

            CrossMTAdmob.Current.UserPersonalizedAds = true;
            // Picks the platform's ad unit key from Constants by comparing RuntimePlatform with
            // "iOS".
            CrossMTAdmob.Current.AdsId = Device.RuntimePlatform == "iOS" ? Constants.iOS_ADMOB_KEY : Constants.ANDROID_ADMOB_KEY;

            // A NavigationPage root is what lets the push handlers below use PushAsync,
            // PopToRootAsync and InsertPageBefore.
            MainPage = new NavigationPage(new MainPage())
            {
                BarTextColor = Xamarin.Forms.Color.White
            };

            // DependencyService resolves the platform's tracker; "app_launch" is sent once per App
            // construction.
            var _tracker = DependencyService.Get<IEventTracker>();
            _tracker.SendEvent("app_launch");
        }

        private void HandleTracking(PermissionStatus status)
        {
        }

        /// <summary>
        /// async void lets the awaited iOS tracking check finish before the banner timers start and
        /// push handlers are attached. The request is made only when the status is not already
        /// Granted.
        /// </summary>
        protected override async void OnStart()
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                var appTrackingTransparencyService = DependencyService.Get<IAppTrackingTransparencyService>();
                var status = await appTrackingTransparencyService.CheckStatusAsync();

                if (status != PermissionStatus.Granted)
                {
                    await appTrackingTransparencyService.RequestAsync(s => HandleTracking(s));
                }
                else
                {
                    HandleTracking(status);
                }
            }

            if (Settings.UseBanners)
            {
                TimeTillAd_Timer.Start();
                HouseAdsTimer.Start();
            }

            // Push handlers are attached here, after the tracking check, and not in the
            // constructor.
            InitPushNotif();
        }

        protected override void OnSleep()
        {
            // Stopping the timers keeps Elapsed from firing while the app is in the background;
            // Start in OnResume counts again from zero with the current Interval.
            if (Settings.UseBanners)
            {
                TimeTillAd_Timer.Stop();
                HouseAdsTimer.Stop();
            }
        }

        protected override void OnResume()
        {
            Bug("App Resumed");

            if (Settings.UseBanners)
            {
                TimeTillAd_Timer.Start();
                HouseAdsTimer.Start();
            }

            // Location listening is restarted on every resume as well as at construction.
            LocationControl();

            // Object.ToString returns the full type name by default, so this checks whether the
            // top page of the navigation stack is the calendar page and then asks it to refresh
            // its list.
            if (Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1].ToString() == "CalraRen.Calendar_Simple")
            {
                Calendar_Simple.RefreshList?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private void LocationControl()
        {
            // Initialize runs on a thread-pool task and is not awaited, and StartListeningAsync is
            // also not awaited. The geolocator reports at most every 20 seconds and only after
            // moving 100 metres.
            Task.Run(async () => { await LocationManager.Initialize(); });
            CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(20), 100);
        }

        private void Bug(string msg)
        {
            // Debug.WriteLine is a conditional call, so these lines produce output only in builds
            // with DEBUG defined.
            System.Diagnostics.Debug.WriteLine("ZENMEREX APP:" + msg);
        }

        /// <summary>
        /// Sends a POST, not a GET: the query built by MakeRequest goes in the URL and oJson in the
        /// body. A new HttpClient with a 20 s timeout is made per call, and the body is returned
        /// whatever the HTTP status. Network and timeout exceptions reach the callers, which retry.
        /// </summary>
        public async Task<string> ServerGetAsync(string originalUrl, JObject oJson)
        {
            string newUrl = MakeRequest(originalUrl);

            Bug("Final Query: " + newUrl);

            var httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(20) };

            var httpContent = new StringContent(oJson.ToString(), Encoding.UTF8, "application/json");
            Bug("Json Query Length: " + oJson.ToString().Length.ToString());

            var response = await httpClient.PostAsync(newUrl, httpContent);
            return response.Content.ReadAsStringAsync().Result;

        }

        public string MakeRequest(string url)
        {
            try
            {
                // The query passed in starts with "qr=...", and ts and huid are appended before
                // signing, so both are covered by the signature.
                url = url + "&ts=" + getTimeStamp() + "&huid=" + Settings.UserGuid;
                // The HMAC is computed before MainServerURL is prepended, so only the query part
                // is signed, and the server must rebuild the same string to verify it.
                string hmac = MakeHmac(url);
                url = Settings.MainServerURL + url + hmac;

                return url;
            }
            catch (Exception ex)
            {
                Bug("Failed To Make Request Query" + ex.ToString());
                // On failure an empty string is returned, and ServerGetAsync would then POST to
                // that empty URL.
                return "";
            }


        }

        /// <summary>
        /// Builds a UTC timestamp as yyyyMMddHHmmss by zero-padding each part by hand. For example,
        /// minute 7 becomes "07" while hour 14 stays "14", so a four-digit year gives 14 digits.
        /// </summary>
        private string getTimeStamp()
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                string month = now.Month.ToString();
                string day = now.Day.ToString();
                string hour = now.Hour.ToString();
                string minute = now.Minute.ToString();
                string second = now.Second.ToString();
                if (month.Length < 2)
                {
                    month = "0" + month;
                }
                if (day.Length < 2)
                {
                    day = "0" + day;
                }
                if (hour.Length < 2)
                {
                    hour = "0" + hour;
                }
                if (minute.Length < 2)
                {
                    minute = "0" + minute;
                }
                if (second.Length < 2)
                {
                    second = "0" + second;
                }
                return now.Year.ToString() + month + day + hour + minute + second;
            }
            catch (Exception ex)
            {
                Bug("Failed To Get TimeStamp" + ex.ToString());
                return "";
            }

        }

        /// <summary>
        /// Keys HMAC-SHA256 with the UTF-8 bytes of Settings.UserSecret over the UTF-8 bytes of
        /// data. The 32-byte MAC becomes 64 hex characters, uppercase from "X2" and then
        /// lowercased, and is returned with the "&amp;hmac=" prefix so MakeRequest can append it
        /// directly.
        /// </summary>
        public string MakeHmac(string data)
        {
            Bug("Hmac Data: " + data);
            byte[] secretBytes = Encoding.UTF8.GetBytes(Settings.UserSecret);
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);

            // PCLCrypto's portable API: CreateHash with key bytes gives a keyed hash, Append feeds
            // data, and GetValueAndReset returns the MAC.
            var hasher = WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacSha256);
            var cryptographicKey = hasher.CreateHash(secretBytes);

            cryptographicKey.Append(dataBytes);
            var mac = cryptographicKey.GetValueAndReset();

            StringBuilder hexBuilder = new StringBuilder();
            for (int i = 0; i < mac.Length; i++)
            {
                hexBuilder.Append(mac[i].ToString("X2"));
            }
            string Signature = hexBuilder.ToString().Replace("-", "").ToLower();

            Bug("Hmac Hash: " + Signature);

            return "&hmac=" + Signature;
        }

        /// <summary>
        /// Waits about 5 seconds without blocking the calling thread.
        /// </summary>
        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }

        /// <summary>
        /// Credentials go in the JSON body; the URL carries the device token and app version. On
        /// success only the unread-message count is stored and announced as "Push"/"Update".
        /// </summary>
        public async Task LoginUserAsync(string Email, string Pass, int retry = 0)
        {
            string appVersionNumber = Settings.AppCurrentVersion;
            string queryName = "loginuser";
            string result = "";
            string message = "";
            // The email and password travel in the JSON body, not in the logged URL. This login is
            // used here only to refresh the unread-message count.
            message = "qr=loginuser&AppCenterGUID=" + Settings.DeviceToken + "&version=" + appVersionNumber;
            Bug(queryName + " Query for: " + Email);

            JObject messageJson = new JObject();
            messageJson.Add("encUserGUID", Settings.UserGuid);

            // This line is logged before email and password are added, so the debug output shows
            // only the user GUID.
            Bug(queryName + " Query Json: " + messageJson.ToString());
            messageJson.Add("email", Email);
            messageJson.Add("passwd", Pass);

            try
            {
                result = await ServerGetAsync(message, messageJson);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                // Recursive retry: calls with retry 0, 1 and 2 each wait 5 s and try again, and
                // the call with retry 3 gives up. That makes at most four attempts, and every
                // outer call returns once its nested one finishes.
                if (retry < 3)
                {
                    await WaitForRetry();
                    await LoginUserAsync(Email, Pass, retry + 1);
                }
                return;
            }

            Bug(queryName + " Response: " + result);

            string StatusResponse = "";
            string procName = "";

            // The body is first read as UnknownResponse only for Status and ProcName. If it
            // deserializes to null, the reads below throw and are swallowed, leaving
            // StatusResponse empty so the non-ACK branch runs.
            UnknownResponse globalResult = JsonConvert.DeserializeObject<UnknownResponse>(result);


            try
            {
                StatusResponse = globalResult.Status;
                procName = globalResult.ProcName;
                Bug("Server Response: " + StatusResponse);
                Bug("Server Response: " + procName);
            }
            catch (Exception ex)
            { }

            // Only the exact text "ACK" counts as success; the same body is then parsed again as
            // LoginUserObjects for the count.
            if (StatusResponse == "ACK")
            {
                Bug("Login APP LoginUser For Unread Success");

                LoginUserObjects resultObject = JsonConvert.DeserializeObject<LoginUserObjects>(result);

                Bug("Setting APP LoginUser Unread Count To: " + resultObject.UnreadMessageCount.ToString());
                Settings.UnReadMessageCount = resultObject.UnreadMessageCount;

                MessagingCenter.Send(this, "Push", "Update");
            }
            else
            {
                Bug("Login User UnreadCount Did Not Return ACK");
            }
        }

        /// <summary>
        /// Same send-and-retry pattern as LoginUserAsync, using the GET_USER query and the uid
        /// parameter. Here the body is parsed straight into AdDetailsObject, whose
        /// UnreadMessageCount is taken on ACK.
        /// </summary>
        public async Task GetUserDetailsAsync(int retry = 0)
        {
            string result = "";


            string message = APIs.GET_USER + "&uid=" + Settings.UserGuid;
            Bug(" Query: " + message);

            JObject messageJson = new JObject();
            messageJson.Add("encUserGUID", Settings.UserGuid);

            Bug(" Query Json: " + messageJson.ToString());

            try
            {
                result = await ServerGetAsync(message, messageJson);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetUserDetailsAsync(retry + 1);
                }
                return;
            }

            Bug(" Response: " + result);

            AdDetailsObject globalResult = JsonConvert.DeserializeObject<AdDetailsObject>(result);
            // Unlike LoginUserAsync, these reads are not in a try block, so a null parse result
            // throws to the caller.
            string StatusResponse = globalResult.Status;
            string procName = globalResult.ProcName;
            Bug("Server Response: " + StatusResponse);
            Bug("Server Response: " + procName);

            if (StatusResponse == "ACK")
            {
                Bug(" Success");

                Settings.UnReadMessageCount = globalResult.UnreadMessageCount;

                Bug("APP Updating Unread To: " + Settings.UnReadMessageCount.ToString());
                MessagingCenter.Send(this, "Push", "Update");
            }
            else
            {
                Bug("Did Not Return ACK");
            }
        }

        private void InitPushNotif()
        {
            try
            {
                // Subscribes the device to the "general" topic. Any exception while attaching the
                // handlers below is swallowed, leaving the remaining handlers unattached.
                CrossFirebasePushNotification.Current.Subscribe("general");

                CrossFirebasePushNotification.Current.OnTokenRefresh += async (s, p) =>
                {
                    // The token is saved first; LoginUserAsync sends Settings.DeviceToken as
                    // AppCenterGUID.
                    Settings.DeviceToken = p.Token;
                    await HelperMethods.Instance.UpdateDeviceToken();
                };

                CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
                {
                    // p.Data is round-tripped through JSON to get a JObject, so each data key
                    // becomes a property readable with the string indexer.
                    JObject messageInfo = JObject.Parse(JsonConvert.SerializeObject(p.Data));
                    Bug("parsed " + messageInfo?.ToString());
                    var _tracker = DependencyService.Get<IEventTracker>();
                    _tracker.SendEvent("notification_receive");


                    ParsePushNotif(messageInfo);
                };

                CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
                {
                    string data = JsonConvert.SerializeObject(p.Data);
                    Bug("p.Data " + data);
                    JObject messageInfo = JObject.Parse(data);
                    Bug("parsed " + messageInfo?.ToString());

                    string message = "";
                    // Cleared on every tap so ToInboxMessage or ToAdDetails can navigate once for
                    // this tap; they set it true when they act.
                    Constants.DidNavigate = false;
                    try
                    {
                        // A missing key yields a null token, and Value<string>() on it throws.
                        // That exception is caught at the end of this handler, so a malformed
                        // payload just ends without navigation.
                        if (!string.IsNullOrEmpty(messageInfo["PushType"].Value<string>()))
                        {
                            // Promotion stores the message and URL in Constants, and only iOS
                            // navigates here. The return keeps the type checks below from running.
                            if (messageInfo["PushType"].Value<string>() == "Promotion")
                            {
                                message = messageInfo["Message"].Value<string>();
                                if (!string.IsNullOrEmpty(message))
                                {
                                    Constants.broadcastMessage = message;
                                }
                                if (!string.IsNullOrEmpty(messageInfo["PromotionURL"].Value<string>()))
                                {
                                    Constants.promotionURL = messageInfo["PromotionURL"].Value<string>();
                                }
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing(false));
                                }

                                return;
                            }




                            // Broadcast works like Promotion but has no URL.
                            if (messageInfo["PushType"].Value<string>() == "Broadcast")
                            {
                                message = messageInfo["Message"].Value<string>();
                                if (!string.IsNullOrEmpty(message))
                                {
                                    Constants.broadcastMessage = message;
                                }
                                if (Device.RuntimePlatform == "iOS")
                                {
                                    Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing(false));
                                }

                                return;
                            }
                            // Advert and Flagged taps carry only the type and headline, and are
                            // passed with isExpired true.
                            if (messageInfo["PushType"].Value<string>() == "Advert" || messageInfo["PushType"].Value<string>() == "Flagged")
                            {
                                ToInboxMessage inboxInfo = new ToInboxMessage();

                                inboxInfo.PushType = messageInfo["PushType"].Value<string>();
                                inboxInfo.UserAdHeadline = messageInfo["UserAdHeadline"].Value<string>();

                                ToInboxMessage(inboxInfo, true);
                            }
                            else if (messageInfo["PushType"].Value<string>() == "AdNearby")
                            {
                                string adID = messageInfo["AdID"].Value<string>();

                                // The ad id is saved in Settings before ToAdDetails runs; the
                                // details page is constructed with flags only, not the id.
                                Constants.PushNotifInfo.PushType = "AdNearby";
                                Settings.UserRequestedAdID = adID;
                                ToAdDetails(adID);
                            }
                            else if (messageInfo["PushType"].Value<string>() == "Message")
                            {
                                Constants.PushNotifInfo.PushType = "Message";
                                // Message taps need the full payload, which ToInbox maps into a
                                // ToInboxMessage.
                                ToInbox(messageInfo);
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                    }
                };

                CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) =>
                {
                };

                CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
                {
                    var _tracker = DependencyService.Get<IEventTracker>();
                    _tracker.SendEvent("notification_dismiss");
                };
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// When stored credentials exist, the info is kept in Constants.PushNotifInfo and
        /// ToLoginRouting handles Android. On iOS the stack is then popped to root and rebuilt, so
        /// with stored credentials both blocks run on iOS.
        /// </summary>
        static async void ToInboxMessage(ToInboxMessage info, bool isExpired)
        {
            try
            {

                if (!Constants.DidNavigate)
                {

                    if (!string.IsNullOrEmpty(Settings.UserEmail) && !string.IsNullOrEmpty(Settings.UserPassword))
                    {
                        Constants.DidNavigate = true;
                        Constants.PushNotifInfo = info;
                        ToLoginRouting();
                    }

                    if (Device.RuntimePlatform == "iOS")
                    {
                        Constants.DidNavigate = true;
                        Constants.PushNotifInfo = info;

                        try
                        {
                            // The page counts are checked twice, and failures of PopToRootAsync
                            // are swallowed so the pushes below still run.
                            if (Current.MainPage.Navigation.NavigationStack.Count > 0)
                            {
                                try
                                {
                                    if (Current.MainPage.Navigation.NavigationStack.Count > 0)
                                    {
                                        await Current.MainPage.Navigation.PopToRootAsync();
                                    }

                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }

                        if (!isExpired)
                        {
                            // With credentials longer than 3 characters only AdBrowsing is pushed,
                            // without animation; the PushNotifInfo set above is not read here.
                            if (Settings.UserEmail.Length > 3 && Settings.UserPassword.Length > 3)
                            {
                                await Current.MainPage.Navigation.PushAsync(new AdBrowsing(false), false);
                            }
                            else
                            {
                                // Builds the back stack root → AdBrowsing → inbox → message.
                                // InsertPageBefore needs its anchor already on the stack, so the
                                // message page is pushed first, then the inbox goes before it,
                                // then AdBrowsing before the inbox.
                                if (Current.MainPage.Navigation.NavigationStack.Count > 0)
                                {
                                    UserInbox inboxPage = new UserInbox();
                                    UserInboxMessage userInboxMessage_IOS = new UserInboxMessage(info, false);
                                    await Current.MainPage.Navigation.PushAsync(userInboxMessage_IOS);

                                    await Task.Delay(1000);
                                    Current.MainPage.Navigation.InsertPageBefore(inboxPage, userInboxMessage_IOS);
                                    Current.MainPage.Navigation.InsertPageBefore(new AdBrowsing(false), inboxPage);
                                }
                            }
                        }
                        else
                        {

                            if (Settings.UserEmail.Length > 3 && Settings.UserPassword.Length > 3)
                            {
                                await Current.MainPage.Navigation.PushAsync(new AdBrowsing(false), false);
                            }
                            else
                            { 
                                // Expired-advert opens are tracked, then the calendar page is
                                // shown with AdBrowsing inserted beneath it after a 1 s wait.
                                var _tracker = DependencyService.Get<IEventTracker>();
                                _tracker.SendEvent("notification_open", "Advert", "Expired advert");
                                Calendar_Simple calendarPage = new Calendar_Simple();
                                await Current.MainPage.Navigation.PushAsync(calendarPage);

                                await Task.Delay(1000);
                                Current.MainPage.Navigation.InsertPageBefore(new AdBrowsing(false), calendarPage);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// On Android the login page routes to the pushed page once its auto-login succeeds. A
        /// running app past the login page starts over on a new one, as a cold start does.
        /// </summary>
        static void ToLoginRouting()
        {
            // LastOrDefault gives null on an empty stack, and "null is MainPage" is false, so an
            // empty stack also gets a new root.
            if (Device.RuntimePlatform == "Android" && !(Current.MainPage.Navigation.NavigationStack.LastOrDefault() is MainPage))
            {
                Current.MainPage = new NavigationPage(new MainPage())
                {
                    BarTextColor = Xamarin.Forms.Color.White
                };
            }
        }

        /// <summary>
        /// Maps a Message payload: OwnerGuid fills both UserID and OUGUID, AdID fills both AdID and
        /// decAdID, and WasAReply is true when UserGUID2 equals OwnerGuid. Only UserPermDelHistDate
        /// may be missing; any other missing key throws to the outer catch and the tap opens
        /// nothing.
        /// </summary>
        static void ToInbox(JObject messageInfo)
        {
            try
            {
                string openedDate = "";
                try
                {
                    openedDate = messageInfo["UserPermDelHistDate"].Value<string>(); //Might return null and break here. Keep try catch
                }
                catch (Exception ex)
                {
                    openedDate = "";
                }
                ToInboxMessage info = new ToInboxMessage
                {
                    UserAdHeadline = messageInfo["UserAdHeadline"].Value<string>(),
                    AdID = messageInfo["AdID"].Value<string>(),
                    UserID = messageInfo["OwnerGuid"].Value<string>(),
                    OUGUID = messageInfo["OwnerGuid"].Value<string>(),
                    FGUID = messageInfo["fguid"].Value<string>(),
                    MImageURL = messageInfo["ImageURL2"].Value<string>(),
                    MBigImageURL = messageInfo["ImageURL"].Value<string>(),
                    RequestUnlockNow = messageInfo["RequestUnlockNow"].Value<bool>(),
                    UserPermDelHistDate = openedDate,
                    Expired = messageInfo["Expired"].Value<bool>(),
                    decAdID = messageInfo["AdID"].Value<string>(),
                    UserGUID = messageInfo["UserGUID"].Value<string>(),
                    UserGUID2 = messageInfo["UserGUID2"].Value<string>(),

                    WasAReply = messageInfo["UserGUID2"].Value<string>() == messageInfo["OwnerGuid"].Value<string>(),
                    PushType = "Message"
                };

                // For RSVP pushes the sender is taken to be the owner, the full-size ImageURL
                // replaces ImageURL2, and the message always counts as a reply. IsRSVP must be
                // present, or the catch drops the tap.
                if (messageInfo["IsRSVP"].Value<bool>())
                {
                    info.UserGUID2 = messageInfo["OwnerGuid"].Value<string>();
                    info.MImageURL = messageInfo["ImageURL"].Value<string>();
                    info.IsRSVP = messageInfo["IsRSVP"].Value<bool>();
                    info.WasAReply = true;
                }

                ToInboxMessage(info, false);
            }

            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// An instance method because the refresh event is raised with this as sender. On iOS an
        /// open details page on top is refreshed instead of a second one being pushed; otherwise a
        /// new one goes on with AdBrowsing inserted beneath it after 1 s.
        /// </summary>
        async void ToAdDetails(string id)
        {
            if (!Constants.DidNavigate)
            {

                if (!string.IsNullOrEmpty(Settings.UserEmail) && !string.IsNullOrEmpty(Settings.UserPassword))
                {
                    Constants.DidNavigate = true;
                    ToLoginRouting();
                }

                if (Device.RuntimePlatform == "iOS")
                {
                    Constants.DidNavigate = true;
                    var _tracker = DependencyService.Get<IEventTracker>();
                    _tracker.SendEvent("notification_open", "Advert", "New advert");

                    try
                    {
                        if (App.Current.MainPage.Navigation.NavigationStack.Count > 0)
                        {
                            if (App.Current.MainPage.Navigation.NavigationStack.Last().ToString().Contains("AdBrowsing_AdDetails"))
                            {
                                // Copying the static handler to a local before the null check
                                // keeps a concurrent unsubscribe from leaving it null between the
                                // check and the invoke.
                                EventHandler refresh = AdBrowsing_AdDetails.RefreshDetails;
                                if (refresh != null)
                                {
                                    refresh.Invoke(this, new EventArgs());
                                }
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    AdBrowsing_AdDetails adDetailsPage = new AdBrowsing_AdDetails(false, false, false, false, true);
                    await Current.MainPage.Navigation.PushAsync(adDetailsPage);

                    await Task.Delay(1000);
                    Current.MainPage.Navigation.InsertPageBefore(new AdBrowsing(false), adDetailsPage);
                }


            }
        }

        /// <summary>
        /// Handles pushes received while the app runs, and only the "Message" type. Android gives
        /// flat "title"/"body" keys, while iOS is read from keys literally named "aps.alert.title"
        /// and "aps.alert.body", because the JObject string indexer matches property names, not
        /// paths.
        /// </summary>
        void ParsePushNotif(JObject messageInfo)
        {
            try
            {
                if (!string.IsNullOrEmpty(messageInfo["PushType"].Value<string>()))
                {
                    if (messageInfo["PushType"].Value<string>() == "Message")
                    {
                        string headline = Device.RuntimePlatform == "Android" ? messageInfo["title"].Value<string>() : messageInfo["aps.alert.title"].Value<string>();
                        string description = Device.RuntimePlatform == "Android" ? messageInfo["body"].Value<string>() : messageInfo["aps.alert.body"].Value<string>();

                        // New RSVPs only send two refresh messages and build no inbox item.
                        if (headline == "New RSVP Received")
                        {
                            MessagingCenter.Send(this, "Push", "RSVP");
                            MessagingCenter.Send(this, "RSVPRefresh", "RSVP");
                            return;
                        }

                        // The exact unlock-request text only raises a platform badge message:
                        // "iOSBadge" on iOS, "AndroidBadge" on Android, both with the argument
                        // "iOSRSVP".
                        if (description == "You have received an unlock request.")
                        {
                            if (Device.RuntimePlatform == "iOS")
                            {
                                MessagingCenter.Send(this, "iOSBadge", "iOSRSVP");
                            }
                            else
                            {
                                MessagingCenter.Send(this, "AndroidBadge", "iOSRSVP");
                            }
                            return;
                        }

                        InboxAdMessages inboxMessage = new InboxAdMessages();

                        bool isOwner = false;
                        // If OwnerGuid equals UserGUID2 the user owns the ad; if it equals
                        // UserGUID, or matches neither, isOwner stays false.
                        if (messageInfo["OwnerGuid"].Value<string>() == messageInfo["UserGUID2"].Value<string>())
                        {
                            //Is owner of ad, user sent message to us ID2 == recipient ID1 == sender
                            isOwner = true;
                        }
                        else if (messageInfo["OwnerGuid"].Value<string>() == messageInfo["UserGUID"].Value<string>())
                        {
                            isOwner = false;
                        }

                        //This should update when a new message is received, if the app is in the foreground.
                        MessagingCenter.Send(this, "Push", "Update");

                        if (headline == "You have received a new message" && !description.Contains("You have received an unlock request"))
                        {
                            inboxMessage.IsOwner = isOwner;
                            inboxMessage.Description = description;
                            inboxMessage.Headline = messageInfo["UserAdHeadline"].Value<string>();
                            // Images swap by ownership: an owner gets ImageURL2 as AdImage and
                            // ImageURL as AdImage2, and a non-owner gets the reverse.
                            inboxMessage.AdImage = isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();
                            inboxMessage.AdImage2 = !isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();

                            UserInbox.NewMessageReceivedPush?.Invoke(this, inboxMessage);
                        }
                        else if (description.Contains("Pictures Unlocked for Ad"))
                        {
                            inboxMessage.Headline = messageInfo["UserAdHeadline"].Value<string>();
                            inboxMessage.IsOwner = isOwner;
                            inboxMessage.PicUnlockRequestSource = "picsunlockreq";
                            inboxMessage.AdImage = isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();
                            inboxMessage.AdImage2 = !isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();

                            UserInbox.NewPicUnlockPush?.Invoke(this, inboxMessage);
                        }
                        else if (description.Contains("You have received an unlock request"))
                        {
                            inboxMessage.Headline = messageInfo["UserAdHeadline"].Value<string>();
                            inboxMessage.IsOwner = isOwner;
                            // WasAReply is read only in this branch; if the key is missing, the
                            // catch drops this event.
                            inboxMessage.WasAReply = messageInfo["WasAReply"].Value<bool>();
                            inboxMessage.PicUnlockRequestSource = "picsunlockreq";
                            inboxMessage.AdImage = isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();
                            inboxMessage.AdImage2 = !isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();

                            UserInbox.NewPicUnlockPush?.Invoke(this, inboxMessage);
                        }
                        else if (description == "You have received a location.")
                        {
                            inboxMessage.Headline = messageInfo["UserAdHeadline"].Value<string>();
                            inboxMessage.IsOwner = isOwner;
                            inboxMessage.LocationPicSource = "inboxlocation";
                            inboxMessage.AdImage = isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();
                            inboxMessage.AdImage2 = !isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();

                            UserInbox.NewLocationPush?.Invoke(this, inboxMessage);
                        }
                        else if (description == "You have received a picture")
                        {
                            inboxMessage.Headline = messageInfo["UserAdHeadline"].Value<string>();
                            inboxMessage.IsOwner = isOwner;
                            inboxMessage.PicUnlockRequestSource = "imagecount_unread";
                            inboxMessage.AdImage = isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();
                            inboxMessage.AdImage2 = !isOwner ? messageInfo["ImageURL2"].Value<string>() : messageInfo["ImageURL"].Value<string>();

                            UserInbox.NewPicReceivedPush?.Invoke(this, inboxMessage);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
