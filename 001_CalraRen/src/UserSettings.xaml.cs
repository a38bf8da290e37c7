/*
 * Backs the account settings page, where a user edits email, password, birth date, height and
 * weight, profile attributes and notification switches, then saves them to the server. The
 * constructor removes older copies of this page from the navigation stack and starts two loads
 * without waiting for them. While isFetching is true, unit changes and saves are ignored. Height
 * and weight pickers are built in code, and a unit switch rebuilds them, carrying the selection
 * across through centimetres and kilograms. EditUserAsync packs every field into one JSON object,
 * retries failed sends, and on acknowledgement logs in again and leaves the page.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.Helper;
using static CalraRen.Helper.Constants;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettings : ContentPage
    {
        /// <summary>
        /// Spinner used only on iOS: ShowLoading adds it to mainGrid to show it and removes it to
        /// hide it, while other platforms toggle loadingSpinner from the page markup instead.
        /// </summary>
        private ActivityIndicator iosLoadingSpinner = new ActivityIndicator
        {
            Scale = 2.5,
            Color = Color.FromHex("#C90707"),
            IsEnabled = true,
            IsRunning = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 0, 50)
        };
        /// <summary>
        /// Paired by index with iDList: EditUserAsync sends iDList[i] as an attribute Id with the
        /// selected item of pickerList[i] as its Value, so both lists must be filled in the same
        /// order and pickerList needs at least as many entries as iDList.
        /// </summary>
        List<Picker> pickerList = new List<Picker> { };
        private List<string> iDList = new List<string> { };
        /// <summary>
        /// Only the exact text "Metric" selects metric; the picker builders and the save treat any
        /// other value as imperial.
        /// </summary>
        private string selectedMeasurementUnit = Settings.UserMeasurementUnit;
        Picker HeightPicker;
        Picker WeightPicker;
        double GridImageButtonWidth = 20;
        /// <summary>
        /// Limits for the picker lists: 243 centimetres and 227 kilograms in metric; in imperial,
        /// height is in feet (12 × 30.48 gives the 365 centimetres MakeHeightPicker walks) and
        /// weight in pounds up to 500.
        /// </summary>
        readonly int MaxHeightMetric = 243;
        readonly int MaxHeightImperial = 12;
        readonly int MaxWeightMetric = 227;
        readonly int MaxWeightImperial = 500;
        /// <summary>
        /// Set only while ChangeMeasurementUnit rebuilds the pickers, so a second unit tap during
        /// the rebuild returns at once.
        /// </summary>
        bool isChanging;
        /// <summary>
        /// Hold the current height in whole centimetres and weight in kilograms, as text, between
        /// reading the old pickers and selecting in the rebuilt ones; empty text means No Response.
        /// </summary>
        string tempUserHeight;
        string tempUserWeight;
        string[] userDetailFieldsHolder;
        /// <summary>
        /// True while a save is in progress, so Save_Clicked does not start a second request.
        /// </summary>
        bool isClicked = false;
        /// <summary>
        /// Counts consecutive failed sends: failures one to three each raise it and retry after
        /// five seconds, and the fourth failure, seen with the count at 3, shows the failure toast
        /// and resets it.
        /// </summary>
        int retrySendCount = 0;
        private bool notifOn = false;
        /// <summary>
        /// While true, ChangeMeasurementUnit and Save_Clicked return without doing anything; the
        /// constructor sets it before starting the loads.
        /// </summary>
        private bool isFetching = true;
        private bool isFetchingUser = true;
        private bool M4MnotifHolder;
        private bool M4WnotifHolder;
        private bool M4TnotifHolder;
        private bool W4MnotifHolder;
        private bool W4WnotifHolder;
        private bool W4TnotifHolder;
        private bool T4MnotifHolder;
        private bool T4WnotifHolder;
        private bool T4TnotifHolder;
        private bool MISCnotifHolder;
        private bool loadingAdmobFailed;
        private bool isToggled;

        /// <summary>
        /// Awaits GetTableAsync; the constructor calls it without awaiting, so it runs alongside
        /// GetUserDetailsAsync and any exception stays in the returned task.
        /// </summary>
        public async Task MainRoutine()
        {
            await GetTableAsync();
        }
        public UserSettings()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Chooses the ad unit key for the running platform: the iOS key on iOS, otherwise the
            // Android key.
            AdMobView.AdsId = Device.RuntimePlatform == "iOS" ? iOS_ADMOB_KEY : ANDROID_ADMOB_KEY;
            ShowBanners();
            AdMobView.IsVisible = true;
            BindingContext = new GetConnectivityVM();
            // The page is not yet on the stack while its constructor runs, so this removes only
            // earlier instances of the same page.
            ClearDupeNavStack();
            VersionText.Text = VersionTracking.CurrentVersion;
            // The sandbox version label shows the stored version text only when it contains
            // "_sandbox"; otherwise it is blanked.
            SBVersionText.Text = !Settings.SandboxModeVersion.Contains("_sandbox") ? "" : Settings.SandboxModeVersion;
            isFetching = true;
            // Neither call is awaited, so the constructor returns before they finish.
            GetUserDetailsAsync();
            MainRoutine();
        }

        private void ShowLoading(bool show)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (show)
                {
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

        private void ShowBanners()
        {
            AdMobView.IsVisible = Settings.UseBanners;
        }

        private void SetScreenLock(bool keepAlive)
        {
            DeviceDisplay.KeepScreenOn = keepAlive;
        }

        /// <summary>
        /// Fills the height picker in the unit the user chose: whole centimetres, or feet and
        /// inches as ConvertToFT writes them.
        /// </summary>
        private void MakeHeightPicker()
        {
            // MakeMeasurePicker leaves "No Response" at index 0, so in metric item index n is n
            // cm; for example index 180 is "180 cm".
            HeightPicker = MakeMeasurePicker(HeightPicker, "Height");
            if (selectedMeasurementUnit == "Metric")
            {
                for (int cm = 1; cm <= MaxHeightMetric; cm++)
                {
                    HeightPicker.Items.Add(cm + " cm");
                }
            }
            else
            {
                // Walks every whole centimetre up to 365 (12 × 30.48) and lists each converted
                // feet-and-inches label once; when neighbouring centimetres give the same text,
                // the Contains check keeps only the first, so item indexes no longer match
                // centimetres.
                for (int cm = 1; cm <= MaxHeightImperial * 30.48; cm++)
                {
                    if (!HeightPicker.Items.Contains(ConvertToFT(cm)))
                    {
                        HeightPicker.Items.Add(ConvertToFT(cm));
                    }
                }
            }
        }

        private void MakeWeightPicker()
        {
            WeightPicker = MakeMeasurePicker(WeightPicker, "Weight");
            bool metric = selectedMeasurementUnit == "Metric";
            // Item index n is n kg or n lb, because index 0 is the "No Response" entry added by
            // MakeMeasurePicker; metric stops at 227, imperial at 500.
            for (int w = 1; w <= (metric ? MaxWeightMetric : MaxWeightImperial); w++)
            {
                WeightPicker.Items.Add(w + (metric ? " kg" : " lb"));
            }
        }

        private Picker MakeMeasurePicker(Picker picker, string labelText)
        {
            // A picker sits in a two-column grid that is a child of UserSettingsStackView, so its
            // grandparent shows whether its row is already on the page; a null picker, or one not
            // placed there, gets a new label-and-picker row appended to the stack.
            if (picker?.Parent?.Parent != UserSettingsStackView)
            {
                picker = new Picker { ClassId = labelText, TextColor = Color.Gray, BackgroundColor = Color.Black, FontSize = 16, HorizontalOptions = LayoutOptions.FillAndExpand };
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(new Label { Text = labelText, TextColor = Color.Gray, FontSize = 16, VerticalOptions = LayoutOptions.Center }, 0, 0);
                grid.Children.Add(picker, 1, 0);
                UserSettingsStackView.Children.Add(grid);
            }
            // Whether new or reused, the list is emptied and reset to a single selected "No
            // Response", so callers add the unit items after this and any earlier selection is
            // lost.
            picker.Items.Clear();
            picker.Items.Add("No Response");
            picker.SelectedIndex = 0;
            return picker;
        }

        private void Metric_Button_Clicked(object sender, EventArgs e)
        {
            ChangeMeasurementUnit("Metric");
        }

        private void Imperial_Button_Clicked(object sender, EventArgs e)
        {
            ChangeMeasurementUnit("Imperial");
        }

        /// <summary>
        /// Rebuilds the height and weight pickers in the new unit, keeping the chosen values
        /// through centimetres and kilograms.
        /// </summary>
        private void ChangeMeasurementUnit(string unit)
        {
            // Does nothing while loading, during another change, before the height picker exists,
            // or when the unit is already the chosen one, so a repeated tap does not convert and
            // rebuild.
            if (isFetching || isChanging || HeightPicker == null || selectedMeasurementUnit == unit)
            {
                return;
            }
            isChanging = true;
            bool wasMetric = selectedMeasurementUnit == "Metric";
            // Index 0 is No Response and -1 means no selection, both kept as empty text; a metric
            // label gives its number, for example "180 cm" gives "180", and an imperial label is
            // turned into centimetres by ConvertToCM.
            tempUserHeight = HeightPicker.SelectedIndex <= 0 ? "" : wasMetric ? HeightPicker.SelectedItem.ToString().Split(' ')[0] : ConvertToCM(HeightPicker.SelectedItem.ToString()).ToString();
            // Weight is read the same way; an imperial label such as "154 lb" is split to 154 and
            // passed to ConvertToKG, whose text result is kept.
            tempUserWeight = WeightPicker.SelectedIndex <= 0 ? "" : wasMetric ? WeightPicker.SelectedItem.ToString().Split(' ')[0] : ConvertToKG(double.Parse(WeightPicker.SelectedItem.ToString().Split(' ')[0]));
            selectedMeasurementUnit = unit;
            Metric_Button.BorderColor = Color.FromHex(unit == "Metric" ? "#C90707" : "#291C1C");
            Imperial_Button.BorderColor = Color.FromHex(unit == "Metric" ? "#291C1C" : "#C90707");
            // Both rebuilds reset the selection to No Response, which is why the old values were
            // captured first.
            MakeHeightPicker();
            MakeWeightPicker();
            if (tempUserHeight != "")
            {
                int cm = int.Parse(tempUserHeight);
                // The centimetre value is turned back into the new unit's label; if no item
                // matches, IndexOf gives -1 and Math.Max falls back to index 0, No Response.
                HeightPicker.SelectedIndex = Math.Max(0, HeightPicker.Items.IndexOf(unit == "Metric" ? cm + " cm" : ConvertToFT(cm)));
            }
            if (tempUserWeight != "")
            {
                double kg = double.Parse(tempUserWeight);
                // Metric selection rounds kilograms with Math.Round, which rounds halves to even:
                // 70.4 gives "70 kg" and 70.5 also gives "70 kg"; imperial looks for ConvertToLB's
                // text followed by " lb", again falling back to No Response when nothing matches.
                WeightPicker.SelectedIndex = Math.Max(0, WeightPicker.Items.IndexOf(unit == "Metric" ? Math.Round(kg) + " kg" : ConvertToLB(kg) + " lb"));
            }
            isChanging = false;
        }

        private void DOB_Date_Picker_DateSelected(object sender, DateChangedEventArgs e)
        {
            DOB_Label.Text = e.NewDate.ToLongDateString();
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // A tap is ignored while a save is running, while the page is loading, or before the
            // pickers exist, since EditUserAsync reads HeightPicker and WeightPicker directly.
            if (!isClicked && !isFetching && HeightPicker != null)
            {
                await EditUserAsync();
            }
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            await DeleteUserAsync();
        }

        /// <summary>
        /// Empties every stored ad draft value and removes the ad creation pages from the
        /// navigation stack, so a new ad starts from nothing.
        /// </summary>
        void ClearAdCreationDetails()
        {
            Settings.PhotoToAdd1 = "";
            Settings.PhotoToAdd2 = "";
            Settings.PhotoToAdd3 = "";
            Settings.PhotoToAdd4 = "";
            Settings.PhotoToAdd5 = "";
            Settings.UserAdLat = "";
            Settings.UserAdLon = "";
            Settings.UserHostOrTravel = "";
            Settings.UserAdHeadline = "";
            Settings.UserAdDescription = "";
            Settings.UserAdStartTime = "";
            Settings.UserAdEndTime = "";
            Settings.UserAdDate = "";
            Settings.UserAdDateTime = "";
            Settings.UserAdNearPostalCode = "";
            Settings.UserAdCategory = "";
            // Pages are matched by their ToString text against these full type names.
            List<string> dupePageList = "CalraRen.AdCreation,CalraRen.AdCreation_Ad_Preview,CalraRen.AdCreation_Choose_Category,CalraRen.AdCreation_Choose_Location,CalraRen.AdCreation_Choose_Meet_Date,CalraRen.AdCreation_Choose_Meet_Time,CalraRen.AdCreation_Free_Text,CalraRen.AdCreation_Host_Travel".Split(',').ToList<string>();
            // The stack is copied first because RemovePage changes the live stack while this loop
            // walks it.
            List<Page> navStack = Application.Current.MainPage.Navigation.NavigationStack.ToList();
            foreach (var pageInfo in navStack)
            {
                foreach (string dupePage in dupePageList)
                {
                    if (pageInfo.ToString() == dupePage)
                    {
                        Bug("Found Duplicate Page: " + pageInfo.ToString());
                        Application.Current.MainPage.Navigation.RemovePage(pageInfo);
                    }
                }
            }
        }

        protected override void OnAppearing()
        {
            // The clearing and page removal are queued on the main thread each time the page
            // appears.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ClearAdCreationDetails();
            });

        }


        /// <summary>
        /// Same clearing as ClearAdCreationDetails, but for the ad editing draft and its pages,
        /// with the search radius reset to 0; being static, it can be called without a UserSettings
        /// instance.
        /// </summary>
        internal static async void ClearAdEditDetails()
        {
            Settings.Edit_Ad_GUID = "";
            Settings.Edit_PhotoToAdd1 = "";
            Settings.Edit_PhotoToAdd2 = "";
            Settings.Edit_PhotoToAdd3 = "";
            Settings.Edit_PhotoToAdd4 = "";
            Settings.Edit_PhotoToAdd5 = "";
            Settings.Edit_UserHostOrTravel = "";
            Settings.Edit_UserAdHeadline = "";
            Settings.Edit_UserAdDescription = "";
            Settings.Edit_UserAdStartTime = "";
            Settings.Edit_UserAdDate = "";
            Settings.Edit_UserPublishedMeetTime = "";
            Settings.Edit_AdNearPostalCode = "";
            Settings.Edit_UserAdCategory = "";
            Settings.Edit_AdSearchRadius = 0;
            Settings.Edit_AdLat = "";
            Settings.Edit_AdLon = "";
            Settings.LastEditAdInfo = "";
            List<string> dupePageList = "CalraRen.Edit_AdCreation,CalraRen.Edit_AdCreation_Ad_Preview,CalraRen.Edit_AdCreation_Choose_Category,CalraRen.Edit_AdCreation_Choose_Location,CalraRen.Edit_AdCreation_Choose_Meet_Date,CalraRen.Edit_AdCreation_Choose_Meet_Time,CalraRen.Edit_AdCreation_Free_Text,CalraRen.Edit_AdCreation_Host_Travel".Split(',').ToList<string>();
            List<Page> navStack = Application.Current.MainPage.Navigation.NavigationStack.ToList();
            foreach (var pageInfo in navStack)
            {
                foreach (string dupePage in dupePageList)
                {
                    if (pageInfo.ToString() == dupePage)
                    {
                        Bug("Found Duplicate Page: " + pageInfo.ToString());
                        Application.Current.MainPage.Navigation.RemovePage(pageInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Removes any stacked page whose ToString text equals this page's; any exception is
        /// swallowed so construction continues.
        /// </summary>
        private void ClearDupeNavStack()
        {
            try
            {
                List<Page> navStack = Application.Current.MainPage.Navigation.NavigationStack.ToList();
                string pageName = this.ToString();
                Bug("Page Name: " + pageName);
                foreach (var pageInfo in navStack)
                {
                    string stackPageName = pageInfo.ToString();
                    Bug("Navigation Stack: " + stackPageName);
                    if (stackPageName == pageName)
                    {
                        Bug("Found Duplicate Page: " + pageInfo.ToString());
                        Application.Current.MainPage.Navigation.RemovePage(pageInfo);
                    }
                }
            }
            catch (Exception) { }
        }

        private static void Bug(string msg)
        {
        }

        public async Task EditUserAsync()
        {
            ShowLoading(true);
            isClicked = true;
            string getCallResponse = "";
            var queryUrl = APIs.EDIT_USER;
            var anObject = new JObject();
            anObject.Add("Email", EmailText.Text);
            // The password is sent only when it differs from the stored one, so an unchanged
            // password leaves Passwd out of the request.
            if (Settings.UserPassword != PasswordText.Text)
            {
                anObject.Add("Passwd", PasswordText.Text.ToString());
            }
            // The chosen birth date is sent converted to UTC.
            anObject.Add("dob", DOB_Date_Picker.Date.ToUniversalTime());
            anObject.Add("encuserguid", Settings.UserGuid);
            // These fields are sent with the same fixed values on every save.
            anObject.Add("State", "Unknown");
            anObject.Add("Country", "Unknown");
            anObject.Add("AccountType", "Free");
            anObject.Add("Lang", "Eng");
            anObject.Add("NotifySound", NotifySoundsSwitch.IsToggled);
            anObject.Add("NotifyVibrate", NotifyVibrateSwitch.IsToggled);
            anObject.Add("KeepAlive", KeepAliveSwitch.IsToggled);
            anObject.Add("ShowAge", ShowAgeOnAdCheck.IsChecked);
            anObject.Add("SavePasswd", true);
            anObject.Add("MeasureUnit", selectedMeasurementUnit);
            // No Response sends 0; otherwise height goes out in centimetres, parsed from a metric
            // label or converted from an imperial one by ConvertToCM.
            if (HeightPicker.SelectedItem.ToString() == "No Response")
            {
                anObject.Add("Height", 0);
            }
            else
            {
                if (selectedMeasurementUnit == "Metric")
                {
                    anObject.Add("Height", float.Parse(HeightPicker.SelectedItem.ToString().Split(' ')[0]));
                }
                else
                {
                    anObject.Add("Height", float.Parse(ConvertToCM(HeightPicker.SelectedItem.ToString()).ToString()));
                }
            }

            // Weight follows the same rule in kilograms; an imperial label's pound number goes
            // through ConvertToKG, and float.Parse reads the text it returns.
            if (WeightPicker.SelectedItem.ToString() == "No Response")
            {
                anObject.Add("Weight", 0);
            }
            else
            {
                if (selectedMeasurementUnit == "Metric")
                {
                    anObject.Add("Weight", float.Parse(WeightPicker.SelectedItem.ToString().Split(' ')[0]));
                }
                else
                {
                    anObject.Add("Weight", float.Parse(ConvertToKG(double.Parse(WeightPicker.SelectedItem.ToString().Split(' ')[0]))));
                }
            }

            JArray attributeArray = new JArray();
            // Each attribute goes out as an Id and the text of its picker's selection, matched by
            // index.
            for (int i = 0; i < iDList.Count; i++)
            {
                JObject attributeObject = new JObject();
                attributeObject.Add("Id", iDList[i]);
                attributeObject.Add("Value", pickerList[i].SelectedItem.ToString());
                attributeArray.Add(attributeObject);
            }
            anObject.Add("AttribList", attributeArray);

            JArray NotifArray = new JArray();
            // Each category is sent as the general nearby switch ANDed with its own switch, so
            // turning the general switch off sends false for all ten while the individual switches
            // keep their positions.
            Dictionary<string, bool> notifDictionary = new Dictionary<string, bool> {
                { "M4M", NearbyGeneralSwitch.IsToggled && M4MSwitch.IsToggled },
                { "M4T", NearbyGeneralSwitch.IsToggled && M4TSwitch.IsToggled },
                { "M4W", NearbyGeneralSwitch.IsToggled && M4WSwitch.IsToggled },
                { "T4M", NearbyGeneralSwitch.IsToggled && T4MSwitch.IsToggled },
                { "T4T", NearbyGeneralSwitch.IsToggled && T4TSwitch.IsToggled },
                { "T4W", NearbyGeneralSwitch.IsToggled && T4WSwitch.IsToggled },
                { "W4M", NearbyGeneralSwitch.IsToggled && W4MSwitch.IsToggled },
                { "W4T", NearbyGeneralSwitch.IsToggled && W4TSwitch.IsToggled },
                { "W4W", NearbyGeneralSwitch.IsToggled && W4WSwitch.IsToggled },
                { "MISC", NearbyGeneralSwitch.IsToggled && MISCSwitch.IsToggled }
            };
            foreach (var notif in notifDictionary)
            {
                JObject attributeObject = new JObject();
                attributeObject.Add("Id", notif.Key);
                attributeObject.Add("Value", notif.Value);
                NotifArray.Add(attributeObject);
            }
            anObject.Add("NotifyAdvertNearbyList", NotifArray);
            anObject.Add("ShowIsOnline", ShowOnlineOnMyAdsCheck.IsChecked);
            Bug("Query Json: " + anObject.ToString());

            try
            {
                getCallResponse = await ServerGetAsync(queryUrl, anObject);
                // A successful send resets the retry count for the next save.
                retrySendCount = 0;
            }
            catch (Exception)
            {
                // After three retries the page waits three seconds, shows a toast, resets the
                // count and hides the spinner.
                if (retrySendCount == 3)
                {
                    await Task.Delay(3000);
                    DependencyService.Get<DependencyServices.IToast>().Show("Failed to save changes. Please check your internet connection.");
                    retrySendCount = 0;
                    ShowLoading(false);
                    return;
                }
                // Otherwise the count rises, and after five seconds a toast reports the retry. A
                // fresh EditUserAsync then rebuilds and resends the request from the current
                // fields without being awaited, so this call returns once it has started.
                retrySendCount += 1;
                await Task.Delay(5000);
                DependencyService.Get<DependencyServices.IToast>().Show(retrySendCount == 1 ? "Attempting to save changes..." : "Saving changes...");
                EditUserAsync();
                isClicked = false;
                return;
            }
            Bug("Response: " + getCallResponse);
            try
            {
                // The reply is read as a CreateUserResponse; a reply that cannot be deserialized
                // or read lands in the outer catch with the generic error.
                CreateUserResponse deserializedResponse = JsonConvert.DeserializeObject<CreateUserResponse>(getCallResponse);
                string status = deserializedResponse.Status;
                string procName = deserializedResponse.ProcName;
                string errorDesc = deserializedResponse.ErrorDesc;
                Bug("Server Response: " + status);
                Bug("Server Response: " + procName);
                if (status == "ERR")
                {
                    // A banned account stores the email and password and marks the user banned. It
                    // opens BannedUserPage unless that is already the top page, then returns.
                    if (errorDesc.Contains("BANNEDUSER"))
                    {
                        Settings.IsBanned = true;
                        Settings.UserEmail = EmailText.Text;
                        Settings.UserPassword = PasswordText.Text;
                        if (!Navigation.NavigationStack.Last().ToString().Contains("BannedUserPage"))
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new View.BannedUserPage(EmailText.Text));
                        }
                        return;
                    }
                }

                // Only ACK counts as success; every other status, including ERR without
                // BANNEDUSER, gets the error alert.
                if (status == "ACK")
                {
                    Bug("Success");
                    try
                    {
                        Settings.UserEmail = EmailText.Text;
                        Settings.UserPassword = PasswordText.Text;
                        // The saved credentials are used to log in again; if that throws, the
                        // inner catch shows a sign-in error and the page stays.
                        await LoginUserAsync(Settings.UserEmail, Settings.UserPassword);
                        // The alert is not awaited, so the page is popped while it is still
                        // showing.
                        DisplayAlert("Success", "Your Settings Have Been Updated.", "OK");
                        Application.Current.MainPage.Navigation.PopAsync();
                    }
                    catch (Exception)
                    {
                        Bug("Failed To Save Credentials");
                        DisplayAlert("Error", "There was an Error Signing in to your account", "OK");
                        ShowLoading(false);
                    }
                }
                else
                {
                    Bug("Did Not Return ACK");
                    DisplayAlert("Error", "There was an Error Editing your Settings.", "OK");
                    ShowLoading(false);
                }
            }
            catch (Exception)
            {
                DisplayAlert("Error", "There was an Error Editing your Settings.", "OK");
                ShowLoading(false);
            }
            // Allows the next save once the reply has been handled.
            isClicked = false;
        }
    }
}
