/*
 * Handles what a user does to their own ads in a day view of a calendar page: tapping an ad image
 * or list row, editing, hiding or unhiding, deleting, and browsing an ad's photos and stats in
 * overlays. Most tap handlers share the isClicked flag as a gate, so while one navigation or
 * server call runs, further taps only show the isClickedMessage toast. Server calls follow one
 * pattern: build a query, send it, wait and retry when the request throws, then deserialize the
 * JSON and act only when Status is "ACK". GetTableAsync builds the stat rows and then calls
 * GetUserDetailsAsync, which fills those rows by matching ClassId, so the table has to be loaded
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using Xamarin.Essentials;

using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading;

using Plugin.FirebasePushNotification;

using CalraRen.Helper;
using CalraRen.DependencyServices;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using PCLCrypto;


namespace CalraRen
{
    public partial class Calendar_DayAds : ContentPage
    {
        /// <summary>
        /// Builds a UTC timestamp from the year, then month, day, hour, minute and second, each
        /// padded to two digits; for example month 3 and second 7 become "03" and "07", so a
        /// four-digit year gives a 14-character string. Any exception yields an empty string.
        /// </summary>
        private string getTimeStamp()
        {
            try
            {
                var now = DateTime.UtcNow;
                return now.Year
                    + now.Month.ToString().PadLeft(2, '0')
                    + now.Day.ToString().PadLeft(2, '0')
                    + now.Hour.ToString().PadLeft(2, '0')
                    + now.Minute.ToString().PadLeft(2, '0')
                    + now.Second.ToString().PadLeft(2, '0');
            }
            catch (Exception ex)
            {
                Bug("Failed To Get TimeStamp" + ex.ToString());
                return "";
            }
        }
        /// <summary>
        /// Computes an HMAC-SHA256 of the UTF-8 bytes of data, keyed with the UTF-8 bytes of
        /// Settings.UserSecret. It returns the result as a query-string fragment, "&amp;hmac="
        /// followed by 64 lowercase hex characters, ready to append to a request URL.
        /// </summary>
        public string MakeHmac(string data)
        {
            Bug("Hmac Secret: " + Settings.UserSecret);
            Bug("Hmac Data: " + data);

            byte[] secretBytes = Encoding.UTF8.GetBytes(Settings.UserSecret);
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);

            // Opens the HMAC-SHA256 provider from PCLCrypto; GetValueAndReset returns the 32-byte
            // digest.
            var provider = WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacSha256);
            var hash = provider.CreateHash(secretBytes);
            hash.Append(dataBytes);
            byte[] currentHash = hash.GetValueAndReset();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < currentHash.Length; i++)
            {
                // Each byte becomes two uppercase hex digits, e.g. 0x0F gives "0F". The ToLower
                // below lowercases the whole string, so 0x0F ends up as "0f".
                sb.Append(currentHash[i].ToString("X2"));
            }
            string hmac = sb.ToString().Replace("-", "").ToLower();
            Bug("Hmac Hash: " + hmac);
            return "&hmac=" + hmac;
        }

        /// <summary>
        /// Waits about five seconds before a retry without blocking the calling thread, so the
        /// page stays responsive meanwhile.
        /// </summary>
        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }
        /// <summary>
        /// On iOS the spinner is added to row 4 of mainGrid when shown and taken out of the grid
        /// when hidden. On other platforms the spinner stays in the layout and only its IsRunning
        /// flag changes.
        /// </summary>
        private void ShowLoading(bool show)
        {
            if (show)
            {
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
        /// <summary>
        /// Handles a tap on an ad image in the list. The ad id comes from the image's ClassId and
        /// the expired flag from the CommandParameter of its first gesture recognizer, which must
        /// hold a bool or the cast throws.
        /// </summary>
        private async void MsgListView_UserAd_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                var expired = (bool)((TapGestureRecognizer)(sender as CachedImage).GestureRecognizers[0]).CommandParameter;
                if (expired)
                {
                    if (await DisplayAlert("This Ad is Expired", "Edit & Repost your Ad for it to become Live again.", "Edit & Repost", "Cancel"))
                    {
                        // The gate is checked again because the alert is awaited, and another tap
                        // may have closed the gate while the alert was open.
                        if (!isClicked)
                        {
                            isClicked = true;
                            CachedImage ci = sender as CachedImage;
                            await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Edit_Confirm(ci.ClassId.ToString(), false, false));
                            // Keeps the gate closed for 1.5 s after the push returns, so a second
                            // tap right after the page opens doesn't push it twice.
                            await Task.Delay(1500);
                            isClicked = false;
                        }
                    }
                }
                else
                {
                    isClicked = true;
                    isClickedMessage = "Loading image. Please wait...";
                    try
                    {
                        // Resets the overlay to the image view, at the first photo and with no
                        // zoom, before the details for the tapped ad are loaded.
                        CurOverlay = "Image";
                        CurrentRSVPImageSwipe = 0;
                        CachedImage ci = sender as CachedImage;
                        BigPhoto.Scale = 1;
                        Bug("Inbox User Image Tapped: " + ci.Source.ToString());
                        Bug("Inbox User Image Tapped: " + ci.ClassId.ToString());
                        FromImageClick = true;
                        await GetAdDetailsAsync(ci.ClassId.ToString());
                        // The gate stays closed a further 2 s after the details load; on an
                        // exception it reopens at once.
                        await Task.Delay(2000);
                        isClicked = false;
                    }
                    catch (Exception)
                    {
                        isClicked = false;
                        Bug("Error Tapping on User Image");
                    }
                }
            }
            else
            {
                // While the gate is closed, a tap only shows the message of the action in
                // progress.
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        /// <summary>
        /// Selecting a row stores its ad id in Settings.UserRequestedAdID before either branch
        /// runs; the expired branch passes that id to the edit page.
        /// </summary>
        private async void AdListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!isClicked)
            {
                // Clearing SelectedItem below raises this event again with a null item, and that
                // call returns here.
                if (e.SelectedItem == null)
                {
                    return;
                }
                if (e.SelectedItem is Person item)
                {
                    Settings.UserRequestedAdID = item.AdID;
                    // Clears the selection so the same row can be selected again later.
                    AdListView.SelectedItem = null;
                    if (item.Expired)
                    {
                        if (await DisplayAlert("This Ad is Expired", "Edit & Repost your Ad for it to become Live again.", "Edit & Repost", "Cancel"))
                        {
                            if (!isClicked)
                            {
                                isClicked = true;
                                await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Edit_Confirm(Settings.UserRequestedAdID, false, false));
                                await Task.Delay(1500);
                                isClicked = false;
                            }
                        }
                    }
                    else
                    {
                        isClicked = true;
                        isClickedMessage = "Fethcing Ad Details. Please wait...";
                        // The gate message is set before the push, so taps made during navigation
                        // show it.
                        await Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing_AdDetails(true, false, false, false, false));
                        await Task.Delay(1500);
                        isClicked = false;
                    }
                }
            }
            else
            {
                AdListView.SelectedItem = null;
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        /// <summary>
        /// Ad creation is refused once Settings.AdvertCount reaches 3; DeleteAdAsync lowers that
        /// count after a successful delete.
        /// </summary>
        private void AdCreationButton_Tapped(object sender, EventArgs e)
        {
            if (Settings.AdvertCount >= 3)
            {
                DisplayAlert(Constants.ThreeAdsTitle, Constants.ThreeAdsMessage, "Ok");
            }
            else
            {
                Application.Current.MainPage.Navigation.PushAsync(new AdCreation());
            }
        }
        private void CalendarScreenButtonImage_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new Calendar_Simple());
        }
        private void UserInbox_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new UserInbox());
        }
        private void LookingLogo_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing(false));
        }
        private void SettingsButton_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new UserSettings());
        }

        private static void Bug(string msg)
        {
        }
        /// <summary>
        /// Deletes the ad whose id is AdToFind by sending the user GUID and the ad id to the delete
        /// API. The gate stays closed and the spinner stays shown for the whole run, retries
        /// included, because each retry call repeats these first steps.
        /// </summary>
        public async Task DeleteAdAsync(string AdToFind, int retry = 0)
        {
            ShowLoading(true);
            isClicked = true;
            isClickedMessage = "Deleting Ad. Please wait...";
            string result = "";

            string query = APIs.DELETE_ADVERT;

            JObject json = new JObject
            {
                {"encUserGUID", Settings.UserGuid },
                {"aid", AdToFind }
            };

            Bug("Query: " + query);
            Bug("Query Json: " + json.ToString());

            try
            {
                // A thrown request waits about 5 s and then runs the whole delete again, up to
                // three times, before the user is told and the gate reopens.
                result = await ServerGetAsync(query, json);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                // retry counts re-runs: the calls with 0, 1 and 2 each retry, and the call with
                // retry 3 gives up, so at most four requests are sent.
                if (retry < 3)
                {
                    await WaitForRetry();
                    await DeleteAdAsync(AdToFind, retry + 1);
                    return;
                }
                isClicked = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to delete the Ad. Please check your internet connection.");
                return;
            }

            Bug("Response: " + result);
            try
            {
                AdDetailsObject adDetailsObj = JsonConvert.DeserializeObject<AdDetailsObject>(result);
                string responseStatus = adDetailsObj.Status;
                string responseProcName = adDetailsObj.ProcName;

                Bug("Server Response: " + responseStatus);
                Bug("Server Response: " + responseProcName);

                // Only a Status of "ACK" counts as success. Any other status, or JSON that fails
                // to deserialize, shows an error and pops the current page.
                if (responseStatus == "ACK")
                {
                    Bug("Success");
                    // Keeps the local count in step with the server, so the three-ad limit in
                    // AdCreationButton_Tapped sees the freed slot.
                    Settings.AdvertCount--;
                    await DisplayAlert("Success", "Your Ad Was Deleted.", "OK");
                    try
                    {
                        foreach (Person ad in people)
                        {
                            if (ad.AdID == AdToFind)
                            {
                                people.Remove(ad);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Refreshes the calendar icon through HelperMethods.GetExpiredAds after the
                    // list changes.
                    calendarIcon.Source = await HelperMethods.Instance.GetExpiredAds(true);
                    ShowLoading(false);
                    // Setting ItemsSource to null and back forces the list to rebind to people.
                    AdListView.ItemsSource = null;
                    AdListView.ItemsSource = people;
                    // The gate is held another 1.5 s after the list refreshes.
                    await Task.Delay(1500);
                    isClicked = false;
                    return;
                }
                else
                {
                    isClicked = false;
                    Bug("Did Not Return ACK");
                    await DisplayAlert("Error", "There was an Error Deleting this Ad.", "OK");
                    ShowLoading(false);
                    Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                isClicked = false;
                await DisplayAlert("Error", "There was an Error Deleting this Ad.", "OK");
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Fetches the lookup table of stat fields, builds one row per field in the stats overlay,
        /// and then starts GetUserDetailsAsync to fill in the values. Retries follow the same
        /// scheme as DeleteAdAsync, with at most four requests.
        /// </summary>
        public async Task GetTableAsync(int retry = 0)
        {
            ShowLoading(true);
            string result = "";

            string query = APIs.GET_TABLES;

            Bug("GetTable Query: " + query);

            try
            {
                result = await LoginServerGetAsync(query);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetTableAsync(retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch your information. Please check your internet connection.");
                return;
            }

            Bug("GetTable Response: " + result);
            try
            {
                GetTablesObjects getTableObj = JsonConvert.DeserializeObject<GetTablesObjects>(result);
                string responseStatus = getTableObj.Status;
                string responseProcName = getTableObj.ProcName;

                Bug("Server Response: " + responseStatus);
                Bug("Server Response: " + responseProcName);

                if (responseStatus == "ACK")
                {
                    Bug("GetTable Success");

                    var userDetails = Settings.SavedUserDetails.Split(',');

                    // Both the overlay rows and statLabels are cleared, so a reload doesn't leave
                    // duplicate rows or stale labels.
                    StatsOverylaySubStatsStacklayout.Children.Clear();
                    statLabels.Clear();
                    for (int i = 0; i < getTableObj.LookupTableListList.Length; i++)
                    {
                        // FldName identifies the field and Description is the text shown to the
                        // user.
                        var curFldName = getTableObj.LookupTableListList[i].FldName;
                        var curDescription = getTableObj.LookupTableListList[i].Description;

                        Frame staticFrame = new Frame();
                        staticFrame.Margin = 0;
                        staticFrame.BackgroundColor = Color.FromHex("#2E2020");
                        staticFrame.Padding = 3;
                        staticFrame.BorderColor = Color.FromHex("#4D9C8888");
                        staticFrame.HorizontalOptions = LayoutOptions.FillAndExpand;

                        StackLayout staticStack = new StackLayout();
                        staticStack.Orientation = StackOrientation.Horizontal;
                        staticStack.HorizontalOptions = LayoutOptions.FillAndExpand;

                        Label staticLabel = new Label();
                        staticLabel.HorizontalOptions = LayoutOptions.Start;
                        staticLabel.TextColor = Color.Gray;
                        staticLabel.Text = curDescription;
                        staticLabel.FontSize = 14;

                        Label valueLabel = new Label();
                        valueLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                        valueLabel.HorizontalTextAlignment = TextAlignment.End;
                        valueLabel.TextColor = Color.Gray;
                        // "Test" stays as placeholder text until GetUserDetailsAsync writes a
                        // value into a label whose ClassId matches a stat id.
                        valueLabel.Text = "Test";
                        valueLabel.FontSize = 14;
                        // The field name stored in ClassId is the key that GetUserDetailsAsync
                        // matches against the attribute ids in the server response.
                        valueLabel.ClassId = curFldName;

                        staticStack.Children.Add(staticLabel);
                        // statLabels holds only the value labels, in table order, so the details
                        // step can find them without walking the layout.
                        statLabels.Add(valueLabel);
                        staticStack.Children.Add(valueLabel);

                        staticFrame.Content = staticStack;

                        StatsOverylaySubStatsStacklayout.Children.Add(staticFrame);
                    }
                    ShowLoading(false);
                    // Called only after every row exists, since it fills labels by ClassId.
                    GetUserDetailsAsync();
                }
                else
                {
                    Bug("GetTable Did Not Return ACK");
                    DisplayAlert("Error", "There was an Error getting your Settings.", "OK");
                    ShowLoading(false);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "There was an Error getting your Settings.", "OK");
                ShowLoading(false);
            }
            // The spinner is hidden once more on every path that reaches the end.
            ShowLoading(false);
        }
        /// <summary>
        /// Sends the query "getuser" with the user GUID, then fills the height, weight and stat
        /// labels and opens the big photo frame. Any exception after the request, such as a null
        /// MeetTime or a height that isn't an integer, is caught by the outer handler and shown as
        /// an error alert.
        /// </summary>
        public async Task GetUserDetailsAsync(int retry = 0)
        {
            ShowLoading(true);
            string queryName = "getuser";
            string result = "";
            var data = "qr=" + queryName + "&uid=" + Settings.UserGuid;
            JObject json = new JObject
            {
                {"encUserGUID", Settings.UserGuid }
            };

            Bug(queryName + " Query: " + data);
            Bug(queryName + " Query Json: " + json.ToString());

            try
            {
                result = await ServerGetAsync(data, json);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetUserDetailsAsync(retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the Ad. Please check your internet connection.");
                return;
            }
            Bug(queryName + " Response: " + result);

            try
            {
                AdDetailsObject userProfileObj = JsonConvert.DeserializeObject<AdDetailsObject>(result);
                string responseStatus = userProfileObj.Status;
                string responseProcName = userProfileObj.ProcName;

                Bug("Server Response: " + responseStatus);
                Bug("Server Response: " + responseProcName);

                if (responseStatus == "ACK")
                {
                    Bug(queryName + " Success");

                    // MeetTime is nullable; .Value throws when the server sends none, and control
                    // passes to the outer catch.
                    DateTime localMeetTime = (userProfileObj.MeetTime.Value).ToLocalTime();

                    // "No Response" is stored as 0, and 0 is later treated as no value, so the
                    // label shows "No Response" in grey.
                    if (userProfileObj.Height == "No Response")
                    {
                        adHeight = 0;
                    }
                    else
                    {
                        // Height must be a whole number; a string such as "180.5" makes
                        // Int32.Parse throw.
                        adHeight = Int32.Parse(userProfileObj.Height);
                    }

                    if (userProfileObj.Weight == "No Response")
                    {
                        adWeight = 0;
                    }
                    else
                    {
                        adWeight = Double.Parse(userProfileObj.Weight);
                    }

                    Bug(Settings.UserMeasurementUnit);
                    // Any unit other than "Metric" shows height in feet and inches and weight in
                    // pounds.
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
                            // ConvertToFT already includes its units, so no suffix is added here,
                            // while ConvertToLB returns only the number and needs "lb".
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

                    Settings.AdSearchOwnerGUID = userProfileObj.OwnerGUID;

                    // Joins the attributes as id+value pairs separated by commas. For example, ids
                    // 5 and 7 with values "Blue" and "No Response" give ",5+Blue,7+No Response",
                    // and the leading comma is trimmed below.
                    var statPairs = "";
                    for (int i = 0; i < userProfileObj.AttribList.Count; i++)
                    {
                        statPairs = statPairs + "," + userProfileObj.AttribList[i].Id.ToString() + "+" + userProfileObj.AttribList[i].Value.ToString();
                    }

                    if (statPairs.StartsWith(","))
                    {
                        statPairs = statPairs.TrimStart(',');
                    }

                    Bug("adStats Array: " + statPairs);
                    // An empty AttribList leaves statPairs empty, so the split yields one empty
                    // entry. Splitting that entry on '+' gives a single element, so statDetail[1]
                    // throws and the inner catch skips it.
                    var adStats = statPairs.Split(',');

                    var statSummary = "";

                    // statSummary collects the non-empty values with " | " after each, e.g. "180cm
                    // | 75kg | Blue | " for metric units.
                    if(Settings.UserMeasurementUnit == "Metric")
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

                    for (int i = 0; i < adStats.Length; i++)
                    {
                        try
                        {
                            var statDetail = adStats[i].Split('+');

                            Bug(statDetail[0] + "," + statDetail[1]);
                            // For each pair, every label whose ClassId equals the id gets the
                            // value. Real values are shown in white; "No Response" is shown in
                            // grey and left out of statSummary.
                            if (statDetail[1] != "No Response")
                            {
                                for (int j = 0; j < statLabels.Count; j++)
                                {
                                    if (statLabels[j].ClassId == statDetail[0])
                                    {
                                        statLabels[j].Text = statDetail[1];
                                        statLabels[j].TextColor = Color.White;
                                    }
                                }
                                statSummary = statSummary + statDetail[1] + " | ";

                            }
                            else
                            {
                                for (int j = 0; j < statLabels.Count; j++)
                                {
                                    if (statLabels[j].ClassId == statDetail[0])
                                    {
                                        statLabels[j].Text = statDetail[1];
                                        statLabels[j].TextColor = Color.FromHex("#5D5B5B");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // Shows the first image with caching off, so each open loads it fresh from its
                    // URI. RSVPImageList must hold at least one entry, or the outer catch shows
                    // the error alert.
                    BigPhoto.Source = new UriImageSource { Uri = new Uri(RSVPImageList[0]), CachingEnabled = false, CacheValidity = TimeSpan.Zero };
                    Settings.PreviewImagesList = RSVPImageList.ToString();

                    // The frame starts transparent and is made visible before it fades to full
                    // opacity over 100 ms.
                    BigPicFrameLayout.Opacity = 0;
                    BigPicFrameLayout.IsVisible = true;
                    await BigPicFrameLayout.FadeTo(1, 100, Easing.BounceIn);

                    ShowLoading(false);
                    return;
                }
                else
                {
                    Bug(queryName + " Did Not Return ACK");

                    await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");

                    ShowLoading(false);
                    return;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                ShowLoading(false);
            }
        }
        /// <summary>
        /// Sends a GET to the URL produced by MakeRequest and returns the response body as a
        /// string. A request that runs past the 20 s timeout throws, and the callers catch that and
        /// retry.
        /// </summary>
        public async Task<string> LoginServerGetAsync(string originalUrl)
        {
            var finalQuery = MakeRequest(originalUrl);

            Bug("Final Query: " + finalQuery);
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            HttpResponseMessage response = await client.GetAsync(finalQuery);

            Bug(response.ToString());
            var data = response.Content.ReadAsStringAsync().Result;
            Bug(data);
            return data;
        }

        /// <summary>
        /// Asks for confirmation and then deletes the ad whose id is the tapped image's ClassId;
        /// DeleteAdAsync closes and reopens the gate itself.
        /// </summary>
        private async void DeleteLabel_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                var answer = await DisplayAlert("Delete this Ad?", "Deleting this Ad will also Delete all accompanying Conversations and can not be Undone.", "Yes", "No");
                Bug("Answer: " + answer);
                if (answer)
                {
                    var deleteButton = sender as CachedImage;
                    Bug("Delete Ad Clicked: " + deleteButton.ClassId);
                    DeleteAdAsync(deleteButton.ClassId);
                }
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        /// <summary>
        /// Toggles whether the ad is hidden. An expired ad is handled as in
        /// MsgListView_UserAd_Clicked: the user is offered the edit page instead.
        /// </summary>
        private async void AddHide_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                var hideButton = sender as CachedImage;
                var expired = (bool)((TapGestureRecognizer)hideButton.GestureRecognizers[0]).CommandParameter;
                if (expired)
                {
                    if (await DisplayAlert("This Ad is Expired", "Edit & Repost your Ad for it to become Live again.", "Edit & Repost", "Cancel"))
                    {
                        if (!isClicked)
                        {
                            isClicked = true;
                            await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Edit_Confirm(hideButton.ClassId.ToString(), false, false));
                            await Task.Delay(1500);
                            isClicked = false;
                        }
                    }
                }
                else { 
                
                Bug("Show Ad Clicked: " + hideButton.ClassId);
                Bug("Show Ad hide Clicked Image Source:" + hideButton.Source?.ToString());
                    // The current icon shows the state. A file image source named
                    // cal_day_visibility prints as "File: cal_day_visibility", and with that icon
                    // the tap offers to hide the ad; any other icon offers to unhide it.
                    if (hideButton.Source.ToString() == "File: cal_day_visibility")
                    {
                        var answer = await DisplayAlert("Change Visibility of this Ad?", "*This will Hide your Ad. No one new will be able to see it until you Unhide it again.", "Yes", "No");
                        Bug("Answer: " + answer);
                        if (answer)
                        {
                            // The gate is closed and the toast message set before the deactivate
                            // call starts.
                            isClicked = true;
                            isClickedMessage = "Changing visibility of the Ad. Please wait...";
                            DeactivateAdAsync(hideButton.ClassId);

                        }
                    }
                    else
                    {
                        var answer = await DisplayAlert("Change Visibility of this Ad?", "*This will Unhide your Ad. Other people will be able to see it again on the Looking Screen.", "Yes", "No");
                        Bug("Answer: " + answer);
                        if (answer)
                        {
                            isClicked = true;
                            isClickedMessage = "Changing visibility of the Ad. Please wait...";
                            ActivateAdAsync(hideButton.ClassId);
                        }
                    }
                }
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        /// <summary>
        /// Opens the edit page for the ad whose id is the image's ClassId. Unlike the other
        /// handlers, a tap while the gate is closed does nothing and shows no toast.
        /// </summary>
        private async void AddEdit_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                CachedImage ci = sender as CachedImage;
                isClicked = true;
                await Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Edit_Confirm(ci.ClassId, false, false));
                await Task.Delay(1500);
                isClicked = false;
            }
        }
        /// <summary>
        /// Converts centimetres to feet and inches, rounding the inches to the nearest whole
        /// number. For 180 cm: 180 / 30.48 = 5.906, which gives 5 ft, and 0.906 × 12 = 10.87 rounds
        /// to 11, so the result is "5ft 11in".
        /// </summary>
        private string ConvertToFT(int centimetres)
        {
            try
            {
                double feetAndInches = (centimetres / 30.48);

                int feet = (int)Math.Floor(feetAndInches);
                int inches = (int)Math.Round((feetAndInches - feet) * 12, 0);
                // Rounding can reach 12 inches, which is carried into a foot. For 182 cm, 182 /
                // 30.48 = 5.971 ft and 0.971 × 12 = 11.65 rounds to 12, so the result is "6ft 0in"
                // rather than "5ft 12in".
                if (inches == 12)
                {
                    feet++;
                    inches = 0;
                }

                return feet.ToString() + "ft " + inches.ToString() + "in";
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Converts kilograms to whole pounds with no unit suffix; callers append "lb". For 75 kg:
        /// 75 × 2.2046 = 165.345, which rounds to "165".
        /// </summary>
        public string ConvertToLB(double kg)
        {
            return Math.Round(kg * 2.2046, 0).ToString();
        }

        /// <summary>
        /// Moves to the next photo, wrapping from the last back to the first. Swipes are ignored
        /// while the photo is zoomed in, so panning a zoomed photo doesn't change it.
        /// </summary>
        private void CurrentRSVPImageSwipeLeft(object sender, SwipedEventArgs e)
        {
            try
            {
                Bug("AdBrowsing BigPhoto Scale:" + BigPhoto.Scale.ToString());
                if(BigPhoto.Scale > 1)
                {
                    return;
                }
                // The highest index is CurMaxImages - 1.
                int maxImageSwipeLimit = CurMaxImages - 1;

                CurrentRSVPImageSwipe++;
                Bug("Current RSVP Swipe Left: " + CurrentRSVPImageSwipe.ToString());

                // With CurMaxImages 3, index 2 becomes 3, which is past the limit of 2, so it
                // wraps to 0.
                if (CurrentRSVPImageSwipe > maxImageSwipeLimit)
                {
                    CurrentRSVPImageSwipe = 0;
                }

                BigPhoto.Source = new UriImageSource { Uri = new Uri(RSVPImageList[CurrentRSVPImageSwipe]), CachingEnabled = false, CacheValidity = TimeSpan.Zero };
            }
            catch (Exception ex)
            {
                Bug("Error Swiping Image");
            }
        }

        /// <summary>
        /// Moves to the previous photo, wrapping from the first to the last; with CurMaxImages 3,
        /// index 0 becomes -1 and wraps to 2. The same zoom check as the left swipe applies.
        /// </summary>
        private void CurrentRSVPImageSwipeRight(object sender, SwipedEventArgs e)
        {
            try
            {
                Bug("AdBrowsing BigPhoto Scale:" + BigPhoto.Scale.ToString());
                if (BigPhoto.Scale > 1)
                {
                    return;
                }
                int maxImageSwipeLimit = CurMaxImages - 1;

                CurrentRSVPImageSwipe--;
                Bug("Current RSVP Swipe Right: " + CurrentRSVPImageSwipe.ToString());
                if (CurrentRSVPImageSwipe < 0)
                {
                    CurrentRSVPImageSwipe = maxImageSwipeLimit;
                }

                BigPhoto.Source = new UriImageSource { Uri = new Uri(RSVPImageList[CurrentRSVPImageSwipe]), CachingEnabled = false, CacheValidity = TimeSpan.Zero };
            }
            catch (Exception ex)
            {
                Bug("Error Swiping Image");
            }
        }

        /// <summary>
        /// Opens the stats overlay by placing it one grid height below its resting place, off the
        /// bottom of the grid, and then sliding it up over 200 ms. The slide isn't awaited, so the
        /// stats button is hidden while the slide runs.
        /// </summary>
        private void StatsFrame_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "Stat";
            StatsOverlayFrameLayout.TranslationY = mainGrid.Height;
            StatsOverlayFrameLayout.IsVisible = true;
            StatsOverlayFrameLayout.TranslateTo(0, 0, 200);
            BigPicViewStatsButton.IsVisible = false;
        }

        /// <summary>
        /// Slides the stats overlay down by one grid height. Only after the animation ends does it
        /// hide the overlay and the map preview and show the stats button again.
        /// </summary>
        private async void StatsOverlayFrame_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "Image";
            await StatsOverlayFrameLayout.TranslateTo(0, mainGrid.Height, 200);
            BigPicViewStatsButton.IsVisible = true;
            StatsOverlayFrameLayout.IsVisible = false;
            MapOverlayFramePreviewLayout.IsVisible = false;
            BigPicViewStatsButton.IsVisible = true;
        }

        /// <summary>
        /// Closes the photo view. The stats overlay slides away first, then the photo is cleared,
        /// and the frame is shown at full opacity and faded to transparent over 100 ms before it is
        /// hidden.
        /// </summary>
        private async void BigPhotoTapped(object sender, EventArgs e)
        {
            CurOverlay = "Image";
            await StatsOverlayFrameLayout.TranslateTo(0, mainGrid.Height, 200);
            BigPicFrameLayout.IsVisible = false;
            StatsOverlayFrameLayout.IsVisible = false;
            BigPicViewStatsButton.IsVisible = true;
            BigPhoto.Source = null;
            BigPicFrameLayout.Opacity = 1;
            BigPicFrameLayout.IsVisible = true;
            await BigPicFrameLayout.FadeTo(0, 100, Easing.BounceIn);
            BigPicFrameLayout.IsVisible = false;
        }

        /// <summary>
        /// Leaves this page by popping it from the navigation stack.
        /// </summary>
        private void Discard_Button_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
