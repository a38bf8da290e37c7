/*
 * Shows a read-only preview of an ad being edited, filled from the Edit_ values in Settings:
 * headline, host-or-travel choice, description, meet date and time, and up to five photos. The
 * constructor fills the labels, then starts GetTableAsync. GetTableAsync fetches the stat lookup
 * tables, builds one row per entry, fills those rows plus height, weight, age and a one-line
 * summary from the saved user details, and rebuilds the photo list that the swipe handlers page
 * through. Tapping a thumbnail, the stats frame or the host/travel image opens an overlay,
 * recorded in CurOverlay, and tapping the overlay closes it again. Next sends the edit through
 * EditAdAsync, while Back and Discard leave the edit flow. All three share the isClicked flag, so
 * a second tap while one of them runs only shows a toast with isClickedMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalraRen.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Plugin.FirebasePushNotification;
using Syncfusion.SfPullToRefresh.XForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;

namespace CalraRen
{
    public partial class Edit_AdCreation_Ad_Preview : ContentPage
    {
        /// <summary>
        /// Paths or URLs of the photo slots that are set, in slot order with empty slots skipped.
        /// GetTableAsync fills it, and the swipe handlers index it with CurrentRSVPImageSwipe.
        /// </summary>
        List<string> RSVPImageList = new List<string>();
        /// <summary>
        /// Position of the photo in the big view. AddPhotoImage_Tapped sets it from the tapped
        /// slot, and the swipe handlers move it, wrapping between 0 and MaxImages.
        /// </summary>
        int CurrentRSVPImageSwipe;
        /// <summary>
        /// GetTableAsync adds one for each set photo and then subtracts one, so after a single load
        /// it is the last index of RSVPImageList; three photos give 2.
        /// </summary>
        int MaxImages;
        /// <summary>
        /// Set by the tap handlers to "Image", "Stat" or "Map" for the overlay that is open, and
        /// back to "" when it closes.
        /// </summary>
        string CurOverlay = "";
        /// <summary>
        /// Busy flag shared by Next, Back and Discard. While it is true, those buttons only show
        /// the isClickedMessage toast instead of acting again.
        /// </summary>
        bool isClicked;
        /// <summary>
        /// Toast text for a repeated tap. Next and Discard replace it with a message naming their
        /// own action.
        /// </summary>
        string isClickedMessage = "Please wait...";
        /// <summary>
        /// Right-hand value labels of the stat rows. Each carries its lookup field name in ClassId
        /// so a saved value can find its label.
        /// </summary>
        List<Label> statLabels = new List<Label>();

        public Edit_AdCreation_Ad_Preview()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The headline is shown wrapped in literal double quotes.
            AdHeadlineLabel.Text = "\"" + Settings.Edit_UserAdHeadline + "\"";
            AdHostTravelLabel.Text = "Looking To: " + Settings.Edit_UserHostOrTravel;
            // Only the exact value "Host" picks the house icon; any other value, including empty,
            // shows legs.png.
            HostOrTravelImage.Source = Settings.Edit_UserHostOrTravel == "Host" ? "house.png" : "legs.png";
            AdDescriptionLabel.Text = Settings.Edit_UserAdDescription;
            // ShowAdTime runs before GetMeetTime, and both may shorten Settings.Edit_UserAdDate to
            // its first 10 characters and write Settings.UserAdDateTime. The later call therefore
            // sees the already trimmed date.
            ShowAdTime();
            AdNearPostalCodeLabel.Text = GetMeetTime();
            // Slot i fills the image named AddPhoto(i+1). A value starting with "http" loads from
            // that URI, and any other non-empty value loads as a local file. An empty slot keeps
            // the image from the XAML.
            string[] photos = { Settings.Edit_PhotoToAdd1, Settings.Edit_PhotoToAdd2, Settings.Edit_PhotoToAdd3, Settings.Edit_PhotoToAdd4, Settings.Edit_PhotoToAdd5 };
            for (int i = 0; i < 5; i++)
            {
                if (photos[i] != "")
                {
                    ((FFImageLoading.Forms.CachedImage)FindByName("AddPhoto" + (i + 1))).Source = photos[i].StartsWith("http") ? ImageSource.FromUri(new Uri(photos[i])) : ImageSource.FromFile(photos[i]);
                }
            }
            // Passes true when the ad is in host mode and false otherwise.
            AdCreation_Ad_Preview.SaveCircularImage(Settings.Edit_UserHostOrTravel == "Host");
            // A constructor cannot await, so the load runs up to its first await and the rest
            // continues after the page is built, with the spinner running meanwhile.
            GetTableAsync();
        }

        /// <summary>
        /// Posts the edited ad: kept photos go back by URL, new ones as base64 PNG data. On ACK the
        /// edit pages close and the page below shows the ad again.
        /// </summary>
        async Task EditAdAsync()
        {
            // Every field is read straight from Settings. Host is sent as a boolean that is true
            // only for the exact text "Host".
            JObject json = new JObject
            {
                { "encUserGUID", Settings.UserGuid },
                { "Headline", Settings.Edit_UserAdHeadline },
                { "Description", Settings.Edit_UserAdDescription },
                { "Category", Settings.Edit_UserAdCategory },
                { "Host", Settings.Edit_UserHostOrTravel == "Host" },
                { "Lat", Settings.Edit_AdLat },
                { "Lng", Settings.Edit_AdLon },
                { "Radius", Settings.Edit_AdSearchRadius },
                { "OpenTime", Settings.OpenTime }
            };
            // Everything from the meet-time parse onward sits in one try. A bad date, an
            // unreadable file, a network error or an unparsable reply all end in the same alert,
            // followed by clearing isClicked.
            try
            {
                // The stored date and start time are joined and parsed as local time, then
                // converted to UTC with a Z suffix. For example, a local 18:30 on a device at
                // UTC+2 is sent as 16:30Z.
                json.Add("MeetTime", DateTime.Parse(Settings.Edit_UserAdDate + " " + Settings.Edit_UserAdStartTime).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
                JArray images = new JArray();
                // Slots are walked in order 1 to 5. An "http" value is a photo already on the
                // server and is sent back by URL. A non-empty path to an existing file is read and
                // sent as base64 with content type image/png. Empty slots and missing files are
                // dropped, so the array can be shorter than five but keeps slot order.
                foreach (string photo in new[] { Settings.Edit_PhotoToAdd1, Settings.Edit_PhotoToAdd2, Settings.Edit_PhotoToAdd3, Settings.Edit_PhotoToAdd4, Settings.Edit_PhotoToAdd5 })
                {
                    if (photo.StartsWith("http"))
                    {
                        images.Add(new JObject { { "Url", photo } });
                    }
                    else if (photo != "" && System.IO.File.Exists(photo))
                    {
                        images.Add(new JObject { { "ContentType", "image/png" }, { "ImageData", Convert.ToBase64String(System.IO.File.ReadAllBytes(photo)) } });
                    }
                }
                json.Add("Images", images);

                // The ad GUID is appended as aid with "&", so it joins the query EDIT_ADVERT
                // already carries. The JSON body goes with the request, and of the reply only
                // Status is read.
                var result = JsonConvert.DeserializeObject<AdDetailsObject>(await HelperMethods.Instance.ServerGetAsync(APIs.EDIT_ADVERT + "&aid=" + Settings.Edit_Ad_GUID, json));
                if (result.Status == "ACK")
                {
                    // ToList takes a snapshot so pages can be removed while looping. Each page is
                    // matched by the text of ToString against the full type name of the edit start
                    // page.
                    foreach (var page in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                    {
                        if (page.ToString() == "CalraRen.Edit_AdCreation")
                        {
                            Application.Current.MainPage.Navigation.RemovePage(page);
                        }
                    }
                    // Cleared here because the return below skips the reset at the end of the
                    // method.
                    isClicked = false;
                    // Pops this preview, so the page beneath the removed edit pages becomes
                    // visible.
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }
                // A reply whose Status is not "ACK" ends here, and the flag is then cleared at the
                // end of the method.
                await DisplayAlert("Error", "There was an Error Saving this Ad.", "OK");
            }
            catch (Exception ex)
            {
                Bug("Edit Ad Failed: " + ex.ToString());
                await DisplayAlert("Error", "There was an Error Saving this Ad.", "OK");
            }
            isClicked = false;
        }

        /// <summary>
        /// The flag is set before the await, so taps that arrive while the save is in progress only
        /// show the toast. EditAdAsync clears it on every path.
        /// </summary>
        private async void Next_Button_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                isClicked = true;
                isClickedMessage = "Saving Ad. Please wait...";
                await EditAdAsync();
            }
            else
            {
                DependencyService.Get<DependencyServices.IToast>().Show(isClickedMessage);
            }
        }

        /// <summary>
        /// Every diagnostic message in this file goes through here. Its body is empty, so those
        /// calls have no effect at run time.
        /// </summary>
        private void Bug(string msg)
        {
        }

        /// <summary>
        /// The string returned by the helper is the exact URL that LoginServerGetAsync requests.
        /// </summary>
        string MakeRequest(string url)
        {
            return HelperMethods.Instance.MakeRequest(url);
        }

        private void ShowLoading(bool show)
        {
            loadingSpinner.IsRunning = show;
        }

        /// <summary>
        /// Fixed five-second pause between GetTableAsync attempts.
        /// </summary>
        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }

        /// <summary>
        /// An empty Edit_PhotoToAddN marks an empty slot. An unknown slot name counts as not set.
        /// </summary>
        bool CheckIfPhotoIsSet(string PhotoIDSlot)
        {
            string[] photos = { Settings.Edit_PhotoToAdd1, Settings.Edit_PhotoToAdd2, Settings.Edit_PhotoToAdd3, Settings.Edit_PhotoToAdd4, Settings.Edit_PhotoToAdd5 };
            // The slot name maps to an index; for example, "AddPhoto3" gives 2 and so checks
            // Edit_PhotoToAdd3. A name not in the array gives -1, which the check below treats as
            // not set.
            int slot = Array.IndexOf(new[] { "AddPhoto1", "AddPhoto2", "AddPhoto3", "AddPhoto4", "AddPhoto5" }, PhotoIDSlot);
            return slot >= 0 && photos[slot] != "";
        }

        #region Methods
        /// <summary>
        /// Loads the lookup tables, and on an "ACK" reply rebuilds the stats overlay, the height,
        /// weight and age labels, the AdStatsLabel summary, and the photo list. The retry argument
        /// counts how many attempts have already failed.
        /// </summary>
        public async Task GetTableAsync(int retry = 0)
        {
            ShowLoading(true);

            string value = "";
            string query = APIs.GET_TABLES;

            Bug("GetTable Query: " + query);

            try
            {
                // Only the request is inside this try, so only a thrown network error or timeout
                // leads to a retry. A reply that cannot be parsed is handled by the second try and
                // is not retried.
                value = await LoginServerGetAsync(query);

            }
            catch (Exception ex)
            {
                // On a failed request the load is started again after WaitForRetry, up to three
                // times; then the spinner stops and the user is told.
                Bug("Create User Failed, Retrying: " + ex.ToString());

                // With retry running from 0 to 3, a failing server is asked four times in all,
                // with three five-second waits between attempts; the call made with retry 3 gives
                // up.
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetTableAsync(retry + 1);
                    // Returns so the outer call does not go on with an empty value after the
                    // nested call has already handled the result.
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<DependencyServices.IToast>().Show("Failed to fetch your information. Please check your internet connection.");
                return;
            }

            Bug("GetTable Response: " + value);

            try
            {
                GetTablesObjects gt = JsonConvert.DeserializeObject<GetTablesObjects>(value);

                string _Status = gt.Status;
                string _ProcName = gt.ProcName;

                Bug("Server Response: " + _Status);
                Bug("Server Response: " + _ProcName);

                if (_Status == "ACK")
                {
                    Bug("GetTable Success");

                    // Both the rows and statLabels are cleared first, so a repeated load does not
                    // leave duplicate rows or stale labels.
                    StatsOverylaySubStatsStacklayout.Children.Clear();

                    statLabels.Clear();

                    // Builds one framed row per lookup entry, with the description on the left and
                    // a value label on the right. The right label is tagged with FldName and
                    // starts as "Test", and it keeps that text if the saved details have no entry
                    // for the field.
                    for (int i = 0; i < gt.LookupTableListList.Length; i++)
                    {
                        string tableId = gt.LookupTableListList[i].FldName;
                        string description = gt.LookupTableListList[i].Description;

                        Frame f = new Frame()
                        {
                            Margin = 0,
                            BackgroundColor = Color.FromHex("#2E2020"),
                            Padding = 3,
                            BorderColor = Color.FromHex("#4D9C8888"),
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        StackLayout sl = new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        Label l_Left = new Label()
                        {
                            HorizontalOptions = LayoutOptions.Start,
                            TextColor = Color.Gray,
                            Text = description,
                            FontSize = 14
                        };

                        Label l_Right = new Label()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HorizontalTextAlignment = TextAlignment.End,
                            TextColor = Color.Gray,
                            Text = "Test",
                            FontSize = 14,
                            ClassId = tableId
                        };

                        sl.Children.Add(l_Left);
                        // The value label is kept in statLabels as well as added to the row, so
                        // the loop over saved details can find it by ClassId.
                        statLabels.Add(l_Right);
                        sl.Children.Add(l_Right);


                        f.Content = sl;

                        StatsOverylaySubStatsStacklayout.Children.Add(f);
                    }

                    int height = 0;
                    double weight = 0;

                    // "No Response" becomes 0, which everything below treats as unset. Any other
                    // text must parse as whole centimetres for height and as a number for weight;
                    // otherwise the exception reaches the outer catch and the settings error
                    // alert.
                    if (Settings.UserHeight == "No Response")
                    {
                        height = 0;
                    }
                    else
                    {
                        height = int.Parse(Settings.UserHeight);
                    }


                    if (Settings.UserWeight == "No Response")
                    {
                        weight = 0;
                    }
                    else
                    {
                        weight = double.Parse(Settings.UserWeight);
                    }

                    Bug(Settings.UserMeasurementUnit);

                    // Metric shows the stored numbers directly, and any other unit converts them.
                    // For example, 180 cm becomes "5ft 11in" and 80 kg becomes "176lb", while 0
                    // shows a grey "No Response".
                    if (Settings.UserMeasurementUnit == "Metric")
                    {
                        if (height == 0)
                        {
                            HeightLabel.Text = "No Response";
                            HeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            HeightLabel.Text = height.ToString() + "cm";
                            HeightLabel.TextColor = Color.White;
                        }
                        if (weight == 0)
                        {
                            WeightLabel.Text = "No Response";
                            WeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            WeightLabel.Text = weight.ToString() + "kg";
                            WeightLabel.TextColor = Color.White;
                        }
                    }
                    else
                    {
                        if (height == 0)
                        {
                            HeightLabel.Text = "No Response";
                            HeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            HeightLabel.Text = ConvertToFT(height);
                            HeightLabel.TextColor = Color.White;
                        }
                        if (weight == 0)
                        {
                            WeightLabel.Text = "No Response";
                            WeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            WeightLabel.Text = ConvertToLB(weight) + "lb";
                            WeightLabel.TextColor = Color.White;
                        }
                    }

                    // Saved details are comma-separated entries of the form field+value. The part
                    // before '+' is matched against a label's ClassId, and the part after it is
                    // the value to show.
                    string[] arrTableVals = Settings.SavedUserDetails.Split(',');

                    string descVals = "";

                    if (Settings.UserMeasurementUnit == "Metric")
                    {
                        // Height and weight each close with their own trailing " | " so the stat
                        // values appended below follow with the same separator.
                        if (height > 0) descVals += height.ToString() + "cm | ";
                        if (weight > 0) descVals += weight.ToString() + "kg | ";
                    }
                    else
                    {
                        if (height > 0) descVals += ConvertToFT(height) + " | ";
                        if (weight > 0) descVals += ConvertToLB(weight) + "lb | ";
                    }

                    // An entry without a '+', including an empty entry, throws at arrVals[1] and
                    // is skipped by the empty catch. The remaining entries are still processed.
                    for (int ii = 0; ii < arrTableVals.Length; ii++)
                    {
                        try
                        {
                            string[] arrVals = arrTableVals[ii].Split('+');

                            Bug(arrVals[0] + "," + arrVals[1]);

                            if (arrVals[1] != "No Response")
                            {
                                for (int io = 0; io < statLabels.Count; io++)
                                {
                                    Bug("Label ClassID: " + statLabels[io].ClassId + ", " + arrVals[0]);

                                    // A real value is written to the first label with that ClassId
                                    // and the search stops. The "No Response" branch has no break,
                                    // so every matching label turns grey.
                                    if (statLabels[io].ClassId == arrVals[0])
                                    {
                                        statLabels[io].Text = arrVals[1];
                                        statLabels[io].TextColor = Color.White;

                                        Bug("Setting Label To: " + arrVals[1]);
                                        break;
                                    }
                                }
                                // For example, metric 180 and 80 with entries "Eyes+Blue,Hair+No
                                // Response" give "180cm | 80kg | Blue | ", keeping the trailing
                                // separator.
                                descVals += arrVals[1] + " | ";
                            }
                            else
                            {
                                for (int io = 0; io < statLabels.Count; io++)
                                {
                                    if (statLabels[io].ClassId == arrVals[0])
                                    {
                                        statLabels[io].Text = arrVals[1];
                                        statLabels[io].TextColor = Color.FromHex("#5D5B5B");
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The elapsed time since birth is added to the first day of year 1, and the
                    // resulting year minus one gives completed years. Someone born 30 years and
                    // two months ago lands in year 31, giving 30.
                    DateTime dob = new DateTime(1, 1, 1);

                    DateTime bday = Settings.UserDateOfBirth;
                    TimeSpan ts = DateTime.Now - bday; // Show the time elapsed, including days and fraction          	    
                    int age = dob.Add(ts).Year - 1;
                    string strAge = age.ToString() + " YO";

                    if (Settings.UserShowAgeOnAd)
                    {
                        // Age goes in front of the summary only when the user chose to show it, as
                        // in "30 YO | 180cm | 80kg | ".
                        descVals = strAge + " | " + descVals;
                    }

                    if (!Settings.UserShowAgeOnAd)
                    {
                        AgeLabel.Text = "No Response";
                        AgeLabel.TextColor = Color.FromHex("#5D5B5B");
                    }
                    else
                    {
                        AgeLabel.Text = strAge;
                        AgeLabel.TextColor = Color.White;
                    }

                    AdStatsLabel.Text = descVals;

                    // Rebuilt from the five slots in order, skipping empty ones, so a list index
                    // is not a slot index when an earlier slot is empty. For example, with only
                    // slots 1 and 3 set, the list holds those two photos.
                    RSVPImageList.Clear();

                    if (Settings.Edit_PhotoToAdd1 != "")
                    {
                        RSVPImageList.Add(Settings.Edit_PhotoToAdd1);
                        MaxImages++;
                    }
                    if (Settings.Edit_PhotoToAdd2 != "")
                    {
                        RSVPImageList.Add(Settings.Edit_PhotoToAdd2);
                        MaxImages++;
                    }
                    if (Settings.Edit_PhotoToAdd3 != "")
                    {
                        RSVPImageList.Add(Settings.Edit_PhotoToAdd3);
                        MaxImages++;
                    }
                    if (Settings.Edit_PhotoToAdd4 != "")
                    {
                        RSVPImageList.Add(Settings.Edit_PhotoToAdd4);
                        MaxImages++;
                    }
                    if (Settings.Edit_PhotoToAdd5 != "")
                    {
                        RSVPImageList.Add(Settings.Edit_PhotoToAdd5);
                        MaxImages++;
                    }

                    // Turns the photo count into the last valid index; for example, 2 photos give
                    // 1.
                    MaxImages--;

                    ShowLoading(false);
                }
                else
                {
                    Bug("GetTable Did Not Return ACK");
                    // The alert is not awaited, so the spinner stops without waiting for the user
                    // to press OK.
                    DisplayAlert("Error", "There was an Error getting your Settings.", "OK");

                    ShowLoading(false);
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "There was an Error getting your Settings.", "OK");

                ShowLoading(false);
            }

            // Reached after every non-retry path, so the spinner is always stopped at the end.
            ShowLoading(false);
        }

        /// <summary>
        /// On iOS a swipe is ignored while ZoomContent's ContentScale is not 1, so a zoomed photo
        /// does not change when swiped.
        /// </summary>
        private void CurrentRSVPImageSwipeLeft(object sender, SwipedEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (ZoomContent.ContentScale != 1)
                {
                    return;
                }
            }

            LeftSwipe();
        }

        /// <summary>
        /// Moves forward through RSVPImageList. The photo is hidden, 100 ms pass, the new source is
        /// set, and after another 100 ms it is shown again. With a single photo the method returns
        /// at once.
        /// </summary>
        private async void LeftSwipe()
        {
            if (RSVPImageList.Count == 1) { return; }

            BigPhoto.IsVisible = false;

            await Task.Delay(100);

            try
            {
                Bug("Current RSVP Swipe Left: " + CurrentRSVPImageSwipe.ToString());

                CurrentRSVPImageSwipe += 1;

                // Wraps past the end; with three photos MaxImages is 2, so index 2 becomes 3 and
                // then 0.
                if (CurrentRSVPImageSwipe > MaxImages)
                {
                    CurrentRSVPImageSwipe = 0;
                }

                // At index 0 the overlay is shown only for a hidden ad, and its text and icon keep
                // whatever AddPhotoImage_Tapped last set. Any other index hides it.
                if (CurrentRSVPImageSwipe == 0)
                {
                    if (Settings.Edit_AdHiddenStatus)
                    {
                        bgBoxview.IsVisible = true;
                        OverlayMessage.IsVisible = true;
                    }
                }
                else
                {
                    bgBoxview.IsVisible = false;
                    OverlayMessage.IsVisible = false;
                }

                // A remote photo is loaded with caching off and zero validity, so it is fetched
                // again on each swipe. A local path is assigned as a string, which converts to a
                // file source.
                if (RSVPImageList[CurrentRSVPImageSwipe].StartsWith("http"))
                {
                    BigPhoto.Source = new UriImageSource { Uri = new Uri(RSVPImageList[CurrentRSVPImageSwipe]), CachingEnabled = false, CacheValidity = new TimeSpan(0) };
                }
                else
                {
                    BigPhoto.Source = RSVPImageList[CurrentRSVPImageSwipe];
                }

                await Task.Delay(100);
                BigPhoto.IsVisible = true;
            }
            catch (Exception)
            {
                // An index outside RSVPImageList throws here and leaves BigPhoto hidden.
                Bug("Error Swiping Image");
            }
        }

        private void CurrentRSVPImageSwipeRight(object sender, SwipedEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (ZoomContent.ContentScale != 1)
                {
                    return;
                }
            }

            RightSwipe();
        }

        /// <summary>
        /// Mirrors LeftSwipe but moves backward. Going below 0 wraps to MaxImages, so from index 0
        /// with three photos it goes to 2.
        /// </summary>
        private async void RightSwipe()
        {
            if (RSVPImageList.Count == 1) { return; }

            BigPhoto.IsVisible = false;

            await Task.Delay(100);

            try
            {
                Bug("Current RSVP Swipe Right: " + CurrentRSVPImageSwipe.ToString());

                CurrentRSVPImageSwipe -= 1;

                if (CurrentRSVPImageSwipe < 0)
                {
                    CurrentRSVPImageSwipe = MaxImages;
                }

                if (CurrentRSVPImageSwipe == 0)
                {
                    if (Settings.Edit_AdHiddenStatus)
                    {
                        bgBoxview.IsVisible = true;
                        OverlayMessage.IsVisible = true;
                    }
                }
                else
                {
                    bgBoxview.IsVisible = false;
                    OverlayMessage.IsVisible = false;
                }

                if (RSVPImageList[CurrentRSVPImageSwipe].StartsWith("http"))
                {
                    BigPhoto.Source = new UriImageSource { Uri = new Uri(RSVPImageList[CurrentRSVPImageSwipe]), CachingEnabled = false, CacheValidity = new TimeSpan(0) };
                }
                else
                {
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

        private int ConvertToCM(string height)
        {

            // Takes text such as "5ft 11in": feet come from the part before the first 'f', and
            // inches from the second space-separated part up to its 'i'. Text in any other shape
            // throws.
            int intFt = int.Parse(height.Split('f')[0]);
            int intInch = int.Parse(height.Split(' ')[1].Split('i')[0]);

            // For "5ft 11in", 5 × 30.48 + 11 × 2.54 = 180.34, which rounds to 180.
            return int.Parse(Math.Round(((intFt * 30.48)) + (intInch * 2.54), 0).ToString());
        }

        private string ConvertToFT(int centimetres)
        {
            try
            {
                // For 180 cm this gives 5.9055 feet; the floor is 5, and 0.9055 × 12 = 10.87
                // rounds to 11, giving "5ft 11in".
                double decFootFeet = centimetres / 30.48;

                // The feet and the rest are taken from the number itself, not from its text, so
                // the culture's decimal separator and a whole quotient don't matter. Inches that
                // round up to 12 make one more foot.
                int wholeFt = (int)Math.Floor(decFootFeet);

                double roundedInches = Math.Round((decFootFeet - wholeFt) * 12, 0);
                // For example, 182 cm gives 5.9711 feet, and 0.9711 × 12 = 11.65 rounds to 12, so
                // the result becomes "6ft 0in" instead of "5ft 12in".
                if (roundedInches == 12)
                {
                    wholeFt++;
                    roundedInches = 0;
                }

                // roundedInches is a whole number from 0 to 11 at this point, so its text parses
                // back to an int. The catch rethrows with the original stack trace.
                int inches = int.Parse(roundedInches.ToString());

                return wholeFt.ToString() + "ft " + inches.ToString() + "in";
            }
            catch (Exception e)
            {
                throw;
            }
        }

        public string ConvertToLB(double kg)
        {
            // Math.Round with no mode rounds halves to even. For example, 80 kg × 2.2046 = 176.368
            // gives "176", formatted in the current culture.
            return Math.Round(kg * 2.2046, 0).ToString();
        }

        public string ConvertToKG(double lb)
        {
            // Not rounded; for example, 176 lb gives about 79.83 at full double precision.
            return (lb / 2.2046).ToString();
        }
        public async Task<string> LoginServerGetAsync(string originalUrl)
        {
            // The helper turns the query into the final URL that is actually requested.
            string finalUrl = MakeRequest(originalUrl);

            Bug("Final Query: " + finalUrl);

            HttpClient client = new HttpClient();
            // A request that runs past 20 seconds throws, which counts as a failure for
            // GetTableAsync's retry.
            client.Timeout = TimeSpan.FromSeconds(20);

            // The body is returned whatever the HTTP status code is. Only an exception, such as a
            // network error or a timeout, reaches the caller's retry path.
            var response = await client.GetAsync(finalUrl);

            Bug(response.ToString());

            string content = response.Content.ReadAsStringAsync().Result;

            Bug(content);

            return content;
        }
        #endregion

        private void DisableEmptyImages()
        {
            // All five thumbnails are enabled first, then the empty ones are switched off.
            AddPhoto1.IsEnabled = true;
            AddPhoto2.IsEnabled = true;
            AddPhoto3.IsEnabled = true;
            AddPhoto4.IsEnabled = true;
            AddPhoto5.IsEnabled = true;

            // The empty slots among 5, 4, 3 and 2 are disabled only when slot 5 is empty, and slot
            // 1 always stays enabled. With slots 1 and 2 set, thumbnails 3 to 5 end up disabled.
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

        private void AddPhotoImage_Tapped(object sender, EventArgs e)
        {
            // Raises ImageZoom's reset event, if anything has subscribed, so the big view opens at
            // normal scale.
            ImageZoom.ResetScaleDetailsPage?.Invoke(this, new EventArgs());

            CurOverlay = "Image";

            FFImageLoading.Forms.CachedImage senderImage = (FFImageLoading.Forms.CachedImage)sender;
            Bug(senderImage.ClassId);

            // The overlay is hidden by default and shown again below only for the first photo.
            bgBoxview.IsVisible = false;
            OverlayMessage.IsVisible = false;

            if (senderImage.ClassId == "AddPhoto1")
            {
                BigPhoto.Source = AddPhoto1.Source;
                // The swipe index is the slot number minus one. This matches the RSVPImageList
                // position only when no earlier slot is empty.
                CurrentRSVPImageSwipe = 0;

                // Only the first photo carries a status overlay. The flagged status is checked
                // before the hidden one, so a flagged ad shows the flagged text and icon even if
                // it is also hidden.
                if (Settings.Edit_AdFlaggedStatus)
                {
                    bgBoxview.IsVisible = true;
                    OverlayMessage.IsVisible = true;
                    OverlayText.Source = "FlaggedOverlayText";
                    OverlayIcon.Source = "FlaggedOverlayIcon";
                }
                else if (Settings.Edit_AdHiddenStatus)
                {
                    bgBoxview.IsVisible = true;
                    OverlayMessage.IsVisible = true;
                    OverlayText.Source = "HiddenOverlayText";
                    OverlayIcon.Source = "HiddenOverlayIcon";
                }
            }
            else if (senderImage.ClassId == "AddPhoto2")
            {
                BigPhoto.Source = AddPhoto2.Source;
                CurrentRSVPImageSwipe = 1;
            }
            else if (senderImage.ClassId == "AddPhoto3")
            {
                BigPhoto.Source = AddPhoto3.Source;
                CurrentRSVPImageSwipe = 2;
            }
            else if (senderImage.ClassId == "AddPhoto4")
            {
                BigPhoto.Source = AddPhoto4.Source;
                CurrentRSVPImageSwipe = 3;
            }
            else if (senderImage.ClassId == "AddPhoto5")
            {
                BigPhoto.Source = AddPhoto5.Source;
                CurrentRSVPImageSwipe = 4;
            }

            // The big view is shown only after its source and overlay are set.
            BigPicFrameLayout.IsVisible = true;
        }

        private void BigPhotoTapped(object sender, EventArgs e)
        {
            CurOverlay = "";
            BigPicFrameLayout.IsVisible = false;

            // Clearing the source releases the big image; the next thumbnail tap sets it again.
            BigPhoto.Source = null;
        }

        private void StatsFrame_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "Stat";

            StatsFrameLayout.IsVisible = false;

            // The overlay starts one grid height down, out of view, then slides up over 300 ms. It
            // stops just below the photos and headline frames plus 9 units. The slide is not
            // awaited.
            StatsOverlayFrameLayout.TranslationY = (mainGrid.Height);
            StatsOverlayFrameLayout.IsVisible = true;
            StatsOverlayFrameLayout.TranslateTo(0, 0 + PhotosFrame.Height + AdHeadlinesFrame.Height + 9, 300);
        }

        private void TravelHostImage_Tapped(object sender, EventArgs e)
        {
            // The stored latitude and longitude are parsed as doubles in the current culture, so
            // text in another number format throws here.
            Position position = new Position(double.Parse(Settings.Edit_AdLat), double.Parse(Settings.Edit_AdLon)); // Latitude, Longitude

            CustomPinUnMove pin = new CustomPinUnMove
            {
                Type = PinType.Place,
                Position = position,
                Label = "Ad",
                Address = "394 Pacific Ave, San Francisco CA",
                Id = "Xamarin",
                Url = "http://xamarin.com/about/"
            };

            // Draws a circle of Edit_AdSearchRadius metres around the ad position.
            customMap.Circle = new CustomCircleStatic
            {
                Position = position,
                Radius = Settings.Edit_AdSearchRadius
            };

            customMap.CustomPins = new List<CustomPinUnMove> { pin };
            customMap.Pins.Add(pin);
            // The region is centred on the ad with the search radius as its span radius, so the
            // circle fills the visible map.
            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMeters(Settings.Edit_AdSearchRadius)));



            CurOverlay = "Map";

            // Hides the description and stats frames, then fades the map in from opacity 0 over
            // 100 ms.
            AdDescriptionFrameLayout.IsVisible = false;
            StatsFrameLayout.IsVisible = false;
            StatsOverlayFrameLayout.IsVisible = false;
            MapOverlayFrameLayout.Opacity = 0;
            MapOverlayFrameLayout.IsVisible = true;
            MapOverlayFrameLayout.FadeTo(1, 100);
        }

        private async void StatsOverlayFrame_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "";

            AdDescriptionFrameLayout.IsVisible = true;
            StatsFrameLayout.IsVisible = true;

            // The slide back down is awaited so the overlay is hidden only after it has left the
            // screen.
            await StatsOverlayFrameLayout.TranslateTo(0, mainGrid.Height, 300);
            StatsOverlayFrameLayout.IsVisible = false;
            MapOverlayFrameLayout.IsVisible = false;
        }

        private async void MapOverlayFrame_Tapped(object sender, EventArgs e)
        {
            CurOverlay = "";

            AdDescriptionFrameLayout.IsVisible = true;
            StatsFrameLayout.IsVisible = true;
            StatsOverlayFrameLayout.IsVisible = false;

            // Fades out over 75 ms only if the map is showing, so a tap when it is already closed
            // does nothing more.
            if (MapOverlayFrameLayout.IsVisible)
            {
                await MapOverlayFrameLayout.FadeTo(0, 75);
                MapOverlayFrameLayout.IsVisible = false;
            }
        }

        private string GetMeetTime()
        {
            // With OpenTime set the result is "Meet Time: Open" without touching any date.
            // Otherwise the date and start time are formatted as 12-hour time.
            if (!Settings.OpenTime)
            {
                if (Settings.Edit_UserAdDate.Length > 10)
                {
                    // After cutting the date at 10 characters, every " 1", " 0" and " 2" in it is
                    // also deleted, and the result is saved back to Settings.
                    Settings.Edit_UserAdDate = Settings.Edit_UserAdDate.Substring(0, 10).Replace(" 1", "").Replace(" 0", "").Replace(" 2", "");
                }


                Bug("Edit_UserStartAd: " + Settings.Edit_UserAdDate + "," + Settings.Edit_UserAdStartTime);

                string longDate = Settings.Edit_UserAdDate + " " + Settings.Edit_UserAdStartTime;
                DateTime dateEdit_UserAdDate;

                try
                {
                    // The date alone is parsed as a check. If it fails, an empty string is
                    // returned and the meet-time label stays blank.
                    dateEdit_UserAdDate = DateTime.Parse(Settings.Edit_UserAdDate);
                }
                catch (Exception e)
                {
                    Bug("Failed To Get Edit_UserAdDate On Edit_Ad_Creation_Preview");

                    return "";
                }
                DateTime d = DateTime.Parse(longDate);
                // Overwrites the value ShowAdTime stored, using the current culture's format.
                Settings.UserAdDateTime = d.ToString();
                int hours = d.TimeOfDay.Hours;
                // A zero minute becomes the marker "0", which the branches below turn into ":00".
                // Other minutes are padded to two digits.
                string min = d.Minute == 0 ? "0" : d.Minute.ToString("00");
                string finalHours = "";

                // The hour maps to 12-hour time: 0 gives "12:00am", 12:30 gives "12:30pm", and
                // 18:05 gives "6:05pm".
                if (hours < 13)
                {
                    if (hours == 12)
                    {
                        finalHours = hours.ToString();

                        if (min == "0")
                        {
                            min = ":00pm";
                        }
                        else if (min == "0")
                        {
                            min = ":00pm";
                        }
                        else
                        {
                            min = ":" + min + "pm";
                        }
                    }
                    else if (hours == 0)
                    {
                        finalHours = "12";

                        if (min == "0")
                        {
                            min = ":00am";
                        }
                        else
                        {
                            min = ":" + min + "am";
                        }
                    }
                    else
                    {
                        finalHours = hours.ToString();

                        if (min == "0")
                        {
                            min = ":00am";
                        }
                        else
                        {
                            min = ":" + min + "am";
                        }
                    }
                }
                else
                {
                    finalHours = (hours - 12).ToString();

                    if (min == "0")
                    {
                        min = ":00pm";
                    }
                    else
                    {
                        min = ":" + min + "pm";
                    }
                }

                return "Meet Time: " + finalHours + min;
            }
            else
            {
                return "Meet Time: " + "Open";
            }
        }

        private void ShowAdTime()
        {
            try
            {
                // There are three cases. OpenTime off shows the date of date plus time. OpenTime
                // on with a date but no start time shows that date. Anything else shows "Open".
                if (!Settings.OpenTime)
                {
                    if (Settings.Edit_UserAdDate.Length > 10)
                    {
                        Settings.Edit_UserAdDate = Settings.Edit_UserAdDate.Substring(0, 10);
                    }


                    string longDate = Settings.Edit_UserAdDate + " " + Settings.Edit_UserAdStartTime;
                    // The whole method sits in one try, so a date that fails to parse leaves
                    // AdTimeLabel as it was, since Bug does nothing.
                    DateTime dateEdit_UserAdDate = DateTime.Parse(Settings.Edit_UserAdDate);

                    DateTime now = DateTime.Now.Date;

                    DateTime d = DateTime.Parse(longDate);
                    Settings.UserAdDateTime = d.ToString();

                    Bug("Final Ad Date: " + dateEdit_UserAdDate.ToString());
                    Bug("Final Ad Time: " + d.TimeOfDay.ToString());
                    Bug("Today Date: " + now.ToString() + ", Ad Date: " + dateEdit_UserAdDate.Date);

                    // Only the date parts are compared, so the time of day does not matter. A date
                    // one day after today shows "Tomorrow", and a date two days away shows the
                    // formatted date.
                    if (now == dateEdit_UserAdDate.Date)
                    {
                        Bug("Ad Is For Today");

                        AdTimeLabel.Text = "Meet Date: Today";
                    }
                    else if (now.Date.AddDays(-1) == dateEdit_UserAdDate.Date)
                    {
                        Bug("Ad Is For Yesterday");

                        AdTimeLabel.Text = "Meet Date: Yesterday";
                    }
                    else if (now.Date.AddDays(1) == dateEdit_UserAdDate.Date)
                    {
                        Bug("Ad Is For Tomorrow");

                        AdTimeLabel.Text = "Meet Date: Tomorrow";
                    }
                    else
                    {
                        // The whole "dd-MMM-yyyy" text is shown, as a culture's month abbreviation
                        // may be longer than three letters.
                        AdTimeLabel.Text = "Meet Date: " + d.Date.ToString("dd-MMM-yyyy");
                    }

                    Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
                }
                else if (!string.IsNullOrEmpty(Settings.Edit_UserAdDate) && string.IsNullOrEmpty(Settings.Edit_UserAdStartTime))
                {
                    if (Settings.Edit_UserAdDate.Length > 10)
                    {
                        Settings.Edit_UserAdDate = Settings.Edit_UserAdDate.Substring(0, 10);
                    }

                    string longDate = Settings.Edit_UserAdDate;

                    // With no start time the date text is parsed twice; both results hold the same
                    // value at midnight.
                    DateTime dateEdit_UserAdDate = DateTime.Parse(Settings.Edit_UserAdDate);

                    DateTime now = DateTime.Now.Date;

                    DateTime d = DateTime.Parse(longDate);
                    Settings.UserAdDateTime = d.ToString();

                    Bug("Final Ad Date: " + dateEdit_UserAdDate.ToString());
                    Bug("Final Ad Time: " + d.TimeOfDay.ToString());
                    Bug("Today Date: " + now.ToString() + ", Ad Date: " + dateEdit_UserAdDate.Date);

                    if (now == dateEdit_UserAdDate.Date)
                    {
                        Bug("Ad Is For Today");

                        AdTimeLabel.Text = "Meet Date: Today";
                    }
                    else if (now.Date.AddDays(-1) == dateEdit_UserAdDate.Date)
                    {
                        Bug("Ad Is For Yesterday");

                        AdTimeLabel.Text = "Meet Date: Yesterday";
                    }
                    else if (now.Date.AddDays(1) == dateEdit_UserAdDate.Date)
                    {
                        Bug("Ad Is For Tomorrow");

                        AdTimeLabel.Text = "Meet Date: Tomorrow";
                    }
                    else
                    {
                        AdTimeLabel.Text = "Meet Date: " + d.Date.ToString("dd-MMM-yyyy");
                    }

                    Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
                }
                else
                {
                    AdTimeLabel.Text = "Meet Date: " + "Open";
                }
            }
            catch (Exception e)
            {
                Bug(e.Message);
            }
        }

        private void SetProgressBar(double PageNumber)
        {
            double oneProgressStep = 1;

            double pgCount = Settings.AppAdCreationPageCount;

            // The step is 1 divided by the page count, so 4 pages give 0.25. It stays 1 when
            // PageNumber or the count is 0, which keeps the division from running on zero.
            if (PageNumber != 0 && Settings.AppAdCreationPageCount != 0)
            {
                oneProgressStep = (double)1 / pgCount;
            }
        }

        private async void Back_Button_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                isClicked = true;

                // Sets two App-wide flags before popping, marking this edit as discarded and
                // asking for a modal pop.
                App.EditWasDiscarded = true;
                App.ModalPopRequested = true;

                await Application.Current.MainPage.Navigation.PopAsync();

                // Waits 500 ms after the pop before clearing the flag, so repeated taps during the
                // transition only show the toast.
                await Task.Delay(500);

                isClicked = false;
            }
            else
            {
                DependencyService.Get<DependencyServices.IToast>().Show(isClickedMessage);
            }
        }

        private async void Discard_Button_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                // The flag is set only after the user confirms, so a cancelled dialog leaves the
                // page fully usable.
                bool answer = await DisplayAlert("Discard this Ad?", "If you Discard this Edit Ad all information entered will be lost.", "Discard", "Cancel");

                Bug("Answer: " + answer.ToString());

                if (answer == true)
                {
                    isClicked = true;
                    isClickedMessage = "Discarding Ad. Please wait...";

                    // Type names of every edit-flow page, this preview included. Each page in the
                    // stack whose ToString text equals one of them is removed.
                    string[] pagestoRemove = ("CalraRen.Edit_AdCreation,CalraRen.Edit_AdCreation_Ad_Preview,CalraRen.Edit_AdCreation_Choose_Category,CalraRen.Edit_AdCreation_Choose_Location,CalraRen.Edit_AdCreation_Choose_Meet_Date,CalraRen.Edit_AdCreation_Choose_Meet_Time,CalraRen.Edit_AdCreation_Free_Text,CalraRen.Edit_AdCreation_Host_Travel").Split(',');

                    // ToList takes a snapshot, so removing pages does not disturb the loop over
                    // the navigation stack.
                    foreach (var childPage in Application.Current.MainPage.Navigation.NavigationStack.ToList())
                    {
                        foreach (var thispage in pagestoRemove)
                        {
                            if (childPage.ToString() == thispage)
                            {
                                Bug("Found Duplicate Page: " + childPage.ToString());
                                Application.Current.MainPage.Navigation.RemovePage(childPage);
                            }
                        }
                    }

                    // Holds the flag for 500 ms after the removals, so taps during the change only
                    // show the toast.
                    await Task.Delay(500);

                    isClicked = false;
                }
                else
                {
                    // Cancel leaves the page as it was, and the flag was never set on this path.
                    isClicked = false;
                    return;
                }
            }
            else
            {
                DependencyService.Get<DependencyServices.IToast>().Show(isClickedMessage);
            }
        }
    }
}
