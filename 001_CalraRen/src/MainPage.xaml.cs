/*
 * Runs the login screen: the constructor fills the email and password entries from stored settings
 * and, when both look present, starts a login at once; otherwise it leaves the form visible for
 * manual entry. Login and forgot-password requests go through ServerPostAsync and ServerGetAsync,
 * which build the full address with MakeRequest from Settings.MainServerURL. Each reply is read
 * first as an UnknownResponse to get its Status. An ACK on login copies account fields into
 * Settings and Constants, then either opens the browsing page or rebuilds a navigation stack for a
 * pending push notification, and finally removes this page. The isClicked flag is shared by the
 * sign-up tap and the login sequence so only one runs at a time, and retrySendCount carries the
 * failure count across recursive login retries.
 */
using ScaleHelper = CalraRen.Helper.ScaleHelper;
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfSchedule.XForms;
using Syncfusion.ListView.XForms;
using CalraRen.Helper;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using CalraRen.DependencyServices;
using CalraRen.View;
using FFImageLoading.Forms;
using System.Runtime.CompilerServices;
using Device = Xamarin.Forms.Device;
using System.Threading;
using Plugin.FirebasePushNotification;
using Syncfusion.SfPullToRefresh.XForms;
using LeoJHarris.FormsPlugin.Abstractions;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        //Variables
        bool LoadSwipeCancel = true;
        /// <summary>
        /// Created once and reused, so ShowLoading can add and remove the same instance from
        /// mainGrid. It is used only on iOS; other platforms use the loadingSpinner declared in
        /// XAML.
        /// </summary>
        readonly ActivityIndicator iosLoadingSpinner = new ActivityIndicator
        {
            Scale = 2.5,
            Color = Color.FromHex("#C90707"),
            IsEnabled = true,
            IsRunning = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 0, 50)
        };

        //Add Variable For showing loading spinner
        bool UseLoadingSpinner = false;
        /// <summary>
        /// Counts consecutive failed login sends. It is reset to 0 when any reply arrives, or after
        /// the attempt that finds it at 3 gives up.
        /// </summary>
        int retrySendCount;
        /// <summary>
        /// Reentrancy guard shared by SignUp_Label_Tapped and LoginUserAsync; while it is true,
        /// both return at once and ignore the tap or call.
        /// </summary>
        bool isClicked;
        public MainPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            BindingContext = new GetConnectivityVM();
            Settings.TutorialHasSeenAdBrowsingTutorialShowOnce = false;
            // The base address chosen here is prefixed to every request by MakeRequest, so it has
            // to be set before the automatic login below sends anything.
            Settings.MainServerURL = Settings.InSandboxMode ? "https://sandbox-api.example/appserver?" : APIs.MAIN_URL;
            
            // Pressing the keyboard action on the password entry runs the same validation as
            // tapping the login label.
            EmailText.NextEntry = PasswordText;

            EmailText.Keyboard = Keyboard.Email;
            PasswordText.KeyBoardAction = new Command(() =>
            {
                Login_Server_Label();
            });

            EmailText.Text = Settings.UserEmail;
            PasswordText.Text = Settings.UserPassword;

            EmailText.Text = Settings.UserEmail;
            PasswordText.Text = Settings.UserPassword;

            // Stores a false DidCrashed flag only the first time, so a value already saved in
            // Application.Properties is kept; the save is started without being awaited.
            if (!App.Current.Properties.ContainsKey("DidCrashed"))
            {
                App.Current.Properties.Add("DidCrashed", false);
                App.Current.SavePropertiesAsync();
            }


            // Both stored values must be longer than 3 characters to log in automatically.
            // UseLoadingSpinner is still false on this path, so this attempt shows no spinner, and
            // the call is not awaited, so construction continues while it runs.
            if (Settings.UserEmail.Length > 3 && Settings.UserPassword.Length > 3)
            {

                LoginUserAsync(Settings.UserEmail, Settings.UserPassword);

            }
            else
            {
                // With no usable stored login, the logo overlay is hidden so the form shows, and
                // later manual logins will show the loading spinner.
                LogoHideLogin.IsVisible = false;

                UseLoadingSpinner = true;

                LoadSwipeCancel = false;
            }





            // The key is kept in Application.Properties, so the first_open event is sent only on
            // the first construction that finds it missing.
            if (!App.Current.Properties.ContainsKey("IsFirstOpen"))
            {
                DependencyService.Get<IEventTracker>().SendEvent("first_open");

                App.Current.Properties.Add("IsFirstOpen", true);
                App.Current.SavePropertiesAsync();
            }
        }
        /// <summary>
        /// True keeps the display awake; the login sequence calls this with the account's KeepAlive
        /// value.
        /// </summary>
        public void SetScreenLock(bool KeepOn)
        {
            DeviceDisplay.KeepScreenOn = KeepOn;
        }
        //Start OnFocus/Unfocus Handlers
        void EmailTextBoxFocused(object sender, FocusEventArgs e)
        {
            // Fixes row 1 at 200 units while the email entry has focus; the unfocus handler
            // restores star sizing so the row takes the remaining space again.
            mainGrid.RowDefinitions[1].Height = 200;

            EmailText.PlaceholderColor = Color.Black;
        }
        void EmailTextBoxUnFocused(object sender, FocusEventArgs e)
        {
            mainGrid.RowDefinitions[1].Height = GridLength.Star;

            EmailText.PlaceholderColor = Color.Gray;
        }
        void PasswordTextBoxFocused(object sender, FocusEventArgs e)
        {
            // Android always uses 200; other platforms use 110 when App.ScreenHeight is 666 or
            // less, else 200. For example, a height of 640 gives 110, which ScaleHelper then
            // scales.
            var rowHeight = Device.RuntimePlatform == "Android" ? 200 : App.ScreenHeight <= 666 ? 110 : 200;
                
            mainGrid.RowDefinitions[1].Height = ScaleHelper.ScaleCS.ScaleHeight(rowHeight);
            
            PasswordText.PlaceholderColor = Color.Black;

        }
        void PasswordTextBoxUnFocused(object sender, FocusEventArgs e)
        {
            mainGrid.RowDefinitions[1].Height = GridLength.Star;

            PasswordText.PlaceholderColor = Color.Gray;
        }

        //End OnFocus/Unfocus Handlers

        void Bug(String msg)
        {
        }

        //SignUp Button labelTapped
        async void SignUp_Label_Tapped(object sender, EventArgs e)
        {
            // Stops a double tap from pushing two SignUp pages; taps are accepted again only 250
            // ms after the push completes.
            if (isClicked) return;
            isClicked = true;

            await Application.Current.MainPage.Navigation.PushAsync(new SignUp());
            await Task.Delay(250);
            isClicked = false;
            
        }

        //Striked Swipe Command
        private void MainGrid_Swiped(object sender, SwipedEventArgs e)
        {
            Bug("Login Swiped");
        }

        //Start Login
        void Login_Server_Label_Tapped(object sender, EventArgs e)
        {
            Login_Server_Label();
        }

        //Show Toast
        private void ShowToast(String Message)
        {
            DependencyService.Get<IToast>().Show(Message);
        }

        void ShowPassword_Image_Tapped(object sender, EventArgs e)
        {
            // Switches between masked and plain text and swaps the eye icon to match the new
            // state.
            if (PasswordText.IsPassword)
            {
                showPasswordImage.Source = "eye.png";
                PasswordText.IsPassword = false;
            }
            else
            {
                showPasswordImage.Source = "eye_cross.png";
                PasswordText.IsPassword = true;
            }
        }

        //Handle Login Button Event
        private void Login_Server_Label()
        {
            Bug("Login Server Tapped");

            // Checks run in order: email null, email shorter than 4, password empty, password
            // shorter than 8. The first failure shows its toast and stops, so "abc" with a valid
            // password reports the email.
            if (EmailText.Text == null)
            {
                ShowToast("Please Enter Your Email Address.");
                return;
            }
            else if (EmailText.Text.Length < 4)
            {
                ShowToast("Please Enter Your Email Address.");
                return;
            }
            else if (string.IsNullOrEmpty(PasswordText.Text))
            {
                ShowToast("Please Enter Your Password.");
                return;
            }
            else if (PasswordText.Text.Length < 8)
            {
                ShowToast("Password Is Too Short.");
                return;
            }
            else
            {
                // LoginUserAsync is not awaited, so this handler returns while the login runs.
                DependencyService.Get<IToast>().Show("Logging in to z" + APIs.VERSION);
                LoginUserAsync(EmailText.Text, PasswordText.Text);
            }
        }

        //Start Login Sequence
        public async Task LoginUserAsync(String Email, String Pass)
        {
            // A second login call while one is running returns here without doing anything.
            if (isClicked) return;
            isClicked = true;

            if (UseLoadingSpinner)
            {
                ShowLoading(true);
            }

            // Gives a 500 ms pause after the spinner is shown before the request is built.
            await Task.Delay(500);


            

            String getCallResponse = "";

            // Keeps the first four characters of the app version; for example, "2.31.0" becomes
            // "2.31", which is saved and sent as the version field.
            var currentVersion = VersionTracking.CurrentVersion.Substring(0, 4);

            Settings.AppCurrentVersion = currentVersion;

            var url = APIs.LOGIN_USER;

            #region ClearPrevSettings
            String responseStatusGetCall = "";
            String ProcName = "";
            String responseErrorDesc = "";


            // The form fields are read from the entry controls, not from the Email and Pass
            // parameters. The password is URL-encoded before it goes into the form, and phonetype
            // is FCM on Android and APNS elsewhere.
            var values = new List<KeyValuePair<string, string>>
                    {

                        new KeyValuePair<string, string >("email",EmailText.Text.ToString()),

                        new KeyValuePair<string, string >("passwd",System.Web.HttpUtility.UrlEncode(PasswordText.Text.ToString())),


                        new KeyValuePair<string, string >("AppCenterGUID",Settings.DeviceToken),


                        new KeyValuePair<string, string >("version",currentVersion),
                        new KeyValuePair<string, string >("phonetype", Device.RuntimePlatform == "Android" ? "FCM" : "APNS"),


                    };
            #endregion ClearPrevSettings

            Bug("LoginUser Query: " + values);
            //On Load Login With Server with basic Creds
            try
            {
                // Any exception from the post, including a timeout, goes to the retry logic below.
                getCallResponse = await ServerPostAsync(url, values);

            }
            catch (Exception e)
            {
                e.ToString();
                //Failed To Get Response From Server

                if (retrySendCount == 3)
                {
                    // Tracing failures: the first raises the count to 1, the second to 2, and the
                    // third to 3, each followed by a 5 s wait and a retry. The fourth failure
                    // finds 3, waits 3 s, resets the count and gives up, so there are four
                    // attempts in all.
                    await Task.Delay(3000);
                    retrySendCount = 0;
                    DependencyService.Get<IToast>().Show("Login Failed. Please check your internet connection.");
                    ShowLoading(false);
                    isClicked = false;
                    return;
                }
                else
                {
                    // isClicked is cleared so the recursive call passes its guard. That call is
                    // not awaited, so this invocation returns while the retry continues on its
                    // own.
                    retrySendCount++;
                    await Task.Delay(5000);

                    // The first retry says "Attempting to login..." and later retries say "Logging
                    // in...".
                    DependencyService.Get<IToast>().Show(retrySendCount == 1 ? "Attempting to login..." : "Logging in...");

                    isClicked = false;
                    LoginUserAsync(Email, Pass);
                    return;
                }
            }

            Bug("Login User Response: " + getCallResponse); //getCallResponse

            // Any reply at all, even an error status, ends the retry run.
            retrySendCount = 0;

            try
            {
                // A reply that deserializes to null leaves the status empty. That sends it to the
                // non-ACK branch, where reading jsonResult.ErrorDesc throws and the outer catch
                // shows the not-found alert.
                var jsonResult = JsonConvert.DeserializeObject<UnknownResponse>(getCallResponse);

                try
                {
                    responseStatusGetCall = jsonResult.Status;
                    ProcName = jsonResult.ProcName;
                    responseErrorDesc = jsonResult.ErrorDesc;

                    Bug("Server Response: " + responseStatusGetCall);
                    Bug("Server Response: " + ProcName);
                }
                catch (Exception e)
                {
                    e.ToString();
                    //Do Nothing
                }

                //Check Response
                if (responseStatusGetCall == "ERR" && responseErrorDesc.Contains("BANNEDUSER"))
                {
                    // A banned account keeps its credentials and the IsBanned flag, then returns
                    // before any of the ACK handling runs.
                    Settings.IsBanned = true;
                    Settings.UserEmail = EmailText.Text;
                    Settings.UserPassword = PasswordText.Text;

                    // Object.ToString gives the page's type name, so this check finds a
                    // BannedUserPage already on top and avoids pushing a second one.
                    var topPageName = Navigation.NavigationStack.Last().ToString();
                    if (!topPageName.Contains("BannedUserPage"))
                    {

                        await Application.Current.MainPage.Navigation.PushAsync(new BannedUserPage(EmailText.Text));
                    }
                    return;
                }
                else if (responseStatusGetCall == "ACK")
                {
                    Bug("Login User Success");
                    //Successful Login

                    //Clear Badge Count
                    Settings.UnReadMessageCount = 0;

                    // Sends a login event to App Center analytics, tagged with the Email
                    // parameter.
                    Analytics.TrackEvent("User Logged In", new Dictionary<string, string> {
                            {"Email", Email}
                        });

                    DependencyService.Get<IEventTracker>().SendEvent("login", "Email", EmailText.Text);
                    DependencyService.Get<IEventTracker>().SendEvent("session_start", "Email", EmailText.Text);
                    //Load Data into Account Object
                    LoginUserObjects dataResult = JsonConvert.DeserializeObject<LoginUserObjects>(getCallResponse);

                    //ALL GOOD, Save Email & Going to Test Credentials
                    try
                    {
                        //Save Credentials
                        Settings.UserEmail = EmailText.Text;
                        // Everything in this try is saved in order. If one assignment throws, the
                        // rest are skipped, but the login still goes on.
                        Settings.UserPassword = PasswordText.Text;
                        Settings.UserGuid = dataResult.encUserGUID;
                        Settings.UserSecret = dataResult.GuidSecret;
                        Settings.UserDateOfBirth = dataResult.DOB;
                        Settings.UserShowAgeOnAd = dataResult.ShowAge;
                        Settings.SaveCredentials = dataResult.SavePasswd;
                        Settings.AdvertCount = dataResult.AdvertCount;
                        // The pop-up flag is decided from the server's AdvertCount before
                        // HelperMethods replaces that count a few lines below.
                        if (Settings.AdvertCount == 0)
                        {
                            Settings.ShowAdCreationPop = true;
                        }
                            
                        Settings.UserNotifySounds = dataResult.NotifySound;
                        Settings.UserNotifyVibrate = dataResult.NotifyVibrate;
                        Settings.UserKeepAlive = dataResult.KeepAlive;
                        SetScreenLock(Settings.UserKeepAlive);
                        Settings.UserHeight = dataResult.Height;
                        Settings.UserWeight = dataResult.Weight;
                        Settings.UserMeasurementUnit = dataResult.MeasureUnit;
                        // A zero from the server counts as missing and falls back to 10. For
                        // example, Blurlevel 0 gives 10, and Blurlevel 4 stays 4.
                        Constants.blurLevel = dataResult.Blurlevel != 0 ? dataResult.Blurlevel : 10;
                        Constants.obscurLevel = dataResult.Obscurlevel != 0 ? dataResult.Obscurlevel : 10;
                        Settings.AdvertCount = await HelperMethods.Instance.GetAdCount();

                        // Subscribes the device to the "All" push topic once the account data is
                        // saved.
                        CrossFirebasePushNotification.Current.Subscribe("All");
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                        Bug("Failed To Save Credentials");
                        //Failed To Save Credentials
                    }


                    //Save and load saved attributes
                    //Save to preference.
                    var attribArr = "";

                    // Builds comma-separated "id+value" pairs, using "No Response" for an empty
                    // value. Ids 3 and 7 with values "Yes" and "" give ",3+Yes,7+No Response", and
                    // the leading comma is then trimmed.
                    for (int i = 0; i < dataResult.AttribList.Length; i++)
                    {
                        attribArr = attribArr + "," + dataResult.AttribList[i].Id.ToString() + '+' + (String.IsNullOrEmpty(dataResult.AttribList[i].Value.ToString()) ? "No Response" : dataResult.AttribList[i].Value.ToString());
                    }

                    if (attribArr.StartsWith(","))
                    {
                        attribArr = attribArr.TrimStart(',');
                    }

                    Bug("UserDetails Array: " + attribArr);

                    Settings.SavedUserDetails = attribArr;

                    Bug("Setting Unread Count To: " + dataResult.UnreadMessageCount);
                    Settings.UnReadMessageCount = dataResult.UnreadMessageCount;

                   
                        Settings.IsFirstLoad = true;
                    

                    // The spinner is stopped and the guard cleared before any navigation, so the
                    // pushed pages never see a running login.
                    ShowLoading(false);

                    isClicked = false;

                    // With no pending notification navigation, only the browsing page is pushed,
                    // without animation.
                    if (!Constants.DidNavigate)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing(false), false);
                    }

                    else
                    {
                        try
                        {
                            // When opening from a notification, the browsing tutorial is marked as
                            // seen so it does not cover the target page.
                            Settings.TutorialHasSeenAdBrowsingTutorialShowOnce = true;

                            // The AdNearby case acts only on Android. It pops to the root, pushes
                            // the ad details, then inserts AdBrowsing beneath them so Back leads
                            // to browsing.
                            if (Constants.PushNotifInfo.PushType == "AdNearby")
                            {
                                if (Device.RuntimePlatform == "Android")
                                {
                                    DependencyService.Get<IEventTracker>().SendEvent("notification_open", "Advert", "New advert");

                                    try
                                    {
                                        if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
                                        {
                                            await Application.Current.MainPage.Navigation.PopToRootAsync();
                                        }
                                    }
                                    catch
                                    {

                                    }

                                    AdBrowsing_AdDetails adDetailsPage = new AdBrowsing_AdDetails(false, false, false, false, true);

                                    await Application.Current.MainPage.Navigation.PushAsync(adDetailsPage);

                                    Application.Current.MainPage.Navigation.InsertPageBefore(new AdBrowsing(false), adDetailsPage);

                                }
                            }
                            else if (Constants.PushNotifInfo.PushType == "Advert" || Constants.PushNotifInfo.PushType == "Flagged")
                            {
                                if (Constants.PushNotifInfo.PushType == "Advert")
                                {
                                    DependencyService.Get<IEventTracker>().SendEvent("notification_open", "Advert", "Expired advert");
                                }
                                
                                // The calendar page is pushed first, and after a 1 s wait
                                // AdBrowsing is inserted beneath it.
                                Calendar_Simple calendarPage = new Calendar_Simple();

                                await Application.Current.MainPage.Navigation.PushAsync(calendarPage);

                                await Task.Delay(1000);

                                Application.Current.MainPage.Navigation.InsertPageBefore(new AdBrowsing(false), calendarPage);
                            }
                            else if (Constants.PushNotifInfo.PushType == "Message")
                            {
                                //Clear push notification
                                try
                                {
                                    // Pops to the root first so the message pages are built on a
                                    // short stack. Any failure here is ignored.
                                    if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
                                    {

                                        try
                                        {
                                            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
                                            {
                                                await Application.Current.MainPage.Navigation.PopToRootAsync();
                                            }
                                        }
                                        catch (Exception)
                                        {

                                        }


                                    }
                                }
                                catch (Exception)
                                {

                                }


                                UserInbox inboxPage = new UserInbox();

                                // Both platform branches use this same page instance. The
                                // resulting stack, from the bottom, is AdBrowsing, inbox, message.
                                UserInboxMessage AndroidMsgPage = new UserInboxMessage(Constants.PushNotifInfo, false);
                                UserInboxMessage IOSMsgPage = AndroidMsgPage;

                                ////Goto the inbox, then goto convo that just came in.
                                if (Device.RuntimePlatform == "Android")
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(AndroidMsgPage);

                                    Application.Current.MainPage.Navigation.InsertPageBefore(inboxPage, AndroidMsgPage);
                                }
                                else
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(IOSMsgPage);

                                    Application.Current.MainPage.Navigation.InsertPageBefore(inboxPage, IOSMsgPage);
                                }



                                // Places browsing beneath the inbox, so Back goes message, then
                                // inbox, then browsing.
                                Application.Current.MainPage.Navigation.InsertPageBefore(new AdBrowsing(false), inboxPage);

                            }
                        }
                        catch (Exception)
                        {

                        }

                    }
                    // Removes the login page from under the new pages so Back never returns to it.
                    // This runs even when the notification branch threw.
                    Application.Current.MainPage.Navigation.RemovePage(this);

                }
                else
                {
                    LogoHideLogin.IsVisible = false;

                    // An OLDVERSION error offers to open the store page for the platform. The link
                    // is launched without being awaited, and the stored credentials are left as
                    // they are.
                    if (jsonResult.ErrorDesc == "OLDVERSION")
                    {
                        var result = await DisplayAlert("Update Ready", "Please Update to the latest Version of LookingList to Continue.", "Update", "Cancel");

                        Bug("Answer: " + result);

                        if (result)
                        {
                            DependencyService.Get<IEventTracker>().SendEvent("app_update", "Email", EmailText.Text);

                            if (Device.RuntimePlatform == "Android")
                            {
                                Launcher.OpenAsync(new Uri("http://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID"));
                            }
                            else
                            {
                                Launcher.OpenAsync(new Uri("https://testflight.apple.com/join/YOUR_TESTFLIGHT_CODE"));
                            }
                        }

                    }
                    else
                    {

                        // Clearing the stored credentials means the next constructor fails the
                        // length check of more than 3 and shows the form instead of logging in
                        // again.
                        Settings.UserEmail = "";
                        Settings.UserPassword = "";
                        Settings.UserGuid = "";
                        Settings.UserSecret = "";                            

                        Bug("Login User Did Not Return ACK, Clearing Email and Password");

                        DisplayAlert("Error", "That User and Password was not found.", "OK");

                    }
                    ShowLoading(false);
                    isClicked = false;
                }
            }
            catch (Exception e)
            {
                e.ToString();
                // A reply that cannot be parsed resets the saved DidCrashed flag to false before
                // the error alert.
                App.Current.Properties["DidCrashed"] = false;
                await App.Current.SavePropertiesAsync();


                DisplayAlert("Error", "That User and Password was not found.", "OK");

                ShowLoading(false);
                isClicked = false;

                //Failed To Parse
            }
        }

        async Task CheckLocationPermission()
        {
            // Android checks and requests through Plugin.Permissions; other platforms use
            // Xamarin.Essentials and return without asking when already granted or when denied on
            // iOS.
            if (Device.RuntimePlatform == "Android")
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.LocationWhenInUse });
                }
            }

            else
            {

                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                if (status == Xamarin.Essentials.PermissionStatus.Granted)
                {
                    return;
                }

                if (status == Xamarin.Essentials.PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    return;
                }

                Permissions.ShouldShowRationale<Permissions.LocationWhenInUse>();

                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
        }

        /// <summary>
        /// retry counts earlier attempts. Failures are retried after awaited 5 s waits while retry
        /// is below 3, so up to four requests are made in all, and each attempt turns the spinner
        /// on again.
        /// </summary>
        public async Task ForgotPasswordAsync(String Email, int retry = 0)
        {
            ShowLoading(true);
            String getCallResponse = "";

            // The email is URL-encoded and appended as a query parameter to the forgot-password
            // path.
            var url = APIs.FORGOT_PASSWORD + "&email=" + System.Net.WebUtility.UrlEncode(Email);

            #region ClearPrevSettings
            String responseStatusGetCall = "";
            String ProcName = "";

            #endregion ClearPrevSettings

            Bug("Forgot Password Query: " + url);
            try
            {
                getCallResponse = await ServerGetAsync(url);

            }
            catch (Exception e)
            {
                e.ToString();
                //Failed To Get Response From Server

                Bug("Forgot Password Failed, Retrying: " + e.ToString());

                if (retry < 3)
                {
                    await WaitForRetry();
                    await ForgotPasswordAsync(Email, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to send your password. Please check your internet connection.");
                return;
            }


            Bug("Forgot Password Response: " + getCallResponse);


            try
            {
                UnknownResponse jsonResult = JsonConvert.DeserializeObject<UnknownResponse>(getCallResponse);

                try
                {
                    responseStatusGetCall = jsonResult.Status;
                    ProcName = jsonResult.ProcName;

                    Bug("Server Response: " + responseStatusGetCall);
                    Bug("Server Response: " + ProcName);
                }
                catch (Exception e)
                {
                    //Do Nothing
                }

                // Only an ACK status counts as success; any other status, or one left empty by a
                // null reply, shows the not-found alert.
                if (responseStatusGetCall == "ACK")
                {
                    Bug("Forgot Password Success");

                    DisplayAlert("Success", "Password Sent. Your Password has been Emailed. Be sure to check your Spam folder.", "OK");

                    ShowLoading(false);
                }
                else
                {
                    Bug("Forgot Password Did Not Return ACK, Clearing Email and Password");

                    DisplayAlert("Error", "That Email Address was not found.", "OK");

                    ShowLoading(false);
                }
            }
            catch (Exception e)
            {
                e.ToString();

                DisplayAlert("Error", "That Email Address was not found.", "OK");

                ShowLoading(false);

                //Failed To Parse
            }
        }

        /// <summary>
        /// Returns true unless the key is one of the seven fixed reply fields listed here.
        /// </summary>
        private bool IsNotPrimeKey(String key)
        {
            if ("Status" != key)
                if ("ProcName" != key)
                    if ("ErrorDesc" != key)
                        if ("encUserGUID" != key)
                            if ("EntryDate" != key)
                                if ("UpdateDate" != key)
                                    if ("GuidSecret" != key)
                                    {
                                        return true;
                                    }
            return false;
        }

        //Server Interaction Methods

        //Server GET Methods
        public async Task<String> ServerGetAsync(String originalUrl)
        {
            // Each call creates its own HttpClient with a 20 s timeout, and a timeout surfaces as
            // an exception to the caller's retry logic. The body is returned whatever the HTTP
            // status code.
            String newUrl = MakeRequest(originalUrl);

            Bug("Final Query: " + newUrl);

            //Call Server Asynchronously
            var client = new HttpClient();

            client.Timeout = TimeSpan.FromSeconds(20);


            var response = await client.GetAsync(newUrl);
            Bug(response.ToString());
            var responseString = response.Content.ReadAsStringAsync().Result;

            Bug(responseString);

            return responseString;
        }

        //Server POST 
        public async Task<String> ServerPostAsync(String originalUrl, List<KeyValuePair<String, String>> keys)
        {
            // Same address building and 20 s timeout as ServerGetAsync, but the fields are sent as
            // a form-encoded POST body.
            String newUrl = MakeRequest(originalUrl);

            Bug("Final Query: " + newUrl);

            //Call Server Asynchronously
            var client = new HttpClient();

            client.Timeout = TimeSpan.FromSeconds(20);

            client.DefaultRequestHeaders.Add("Accept", "application/x-www-form-urlencoded");

            var request = new HttpRequestMessage(HttpMethod.Post, newUrl);

            request.Content = new FormUrlEncodedContent(keys);

            var response = await client.SendAsync(request);
            var responseString = response.Content.ReadAsStringAsync().Result;

            return responseString;
        }

        public String MakeRequest(String url)
        {
            try
            {
                // The path is appended directly with no separator, so the base address and the API
                // constants must join into a valid address on their own.
                return Settings.MainServerURL + url;
            }
            catch (Exception e)
            {
                Bug("Failed To Make Request Query" + e.ToString());
                return "";
            }
        }

        private Task WaitForRetry()
        {
            // The 5 s pause that ForgotPasswordAsync waits before each retry.
            return Task.Delay(5000);
        }

        private void ShowLoading(bool show)
        {
            if (show)
            {
                // On iOS the shared spinner is added across three grid rows and removed again to
                // hide it; other platforms only start or stop the XAML spinner.
                if (IsIOS())
                {
                    Grid.SetRowSpan(iosLoadingSpinner, 3);
                    mainGrid.Children.Add(iosLoadingSpinner);
                    return;
                }

                loadingSpinner.IsRunning = true;
                return;
            }

            if (IsIOS())
            {
                mainGrid.Children.Remove(iosLoadingSpinner);
                return;
            }

            loadingSpinner.IsRunning = false;

        }

        private bool IsIOS()
        {
            if (Device.RuntimePlatform == "iOS")
                return true;

            return false;
        }

        private void Forgot_Password_Label_Tapped(object sender, EventArgs e)
        {
            Bug("Forgot Password Tapped");

            // Uses the same email checks as login; no password is needed, and ForgotPasswordAsync
            // is started without being awaited.
            if (EmailText.Text == null)
            {
                ShowToast("Please Enter Your Email Address.");
                return;
            }
            else if (EmailText.Text.Length < 4)
            {
                ShowToast("Please Enter Your Email Address.");
                return;
            }
            else
            {
                ForgotPasswordAsync(EmailText.Text);
            }
        }
    }
}
