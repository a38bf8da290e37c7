/*
 * Shows one ad's details and lets the viewer act on it. Photo thumbnails open a full-size viewer
 * that swipes through RSVPImageList and covers every image after the first with a lock overlay
 * when IsAdImagesLockedBig is set. Tapping RSVP or the overlay's call to action opens the RSVP
 * page, and the owner's shortcuts hide, unhide, edit or delete the ad or open the calendar day.
 * Each server action sends the user GUID through HelperMethods.Instance, retries after thrown
 * exceptions and treats a Status of "ACK" as success. Settings.UserRequestedAdID names the ad that
 * every action targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using FFImageLoading.Transformations;
using CalraRen.DependencyServices;

namespace CalraRen
{
    public partial class AdBrowsing_AdDetails : ContentPage
    {
        /// <summary>
        /// Static handler that other code can raise to reload the details. Each constructor
        /// overwrites it, so raising it only reloads the most recently created page.
        /// </summary>
        public static EventHandler RefreshDetails;

        /// <summary>
        /// These three origin flags decide which other pages are told about a hide, unhide or
        /// delete. fromConversation also changes where a delete navigates to.
        /// </summary>
        bool fromConversation;
        bool fromInbox;
        bool fromAdBrowsing;
        /// <summary>
        /// Holds "Image" while the full-size viewer is open and "" after BigPhotoTapped closes it.
        /// </summary>
        string CurOverlay = "";
        /// <summary>
        /// Index into RSVPImageList of the image shown in the viewer. Thumbnails AddPhoto1 to
        /// AddPhoto5 set it to 0 to 4, and swipes move it, wrapping at MaxImages.
        /// </summary>
        int CurrentRSVPImageSwipe = 0;
        /// <summary>
        /// Highest index the swipes wrap to. Swipes index RSVPImageList with it, so it must not
        /// exceed Count - 1.
        /// </summary>
        int MaxImages = 0;
        /// <summary>
        /// While the tutorial is showing, RSVP taps are accepted only when this is 3.
        /// </summary>
        int currentPage = 1;
        /// <summary>
        /// When true, every viewer image except index 0 gets the lock overlay and the
        /// call-to-action button.
        /// </summary>
        bool IsAdImagesLockedBig = false;
        /// <summary>
        /// Chooses the red lock overlay for the host and the white one for everyone else.
        /// </summary>
        bool IsAdHost = false;
        bool IsAdOwner = false;
        bool HasRSVP = false;
        bool isClicked = false;
        bool isShowingTut = false;
        bool isAnimating = false;
        /// <summary>
        /// True while the ad is hidden. ShortcutHideAd reads it to choose between hiding and
        /// unhiding, and the ACK responses flip it.
        /// </summary>
        bool MaskImageIsOn = false;
        bool adAlreadyReported = false;
        /// <summary>
        /// Image sources for the viewer. Entries starting with "http" load from the network; any
        /// other entry is used as a file image name.
        /// </summary>
        List<string> RSVPImageList = new List<string>();
        /// <summary>
        /// Calendar date that GetUserMessagesAsync matches the owner's ads against. That method
        /// reads .Value, so it must hold a value by then.
        /// </summary>
        DateTime? localAdTime;
        int adHeight;
        double adWeight;
        string headline;
        List<Label> statLabels = new List<Label>();

        public AdBrowsing_AdDetails(bool fromCalendar, bool fromConversation, bool fromInbox, bool fromAdBrowsing, bool fromPush)
        {
            // Hides the navigation bar before InitializeComponent builds the XAML-defined
            // controls.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The map tap stays disabled until SaveCircularImage has written the circular picture
            // that the map popup shows.
            HostOrTravelImage.IsEnabled = false;
            this.fromConversation = fromConversation;
            this.fromInbox = fromInbox;
            this.fromAdBrowsing = fromAdBrowsing;
            // GetAdDetailsAsync is not awaited, so the constructor returns before loading
            // finishes.
            RefreshDetails = (sender, e) => GetAdDetailsAsync();
            GetAdDetailsAsync();
        }

        /// <summary>
        /// Passes the request through unchanged so every server call in the page shares one helper.
        /// </summary>
        private Task<string> ServerGetAsync(string originalUrl, JObject oJson)
        {
            return HelperMethods.Instance.ServerGetAsync(originalUrl, oJson);
        }

        private Task<string> ServerGetRequestAsync(string originalUrl)
        {
            return HelperMethods.Instance.ServerGetRequestAsync(originalUrl);
        }

        /// <summary>
        /// Makes the same helper call as ServerGetRequestAsync.
        /// </summary>
        private Task<string> LoginServerGetAsync(string originalUrl)
        {
            return HelperMethods.Instance.ServerGetRequestAsync(originalUrl);
        }

        /// <summary>
        /// Fixed 5-second pause between attempts. Three retries add about 15 seconds before the
        /// final failure toast.
        /// </summary>
        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }

        /// <summary>
        /// Only starts or stops the spinner animation; it does not block input.
        /// </summary>
        private void ShowLoading(bool show)
        {
            loadingSpinner.IsRunning = show;
        }

        private void MakeToast(string msg)
        {
            // Shows a short message through the platform's registered IToast implementation.
            DependencyService.Get<IToast>().Show(msg);
        }

        private string ConvertToFT(int centimetres) => HelperMethods.Instance.ConvertToFT(centimetres);

        private string ConvertToLB(double kg) => HelperMethods.Instance.ConvertToLB(kg);

        private async void ReportAd()
        {
            // Stores the report popup's result and then pops the topmost popup off the popup
            // stack.
            adAlreadyReported = await new PopupPages.ReportAdPage().Show(Settings.UserRequestedAdID);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        async void AddPhotoImage_Tapped(object sender, EventArgs e)
        {

            // Resets any zoom left from the previous viewing before a new image loads.
            ImageZoom.ResetScaleDetailsPage?.Invoke(this, new EventArgs());

            CurOverlay = "Image";

            // The sender must be a Grid whose ClassId names the tapped thumbnail, or this cast
            // throws.
            Grid grid = (Grid)sender;
            Bug(grid.ClassId);

            //Load New Image in Hidden State
            BigPhoto.IsVisible = false;

            bool showViewer = false;
            //Show Preview Image
            if (grid.ClassId == "AddPhoto1")
            {
                BigPhotoObscure.IsVisible = false;
                BigPhoto.Source = AddPhoto1.Source;
                BigPhotoCallToAction.IsVisible = false;
                showViewer = true;
                CurrentRSVPImageSwipe = 0;
            }
            else if (grid.ClassId == "AddPhoto2")
            {
                // A slot still holding the placeholder image compares equal to "File:
                // addphoto.png" and opens nothing. Example: with locked images and a non-host
                // viewer, tapping AddPhoto3 shows the white overlay and sets the index to 2.
                if (!AddPhoto2.Source.ToString().Trim().Equals("File: addphoto.png"))
                {
                    if (IsAdImagesLockedBig)
                    {
                        if (IsAdHost)
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_Red" + Constants.obscurLevel;
                            BigPhotoCallToAction.IsVisible = true;
                            BigPhotoObscure.IsVisible = true;
                        }
                        else
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_White" + Constants.obscurLevel;
                            BigPhotoCallToAction.IsVisible = true;
                            BigPhotoObscure.IsVisible = true;
                        }
                    }
                    else
                    {
                        BigPhotoCallToAction.IsVisible = false;
                        BigPhotoObscure.IsVisible = false;
                    }
                    CurrentRSVPImageSwipe = 1;
                    showViewer = true;
                    BigPhoto.Source = AddPhoto2.Source;
                }
            }
            else if (grid.ClassId == "AddPhoto3")
            {
                if (!AddPhoto3.Source.ToString().Trim().Equals("File: addphoto.png"))
                {
                    if (IsAdImagesLockedBig)
                    {
                        if (IsAdHost)
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_Red" + Constants.obscurLevel;
                            BigPhotoCallToAction.IsVisible = true;
                            BigPhotoObscure.IsVisible = true;
                        }
                        else
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_White" + Constants.obscurLevel;
                            BigPhotoCallToAction.IsVisible = true;
                            BigPhotoObscure.IsVisible = true;
                        }
                    }
                    else
                    {
                        BigPhotoCallToAction.IsVisible = false;
                        BigPhotoObscure.IsVisible = false;
                    }
                    CurrentRSVPImageSwipe = 2;
                    showViewer = true;
                    BigPhoto.Source = AddPhoto3.Source;
                }
            }
            else if (grid.ClassId == "AddPhoto4")
            {
                if (!AddPhoto4.Source.ToString().Trim().Equals("File: addphoto.png"))
                {
                    if (IsAdImagesLockedBig)
                    {
                        if (IsAdHost)
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_Red" + Constants.obscurLevel;
                            BigPhotoCallToAction.IsVisible = true;
                            BigPhotoObscure.IsVisible = true;
                        }
                        else
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_White" + Constants.obscurLevel;
                            BigPhotoCallToAction.IsVisible = true;
                            BigPhotoObscure.IsVisible = true;
                        }
                    }
                    else
                    {
                        BigPhotoCallToAction.IsVisible = false;
                        BigPhotoObscure.IsVisible = false;
                    }
                    CurrentRSVPImageSwipe = 3;
                    showViewer = true;
                    BigPhoto.Source = AddPhoto4.Source;
                }
            }
            else if (grid.ClassId == "AddPhoto5")
            {
                if (!AddPhoto5.Source.ToString().Trim().Equals("File: addphoto.png"))
                {
                    if (IsAdImagesLockedBig)
                    {
                        if (IsAdHost)
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_Red" + Constants.obscurLevel;
                            BigPhotoCallToAction.IsVisible = true;
                            BigPhotoObscure.IsVisible = true;
                        }
                        else
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_White" + Constants.obscurLevel;
                            BigPhotoCallToAction.IsVisible = true;
                            BigPhotoObscure.IsVisible = true;
                        }
                    }
                    else
                    {
                        BigPhotoCallToAction.IsVisible = false;
                        BigPhotoObscure.IsVisible = false;
                    }
                    CurrentRSVPImageSwipe = 4;
                    showViewer = true;
                    BigPhoto.Source = AddPhoto5.Source;
                }
            }

            // showViewer stays false when the tapped slot is empty or the ClassId matches no
            // thumbnail, so the frame is not opened.
            if (showViewer)
            {
                BigPicFrameLayout.IsVisible = true;
                await Task.Delay(200);
                BigPhoto.IsVisible = true;
            }
        }

        void BigPhotoTapped(object sender, EventArgs e)
        {
            CurOverlay = "";
            // Clearing the source releases the shown image once the viewer closes.
            BigPicFrameLayout.IsVisible = false;
            BigPhoto.Source = null;
        }

        private void AdRSVPImage_Clicked(object sender, EventArgs e)
        {
            // Taps are ignored while the tutorial is showing unless the tutorial is on page 3.
            if (currentPage != 3 && isShowingTut)
            {
                return;
            }
            // Checks run in order: owner first, then an existing RSVP, and only then does
            // navigation happen.
            if (!isClicked)
            {
                if (IsAdOwner)
                {
                    MakeToast("Sorry you can't RSVP to your own Ad.");
                }
                else
                {
                    if (HasRSVP)
                    {
                        MakeToast("You've already RSVPed to this Ad.");
                    }
                    else
                    {
                        // Records which ad the RSVP page is for and resets thumbnails 2 to 5 to
                        // the placeholder before pushing that page. The push is not awaited.
                        Settings.AdSearchAdToRSVP = Settings.UserRequestedAdID;
                        AddPhoto2.Source = "addphoto.png";
                        AddPhoto3.Source = "addphoto.png";
                        AddPhoto4.Source = "addphoto.png";
                        AddPhoto5.Source = "addphoto.png";
                        Application.Current.MainPage.Navigation.PushAsync(new AdRSVP(false));
                    }
                }
            }
        }

        private string GetAdTime(DateTime? adTime)
        {
            // With OpenTime off, adTime must have a value, or reading .Value throws
            // InvalidOperationException.
            if (!Settings.OpenTime)
            {
                string inputTime = adTime.ToString();

                // The date and the full time both round-trip through ToString and DateTime.Parse
                // under the current culture. today comes from the local clock, and adTime is
                // compared as passed in.
                DateTime adDate = DateTime.Parse(adTime.Value.Date.ToString());
                DateTime today = DateTime.Now.Date;
                DateTime adDateTime = DateTime.Parse(inputTime);

                Bug("Final Ad Date: " + adDate.ToString());
                Bug("Final Ad Time: " + adDateTime.TimeOfDay.ToString());
                Bug("Today Date: " + today.ToString() + ", Ad Date: " + adDate.Date.ToString());

                //Determine if Today, Tomorrow or Future AD
                if (today == adDate.Date)
                {
                    Bug("Ad Is For Today");
                    Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
                    return "Meet Date: Today";
                }
                else if ((today.Date.AddDays(-1)) == adDate.Date)
                {
                    Bug("Ad Is For Yesterday");
                    return "Meet Date: Yesterday";
                }
                else if ((today.Date.AddDays(1)) == adDate.Date)
                {
                    Bug("Ad Is For Tomorrow");
                    return "Meet Date: Tomorrow";
                }
                else
                {
                    Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
                    // The month name is the culture's abbreviation, so the text is 11 characters
                    // only when that name is three letters long.
                    return "Meet Date: " + adDateTime.Date.ToString("dd-MMM-yyyy");
                }
            }
            else
            {
                // A null DateTime? formats as an empty string, so with OpenTime on, a missing time
                // returns "Meet Date: Open" instead of throwing.
                if (!string.IsNullOrEmpty(adTime.ToString()))
                {
                    string inputTime = adTime.ToString();

                    DateTime adDate = DateTime.Parse(adTime.Value.Date.ToString());
                    DateTime today = DateTime.Now.Date;
                    DateTime adDateTime = DateTime.Parse(inputTime);

                    Bug("Final Ad Date: " + adDate.ToString());
                    Bug("Final Ad Time: " + adDateTime.TimeOfDay.ToString());
                    Bug("Today Date: " + today.ToString() + ", Ad Date: " + adDate.Date.ToString());

                    //Determine if Today, Tomorrow or Future AD
                    if (today == adDate.Date)
                    {
                        Bug("Ad Is For Today");
                        Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
                        return "Meet Date: Today";
                    }
                    else if ((today.Date.AddDays(-1)) == adDate.Date)
                    {
                        Bug("Ad Is For Yesterday");
                        return "Meet Date: Yesterday";
                    }
                    else if ((today.Date.AddDays(1)) == adDate.Date)
                    {
                        Bug("Ad Is For Tomorrow");
                        return "Meet Date: Tomorrow";
                    }
                    else
                    {
                        Bug("Ads Final Date and Time: " + Settings.UserAdDateTime);
                        return "Meet Date: " + adDateTime.Date.ToString("dd-MMM-yyyy");
                    }
                }
                else
                {
                    return "Meet Date: Open";
                }
            }
        }

        private void CurrentRSVPImageSwipeLeft(object sender, SwipedEventArgs e)
        {
            // On iOS, swipes are ignored while the photo is zoomed, so panning a zoomed image does
            // not change pictures.
            if(Device.RuntimePlatform == Device.iOS && ZoomContent.ContentScale != 1)
            {
                return;
            }

            LeftSwipe();
        }

        private async void LeftSwipe()
        {
            // With a single image there is nothing to swipe to. An empty list still goes on and
            // ends in the catch when indexing fails.
            if (RSVPImageList.Count == 1)
            {
                return;
            }
            else
            {
                await Task.Delay(100);
            }

            try
            {
                Bug("Current RSVP Swipe Left: " + CurrentRSVPImageSwipe.ToString());

                // Left swipes move forward and wrap past MaxImages to 0. Example: MaxImages 4 and
                // index 4 gives 5, which wraps to 0.
                CurrentRSVPImageSwipe++;
                if (CurrentRSVPImageSwipe > MaxImages)
                {
                    CurrentRSVPImageSwipe = 0;
                }

                if (RSVPImageList[CurrentRSVPImageSwipe].StartsWith("http"))
                {
                    // Drops any cached copy of this image from every FFImageLoading cache. The
                    // UriImageSource below also disables its own caching, so the image is fetched
                    // fresh.
                    await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(RSVPImageList[CurrentRSVPImageSwipe], FFImageLoading.Cache.CacheType.All, true);
                    BigPhoto.Source = new UriImageSource
                    {
                        Uri = new Uri(RSVPImageList[CurrentRSVPImageSwipe]),
                        CachingEnabled = false,
                        CacheValidity = TimeSpan.Zero
                    };
                }
                else
                {
                    await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(RSVPImageList[CurrentRSVPImageSwipe], FFImageLoading.Cache.CacheType.All, true);
                    // A non-http entry converts implicitly to a file image source.
                    BigPhoto.Source = RSVPImageList[CurrentRSVPImageSwipe];
                }

                if (IsAdImagesLockedBig)
                {
                    // Index 0 is the first photo, which is never locked, so only later indexes get
                    // the overlay.
                    if (CurrentRSVPImageSwipe == 0)
                    {
                        BigPhotoCallToAction.IsVisible = false;
                        BigPhotoObscure.IsVisible = false;
                    }
                    else
                    {
                        if (IsAdHost)
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_Red" + Constants.obscurLevel;
                        }
                        else
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_White" + Constants.obscurLevel;
                        }
                        BigPhotoCallToAction.IsVisible = true;
                        BigPhotoObscure.IsVisible = true;
                    }
                }
                else
                {
                    BigPhotoCallToAction.IsVisible = false;
                    BigPhotoObscure.IsVisible = false;
                }

                // The photo is revealed 200 ms after its source is set, as in the thumbnail tap.
                await Task.Delay(200);
                BigPhoto.IsVisible = true;
            }
            catch (Exception)
            {
                Bug("Error Swiping Image");
            }
        }

        private async void CurrentRSVPImageSwipeRight(object sender, SwipedEventArgs e)
        {
            // Same iOS zoom guard as the left swipe.
            if (Device.RuntimePlatform == Device.iOS && ZoomContent.ContentScale != 1)
            {
                return;
            }

            RightSwipe();
        }

        private async void RightSwipe()
        {
            if (RSVPImageList.Count == 1)
            {
                return;
            }
            else
            {
                await Task.Delay(100);
            }

            try
            {     
                Bug("Current RSVP Swipe Right: " + CurrentRSVPImageSwipe.ToString());

                // Right swipes move backward and wrap below 0 to MaxImages. Example: index 0 gives
                // -1, which wraps to MaxImages.
                CurrentRSVPImageSwipe--;
                if (CurrentRSVPImageSwipe < 0)
                {
                    CurrentRSVPImageSwipe = MaxImages;
                }

                if (RSVPImageList[CurrentRSVPImageSwipe].StartsWith("http"))
                {
                    await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(RSVPImageList[CurrentRSVPImageSwipe], FFImageLoading.Cache.CacheType.All, true);
                    BigPhoto.Source = new UriImageSource
                    {
                        Uri = new Uri(RSVPImageList[CurrentRSVPImageSwipe]),
                        CachingEnabled = false,
                        CacheValidity = TimeSpan.Zero
                    };
                }
                else
                {
                    await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(RSVPImageList[CurrentRSVPImageSwipe], FFImageLoading.Cache.CacheType.All, true);
                    BigPhoto.Source = RSVPImageList[CurrentRSVPImageSwipe];
                }

                if (IsAdImagesLockedBig)
                {
                    if (CurrentRSVPImageSwipe == 0)
                    {
                        BigPhotoCallToAction.IsVisible = false;
                        BigPhotoObscure.IsVisible = false;
                    }
                    else
                    {
                        if (IsAdHost)
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_Red" + Constants.obscurLevel;
                        }
                        else
                        {
                            this.BigPhotoObscure.Source = "imagesLocked_White" + Constants.obscurLevel;
                        }
                        BigPhotoCallToAction.IsVisible = true;
                        BigPhotoObscure.IsVisible = true;
                    }
                }
                else
                {
                    BigPhotoCallToAction.IsVisible = false;
                    BigPhotoObscure.IsVisible = false;
                }

                await Task.Delay(200);
                BigPhoto.IsVisible = true; 
            }
            catch (Exception)
            {
                Bug("Error Swiping Image");
            }
        }

        private void SettingsButton_Tapped(object sender, EventArgs e)
        {
            // PushAsync is not awaited, so the spinner is switched off as soon as the push starts.
            ShowLoading(true);
            Application.Current.MainPage.Navigation.PushAsync(new UserSettings());
            ShowLoading(false);
        }

        private async void HostOrTravelImage_Tapped(object sender, EventArgs e)
        {
            // Opens the map popup at the searched coordinates, with the circular picture saved by
            // SaveCircularImage.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopupPages.AdMapPage(Settings.AdSearchLat, Settings.AdSearchLon, Settings.AdSearchTempFirstPic), true);
        }

        private void BackArrow_Tapped(object sender, EventArgs e)
        {
            // Clears the current ad id before leaving, so later pages do not act on this ad.
            Settings.UserRequestedAdID = "";
            Application.Current.MainPage.Navigation.PopAsync();
        }

        private void Next_Button_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Its body is empty, so every diagnostic message passed to it is discarded.
        /// </summary>
        void Bug(string msg)
        {
        }

        void ShowAdShortcuts(bool Show)
        {
            // Shows or hides the owner's shortcut bar for hide, edit, delete and calendar.
            AdShortcutsLayout.IsVisible = Show;
        }

        void ShortcutOpenCalendarAdDay(object sender, EventArgs e)
        {
            // Not awaited. GetUserMessagesAsync navigates to the calendar day itself once the ads
            // arrive.
            GetUserMessagesAsync();
        }

        async void ShortcutHideAd(object sender, EventArgs e)
        {
            Bug("Show Ad Clicked: " + Settings.UserRequestedAdID);
            //Hide
            if (!MaskImageIsOn)
            {
                bool answer = await DisplayAlert("Change Visibility of this Ad?", "*This will Hide your Ad. No one new will be able to see it until you Unhide it again.", "Yes", "No");
                Bug("Answer: " + answer.ToString());
                if(answer == false)
                {
                    return;
                }

                DeactivateAdAsync(Settings.UserRequestedAdID);
            }
            //Show
            else
            {
                bool answer = await DisplayAlert("Change Visibility of this Ad?", "*This will Unhide your Ad. Other people will be able to see it again on the Looking Screen.", "Yes", "No");
                Bug("Answer: " + answer.ToString());
                if (answer == false)
                {
                    return;
                }

                ActivateAdAsync(Settings.UserRequestedAdID);
            }
            
        }

        void ShortcutEditAd(object sender, EventArgs e)
        {
            // The edit page receives the ad id taken from Settings, not from this page's fields.
            Application.Current.MainPage.Navigation.PushAsync(new Calendar_Ad_Edit_Confirm(Settings.UserRequestedAdID, false, false));
        }

        void ShortcutDeleteAd(object sender, EventArgs e)
        {
            DeleteLabel_Clicked();
        }

        private async void DeleteLabel_Clicked()
        {
            // Deletion starts only after the user confirms in the dialog.
            bool answer = await DisplayAlert("Delete this Ad?", "Deleting this Ad will also Delete all accompanying Conversations and can not be Undone.", "Yes", "No");
            Bug("Answer: " + answer.ToString());
            if (answer == false)
            {
                return;
            }

            Bug("Ad Details Page Delete Ad Clicked: " + Settings.UserRequestedAdID);
            DeleteAdAsync(Settings.UserRequestedAdID);
        }

        /// <summary>
        /// On failure it waits and starts the same request again, up to three times, and this call
        /// returns when the retry has finished.
        /// </summary>
        public async Task GetUserMessagesAsync(int retry = 0)
        {
            var response = "";
            var url = APIs.SEARCH_MESSAGE;
            var json = new JObject();
            //Get My messages
            json.Add("encUserGUID", Settings.UserGuid);

            Bug(" Query Json: " + json.ToString());

            try
            {
                // A thrown exception triggers up to three retries, so at most four attempts are
                // made. A response that arrives but is not "ACK" is not retried.
                response = await ServerGetAsync(url, json);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetUserMessagesAsync(retry + 1);
                    return;
                }
                DependencyService.Get<IToast>().Show("Failed to fetch your Ads. Please check your internet connection.");
                return;
            }

            Bug(" Response: " + response);

            try
            {
                SearchUserMsgJson searchUserMsgJson = JsonConvert.DeserializeObject<SearchUserMsgJson>(response);
                string status = searchUserMsgJson.Status;
                string procname = searchUserMsgJson.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);
                if (status == "ACK")
                {
                    Bug(" Success");
                    List<string> tempGuids = new List<string>();

                    DateTime? selectedDate = localAdTime;
                    // Keeps only ads the user owns whose MeetTime, converted to local time, falls
                    // on the same calendar day as localAdTime. An ad stored late in the evening in
                    // UTC can land on the next local day and be left out.
                    foreach (Advert advert in searchUserMsgJson.Adverts)
                    {
                        if (advert.Owner)
                        {
                            DateTime adDate = advert.MeetTime.ToLocalTime();
                            if (selectedDate.Value.Day == adDate.Day)
                            {
                                if (selectedDate.Value.Month == adDate.Month)
                                {
                                    if (selectedDate.Value.Year == adDate.Year)
                                    {
                                        tempGuids.Add(advert.EncAdvertGuid);
                                    }
                                }
                            }
                        }
                    }

                    // The push is not awaited and happens even when no ads matched, so
                    // Calendar_DayAds may receive an empty list.
                    Application.Current.MainPage.Navigation.PushAsync(new Calendar_DayAds(tempGuids, selectedDate));
                    ShowLoading(false);
                }
                else
                {
                    Bug(" Did Not Return ACK");
                    ShowLoading(false);
                }
            }
            catch (Exception)
            {
                Bug(" Did Not Return ACK");
                ShowLoading(false);
            }
        }

        public async Task ActivateAdAsync(string AdToFind, int retry = 0)
        {
            // Each retry calls this method again and turns the spinner on again. Only the final
            // outcome turns it off.
            ShowLoading(true);

            var response = "";
            // The ad id goes in the URL as the aid parameter, and the user GUID goes in the JSON
            // body.
            var url = APIs.ACTIVATE_ADVERT + "&aid=" + AdToFind;
            var json = new JObject();
            //Get My messages
            json.Add("encUserGUID", Settings.UserGuid);

            try
            {
                response = await ServerGetAsync(url, json);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await ActivateAdAsync(AdToFind, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to unhide the Ad. Please check your internet connection.");
                return;
            }

            Bug("Response: " + response);

            try
            {
                AdDetailsObject activateAdObjJson = JsonConvert.DeserializeObject<AdDetailsObject>(response);
                string status = activateAdObjJson.Status;
                string procname = activateAdObjJson.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);

                if (status == "ACK")
                {
                    // On success the hidden-ad mask is removed, and the origin pages are told
                    // which ad changed.
                    MaskImageIsOn = false;
                    AddPhotoAdHidden.IsVisible = false;
                    if (fromInbox)
                    {
                        // Notifications carry Settings.UserRequestedAdIDHolder, not
                        // UserRequestedAdID.
                        UserInbox.ChangeVisibility?.Invoke(this, (Settings.UserRequestedAdIDHolder));
                    }
                    // Coming from a conversation, both the inbox and the conversation page are
                    // notified.
                    if(fromConversation)
                    {
                        UserInbox.ChangeVisibility?.Invoke(this, (Settings.UserRequestedAdIDHolder));
                        UserInboxMessage.ChangeVisibility?.Invoke(this, (Settings.UserRequestedAdIDHolder));
                    }
                    ShowLoading(false);
                }
                else
                {
                    Bug("Did Not Return ACK");
                    // A non-"ACK" status and a parse failure both show the same alert.
                    await DisplayAlert("Error", "There was an Error Unhiding this Ad.", "OK");
                    ShowLoading(false);
                }
            }
            catch (Exception)
            {
                Bug("Did Not Return ACK");
                await DisplayAlert("Error", "There was an Error Unhiding this Ad.", "OK");
                ShowLoading(false);
            }
        }

        /// <summary>
        /// Mirrors ActivateAdAsync, but sets MaskImageIsOn to true and shows the hidden-ad mask on
        /// success.
        /// </summary>
        public async Task DeactivateAdAsync(string AdToFind, int retry = 0)
        {
            ShowLoading(true);

            var response = "";
            var url = APIs.DEACTIVATE_ADVERT + "&aid=" + AdToFind;
            var json = new JObject();
            //Get My messages
            json.Add("encUserGUID", Settings.UserGuid);

            try
            {
                response = await ServerGetAsync(url, json);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await DeactivateAdAsync(AdToFind, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to hide the Ad. Please check your internet connection.");
                return;
            }

            Bug("Response: " + response);

            try
            {
                AdDetailsObject deactivateAdObjJson = JsonConvert.DeserializeObject<AdDetailsObject>(response);
                string status = deactivateAdObjJson.Status;
                string procname = deactivateAdObjJson.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);

                if (status == "ACK")
                {
                    Bug("Success");
                    MaskImageIsOn = true;
                    AddPhotoAdHidden.IsVisible = true;
                    if (fromInbox)
                    {
                        UserInbox.ChangeVisibility?.Invoke(this, Settings.UserRequestedAdIDHolder);
                    }
                    if (fromConversation)
                    {
                        UserInbox.ChangeVisibility?.Invoke(this, Settings.UserRequestedAdIDHolder);
                        UserInboxMessage.ChangeVisibility?.Invoke(this, (Settings.UserRequestedAdIDHolder));
                    }
                    ShowLoading(false);
                }
                else
                {
                    Bug("Did Not Return ACK");
                    await DisplayAlert("Error", "There was an Error Hiding this Ad.", "OK");
                    ShowLoading(false);
                }
            }
            catch (Exception)
            {
                Bug("Did Not Return ACK");
                await DisplayAlert("Error", "There was an Error Hiding this Ad.", "OK");
                ShowLoading(false);
            }
        }
        /// <summary>
        /// Sends the ad id twice, as the aid URL parameter and in the JSON body.
        /// </summary>
        public async Task DeleteAdAsync(string AdToFind, int retry = 0)
        {
            ShowLoading(true);

            var response = "";
            var url = APIs.DELETE_ADVERT + "&aid=" + AdToFind;
            var json = new JObject();
            //Get My messages
            json.Add("encUserGUID", Settings.UserGuid);
            json.Add("aid", AdToFind);

            Bug("Query: " + url);
            Bug("Query Json: " + json.ToString());

            try
            {
                response = await ServerGetAsync(url, json);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await DeleteAdAsync(AdToFind, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to delete the Ad. Please check your internet connection.");
                return;
            }

            Bug("Response: " + response);

            try
            {
                AdDetailsObject deleteAdObjJson = JsonConvert.DeserializeObject<AdDetailsObject>(response);
                string status = deleteAdObjJson.Status;
                string procname = deleteAdObjJson.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);

                if (status == "ACK")
                {
                    Bug("Success");
                    

                    // Each origin list is told to drop the deleted ad.
                    if (fromInbox)
                    {
                        UserInbox.RemoveDeletedAd?.Invoke(this, Settings.UserRequestedAdIDHolder);
                    }

                    if(fromAdBrowsing)
                    {
                        AdBrowsing.RemoveDeletedAd?.Invoke(this, Settings.UserRequestedAdIDHolder);
                    }

                    if (fromConversation)
                    {
                        // The loop runs once, for i = 1, and removes the page directly below this
                        // one. Popping this page then returns two levels, past the conversation.
                        // Example: a stack of list, conversation, details leaves just the list.
                        for (int i = 1; i < 2; i++)
                        {
                            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        }

                        // This path notifies AdBrowsing whether or not fromAdBrowsing is set.
                        AdBrowsing.RemoveDeletedAd?.Invoke(this, Settings.UserRequestedAdIDHolder);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        // The success alert is awaited before the pop, so the user dismisses it
                        // while still on this page.
                        await DisplayAlert("Success", "Your Ad Was Deleted.", "OK");

                        ShowLoading(false);
                        Application.Current.MainPage.Navigation.PopAsync();
                    }
                }
                else
                {
                    Bug("Did Not Return ACK");
                    await DisplayAlert("Error", "There was an Error Deleting this Ad.", "OK");
                    ShowLoading(false);
                    // Failures also leave this page after the alert.
                    Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception)
            {
                Bug("Did Not Return ACK");
                await DisplayAlert("Error", "There was an Error Deleting this Ad.", "OK");
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        void BigPhotoCallToActionTapped(object sender, EventArgs e)
        {
            Bug("BigPhotoCallToAction Clicked");
            // Only the existing RSVP is checked here before opening the RSVP page. This path
            // passes true to AdRSVP, where the thumbnail RSVP tap passes false.
            if (HasRSVP)
            {
                MakeToast("You've already RSVPed to this Ad.");
            }
            else
            {
                Settings.AdSearchAdToRSVP = Settings.UserRequestedAdID;
                AddPhoto2.Source = "addphoto.png";
                AddPhoto3.Source = "addphoto.png";
                AddPhoto4.Source = "addphoto.png";
                AddPhoto5.Source = "addphoto.png";
                Application.Current.MainPage.Navigation.PushAsync(new AdRSVP(true));
            }
        }

        async Task SaveCircularImage(string imageURL, bool IsHost)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            Random rnd = new Random();
            // A random number in the file name gives each call its own file in the MyDocuments
            // folder.
            string filename = "tempfirstpic" + rnd.Next() + ".png";
            string localPath = Path.Combine(path, filename);
            // The path is published to Settings before the download finishes. The map tap stays
            // disabled until the file is written.
            Settings.AdSearchTempFirstPic = localPath;

            List<FFImageLoading.Work.ITransformation> transformations;
            // Hosts get a thick dark-red ring and everyone else a thick off-white ring, each
            // wrapped in a thin red edge.
            if (IsHost)
            {
                transformations = new List<FFImageLoading.Work.ITransformation>
                {
                    new CircleTransformation(45, "#CC2326"),
                    new CircleTransformation(1, "#ff0000"),
                };
            }
            else
            {
                transformations = new List<FFImageLoading.Work.ITransformation>
                {
                    new CircleTransformation(45, "#F8F8F8"),
                    new CircleTransformation(1, "#FF0000"),
                };
            }

            //Save First Image as Circle
            var stream = await FFImageLoading.ImageService.Instance
                .LoadUrl(imageURL)
                .Transform(transformations)
                .AsPNGStreamAsync();

            //Converts stream to byteArray
            byte[] output = ReadFully(stream);

            //Save ImageSource File to Local Device
            File.WriteAllBytes(localPath, output);

            Bug("Saved Circle Image To: " + localPath);

            // Reached only when every step above succeeds. If any step throws, the map tap stays
            // disabled.
            HostOrTravelImage.IsEnabled = true;
        }
    }
}
