/*
 * Code-behind for an inbox page that lists the user's advert conversations and lays several
 * overlays over them. The constructor binds a Syncfusion list to the view-model's message
 * collection, installs item and swipe templates, and points pull-to-refresh and five static push
 * handlers at one refresh path. That path resets the page counter for the current inbox mode, then
 * reloads messages, the expired-ad calendar icon and the unread-count icon. The trash, big
 * picture, stats, map preview, dedication and sandbox overlays are tracked by the CurOverlay
 * string, and OnBackProxy, which the hardware back button also uses, closes them one level at a
 * time. Server calls go through HelperMethods.Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using CalraRen.Helper;
using CalraRen.DependencyServices;
using FFImageLoading.Forms;
using Syncfusion.ListView.XForms;
using CalraRen.Helper.LVDataTemplates;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInbox : ContentPage
    {
        private bool InboxMode = true;
        private string AddToExpandGUID = "";
        private List<Advert> SavedResponse;
        private ObservableCollection<InboxAdMessages> msgList = new ObservableCollection<InboxAdMessages>();
        private List<InboxAdMessages> msgListHolder = new List<InboxAdMessages>();
        private ObservableCollection<TrashUser> trashList = new ObservableCollection<TrashUser>();
        private string AdToExpand = "";
        /// <summary>
        /// Built once and shared. On iOS, ShowLoading adds it to mainGrid spanning 4 rows and 3
        /// columns and removes it again; other platforms use the spinner declared in XAML.
        /// </summary>
        private ActivityIndicator iosLoadingSpinner = new ActivityIndicator
        {
            Scale = 2.5,
            Color = Color.FromHex("#C90707"),
            IsEnabled = true,
            IsRunning = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        private List<string> RSVPImageList = new List<string>();
        private int CurrentRSVPImageSwipe;
        private double adWeight;
        private int adHeight;
        private List<Label> statLabels = new List<Label>();
        private string LastFGUID = "";
        private bool LastImageQueryIsAd;
        private string LastImageAdID = "";
        private bool LastImageQueryIsAdMsg;
        private string LastImageQueryIsAdMsgOwnerID = "";
        private List<TrashUser> SelectedTrashUsers = new List<TrashUser>();
        private int MaxImages;
        /// <summary>
        /// The values set in this code are "", "Image", "Stat" and "TrashOverlay". OnBackProxy
        /// branches on them, and "" means no overlay is open, so back leaves the page.
        /// </summary>
        private string CurOverlay = "";
        private bool HasRSVP;
        private bool IsAdImagesLockedBig = true;
        private bool IsAdHost;
        private int LastAdIndexBigPhotoClicked;
        private Position UserAdMapPreviewCurrentLocation;
        /// <summary>
        /// OnBackProxy clears this on every path. While it is set, CodeText_TextChanged ignores a
        /// finished code.
        /// </summary>
        private bool isClicked;
        private string isClickedMessage = "";
        private int retrySendCount;
        /// <summary>
        /// Cleared on every refresh, together with the page counter of the current mode.
        /// </summary>
        private bool didReachedEnd;
        /// <summary>
        /// One page counter per inbox mode. A refresh resets only the counter of the mode selected
        /// in Settings.UserInboxMode, so the other mode keeps its position.
        /// </summary>
        private int OwnedPageNo = 1;
        private int RepliedPageNo = 1;
        private string swipe_userID = "";
        private bool hasShownEndToast;
        private bool isAdding;
        private int threadCount;
        private bool loadingAdmobFailed;
        private ObservableCollection<Advert> OwnedAds = new ObservableCollection<Advert>();
        private ObservableCollection<Advert> RepliedAds = new ObservableCollection<Advert>();
        private ObservableCollection<Models.InboxAdMessages> otherUsers = new ObservableCollection<Models.InboxAdMessages>();

        /// <summary>
        /// These handlers are public static so other code can raise them. The constructor assigns
        /// five of them, so a handler belongs to the most recently built page. RemoveDeletedAd,
        /// ChangeVisibility and ReadMessageIcon are not assigned here.
        /// </summary>
        public static EventHandler<string> RemoveDeletedAd;
        public static EventHandler<string> ChangeVisibility;
        public static EventHandler<object> ReadMessageIcon;
        public static EventHandler<object> BringToTop;
        public static EventHandler<object> NewLocationPush;
        public static EventHandler<object> NewPicUnlockPush;
        public static EventHandler<object> NewPicReceivedPush;
        public static EventHandler<object> NewMessageReceivedPush;

        /// <summary>
        /// Returning true consumes the hardware back press. OnBackProxy then decides whether to
        /// close an overlay or pop the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnBackProxy();
            return true;
        }

        /// <summary>
        /// Back steps down one overlay level at a time, keyed on CurOverlay: "Stat" goes back to
        /// "Image", "TrashOverlay" goes back to "Image", and any other non-empty value goes back to
        /// the trash while it is open, else to "" (the inbox). Only an empty CurOverlay pops the
        /// page. isClicked is reset on every path so the next tap is accepted again.
        /// </summary>
        protected async void OnBackProxy()
        {
            if (CurOverlay == "")
            {
                Application.Current.MainPage.Navigation.PopAsync();
            }
            else if (CurOverlay == "Stat")
            {
                CurOverlay = "Image";
                // The layout slides down by the grid's height before it is hidden, so the user
                // sees it leave rather than vanish.
                await StatsOverlayFrameLayout.TranslateTo(0, mainGrid.Height, 200);
                StatsOverlayFrameLayout.IsVisible = false;
                MapOverlayFramePreviewLayout.IsVisible = false;
                BigPicViewStatsButton.IsVisible = true;
            }
            else if (CurOverlay == "TrashOverlay")
            {
                TrashOverlay.IsVisible = false;
                CurOverlay = "Image";
                StatsOverlayFrameLayout.IsVisible = false;
                BigPicViewStatsButton.IsVisible = true;
                floatingTrashButton.IsVisible = true;
                if (dedicatedImageView.IsVisible)
                {
                    dedicatedImageView.IsVisible = false;
                    // The view is parked off-screen to the right again, so the next
                    // ShowDedicationPic can slide it in from there with TranslateTo(0).
                    dedicatedImageView.TranslationX = App.ScreenWidth;
                }
                if (sandboxView.IsVisible)
                {
                    sandboxView.IsVisible = false;
                    // The sandbox view is parked off-screen to the left. Its code text is cleared
                    // so an old 8-character entry is not left in the box.
                    sandboxView.TranslationX = -App.ScreenWidth;
                    CodeText.Text = "";
                }
            }
            else
            {
                // If the trash is still open, back lands on the trash level rather than on the
                // bare inbox.
                CurOverlay = TrashOverlay.IsVisible ? "TrashOverlay" : "";
                StatsFrameLayout.IsVisible = false;
                if (BigPicFrameLayout.IsVisible)
                {
                    // Opacity is forced to 1 first so the fade runs from fully opaque. The layout
                    // is hidden only after the fade finishes.
                    BigPicFrameLayout.Opacity = 1;
                    BigPicFrameLayout.IsVisible = true;
                    await BigPicFrameLayout.FadeTo(0, 100, Easing.BounceIn);
                    BigPicFrameLayout.IsVisible = false;
                }
                StatsOverlayFrameLayout.IsVisible = false;
                BigPicViewStatsButton.IsVisible = true;
                if (MapOverlayFramePreviewLayout.IsVisible)
                {
                    await MapOverlayFramePreviewLayout.FadeTo(0, 75);
                    MapOverlayFramePreviewLayout.IsVisible = false;
                }
                // Clears the big picture after every close from this branch.
                BigPhoto.Source = null;
            }
            isClicked = false;
        }

        public UserInbox()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The view-model is set after InitializeComponent because MsgListView exists only once
            // the XAML has loaded. The list reads the view-model's messagesList directly.
            BindingContext = new UserInboxVM();
            MsgListView.ItemsSource = (BindingContext as UserInboxVM).messagesList;
            // A template selector with three templates. The ad-header and reply-header entries
            // each get their own instance from CreateInboxItemTemplate.
            MsgListView.ItemTemplate = new InboxDataTemplate
            {
                AdHeaderTemplate = CreateInboxItemTemplate(),
                ReplyHeaderTemplate = CreateInboxItemTemplate(),
                NoReplyHeaderTemplate = (DataTemplate)LoadNoRepliesDataTemplate()
            };
            MsgListView.LeftSwipeTemplate = LoadLeftSwipeTemplate();
            MsgListView.RightSwipeTemplate = LoadRightSwipeTemplate();
            // Starts the dedication view off-screen to the right, the position that
            // ShowDedicationPic animates from.
            dedicatedImageView.TranslationX = App.ScreenWidth;
            pullToRefresh.Refreshing += PullToRefresh_Refreshing;
            MessagingCenter.Subscribe<App, string>(this, "Banner", OnBannerLoadedUpdateEventFired);
            // A chained assignment gives all five static handlers one lambda. It ignores the
            // message and runs the same refresh as pull-to-refresh.
            NewMessageReceivedPush = NewPicUnlockPush = NewLocationPush = NewPicReceivedPush = BringToTop = (sender, message) => PullToRefresh_Refreshing(sender, EventArgs.Empty);
            SetTrashCount(0);
            // On iOS, the edit-ad settings and edit pages are cleared from the stack. On other
            // platforms, earlier instances of this page type are removed instead.
            if (Device.RuntimePlatform == "iOS")
            {
                ClearAdEditDetails();
            }
            else
            {
                ClearDupeNavStack();
            }

            // Seeds the ad location settings with the same coordinates and radius that the preview
            // map starts on.
            Settings.UserAdLat = "5";
            Settings.UserAdLon = "-5";
            Settings.UserAdRadius = 100;

            Position startPosition = new Position(5, -5);
            Pin startPin = new Pin
            {
                Type = PinType.Place,
                Position = startPosition,
                Label = "",
                Address = ""
            };
            customMapPreview.Circle = new CustomCircleStatic
            {
                Position = startPosition,
                Radius = 0
            };
            customMapPreview.Pins.Add(startPin);
            // The radius is 100,000,000 m (100,000 km), which is more than the Earth's
            // circumference of roughly 40,000 km, so the preview opens fully zoomed out.
            customMapPreview.MoveToRegion(MapSpan.FromCenterAndRadius(startPosition, Distance.FromMeters(100000000)));

            // On iOS the circle is replaced with one at a sample position, using
            // Settings.AdSearchRadius as its radius. The custom pin is added to both CustomPins
            // and Pins, and the map zooms to a 1-mile radius.
            if (Device.RuntimePlatform == "iOS")
            {
                Position samplePosition = new Position(37.79752, -122.40183);
                CustomPinUnMove samplePin = new CustomPinUnMove
                {
                    Type = PinType.Place,
                    Position = samplePosition,
                    Label = "Ad",
                    Address = "394 Pacific Ave, San Francisco CA",
                    Id = "Xamarin",
                    Url = "http://xamarin.com/about/"
                };
                customMapPreview.Circle = new CustomCircleStatic
                {
                    Position = samplePosition,
                    Radius = Settings.AdSearchRadius
                };
                customMapPreview.CustomPins = new List<CustomPinUnMove> { samplePin };
                customMapPreview.Pins.Add(samplePin);
                customMapPreview.MoveToRegion(MapSpan.FromCenterAndRadius(samplePosition, Distance.FromMiles(1)));
            }

            // A constructor cannot await, so the first load runs without being awaited while
            // construction continues.
            GetUserMessagesAsync();

            int expiredCount = Constants.expired_ads_ids.Count;
            // Picks the calendar icon name from the expired-ad count. For example, 0 gives
            // "calendaricon", 4 gives "calendaricon_4" and 12 gives "calendaricon_9_plus".
            calendarIcon.Source = expiredCount <= 9
                ? (expiredCount == 0 ? "calendaricon" : "calendaricon_" + expiredCount.ToString())
                : "calendaricon_9_plus";
        }

        /// <summary>
        /// Slides the dedication view in after a 500 ms pause, then shrinks and fades the trash
        /// toward its bottom-right corner (anchor 1,1). CurOverlay stays "TrashOverlay", so back
        /// takes the trash branch of OnBackProxy, which hides this view.
        /// </summary>
        private async void ShowDedicationPic(object sender, EventArgs e)
        {
            dedicatedImageView.IsVisible = true;
            await Task.Delay(500);
            await dedicatedImageView.TranslateTo(0, dedicatedImageView.Y, 100, Easing.Linear);
            TrashOverlay.AnchorX = 1;
            TrashOverlay.AnchorY = 1;
            // Scale and fade run in parallel over 150 ms. The trash is hidden only after both
            // finish, and OnButtonClickedTrash restores Scale and Opacity to 1 when it next opens.
            await Task.WhenAll(
                TrashOverlay.ScaleTo(0, 150),
                TrashOverlay.FadeTo(0, 150));
            TrashOverlay.IsVisible = false;
            floatingTrashButton.IsVisible = true;
        }

        /// <summary>
        /// Same sequence as ShowDedicationPic, except that the environment switch is first synced
        /// to Settings.InSandboxMode.
        /// </summary>
        private async void SandBoxingMode(object sender, EventArgs e)
        {
            environmentSwitch.IsToggled = Settings.InSandboxMode;
            sandboxView.IsVisible = true;
            await Task.Delay(500);
            await sandboxView.TranslateTo(0, sandboxView.Y, 100, Easing.Linear);
            floatingTrashButton.IsVisible = true;
            TrashOverlay.AnchorX = 1;
            TrashOverlay.AnchorY = 1;
            await Task.WhenAll(
                TrashOverlay.ScaleTo(0, 150),
                TrashOverlay.FadeTo(0, 150));
            TrashOverlay.IsVisible = false;
        }

        /// <summary>
        /// Fetches the user's adverts, then resets history and block state for every user on each
        /// one. A failed fetch is retried after 5 s with retry+1, and the toast appears once a call
        /// with retry 3 fails. For example, a first call with 0 makes at most four attempts.
        /// </summary>
        public async Task DebugClearAllHistoryDates(int retry = 0)
        {
            ShowLoading(true);
            string queryName = "searchmessage";
            string response = "";
            string query = "qr=" + queryName;
            Bug(queryName + " Query: " + query);
            JObject queryJson = new JObject();
            queryJson.Add("encUserGUID", Settings.UserGuid);
            Bug(queryName + " Query Json: " + queryJson.ToString());
            try
            {
                response = await ServerGetAsync(query, queryJson);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await DebugClearAllHistoryDates(retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch messages. Please check your internet connection.");
                return;
            }
            Bug(queryName + " Response: " + response);
            try
            {
                SearchUserMsgJson result = JsonConvert.DeserializeObject<SearchUserMsgJson>(response);
                string status = result.Status;
                string procName = result.ProcName;
                Bug("Server Response: " + status);
                Bug("Server Response: " + procName);
                if (status == "ACK")
                {
                    Bug(queryName + " Success");
                    // For every advert and every user on it, both history dates are cleared and
                    // four SetUserBlocked calls pass false, covering owner-to-self, self-to-owner
                    // and both directions with the user's encOwnerMessageGUID.
                    foreach (Advert ads in result.Adverts)
                    {
                        foreach (User user in ads.Users)
                        {
                            await SetUserDeleteHistoryDate(ads.EncAdvertGuid, user.EncUserGuid, "", true, "");
                            await SetUserPermDeleteHistoryDate(ads.EncAdvertGuid, user.EncUserGuid, "", true);
                            // These calls read Users[0].Messages[0] and user.Messages[0]. An
                            // advert or user with no messages throws, which lands in the catch
                            // below with the error alert and a page pop.
                            await SetUserBlocked(ads.EncAdvertGuid, ads.OwnerGuid, Settings.UserGuid, ads.Users[0].Messages[0].EncMessageGuid, false, true);
                            await SetUserBlocked(ads.EncAdvertGuid, Settings.UserGuid, ads.OwnerGuid, ads.Users[0].Messages[0].EncMessageGuid, false, true);
                            await SetUserBlocked(ads.EncAdvertGuid, user.Messages[0].encOwnerMessageGUID, Settings.UserGuid, ads.Users[0].Messages[0].EncMessageGuid, false, true);
                            await SetUserBlocked(ads.EncAdvertGuid, Settings.UserGuid, user.Messages[0].encOwnerMessageGUID, ads.Users[0].Messages[0].EncMessageGuid, false, true);
                        }
                    }
                    // The reload is not awaited, so the spinner is hidden before the new messages
                    // arrive.
                    GetUserMessagesAsync();
                    ShowLoading(false);
                    return;
                }
                Bug(queryName + " Did Not Return ACK");
                // A reply other than "ACK" shows the alert, hides the spinner and leaves the page.
                await DisplayAlert("Error", "There was an error getting your messages", "OK");
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "There was an error getting your messages", "OK");
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }
        }

        private async void PullToRefresh_Refreshing(object sender, EventArgs args)
        {
            pullToRefresh.IsRefreshing = true;
            pullToRefresh.IsRefreshing = false;
            // Only the page counter for the mode now showing goes back to 1.
            if (Settings.UserInboxMode)
            {
                OwnedPageNo = 1;
            }
            else
            {
                RepliedPageNo = 1;
            }
            didReachedEnd = false;
            // The messages are awaited first, then the expired-ad icon, then the unread count. The
            // count is stored in Settings before UpdateUnreadCount reads it.
            await GetUserMessagesAsync();
            calendarIcon.Source = await HelperMethods.Instance.GetExpiredAds(false);
            Settings.UnReadMessageCount = await HelperMethods.Instance.GetUnreadMessageCount(false);
            UpdateUnreadCount();
        }

        private void PullToRefresh_Refreshed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clears every ad-creation setting, then removes the creation-flow pages from the
        /// navigation stack.
        /// </summary>
        private void ClearAdCreationDetails()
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
            List<string> pageNames = "CalraRen.AdCreation,CalraRen.AdCreation_Ad_Preview,CalraRen.AdCreation_Choose_Category,CalraRen.AdCreation_Choose_Location,CalraRen.AdCreation_Choose_Meet_Date,CalraRen.AdCreation_Choose_Meet_Time,CalraRen.AdCreation_Free_Text,CalraRen.AdCreation_Host_Travel".Split(',').ToList();
            // The stack is copied with ToList so RemovePage does not change the collection being
            // enumerated. A page matches when its ToString, by default the full type name, equals
            // a listed name.
            foreach (Page page in Application.Current.MainPage.Navigation.NavigationStack.ToList())
            {
                foreach (string pageName in pageNames)
                {
                    if (page.ToString() == pageName)
                    {
                        Bug("Found Duplicate Page: " + page.ToString());
                        Application.Current.MainPage.Navigation.RemovePage(page);
                    }
                }
            }
        }

        /// <summary>
        /// Marked async but awaits nothing, so it runs to completion synchronously. It mirrors
        /// ClearAdCreationDetails for the edit-flow settings and pages.
        /// </summary>
        private async void ClearAdEditDetails()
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
            List<string> pageNames = "CalraRen.Edit_AdCreation,CalraRen.Edit_AdCreation_Ad_Preview,CalraRen.Edit_AdCreation_Choose_Category,CalraRen.Edit_AdCreation_Choose_Location,CalraRen.Edit_AdCreation_Choose_Meet_Date,CalraRen.Edit_AdCreation_Choose_Meet_Time,CalraRen.Edit_AdCreation_Free_Text,CalraRen.Edit_AdCreation_Host_Travel".Split(',').ToList();
            foreach (Page page in Application.Current.MainPage.Navigation.NavigationStack.ToList())
            {
                foreach (string pageName in pageNames)
                {
                    if (page.ToString() == pageName)
                    {
                        Bug("Found Duplicate Page: " + page.ToString());
                        Application.Current.MainPage.Navigation.RemovePage(page);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every page on the stack whose type name equals this page's. Called from the
        /// constructor, it runs before this instance is pushed, so only earlier instances are
        /// removed.
        /// </summary>
        private void ClearDupeNavStack()
        {
            List<Page> navigationStack = Application.Current.MainPage.Navigation.NavigationStack.ToList();
            string currentPageName = ToString();
            Bug("Page Name: " + currentPageName);
            foreach (Page page in navigationStack)
            {
                string pageName = page.ToString();
                Bug("Navigation Stack: " + pageName);
                if (pageName == currentPageName)
                {
                    Bug("Found Duplicate Page: " + page.ToString());
                    Application.Current.MainPage.Navigation.RemovePage(page);
                }
            }
        }

        private void ShowLoading(bool show)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (show)
                {
                    Grid.SetRowSpan(iosLoadingSpinner, 4);
                    Grid.SetColumnSpan(iosLoadingSpinner, 3);
                    mainGrid.Children.Add(iosLoadingSpinner);
                }
                else
                {
                    mainGrid.Children.Remove(iosLoadingSpinner);
                }
            }
            else
            {
                loadingSpinner.IsVisible = show;
                loadingSpinner.IsRunning = show;
            }
        }

        /// <summary>
        /// Fixed 5-second back-off used between retries.
        /// </summary>
        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }

        private void MakeToast(string msg)
        {
            DependencyService.Get<IToast>().Show(msg);
        }

        public Task<string> ServerGetAsync(string originalUrl, JObject oJson)
        {
            return HelperMethods.Instance.ServerGetAsync(originalUrl, oJson);
        }

        public Task<string> ServerPostAsync(string originalUrl, List<KeyValuePair<string, string>> keys)
        {
            return HelperMethods.Instance.ServerPostAsync(originalUrl, keys);
        }

        private void UpdateUnreadCount()
        {
            Bug("Update Unread Message Count: " + Settings.UnReadMessageCount.ToString());
            // Zero or a negative count shows the plain letter icon. For example, 3 gives "unread3"
            // and 25 caps at "unread10".
            if (Settings.UnReadMessageCount < 1)
            {
                LetterIcon.Source = "letter_menu";
            }
            else
            {
                LetterIcon.Source = "unread" + (Settings.UnReadMessageCount > 9 ? "10" : Settings.UnReadMessageCount.ToString());
            }
        }

        /// <summary>
        /// Replaces the counter's contents with a single centred label, so repeated calls never
        /// stack labels.
        /// </summary>
        private void SetTrashCount(int count)
        {
            TrashNumbersStackLayout.Children.Clear();
            TrashNumbersStackLayout.Children.Add(new Label
            {
                Text = count.ToString(),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center
            });
        }

        private string ConvertToFT(int centimetres) => HelperMethods.Instance.ConvertToFT(centimetres);

        private string ConvertToLB(double kg) => HelperMethods.Instance.ConvertToLB(kg);

        private void ViewAdHistory(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PushAsync(new Calendar_Simple());
        }

        private void LetterIcon_Tapped(object sender, EventArgs e)
        {
            PullToRefresh_Refreshing(sender, e);
        }

        private void TapGestureRecognizer_Tapped_Refresh(object sender, EventArgs e)
        {
            PullToRefresh_Refreshing(sender, e);
        }

        /// <summary>
        /// Flips the stored mode before refreshing, so the refresh resets the page counter of the
        /// newly selected mode.
        /// </summary>
        private void InboxSwitchToggle(object sender, EventArgs e)
        {
            Settings.UserInboxMode = !Settings.UserInboxMode;
            PullToRefresh_Refreshing(sender, e);
        }

        private void MsgListView_OnSwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            ListView_SwipeStarted(sender, e);
        }

        private void MsgListView_OnSwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
        }

        private void MsgListView_BindingContextChanged(object sender, EventArgs e)
        {
        }

        private void MsgListView_OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            MsgListView_Clicked(sender, e);
        }

        private void MsgListView_OnItemLoading(object sender, ItemLoadingEventArgs e)
        {
        }

        private void PublishClicked(object sender, EventArgs e)
        {
            // A user may hold at most three adverts. At an AdvertCount of 3 or more, the alert is
            // shown and the creation page is not pushed.
            if (Settings.AdvertCount >= 3)
            {
                DisplayAlert(Constants.ThreeAdsTitle, Constants.ThreeAdsMessage, "Ok");
            }
            else
            {
                Application.Current.MainPage.Navigation.PushAsync(new AdCreation());
            }
        }

        private void ReplyClicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Acts as a toggle. When the trash is already open, OnBackProxy's "TrashOverlay" branch
        /// closes it.
        /// </summary>
        private void OnButtonClickedTrash(object sender, EventArgs e)
        {
            if (TrashOverlay.IsVisible)
            {
                OnBackProxy();
            }
            else
            {
                TrashListView.ItemsSource = (BindingContext as UserInboxVM).trashList;
                TrashListView.SelectedItem = null;
                // Scale and Opacity are reset because ShowDedicationPic and SandBoxingMode leave
                // the trash at scale 0 and opacity 0.
                TrashOverlay.Scale = 1;
                TrashOverlay.Opacity = 1;
                TrashOverlay.IsVisible = true;
                floatingTrashButton.IsVisible = false;
                CurOverlay = "TrashOverlay";
            }
        }

        private async void OnButtonClickedRestore(object sender, EventArgs e)
        {
            // The pattern match makes restore act only when the selected item is a
            // Models.InboxAdMessages; any other selection, or none, does nothing. Restore passes
            // "" as the date, while erase passes the current UTC time converted by
            // ConvertToServerUTC.
            if (TrashListView.SelectedItem is Models.InboxAdMessages trashed)
            {
                await SetUserDeleteHistoryDate(trashed.AdID, trashed.ReplierID, "", true, trashed.OwnerID);
                // The trash closes before the reload, so the list behind it refreshes with the
                // restored conversation.
                OnBackProxy();
                await GetUserMessagesAsync();
            }
        }

        private async void OnButtonClickedErase(object sender, EventArgs e)
        {
            if (TrashListView.SelectedItem is Models.InboxAdMessages trashed)
            {
                await SetUserPermDeleteHistoryDate(trashed.AdID, trashed.ReplierID, ConvertToServerUTC(DateTime.UtcNow), true);
                OnBackProxy();
                await GetUserMessagesAsync();
            }
        }

        private void OnButtonClickedDedicationOkay(object sender, EventArgs e)
        {
            dedicatedImageView.IsVisible = false;
            dedicatedImageView.TranslationX = App.ScreenWidth;
        }

        private void SandboxChanged(object sender, ToggledEventArgs e)
        {
            CodeText.IsVisible = e.Value;
        }

        private void CodeText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fires once the entry reaches exactly 8 characters while no click is pending. For
            // example, typing the eighth character triggers it, but 7 or 9 characters do not.
            if (!isClicked && e.NewTextValue != null && e.NewTextValue.Length == 8)
            {
                SwitchToSandbox(e.NewTextValue);
            }
        }

        private void OnButtonClickedBigPic(object sender, EventArgs e)
        {
            // The same handler serves the call-to-action and the picture frame. Only the
            // call-to-action sender does anything other than going back.
            if (sender == BigPhotoCallToAction)
            {
                BigPhotoCallToActionTapped(sender, e);
            }
            else
            {
                OnBackProxy();
            }
        }

        private void OnButtonClickedLockBig(object sender, EventArgs e)
        {
            BigPhotoCallToActionTapped(sender, e);
        }

        private void BigPhoto_Success(object sender, CachedImageEvents.SuccessEventArgs e)
        {
            // The loading spinner stays up until the big photo has loaded.
            ShowLoading(false);
        }

        private void ShowOverlayStatView(object sender, EventArgs e)
        {
            // Setting "Stat" makes the next back press take the stats branch of OnBackProxy, which
            // returns to "Image".
            CurOverlay = "Stat";
            BigPicViewStatsButton.IsVisible = false;
            StatsFrameLayout.IsVisible = true;
        }

        private void TapGestureRecognizer_OverlayStat_Tapped(object sender, EventArgs e)
        {
            OnBackProxy();
        }

        private void ClickedStatLabel(object sender, EventArgs e)
        {
            // Opacity is set to 0 before the layout becomes visible so the fade-in starts from
            // transparent. The fade is not awaited.
            MapOverlayFramePreviewLayout.Opacity = 0;
            MapOverlayFramePreviewLayout.IsVisible = true;
            MapOverlayFramePreviewLayout.FadeTo(1, 100);
        }

        private async void CloseMapPreview(object sender, EventArgs e)
        {
            await MapOverlayFramePreviewLayout.FadeTo(0, 75);
            MapOverlayFramePreviewLayout.IsVisible = false;
        }

        private void CloseMap(object sender, EventArgs e)
        {
            // Hides the full map layout. The preview layout is closed separately by
            // CloseMapPreview.
            MapOverlayFrameLayout.IsVisible = false;
        }

        private void BlockUserImageTapped(object sender, EventArgs e)
        {
            BlockUser_Tapped(sender, e);
        }
    }
}
