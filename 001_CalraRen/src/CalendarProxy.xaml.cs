/*
 * Fetches the signed-in user's adverts while showing a loading spinner, then replaces itself in
 * the navigation stack with the calendar view. OnAppearing drives the flow: GetUserAdsAsync posts
 * a JSON body holding the user GUID to a URL built by MakeRequest. MakeRequest appends a UTC
 * timestamp, the user GUID and an HMAC-SHA256 of that query, keyed with the user secret. An "ACK"
 * reply publishes the adverts through App.CalendarAdList before the page swap; request failures
 * trigger delayed retries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLCrypto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarProxy : ContentPage
    {

        /// <summary>
        /// Built in code rather than XAML; ShowLoading uses it only on iOS and adds it to or
        /// removes it from mainGrid.
        /// </summary>
        ActivityIndicator iosLoadingSpinner;
        /// <summary>
        /// The same instance is handed to App.CalendarAdList, so a later Clear here also empties
        /// the list the calendar reads.
        /// </summary>
        List<Advert> tempAdList;

        public CalendarProxy()
        {
            // Created before InitializeComponent, so it exists before ShowLoading can run.
            iosLoadingSpinner = new ActivityIndicator
            {
                Scale = 2.5,
                Color = Color.FromHex("#C90707"),
                IsEnabled = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            tempAdList = new List<Advert>();
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }


        protected async override void OnAppearing()
        {
            // OnAppearing runs each time the page is shown, so every appearance refetches the
            // adverts.
            ShowLoading(true);
            // The short pause comes before the network call starts.
            await Task.Delay(100);
            await GetUserAdsAsync();
            ShowLoading(false);
        }

        private void ClearDupeNavStack()
        {
            // ToList takes a copy, so pages can be removed inside the loop without changing the
            // collection being enumerated.
            List<Xamarin.Forms.Page> Nav_stack = Application.Current.MainPage.Navigation.NavigationStack.ToList<Xamarin.Forms.Page>();
            string getPageName = "CalraRen.Calendar";

            Bug("Page Name: " + getPageName);


            foreach (Xamarin.Forms.Page page in Nav_stack)
            {
                // Page does not override ToString here, so this yields the full type name; every
                // Calendar instance in the stack matches and is removed.
                string pageName = page.ToString();
                Bug("Navigation Stack: " + pageName);


                if (pageName == getPageName)
                {
                    Bug("Found Duplicate Page: " + page.ToString());
                    Application.Current.MainPage.Navigation.RemovePage(page);
                }
            }
        }


        public async Task GetUserAdsAsync(int retry = 0)
        {

            string queryName = "searchmessage";
            string serverResponse = "";
            string query = "qr=" + queryName;

            Bug(queryName + " Query: " + query);
            JObject queryJson = new JObject();
            // The GUID also goes into the query string as huid, so it is sent twice: once signed
            // in the URL and once in the body.
            queryJson.Add("encUserGUID", Settings.UserGuid);
            Bug(queryName + " Query Json: " + queryJson.ToString());


            try
            {
                serverResponse = await ServerGetAsync(query, queryJson);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                // After a failure the method waits, then starts itself again with a fresh time
                // stamp and signature, up to three times; then the user is told and OnAppearing
                // hides the spinner.
                if (retry < 3)
                {
                    await WaitForRetry();
                    // Worst case: four attempts, each up to the 20 s timeout, plus three 5 s
                    // waits, is about 95 s before the toast appears.
                    await GetUserAdsAsync(retry + 1);
                    return;
                }
                DependencyService.Get<DependencyServices.IToast>().Show("Failed to fetch your Ads. Please check your internet connection.");
                return;
            }
            Bug(queryName + " Response: " + serverResponse);



            try
            {
                // A reply that fails to parse, or any status other than "ACK", leaves this page on
                // screen once the spinner is hidden.
                var results = JsonConvert.DeserializeObject<SearchUserMsgJson>(serverResponse);

                string status = results.Status;
                string procName = results.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procName);

                if (status == "ACK")
                {
                    //OK
                    Bug(queryName + " Success");

                    //handle RESPONSE
                    tempAdList.Clear();

                    foreach (Advert ad in results.Adverts)
                    {
                        tempAdList.Add(ad);
                    }

                    // This assignment hands over a reference, not a copy.
                    App.CalendarAdList = tempAdList;

                    await Task.Delay(100);
                    await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Simple());
                    // The proxy is removed after the push, so going back from Calendar_Simple
                    // skips this page.
                    Application.Current.MainPage.Navigation.RemovePage(this);

                }
                else
                {
                    //NOT OK
                    Bug(queryName + " Did Not Return ACK");

                }
            }

            catch (Exception)
            {

            }



        }


        void Bug(string msg)
        {

        }

        public async Task<string> ServerGetAsync(string originalUrl, JObject oJson)
        {

            string query = MakeRequest(originalUrl);
            Bug("Final Query: " + query);

            var client = new System.Net.Http.HttpClient();
            // A timeout throws, which GetUserAdsAsync catches and treats as a retryable failure.
            client.Timeout = TimeSpan.FromSeconds(20);

            var response = await client.PostAsync(query, new System.Net.Http.StringContent(oJson.ToString(), Encoding.UTF8, "application/json"));
            Bug("Json Query Length: " + oJson.ToString().Length);
            // The body is returned whatever the HTTP status, so error pages reach the JSON parser.
            return response.Content.ReadAsStringAsync().Result;


        }

        //Create HMAC authorised query
        public string MakeRequest(string url)
        {

            try
            {

                // Example: "qr=searchmessage" becomes "qr=searchmessage&ts=<14
                // digits>&huid=<guid>". Only this part is signed, not the server base URL.
                url = url + "&ts=" + getTimeStamp() + "&huid=" + Settings.UserGuid;

                string hmac = MakeHmac(url);


                // The HMAC text already begins with "&hmac=", so it is simply concatenated.
                return Settings.MainServerURL + url + hmac;
            }
            catch (Exception e)
            {
                Bug("Failed To Make Request Query" + e.ToString());
                return "";
            }

        }

        private string getTimeStamp()
        {
            try
            {
                // The time is UTC, so the server can check it independently of the device's time
                // zone.
                DateTime currentTime = DateTime.UtcNow;

                string m = currentTime.Month.ToString();
                string d = currentTime.Day.ToString();
                string h = currentTime.Hour.ToString();
                string min = currentTime.Minute.ToString();
                string s = currentTime.Second.ToString();

                // Each part is padded to two digits, giving yyyyMMddHHmmss; hour 9 and minute 7
                // become "09" and "07".
                if (m.Length < 2)
                { m = "0" + m; }


                if (d.Length < 2)
                { d = "0" + d; }


                if (h.Length < 2)
                { h = "0" + h; }


                if (min.Length < 2)
                { min = "0" + min; }


                if (s.Length < 2)
                { s = "0" + s; }

                return currentTime.Year.ToString() + m + d + h + min + s;
            }
            catch (Exception e)
            {
                Bug("Failed To Get TimeStamp" + e.ToString());
                return "";
            }
        }

        public string MakeHmac(string data)
        {
            Bug("Hmac Data: " + data);
            // The key is the UTF-8 bytes of Settings.UserSecret, and the message is the query
            // string from MakeRequest.
            var key = Encoding.UTF8.GetBytes(Settings.UserSecret);
            var dataConverted = Encoding.UTF8.GetBytes(data);
            var mac = WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacSha256);
            var hash = mac.CreateHash(key);
            hash.Append(dataConverted);
            var result = hash.GetValueAndReset();

            var hexString = new StringBuilder();

            for (int i = 0; i < result.Length; i++)
            {
                // "X2" gives two uppercase hex digits per byte; 32 HMAC-SHA256 bytes give 64
                // characters, lowercased below.
                hexString.Append(result[i].ToString("X2"));
            }

            string finalHmac = hexString.ToString().Replace("-", "").ToLower();
            Bug("Hmac Hash: " + finalHmac);
            return "&hmac=" + finalHmac;
        }

        Task WaitForRetry()
        {
            // A fixed 5 s delay, applied before each retry.
            return Task.Delay(5000);
        }

        private void ShowLoading(bool show)
        {
            if (show)
            {
                // On iOS the code-built spinner goes into row 4 of mainGrid; other platforms
                // toggle the loadingSpinner declared in XAML.
                if (Device.RuntimePlatform == Device.iOS)
                {

                    Grid.SetRow(iosLoadingSpinner, 4);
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

        void LookingLogo_Tapped(System.Object sender, System.EventArgs e)
        {
            // An AdBrowsing page built with false is pushed on top of this page, which stays below
            // it in the stack.
            Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing(false));
        }
    }
}
