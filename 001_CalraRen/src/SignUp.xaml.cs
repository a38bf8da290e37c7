/*
 * Runs a sign-up page. It checks the email, password, confirmation, terms checkbox and date of
 * birth, then posts a JSON create-user request. On an "ACK" reply it saves the credentials, logs
 * in with a form post and pushes MainPage. SignUp_Server_Label validates and then calls
 * CreateUserAsync, which uses ServerGetAsync and then LoginUserAsync, which uses ServerPostAsync.
 * Both build their URLs through MakeRequest. The isClicked flag and the retrySendCount counter are
 * page fields shared across taps and across the recursive retries, and ShowLoading shows and hides
 * a spinner that differs by platform.
 */
using ScaleHelper = CalraRen.Helper.ScaleHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;
using CalraRen.Helper;
using CalraRen.DependencyServices;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using Xamarin.Essentials;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUp : ContentPage
    {
        /// <summary>
        /// Built in code and added to mainGrid only on iOS by ShowLoading; other platforms toggle
        /// the XAML loadingSpinner instead.
        /// </summary>
        ActivityIndicator iosLoadingSpinner;
        /// <summary>
        /// True only while the constructor body runs; set again to false at its end.
        /// </summary>
        private bool LoadSwipeCancel;
        /// <summary>
        /// Counts failed create-user sends. It goes 0, 1, 2, 3 over the first three failures and
        /// the fourth failure gives up, so at most four sends are made before it is reset to zero.
        /// </summary>
        private int retrySendCount;

        public SignUp()
        {
            // Enlarged 2.5 times and lifted by a 50-unit bottom margin so it sits above the grid's
            // centre.
            iosLoadingSpinner = new ActivityIndicator
            {
                Scale = 2.5,
                Color = Color.FromHex("#C90707"),
                IsEnabled = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 50)
            };
            LoadSwipeCancel = true;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            BindingContext = new GetConnectivityVM();

            // On Android, sizes come from ScaleHelper.ScaleCS so they follow the screen; the iOS
            // block further down uses fixed values instead.
            if (Device.RuntimePlatform == "Android")
            {
                EmailText.HeightRequest = ScaleHelper.ScaleCS.ScaleHeight(35);
                PasswordText.HeightRequest = ScaleHelper.ScaleCS.ScaleHeight(35);
                ConfirmPasswordText.HeightRequest = ScaleHelper.ScaleCS.ScaleHeight(35);
                EmailText.BorderWidth = ScaleHelper.ScaleCS.ScaleWidth(3);
                PasswordText.BorderWidth = ScaleHelper.ScaleCS.ScaleWidth(3);
                ConfirmPasswordText.BorderWidth = ScaleHelper.ScaleCS.ScaleWidth(3);
                // CornerRadius takes an int, so the scaled width is truncated; for example, a
                // scaled 15.8 becomes 15.
                EmailText.CornerRadius = (int)ScaleHelper.ScaleCS.ScaleWidth(15);
                PasswordText.CornerRadius = (int)ScaleHelper.ScaleCS.ScaleWidth(15);
                ConfirmPasswordText.CornerRadius = (int)ScaleHelper.ScaleCS.ScaleWidth(15);
            }

            // Runs before this instance can be on the stack, so any page whose ToString equals
            // this page's is an earlier instance to remove.
            ClearDupeNavStack();
            Bug("Page Loaded");
            // Chains EmailText to PasswordText to ConfirmPasswordText through the NextEntry
            // property.
            EmailText.NextEntry = this.PasswordText;
            PasswordText.NextEntry = this.ConfirmPasswordText;
            EmailText.Keyboard = Keyboard.Email;

            // The default birth date is 21 years back. MaximumDate of 18 years back keeps younger
            // dates out of the picker, and MinimumDate allows up to 200 years back.
            DOB_Date_Picker.Date = DateTime.Now.AddYears(-21);
            DOB_Label.Text = DOB_Date_Picker.Date.ToLongDateString();
            DOB_Date_Picker.MaximumDate = DateTime.Now.AddYears(-18);
            DOB_Date_Picker.MinimumDate = DateTime.Now.AddYears(-200);

            // Stores the default date; nothing else on this page writes UserDateOfBirth after the
            // user picks a new date.
            Settings.UserDateOfBirth = DOB_Date_Picker.Date;

            if (Device.RuntimePlatform == "iOS")
            {
                EmailText.FontSize = 24;
                PasswordText.FontSize = 24;
                ConfirmPasswordText.FontSize = 24;
                EmailText.HeightRequest = 50;
                PasswordText.HeightRequest = 50;
                ConfirmPasswordText.HeightRequest = 50;
            }

            LoadSwipeCancel = false;
        }

        protected override void OnAppearing()
        {
            // Matches the date-of-birth frame to the entry-fields frame's height once layout has
            // given it a size.
            DOB_Frame.HeightRequest = EntryFieldsFrame.Height;
        }

        private void ClearDupeNavStack()
        {
            // ToList copies the stack so RemovePage inside the loop does not change the collection
            // being enumerated.
            var navStack = Application.Current.MainPage.Navigation.NavigationStack.ToList();
            var pageName = this.ToString();
            Bug("Page Name: " + pageName);

            foreach (var navStackPage in navStack)
            {
                var stackPage = navStackPage.ToString();
                Bug("Navigation Stack: " + stackPage);

                if (stackPage == pageName)
                {
                    Bug("Found Duplicate Page: " + navStackPage.ToString());
                    try
                    {
                        // A failed removal is only logged, and the loop goes on to the remaining
                        // pages.
                        Application.Current.MainPage.Navigation.RemovePage(navStackPage);
                    }
                    catch (Exception e)
                    {
                        Bug("Failed To Remove Page:" + stackPage + " From Nav Stack, Exception: " + e.ToString());
                    }
                }
            }

        }

        public void SetScreenLock(bool KeepOn)
        {
            // Uses the Xamarin.Essentials display setting; true keeps the screen awake until it is
            // set back to false.
            DeviceDisplay.KeepScreenOn = KeepOn;
        }

        private void OpenTOS(object sender, EventArgs e)
        {
            // Opens the terms-of-service address with the device's default handler; the returned
            // task is not awaited.
            Launcher.TryOpenAsync(new Uri("https://www.termsfeed.com/live/a1ed98dcd52391d5c1fd94d326997876"));
        }

        /// <summary>
        /// Writes a framed message to the debug output only, so nothing here reaches the user.
        /// </summary>
        private void Bug(string msg)
        {
            System.Diagnostics.Debug.WriteLine("###############");
            System.Diagnostics.Debug.WriteLine("BUGGING");
            System.Diagnostics.Debug.WriteLine("######SIGNUP#######");
            System.Diagnostics.Debug.WriteLine("###" + msg);
            System.Diagnostics.Debug.WriteLine("###############");
        }

        /// <summary>
        /// Shared with CreateUserAsync. While it is set, both the back-to-login tap and account
        /// creation return at once.
        /// </summary>
        private bool isClicked = false;
        private async void Login_Label_Tapped(object sender, EventArgs e)
        {

            if (isClicked)
            {
                return;
            }
            else
            {
                isClicked = true;
            }
            // Stays set through the pop and a further 250 ms, so a quick second tap cannot pop
            // another page.
            await Application.Current.MainPage.Navigation.PopAsync();
            await Task.Delay(250);
            isClicked = false;
        }

        private void MainGrid_Swiped(object sender, SwipedEventArgs e)
        {
            Bug("SignUp Swiped");
        }

        private void SignUp_Server_Label_Tapped(object sender, EventArgs e)
        {
            SignUp_Server_Label();
        }

        /// <summary>
        /// The checkbox state lives only in the image Source name, which toggles between "checked"
        /// and "uncheck" after a 100 ms shrink to 0.8 and a 100 ms return.
        /// </summary>
        private async void Subscribe_Check_Tapped(object sender, EventArgs e)
        {
            await SubscribeCheckBox.ScaleTo(0.8, 100);
            await SubscribeCheckBox.ScaleTo(1, 100);
            SubscribeCheckBox.Source = SubscribeCheckBox.Source.ToString().Contains("uncheck") ? "checked" : "uncheck" ;
        }

        /// <summary>
        /// Checks run in order and the first failure shows its message and returns. For example,
        /// the email "a@b" is only 3 characters long, so it fails the length test.
        /// </summary>
        private void SignUp_Server_Label()
        {
            Bug("Login Server Tapped");

            if (EmailText.Text == null)
            {
                DependencyService.Get<IToast>().Show("Please Enter Your Email Address.");
                return;
            }
            else if (EmailText.Text.Length < 4)
            {
                DependencyService.Get<IToast>().Show("Please Enter Your Email Address.");
                return;
            }

            if (PasswordText.Text == null)
            {
                DependencyService.Get<IToast>().Show("Please Enter A Password.");
                return;
            }
            else if (PasswordText.Text.Length < 8)
            {
                DependencyService.Get<IToast>().Show("Password Is Too Short");
                return;
            }
            // The characters <, > and ; get a modal alert rather than a toast; the confirmation
            // field gets the same test below.
            if (PasswordText.Text.Contains("<") || PasswordText.Text.Contains(">") || PasswordText.Text.Contains(";"))
            {
                Application.Current.MainPage.DisplayAlert("Banned characters in Password.", "We’re sorry but we can not accept the following characters in User Passwords:\n < , > , ; \n Sorry for any inconvenience.", "Ok");
                return;
            }

            if (ConfirmPasswordText.Text == null)
            {
                DependencyService.Get<IToast>().Show("Please Confirm Password.");
                return;
            }
            else if (ConfirmPasswordText.Text.Length < 8)
            {
                DependencyService.Get<IToast>().Show("Password Is Too Short.");
                return;
            }
            if (ConfirmPasswordText.Text.Contains("<") || ConfirmPasswordText.Text.Contains(">") || ConfirmPasswordText.Text.Contains(";"))
            {
                Application.Current.MainPage.DisplayAlert("Banned characters in Password.", "We’re sorry but we can not accept the following characters in User Passwords:\n < , > , ;\n Sorry for any inconvenience.", "Ok");
                return;
            }

            // Runs after both fields passed their own checks, then the terms checkbox, then the
            // age test.
            if (PasswordText.Text != ConfirmPasswordText.Text)
            {
                DependencyService.Get<IToast>().Show("Password Does Not Match.");
                return;
            }
            else if (TOSCheckBox.Source.ToString().Contains("uncheck"))
            {
                DependencyService.Get<IToast>().Show("You Must Agree To Our Terms Of Service.");
                return;
            }
            else if (DOB_Date_Picker.Date > DateTime.Now.AddYears(-18))
            {
                DependencyService.Get<IToast>().Show("Sorry this App is for Users who are 18+");
                return;
            }

            // Contains("checked") is false for "uncheck", since that name lacks "ed". The task is
            // not awaited, so the handler returns as soon as CreateUserAsync reaches its first
            // await.
            CreateUserAsync(DOB_Date_Picker.Date, EmailText.Text, PasswordText.Text, SubscribeCheckBox.Source.ToString().Contains("checked") ? true : false);
        }

        /// <summary>
        /// Sends the create-user request, retries on send failures, and on "ACK" stores the
        /// credentials and logs in. Other replies show an alert and re-enable the button.
        /// </summary>
        public async Task CreateUserAsync(DateTime dob, string Email, string Passwd, bool ActiveNews)
        {
            // Guard against a second submit while a request or retry is in progress.
            if (isClicked)
            {
                return;
            }
            else
            {
                isClicked = true;
            }

            
            ShowLoading(true);
            
            var getCallResponse = "";
            var serverUrl = APIs.CREATE_USER;

            var JsonQuery = new JObject();
            // The JSON body uses these exact key names; dob is serialized by Json.NET as a date
            // value.
            JsonQuery.Add("dob", dob);
            JsonQuery.Add("Email", Email);
            JsonQuery.Add("Passwd", Passwd.ToString());
            JsonQuery.Add("ActiveNews", ActiveNews);

            Bug("CreateUser Query For: " + Email);

            try
            {
                // Any exception from the request, such as the 20-second timeout or a network
                // error, goes to the retry path below.
                getCallResponse = await ServerGetAsync(serverUrl, JsonQuery);
            }
            catch (Exception e)
            {
                // On the fourth failure it waits 3 s, shows the toast, resets the counter, hides
                // the spinner and clears the guard.
                if (retrySendCount == 3)
                {
                    await Task.Delay(3000);
                    DependencyService.Get<IToast>().Show("Failed to signup. Please check your internet connection.");
                    retrySendCount = 0;
                    ShowLoading(false);
                    isClicked = false;
                    return;
                }
                // The spinner stays visible across retries. isClicked is cleared so the recursive
                // call passes the guard, and that call runs on its own while this one returns.
                retrySendCount++;
                await Task.Delay(5000);
                DependencyService.Get<IToast>().Show(retrySendCount == 1 ? "Attempting to signup..." : "Signing up...");
                isClicked = false;
                CreateUserAsync(dob, Email, Passwd, ActiveNews);
                return;
            }

            Bug("Create User Response: " + getCallResponse);

            // Any reply, even an error one, resets the failure count.
            retrySendCount = 0;

            try
            {
                // A body that fails to parse, or a null result, throws into the outer catch, which
                // shows the generic error.
                var responseCreateUser = JsonConvert.DeserializeObject<CreateUserResponse>(getCallResponse.ToString());

                var responseStatus = responseCreateUser.Status;
                var proc = responseCreateUser.ProcName;

                Bug("Server Response: " + responseStatus);
                Bug("Server Response: " + proc);

                // Only the literal status "ACK" counts as success.
                if (responseStatus == "ACK")
                {
                    // re-enable button
                    isClicked = false;

                    Bug("Create User Success");

                    try
                    {
                        // Credentials are read from the entry fields into Settings and then passed
                        // to LoginUserAsync.
                        Settings.UserEmail = EmailText.Text;
                        Settings.UserPassword = PasswordText.Text;

                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("User Created", new Dictionary<string, string>{
                            { "Email",  EmailText.Text }
                        });

                        DependencyService.Get<IEventTracker>().SendEvent("signup", "Email", EmailText.Text);
                        // MainPage is pushed only when login returns true. LoginUserAsync returns
                        // true whenever its response parses, whatever the status.
                        if (await LoginUserAsync(Settings.UserEmail, Settings.UserPassword))
                        {
                            Application.Current.MainPage.Navigation.PushAsync(new MainPage());
                        }
                        
                    }
                    catch (Exception)
                    {
                        Bug("Failed To Save Credentials");
                    }
                }
                else
                {
                    Bug("Create User Did Not Return ACK");

                    // A unique-index message in ErrorDesc is read as an email already in use. A
                    // null ErrorDesc throws into the outer catch instead.
                    if (responseCreateUser.ErrorDesc.ToString().Contains("dbo.APPUSER' with unique index"))
                    {
                        DisplayAlert("Error", "Sorry we can't accept that Email Address. Try using another Email Address or use the Login Tab if you want to Login to an Existing Account.", "OK");
                    }
                    else
                    {
                        DisplayAlert("Error", "There was an Error creating your Account.", "OK");
                    }

                    ShowLoading(false);
                    isClicked = false;
                }
            }
            catch (Exception)
            {
                DisplayAlert("Error", "There was an Error creating your Account.", "OK");
                ShowLoading(false);
                isClicked = false;
            }

            
        }

        /// <summary>
        /// Retries up to three times, 5 s apart, with retry counting 0, 1 and 2. A fourth failure
        /// hides the spinner, shows a toast and returns false.
        /// </summary>
        public async Task<bool> LoginUserAsync(string Email, string Pass, int retry = 0)
        {
            // Keeps the first three characters of the version, so "1.2.5" becomes "1.2". A version
            // shorter than three characters makes Substring throw here, outside any try.
            string appVersion = VersionTracking.CurrentVersion.Substring(0,3);
            Settings.AppCurrentVersion = appVersion;
           
            var result = "";
            var responseStatusGetCall = "";
            var procName = "";
            var serverUrl = APIs.LOGIN_USER;

            var query = new List<KeyValuePair<string, string>>();

            query.Add(new KeyValuePair<string, string>("email", Email));
            // The password is URL-encoded here and again by FormUrlEncodedContent, so "&" travels
            // as "%2526".
            query.Add(new KeyValuePair<string, string>("passwd", HttpUtility.UrlEncode(Pass.ToString())));
            query.Add(new KeyValuePair<string, string>("AppCenterGUID", Settings.DeviceToken));
            query.Add(new KeyValuePair<string, string>("version", appVersion));
            // Android devices report "FCM" and all others "APNS".
            query.Add(new KeyValuePair<string, string>("phonetype", Device.RuntimePlatform == Device.Android ? "FCM" : "APNS"));

            Bug("LoginUser Query: " + serverUrl);

            try
            {
                result = await ServerPostAsync(serverUrl, query);
            }
            catch (Exception e)
            {
                Bug("Login User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    return await LoginUserAsync(Email, Pass, retry + 1);
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to login. Please check your internet connection.");
                return false;
            }

            Bug("Login User Response: " + result);

            try
            {
                // A body of "null" deserializes to null. The inner catch swallows the resulting
                // NullReferenceException, leaving the status empty and still returning true.
                var response = JsonConvert.DeserializeObject<UnknownResponse>(result);

                try
                {
                    responseStatusGetCall = response.Status;
                    procName = response.ProcName;

                    Bug("Server Response: " + responseStatusGetCall);
                    Bug("Server Response: " + procName);
                }
                catch (Exception)
                {
                }

                // "ACK" is only logged; the method returns true whether or not it is present.
                if (responseStatusGetCall == "ACK")
                {
                    Bug("Login User Success");
                }
            }
            catch (Exception)
            {
                // A body that fails to parse clears every stored credential, shows an alert, still
                // pushes MainPage and returns false.
                Settings.UserEmail = "";
                Settings.UserPassword = "";
                Settings.UserGuid = "";
                Settings.UserSecret = "";
                DisplayAlert("Error", "There was an Error Signing in to your account", "OK");
                Application.Current.MainPage.Navigation.PushAsync(new MainPage());
                ShowLoading(false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false only for the seven listed response field names; for example, "Status"
        /// gives false and "Foo" gives true.
        /// </summary>
        private bool IsNotPrimeKey(string key)
        {
            if (key != "Status" &&
                key != "ProcName" &&
                key != "ErrorDesc" &&
                key != "encUserGUID" &&
                key != "EntryDate" &&
                key != "UpdateDate" &&
                key != "GuidSecret")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Despite its name, this sends a POST with a JSON body. A new HttpClient with a 20-second
        /// timeout is made each call, and the body is returned whatever the HTTP status.
        /// </summary>
        public async Task<string> ServerGetAsync(string originalUrl, JObject oJson)
        {
            string Url = MakeRequest(originalUrl);
            Bug("Final Query: " + Url);

            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);

            var content = new StringContent(oJson.ToString(), System.Text.Encoding.UTF8, "application/json");

            Bug("Json Query Length: " + oJson.ToString().Length.ToString());

            var result = await (await client.PostAsync(Url, content)).Content.ReadAsStringAsync();

            // For the create-user URL the body is parsed once and the result discarded. Parse
            // errors are swallowed here, and the caller parses the body again.
            if (Url.Equals("https://appapi.example/appserver?qr=createuser"))
            {
                try
                {
                    JsonConvert.DeserializeObject<CreateUserResponse>(result.ToString());
                }
                catch (Exception)
                {
                    
                }
            }

            return result;
        }

        /// <summary>
        /// Sends a GET and logs both the response message and its body. The Result call blocks
        /// until the body has been read.
        /// </summary>
        public async Task<string> LoginServerGetAsync(string originalUrl)
        {
            string Url = MakeRequest(originalUrl);
            Bug("Final Query: " + Url);

            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);

            HttpResponseMessage getMessage = await client.GetAsync(Url);

            Bug(getMessage.ToString());

            var result = getMessage.Content.ReadAsStringAsync().Result;

            Bug(result);

            return result;
        }

        /// <summary>
        /// Posts the pairs as a form body. A non-success status does not throw, so error pages come
        /// back as the returned string.
        /// </summary>
        public async Task<string> ServerPostAsync(string originalUrl, List<KeyValuePair<string, string>> keys)
        {
            string Url = MakeRequest(originalUrl);
            Bug("Final Query: " + Url);

            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            client.DefaultRequestHeaders.Add("Accept", "application/x-www-form-urlencoded");

            var request = new HttpRequestMessage(HttpMethod.Post, Url)
            {
                Content = new FormUrlEncodedContent(keys)
            };

            var result = (await client.SendAsync(request)).Content.ReadAsStringAsync().Result;

            return result;
        }

        /// <summary>
        /// Prefixes Settings.MainServerURL to the path, and returns an empty string if reading the
        /// setting throws.
        /// </summary>
        public string MakeRequest(string url)
        {

            try
            {
                return Settings.MainServerURL + url;
            }
            catch (Exception e)
            {
                Bug("Failed To Make Request Query" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// A fixed 5-second pause between login retries.
        /// </summary>
        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }

        /// <summary>
        /// On iOS the code-built spinner is added spanning four grid rows and removed again;
        /// elsewhere the XAML spinner's IsRunning is toggled.
        /// </summary>
        private void ShowLoading(bool show)
        {
            if (show)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Grid.SetRowSpan(iosLoadingSpinner, 4);
                    mainGrid.Children.Add(iosLoadingSpinner);
                }
                else
                {
                    loadingSpinner.IsRunning = true;
                }
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    mainGrid.Children.Remove(iosLoadingSpinner);
                }
                else
                {
                    loadingSpinner.IsRunning = false;
                }
            }
        }

        /// <summary>
        /// Same toggle as the subscribe checkbox. Submitting is blocked while this Source name
        /// contains "uncheck".
        /// </summary>
        private async void TOS_Check_Tapped(object sender, EventArgs e)
        {

               
                await TOSCheckBox.ScaleTo(0.8, 100);
                await TOSCheckBox.ScaleTo(1, 100);
                TOSCheckBox.Source = TOSCheckBox.Source.ToString().Contains("uncheck") ? "checked" : "uncheck";
         }

        /// <summary>
        /// Each entry's placeholder turns black while it has focus and gray when it loses focus.
        /// </summary>
        private void EmailText_Focused(object sender, FocusEventArgs e)
        {
            EmailText.PlaceholderColor = Color.Black;
        }

        private void EmailText_Unfocused(object sender, FocusEventArgs e)
        {
            EmailText.PlaceholderColor = Color.Gray;
        }

        private void PasswordText_Focused(object sender, FocusEventArgs e)
        {
            PasswordText.PlaceholderColor = Color.Black;
        }

        private void PasswordText_Unfocused(object sender, FocusEventArgs e)
        {
            PasswordText.PlaceholderColor = Color.Gray;
        }

        private void ConfirmPasswordText_Focused(object sender, FocusEventArgs e)
        {
            ConfirmPasswordText.PlaceholderColor = Color.Black;
        }

        private void ConfirmPasswordText_Unfocused(object sender, FocusEventArgs e)
        {
            ConfirmPasswordText.PlaceholderColor = Color.Gray;
        }

        /// <summary>
        /// Shows the picker frame and Done button, sizing the frame to the entry area as
        /// OnAppearing does.
        /// </summary>
        private void DOB_Label_Clicked(object sender, EventArgs e)
        {
            DOB_Frame.IsVisible = true;
            DOB_Done_Button.IsVisible = true;
            DOB_Frame.HeightRequest = EntryFieldsFrame.Height;
        }

        /// <summary>
        /// Closes only for dates strictly earlier than 18 years ago and copies the chosen date into
        /// the label; otherwise the frame stays open with a toast.
        /// </summary>
        private void DOB_Finish_Button_Clicked(object sender, EventArgs e)
        {
            if (DOB_Date_Picker.Date < DateTime.Now.AddYears(-18))
            {
                DOB_Frame.IsVisible = false;
                DOB_Done_Button.IsVisible = false;
                DOB_Label.Text = DOB_Date_Picker.Date.ToLongDateString();
            }
            else
            {
                DependencyService.Get<IToast>().Show("Sorry this App is for Users who are 18+");
            }
        }

        /// <summary>
        /// A shared checkbox handler. A sender that is not an Image becomes null and throws at
        /// ScaleTo.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
           
                Image tappedCheckBox = sender as Image;
                await tappedCheckBox.ScaleTo(0.8, 100);
                await tappedCheckBox.ScaleTo(1, 100);
                tappedCheckBox.Source = tappedCheckBox.Source.ToString().Contains("uncheck") ? "checked" : "uncheck";
        }
    }
}
