/*
 * Loads and saves the user's settings by talking to the server, and fills the settings page from
 * the replies. Every request URL passes through MakeRequest, which adds a UTC timestamp and the
 * user GUID and then appends an HMAC-SHA256 signature keyed with the stored user secret. Three
 * helpers send the signed URL: a plain GET, a JSON POST and a form POST. LoginUserAsync stores the
 * credentials and secret, writes SavedUserDetails as "id+value" pairs, then starts GetTableAsync,
 * which builds one picker row per lookup table and preselects the saved values. The isFetching and
 * isFetchingUser flags let GetTableAsync and GetUserDetailsAsync run side by side, and whichever
 * finishes last hides the loading indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.View;
using CalraRen.Helper;
using CalraRen.DependencyServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using PCLCrypto;

namespace CalraRen
{
    public partial class UserSettings : ContentPage
    {
        #region GetTable

        /// <summary>
        /// Fetches the lookup tables with a signed GET and, on "ACK", rebuilds the dynamic picker
        /// rows and refreshes every settings control from Settings. Unlike the other calls, it
        /// counts retries in the shared retrySendCount field rather than in a parameter.
        /// </summary>
        public async Task GetTableAsync()
        {
            ShowLoading(true);
            string getCallResponse = "";

            var url = APIs.GET_TABLES;

            Bug("GetTable Query: " + url);

            try
            {
                getCallResponse = await LoginServerGetAsync(url);
            }
            catch (Exception)
            {
                // Traced from a count of 0: the first failure raises it to 1 and shows
                // "Attempting…", the second raises it to 2 and the third to 3, both showing
                // "Fetching data...". The fourth failure finds 3, shows the final toast after 3 s
                // and resets the count, so there are four attempts in all.
                if (retrySendCount == 3)
                {
                    await Task.Delay(3000);
                    DependencyService.Get<IToast>().Show("Failed to fetch your information. Please check your internet connection.");

                    retrySendCount = 0;
                    ShowLoading(false);

                    return;
                }

                retrySendCount++;

                await Task.Delay(5000);
                if (retrySendCount == 1)
                    DependencyService.Get<IToast>().Show("Attempting to fetch your data...");
                else
                    DependencyService.Get<IToast>().Show("Fetching data...");
                // Starts the next attempt and returns at once, so this invocation finishes before
                // the retry does; the new call owns the loading indicator from here on.
                GetTableAsync();

                return;
            }

            // Resetting here gives the next network failure the full set of retries, even after an
            // earlier run needed some.
            retrySendCount = 0;
            Bug("GetTable Response: " + getCallResponse);
            try
            {
                // A malformed body or a null result throws here or on the next line and lands in
                // the outer catch, which shows the generic settings error.
                var result = JsonConvert.DeserializeObject<GetTablesObjects>(getCallResponse);
                string responseStatus = result.Status;
                string procName = result.ProcName;
                Bug("Server Response: " + responseStatus);
                Bug("Server Response: " + procName);

                if (responseStatus == "ACK")
                {
                    Bug("GetTable Success");

                    var savedUserDetails = Settings.SavedUserDetails;
                    // SavedUserDetails is the comma-separated "FldName+Description" list that
                    // LoginUserAsync builds. One local copy drives the picker preselection and a
                    // second is kept in userDetailFieldsHolder.
                    string[] savedUserDetailFields = savedUserDetails.Split(',');
                    userDetailFieldsHolder = savedUserDetails.Split(',');
                    // Clearing first keeps repeated calls from stacking duplicate rows. pickerList
                    // and iDList start empty, so they stay index-aligned below.
                    pickerList.Clear();
                    iDList.Clear();
                    UserSettingsStackView.Children.Clear();
                    Bug("UserEmail: " + Settings.UserEmail);
                    EmailText.Text = Settings.UserEmail;
                    PasswordText.Text = Settings.UserPassword;
                    Bug(selectedMeasurementUnit);
                    // The two border colours swap to show which unit button is active, and
                    // selectedMeasurementUnit also decides the picker item format further down.
                    if (selectedMeasurementUnit == "Metric")
                    {
                        Imperial_Button.BorderColor = Color.FromHex("#291C1C");
                        Metric_Button.BorderColor = Color.FromHex("#C90707");
                    }
                    else
                    {
                        Imperial_Button.BorderColor = Color.FromHex("#C90707");
                        Metric_Button.BorderColor = Color.FromHex("#291C1C");
                    }

                    DOB_Date_Picker.Date = Settings.UserDateOfBirth;
                    ShowAgeOnAdCheck.IsChecked = Settings.UserShowAgeOnAd;
                    NotifySoundsSwitch.IsToggled = Settings.UserNotifySounds;
                    NotifyVibrateSwitch.IsToggled = Settings.UserNotifyVibrate;
                    KeepAliveSwitch.IsToggled = Settings.UserKeepAlive;

                    // The height and weight pickers have to be filled before the unit-specific
                    // selection below looks up items in them.
                    MakeHeightPicker();
                    MakeWeightPicker();

                    // Each server lookup table becomes one grid row: a description label, a picker
                    // of that table's descriptions, and an arrow image.
                    for (int i = 0; i < result.LookupTableListList.Length; i++)
                    {
                        string iD = result.LookupTableListList[i].FldName;
                        string labelText = result.LookupTableListList[i].Description;

                        var Grid = new Grid();
                        Grid.ColumnDefinitions.Add(new ColumnDefinition());
                        Grid.ColumnDefinitions.Add(new ColumnDefinition());
                        Grid.ColumnDefinitions.Add(new ColumnDefinition());
                        Grid.RowDefinitions.Add(new RowDefinition());

                        // The two star columns split the spare width equally, while the third
                        // keeps the fixed GridImageButtonWidth for the arrow.
                        Grid.RowDefinitions[0].Height = GridLength.Star;

                        Grid.ColumnDefinitions[0].Width = GridLength.Star;
                        Grid.ColumnDefinitions[1].Width = GridLength.Star;
                        Grid.ColumnDefinitions[2].Width = GridImageButtonWidth;
                        var currentLabel = new Label();
                        currentLabel.VerticalOptions = LayoutOptions.Center;
                        currentLabel.BackgroundColor = Color.Black;
                        currentLabel.TextColor = Color.Gray;
                        currentLabel.Text = labelText;
                        currentLabel.FontSize = 16;
                        Grid.Children.Add(currentLabel, 0, 0);

                        var newPicker = new Picker();
                        // ClassId carries the field name, so code holding only the picker can
                        // still tell which field it edits.
                        newPicker.ClassId = result.LookupTableListList[i].FldName;
                        newPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                        newPicker.VerticalOptions = LayoutOptions.Center;
                        newPicker.TextColor = Color.Gray;
                        newPicker.BackgroundColor = Color.Black;
                        newPicker.FontSize = 16;
                        newPicker.Margin = 0;
                        for (int y = 0; y < result.LookupTableListList[i].LookupTableList.Length; y++)
                        {
                            newPicker.Items.Add(result.LookupTableListList[i].LookupTableList[y].Description);
                        }
                        // "No Response" is the default choice. If that text is absent, IndexOf
                        // gives -1 and the picker starts with nothing selected.
                        newPicker.SelectedIndex = newPicker.Items.IndexOf("No Response");
                        // The ID and its picker go in at the same position, so pickerList[k]
                        // always belongs to iDList[k].
                        iDList.Add(iD);
                        pickerList.Add(newPicker);

                        var imageButton = new Image
                        {
                            Source = "downarrow.png"
                        };
                        var tapRecognizer = new TapGestureRecognizer();
                        // Tapping the arrow focuses the picker, which opens its selection list.
                        tapRecognizer.Tapped += (s, e) => {
                            newPicker.Focus();
                        };
                        imageButton.GestureRecognizers.Add(tapRecognizer);
                        Grid.Children.Add(newPicker, 1, 0);
                        Grid.Children.Add(imageButton, 2,0);

                        UserSettingsStackView.Children.Add(Grid);


                        // Example: a saved entry "HAIR+Brown" selects "Brown" when the current iD
                        // is "HAIR" and that item exists. An entry without '+' makes
                        // splitString[1] throw, and the exception is logged and skipped.
                        for (int s = 0; s < savedUserDetailFields.Length; s++)
                        {
                            try
                            {
                                var splitString = savedUserDetailFields[s].Split('+');
                                // Saved "No Response" values are ignored, so the default chosen
                                // above stands, and unknown descriptions leave the picker
                                // unchanged.
                                if (splitString[0] == iD && splitString[1] != "No Response")
                                {
                                    if (newPicker.Items.IndexOf(splitString[1]) != -1)
                                    {
                                        newPicker.SelectedIndex = (newPicker.Items.IndexOf(splitString[1]));
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                Bug("Error Parsing UserDetails And Selecting Picker Item");
                            }
                        }
                    }

                    // In metric mode the picker items take the form "<n> cm" and "<n> kg", matched
                    // directly against the stored strings. If there is no match, the current
                    // selection stays.
                    if (selectedMeasurementUnit == "Metric")
                    {
                        for (int s = 0; s < savedUserDetailFields.Length; s++)
                        {
                            try
                            {
                                if (HeightPicker.Items.IndexOf(Settings.UserHeight + " cm") != -1)
                                {
                                    HeightPicker.SelectedIndex = HeightPicker.Items.IndexOf(Settings.UserHeight + " cm");
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        for (int s = 0; s < savedUserDetailFields.Length; s++)
                        {
                            try
                            {
                                if (WeightPicker.Items.IndexOf(Settings.UserWeight + " kg") != -1)
                                {
                                    WeightPicker.SelectedIndex = WeightPicker.Items.IndexOf(Settings.UserWeight + " kg");
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        // Stored values are always metric, so imperial mode converts them first.
                        // For example, height "180" becomes ConvertToFT(180) = "5ft 11in", and
                        // weight "70" becomes "154" + " lb". A parse failure is swallowed and
                        // leaves the picker as it was.
                        for (int s = 0; s < savedUserDetailFields.Length; s++)
                        {
                            try
                            {
                                if (HeightPicker.Items.IndexOf(ConvertToFT(int.Parse(Settings.UserHeight))) != -1)
                                {
                                    HeightPicker.SelectedIndex = HeightPicker.Items.IndexOf(ConvertToFT(int.Parse(Settings.UserHeight)));
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        for (int s = 0; s < savedUserDetailFields.Length; s++)
                        {
                            try
                            {
                                if (WeightPicker.Items.IndexOf(ConvertToLB(double.Parse(Settings.UserWeight)) + " lb") != -1)
                                {
                                    WeightPicker.SelectedIndex = WeightPicker.Items.IndexOf(ConvertToLB(double.Parse(Settings.UserWeight)) + " lb");
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    // Fixes the birth-date bounds at 18 to 200 years before today and assigns the
                    // stored date again after the bounds, so the final value is the saved one.
                    ClearAdEditDetails();

                    DOB_Date_Picker.Date = Settings.UserDateOfBirth;
                    DOB_Label.Text = Settings.UserDateOfBirth.ToLongDateString();
                    DOB_Date_Picker.MaximumDate = DateTime.Now.AddYears(-18);
                    DOB_Date_Picker.MinimumDate = DateTime.Now.AddYears(-200);
                    DOB_Date_Picker.Date = Settings.UserDateOfBirth;
                    Bug("User Settings Get Table Complete");
                    // Only the flag is cleared on success. The indicator is hidden at the end, and
                    // only if the user-details fetch has already finished.
                    isFetching = false;

                }
                else
                {
                    Bug("GetTable Did Not Return ACK");
                    isFetching = false;
                    DisplayAlert("Error", "There was an Error getting your Settings.", "OK");
                    ShowLoading(false);
                }
            }
            catch (Exception)
            {
                isFetching = false;
                DisplayAlert("Error", "There was an Error getting your Settings.", "OK");
                ShowLoading(false);
            }
            // Whichever of this method and GetUserDetailsAsync finishes second finds the other
            // flag cleared and hides the loading indicator.
            if (!isFetchingUser)
            {
                ShowLoading(false);
            }
        }

        #endregion

        #region ConvertHeightWeight

        /// <summary>
        /// Parses "Xft Yin" or "Yin" into whole centimetres. For "5ft 11in": feet 5, inches 11
        /// (text after the space, up to 'i'), 152.4 + 27.94 = 180.34, giving 180. For "11in":
        /// 27.94, giving 28. Other shapes throw from int.Parse.
        /// </summary>
        private int ConvertToCM(string height)
        {
            int ft;
            int inches;
            if (height.Contains('f'))
            {
                ft = int.Parse(height.Split('f')[0]);
                inches = int.Parse(height.Split(' ')[1].Split('i')[0]);
            }
            else
            {
                ft = 0;
                inches = int.Parse(height.Split('i')[0]);
            }


            double centimetres = (ft * 30.48) + (inches * 2.54);
            string data = Math.Round(centimetres, 0).ToString();

            return int.Parse(data);
        }

        /// <summary>
        /// Turns centimetres into the height picker's text. For 180: 5.906 ft, floor 5, remainder ×
        /// 12 = 10.87, giving "5ft 11in". For 182: the remainder rounds to 12 and carries, giving
        /// "6ft 0in". Under a foot only inches are returned, and a result of 0 becomes "1in".
        /// </summary>
        private string ConvertToFT(int centimetres)
        {
            try
            {
                double feet = centimetres / 30.48;
                int ft = (int)Math.Floor(feet);
                int inches = (int)Math.Round((feet - ft) * 12);
                if (inches == 12)
                {
                    ft++;
                    inches = 0;
                }

                if (ft == 0)
                {
                    if (inches <= 0)
                        return "1in";
                    else
                        return inches.ToString() + "in";
                }

                return ft.ToString() + "ft " + inches.ToString() + "in";
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Converts kilograms to whole pounds as text, so it matches the "&lt;n&gt; lb" picker
        /// items. For example, 70 kg gives 154.32, which becomes "154".
        /// </summary>
        public string ConvertToLB(double kg)
        {
            double result = kg * 2.2046;
            return Math.Round(result,0).ToString();
        }
        /// <summary>
        /// Unlike ConvertToLB, the result is not rounded: 154 lb gives about 69.85 with full
        /// precision. Anything under 1 kg is raised to "1".
        /// </summary>
        public string ConvertToKG(double lb)
        {       
            double result = lb / 2.2046;
            if (result < 1)
            {
                return "1";
            }
            else
            {
                return result.ToString();
            }
        }
        #endregion

        #region DeleteUser

        /// <summary>
        /// Asks for confirmation, then sends the encrypted user GUID to the delete endpoint. Each
        /// retry re-enters the method, so the confirmation dialog appears again before every new
        /// attempt.
        /// </summary>
        public async Task DeleteUserAsync(int retry = 0)
        {
            bool answer = await DisplayAlert("Are You Sure?", "Do you want to Delete your Account? This can't be Undone.", "Yes", "No");
            Bug("Answer: " + answer);
            if (answer)
            {
                ShowLoading(true);
                string getCallResponse = "";

                var url = APIs.DELETE_USER;

                var oJsonObject = new JObject();
                oJsonObject.Add("encuserguid", Settings.UserGuid);
                Bug("Query Json: " + oJsonObject.ToString());

                try
                {
                    getCallResponse = await ServerGetAsync(url, oJsonObject);
                }
                catch (Exception e)
                {
                    Bug("Create User Failed, Retrying: " + e.ToString());
                    // With retry starting at 0, this allows three retries 5 s apart, four attempts
                    // in all, before the failure toast.
                    if (retry < 3)
                    {
                        await WaitForRetry();
                        await DeleteUserAsync(retry + 1);
                        return;
                    }
                    ShowLoading(false);
                    DependencyService.Get<IToast>().Show("Failed to delete your account. Please check your internet connection.");
                    return;
                }

                Bug("Response: " + getCallResponse);
                try
                {
                    var result = JsonConvert.DeserializeObject<CreateUserResponse>(getCallResponse);
                    string responseStatus = result.Status;
                    string procName = result.ProcName;
                    Bug("Server Response: " + responseStatus);
                    Bug("Server Response: " + procName);

                    if (responseStatus == "ACK")
                    {
                        // On success the stored credentials are blanked and the shared navigation
                        // and push-message state in Constants is reset before returning to
                        // MainPage.
                        Settings.UserEmail = "";
                        Settings.UserPassword = "";
                        Constants.DidNavigate = false;
                        Constants.PushNotifInfo = new ToInboxMessage();

                        DisplayAlert("Success", "Your Account has been Deleted.", "OK");
                        Application.Current.MainPage.Navigation.PushAsync(new MainPage());
                    }
                    else
                    {
                        Bug("Did Not Return ACK");
                        DisplayAlert("Error", "There was an Error Deleting your Account.", "OK");
                        ShowLoading(false);
                    }
                }
                catch (Exception)
                {
                    DisplayAlert("Error", "There was an Error Deleting your Account.", "OK");
                    ShowLoading(false);
                }
            }      
        }

        #endregion

        #region GetUserSettings

        /// <summary>
        /// Requests the user's details, with the GUID in both the query string and the JSON body.
        /// ServerGetAsync actually sends them as a POST. The result sets the "show online" checkbox
        /// and the nearby-notification switches.
        /// </summary>
        public async Task GetUserDetailsAsync(int retry = 0)
        {
            ShowLoading(true);
            string getCallResponse = "";
            var url = APIs.GET_USER + "&uid=" + Settings.UserGuid;

            var oJsonObject = new JObject();
            oJsonObject.Add("encUserGUID", Settings.UserGuid);
            Bug(" Query: " + url);
            Bug(" Query Json: " + oJsonObject.ToString());
            try
            {
                getCallResponse = await ServerGetAsync(url, oJsonObject);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetUserDetailsAsync(retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch your information. Please check your internet connection.");
                return;
            }
            Bug(" Response: " + getCallResponse);
            try
            {
                var result = JsonConvert.DeserializeObject<AdDetailsObject>(getCallResponse);
                string responseStatus = result.Status;
                string procName = result.ProcName;
                string errorDesc = result.ErrorDesc;
                Bug("Server Response: " + responseStatus);
                Bug("Server Response: " + procName);

                // A ban reply marks the user as banned and opens BannedUserPage, unless the top
                // page's string form already names it, which avoids pushing it twice.
                if (responseStatus == "ERR" && errorDesc.Contains("BANNEDUSER"))
                {
                    Settings.IsBanned = true;
                    Settings.UserEmail = Settings.UserEmail;
                    Settings.UserPassword = Settings.UserPassword;
                    if (!(Navigation.NavigationStack.Last() + "").Contains("BannedUserPage"))
                    {
                       await Application.Current.MainPage.Navigation.PushAsync(new BannedUserPage(Settings.UserEmail));
                    }
                }
                else
                {
                    // This checkbox is set for every non-ban reply, even one without "ACK"; the
                    // notification switches below need "ACK".
                    if (result.ShowIsOnline)
                    {
                        ShowOnlineOnMyAdsCheck.IsChecked = true;
                    }
                    else
                    {
                        ShowOnlineOnMyAdsCheck.IsChecked = false;
                    }

                    if (responseStatus == "ACK")
                    {
                        // Each item sets one category switch, and notifOn collects whether any
                        // category is on, so the general switch shows on if at least one is.
                        foreach (var item in result.NotifyAdvertNearbyList)
                        {
                            SetSwitches(item);
                        }

                        NearbyGeneralSwitch.IsToggled = notifOn;
                    }
                }
            }
            catch (Exception)
            {

            }
            // Parsing errors are swallowed above, so this flag is still cleared, and the indicator
            // is hidden only once the table fetch has also finished.
            isFetchingUser = false;
            if (!isFetching)
            {
                ShowLoading(false);
            }
        }

        /// <summary>
        /// Maps one server notification entry to its category switch and its matching holder field.
        /// An unknown Id changes nothing. notifOn and the general switch are only ever OR-ed with
        /// true here, so neither is switched off by this method.
        /// </summary>
        private void SetSwitches(NotifyAdvertNearbyList item)
        {
            {
                switch (item.Id)
                {
                    case "M4M":
                        M4MSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        M4MnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = M4MnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "M4W":
                        M4WSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        M4WnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = M4WnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "M4T":
                        M4TSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        M4TnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = M4TnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "W4M":
                        W4MSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        W4MnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = W4MnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "W4W":
                        W4WSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        W4WnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = W4WnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "W4T":
                        W4TSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        W4TnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = W4TnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "T4M":
                        T4MSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        T4MnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = T4MnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "T4W":
                        T4WSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        T4WnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = T4WnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "T4T":
                        T4TSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        T4TnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = T4TnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                    case "MISC":
                        MISCSwitch.IsToggled = item.Value;
                        notifOn = item.Value || notifOn;
                        MISCnotifHolder = item.Value;
                        NearbyGeneralSwitch.IsToggled = MISCnotifHolder || NearbyGeneralSwitch.IsToggled;
                        break;
                }
            }

        }
        #endregion

        #region LoginUser

        /// <summary>
        /// Posts the login form. On "ACK" it stores the account fields and the secret that later
        /// signatures rely on, builds SavedUserDetails and starts the table load. An out-of-date
        /// reply offers a store link, and any other reply returns to MainPage.
        /// </summary>
        public async Task LoginUserAsync(string Email, string Pass, int retry = 0)
        {
            ShowLoading(true);
            await Task.Delay(500);

            var responseContent = "";
            string version = Xamarin.Essentials.VersionTracking.CurrentVersion;
            Settings.AppCurrentVersion = version;
            string responseStatusGetCall = "";
            string procName = "";

            var url = APIs.LOGIN_USER;

            // The email comes from Settings and the password from PasswordText, URL-encoded here.
            // phonetype tells the server which push service the device token belongs to: "FCM" on
            // Android, "APNS" otherwise.
            List<KeyValuePair<string, string>> NewKeys = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("email",  Settings.UserEmail),
                new KeyValuePair<string, string>("passwd",  System.Web.HttpUtility.UrlEncode(PasswordText.Text.ToString())),
                new KeyValuePair<string, string>("AppCenterGUID",  Settings.DeviceToken),
                new KeyValuePair<string, string>("version",  version),
                new KeyValuePair<string, string>("phonetype", Device.RuntimePlatform == Device.Android ? "FCM" : "APNS")
            };            

            Bug("LoginUser Query: " + url);
            try
            {
                responseContent = await ServerPostAsync(url, NewKeys);
            }
            catch (Exception e)
            {
                Bug("Login User Failed, Retrying: " + e.ToString());
                // The same budget as the other calls: three retries 5 s apart after the first
                // failure, then a toast.
                if (retry < 3)
                {
                    await WaitForRetry();
                    await LoginUserAsync(Email, Pass, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to login. Please check your internet connection.");
                return;
            }
            Bug("Login User Response: " + responseContent);          
            try
            {
                // The reply is first read as UnknownResponse only to get Status and ErrorDesc. The
                // full LoginUserObjects parse happens only after "ACK".
                var statusResponse = JsonConvert.DeserializeObject<UnknownResponse>(responseContent);  
                try
                {
                    responseStatusGetCall = statusResponse.Status;
                    procName = statusResponse.ProcName;
                    Bug("Server Response: " + responseStatusGetCall);
                    Bug("Server Response: " + procName);
                }
                catch (Exception)
                {
                }
                
                if (responseStatusGetCall == "ACK")
                {
                    Bug("Login User Success");
                    var result = JsonConvert.DeserializeObject<LoginUserObjects>(responseContent);
                    try
                    {
                        Settings.UserEmail = EmailText.Text;
                        Settings.UserPassword = PasswordText.Text;
                        // GuidSecret becomes the HMAC key that MakeHmac uses, so every later
                        // request is signed with it. This login request was signed with whatever
                        // secret was stored before.
                        Settings.UserGuid = result.encUserGUID;
                        Settings.UserSecret = result.GuidSecret;
                        Settings.UserDateOfBirth = result.DOB;
                        Settings.UserShowAgeOnAd = result.ShowAge;
                        Settings.SaveCredentials = result.SavePasswd;
                        Settings.UserNotifySounds = result.NotifySound;
                        Settings.UserNotifyVibrate = result.NotifyVibrate;
                        Settings.UserKeepAlive = result.KeepAlive;
                        SetScreenLock(Settings.UserKeepAlive);
                        Settings.UserHeight = result.Height;
                        Settings.UserWeight = result.Weight;
                        Settings.UserMeasurementUnit = result.MeasureUnit;
                        selectedMeasurementUnit = Settings.UserMeasurementUnit;
                    }
                    catch (Exception)
                    {
                        Bug("Failed To Save Credentials");
                    }

                    var currentUserDetails = "";
                    for (int i = 0; i < result.AttribList.Length; i++)
                    {
                        Bug("Key: " + result.AttribList[i].Id.ToString());
                        Bug("Value: " + result.AttribList[i].Value.ToString());

                        // Builds the list GetTableAsync parses. With IDs A and B holding "x" and
                        // "", the loop gives ",A+x,B+No Response", and the trim leaves "A+x,B+No
                        // Response". Empty values turn into the picker's default text.
                        currentUserDetails = currentUserDetails + "," + result.AttribList[i].Id.ToString() + "+" + ((string.IsNullOrEmpty(result.AttribList[i].Value.ToString())) ? "No Response" : result.AttribList[i].Value.ToString());
                    }
                    if (currentUserDetails.StartsWith(","))
                    {

                        currentUserDetails = currentUserDetails.TrimStart(new Char[] { ',' });
                    }
                    if (Settings.UserShowAgeOnAd)
                    {
                        ShowAgeOnAdCheck.IsChecked = true;
                    }
                    else
                    {
                        ShowAgeOnAdCheck.IsChecked = false;
                    }
                    Settings.SavedUserDetails = currentUserDetails;
                    // SavedUserDetails is written just above, because GetTableAsync reads it when
                    // it builds the pickers.
                    GetTableAsync();                    
                    ShowLoading(false);                
                }
                else
                {
                    // "OLDVERSION" offers a platform-specific store or test-distribution link
                    // instead of the generic error.
                    if(statusResponse.ErrorDesc == "OLDVERSION")
                    {
                        bool answer = await DisplayAlert("Update Ready", "Please Update to the latest Version of LookingList to Continue.", "Update", "Cancel");
                        Bug("Answer: " + answer);
                        if (answer)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                Xamarin.Essentials.Launcher.OpenAsync(new Uri("http://play.google.com/store/apps/details?id=com.example.lookinglist"));
                            } 
                            else
                            {
                                Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://testflight.apple.com/join/EXAMPLE01"));
                            }                 
                        }
                    }
                    else
                    {
                        Bug("Login User Did Not Return ACK, Clearing Email and Password");
                        DisplayAlert("Error", "That User and Password was not found.", "OK");
                        Application.Current.MainPage.Navigation.PushAsync(new MainPage());
                    }                    
                    ShowLoading(false);
                }
            }
            catch (Exception)
            {
                // If the reply cannot be parsed, all stored credentials and the signing secret are
                // blanked, so later requests carry an empty user GUID and secret.
                Settings.UserEmail = "";
                Settings.UserPassword = "";
                Settings.UserGuid = "";
                Settings.UserSecret = "";
                DisplayAlert("Error", "That User and Password was not found.", "OK");
            }
        }

        #endregion

        #region ServerCommunication

        /// <summary>
        /// Sends the JSON body as a POST to the signed URL, with a 20 s timeout. Network failures
        /// and timeouts throw to the caller's retry logic, and the body is returned whatever the
        /// HTTP status.
        /// </summary>
        public async Task<string> ServerGetAsync(string originalUrl, JObject oJson)
        {
            var url = MakeRequest(originalUrl);

            Bug("Final Query: " + url);

            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);

            var content = new StringContent(oJson.ToString(), System.Text.Encoding.UTF8, "application/json");
            Bug("Json Query Length: " + oJson.ToString().Length.ToString());
            var httpResponse = await client.PostAsync(url, content);
            var response = httpResponse.Content.ReadAsStringAsync().Result;
            return response;
        }

        /// <summary>
        /// Sends the keys as a form-urlencoded POST to the signed URL, with the same 20 s timeout
        /// and the same exception behaviour as ServerGetAsync.
        /// </summary>
        public async Task<string> ServerPostAsync(string originalUrl, List<KeyValuePair<string, string>> keys)
        {
            var url = MakeRequest(originalUrl);

            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            client.DefaultRequestHeaders.Add("Accept", "application/x-www-form-urlencoded");
            var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(keys) };

            var httpResponse = await client.SendAsync(req);
            var response = httpResponse.Content.ReadAsStringAsync().Result;

            return response;

        }

        /// <summary>
        /// A plain GET of the signed URL, used for the lookup tables, with a 20 s timeout. The
        /// status and the body are both logged.
        /// </summary>
        public async Task<string> LoginServerGetAsync(string originalUrl)
        {
            var url = MakeRequest(originalUrl);

            Bug("Final Query: " + url);

            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);

            var httpResponse = await client.GetAsync(url);
            Bug(httpResponse.ToString());
            var response = httpResponse.Content.ReadAsStringAsync().Result;
            Bug(response);
            return response;
        }
        
        /// <summary>
        /// The incoming URL must already hold a query string, since the parameters are appended
        /// with "&amp;". The signature covers only the relative part, after ts and huid are added,
        /// and the server base is prefixed afterwards. Any exception returns "" instead of a URL.
        /// </summary>
        public string MakeRequest(string url)
        {
            try
            {
                url += "&ts=" + getTimeStamp() + "&huid=" + Settings.UserGuid;

                var serverUrl = Settings.MainServerURL;

                var hmac = MakeHmac(url);
                return serverUrl + url + hmac;
            }
            catch (Exception e)
            {
                Bug("Failed To Make Request Query" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Builds a UTC timestamp in yyyyMMddHHmmss form, padding each part to two digits (month 3
        /// becomes "03"), so that the signed string is always the same length.
        /// </summary>
        private string getTimeStamp()
        {
            try
            {

                DateTime dt = DateTime.UtcNow;
                var month = dt.Month.ToString();
                var day = dt.Day.ToString();
                var hour = dt.Hour.ToString();
                var min = dt.Minute.ToString();
                var sec = dt.Second.ToString();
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
                if (min.Length < 2)
                {
                    min = "0" + min;
                }
                if (sec.Length < 2)
                {
                    sec = "0" + sec;
                }
                return dt.Year.ToString() + month + day + hour + min + sec;
            }
            catch (Exception e)
            {
                Bug("Failed To Get TimeStamp" + e.ToString());

                return "";
            }
        }

        /// <summary>
        /// Computes HMAC-SHA256 over the UTF-8 bytes of the data, keyed with the UTF-8 bytes of
        /// UserSecret. The 32-byte result is written as 64 hex characters, uppercase from "X2" and
        /// then lowercased, and returned as an "&amp;hmac=" suffix.
        /// </summary>
        public string MakeHmac(string data)
        {

            Bug("Hmac Data: " + data);
            var secretKeyAsBytes = System.Text.Encoding.UTF8.GetBytes(Settings.UserSecret);

            Byte[] value = System.Text.Encoding.UTF8.GetBytes(data);
            var algorithm = WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacSha256);
            var hasher = algorithm.CreateHash(secretKeyAsBytes);
            hasher.Append(value);

            var bytes = hasher.GetValueAndReset();
            StringBuilder hash = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                hash.Append(bytes[i].ToString("X2"));
            }
            var signature = hash.ToString().Replace("-", "").ToLower();
            Bug("Hmac Hash: " + signature);
            return "&hmac=" + signature;
        }

        /// <summary>
        /// The shared 5 s pause between attempts in the parameter-based retry paths.
        /// </summary>
        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }
        #endregion
    }
}
