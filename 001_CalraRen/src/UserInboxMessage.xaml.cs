/*
 * Shows one conversation thread about an advert between the signed-in user and one other party,
 * and starts sending text, pictures, locations and picture-unlock messages from it. Data flows
 * from GetUserMessagesAsync, or from the periodic CheckIfBlocked poll, through ServerGetAsync
 * (whose URL is timestamped and HMAC-signed by MakeRequest) into PopulateListViewAsync.
 * PopulateListViewAsync turns the server's SearchUserMsgJson into InboxUserMessages rows, installs
 * them in the view model's messagesList, and then marks unread messages read. Shared fields carry
 * state between these steps: LastMsgGUID, isFetching, isSendingMessage, PageNo and
 * IsAdImagesUnlocked. willCheck, set by OnAppearing and cleared by OnDisappearing, decides whether
 * CheckIfBlocked may act on a reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Xamarin.Forms.Xaml.XamlCompilationOptions;
using System.Linq;
using CalraRen.Models;
using CalraRen.Helper;
using Newtonsoft.Json;
using System.Net.Http;
using CalraRen.DependencyServices;
using FFImageLoading;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Net;
using System.Web;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace CalraRen
{
    public partial class UserInboxMessage : ContentPage
    {
        /// <summary>
        /// Static, so the page constructed most recently owns it: each constructor replaces the
        /// handler. Raising it makes that page re-read the unlock state for the advert ID passed as
        /// the event argument.
        /// </summary>
        public static EventHandler<string> ChangeVisibility;

        /// <summary>
        /// Staging list that each PopulateListViewAsync run rebuilds from scratch. It is cleared
        /// first, filled in processing order, and only then copied, reversed or swapped into the
        /// view model's messagesList.
        /// </summary>
        private ObservableCollection<InboxUserMessages> msgList = new ObservableCollection<InboxUserMessages>();
        /// <summary>
        /// The conversation descriptor passed to the constructor. Which of its ID fields are sent
        /// to the server depends on FromInboxPage.
        /// </summary>
        private ToInboxMessage thisContact;
        /// <summary>
        /// Null or empty means there is no cut-off. Otherwise the string is parsed as a DateTime,
        /// and messages are filtered against it before they are displayed.
        /// </summary>
        private string UserPermDelHistDate = "";
        private string threadID = "";
        private string advertID = "";
        /// <summary>
        /// GUID of the last message processed by PopulateListViewAsync. It is sent with unlock
        /// messages, and CheckIfBlocked compares it with the server's newest message to detect new
        /// arrivals.
        /// </summary>
        private string LastMsgGUID = "";
        private string AdvertThumbImage = "";
        private string AdToExpand = "";
        private string ImageToSend = "";
        private string InitialAdID = "";
        private string LastImageAdID = "";
        private string LastImageQueryIsAdMsgOwnerID = "";
        private double thisLOCMsgLat;
        private double thisLOCMsgLng;
        /// <summary>
        /// When this is 1, PopulateListViewAsync clears and rebuilds the list. Any other value
        /// makes it append rows instead. It is reset to 1 after an unlock message is sent.
        /// </summary>
        private int PageNo = 1;
        /// <summary>
        /// Overwritten by RefreshAdDetails and by each type 4 message (false) or type 5 message
        /// (true) met while populating. Within one population, the last such message processed
        /// decides the value.
        /// </summary>
        private bool IsAdImagesUnlocked;
        private bool isAdding;
        /// <summary>
        /// Set after a successful unlock send so that the next population replaces messagesList
        /// outright instead of clearing and re-adding it. Cleared near the end of
        /// PopulateListViewAsync.
        /// </summary>
        private bool isSendingMessage;
        private bool HasMore;
        private bool isSecondScroll = true;
        private bool isThirdScroll = true;
        /// <summary>
        /// One-shot flag. When the conversation was opened with RequestUnlockNow, the first
        /// population that reaches its end sends an unlock request and clears this flag.
        /// </summary>
        private bool TempRequestUnlockNow;
        /// <summary>
        /// True from the start of a fetch until PopulateListViewAsync finishes or the fetch fails.
        /// CheckIfBlocked will not repopulate while it is set.
        /// </summary>
        private bool isFetching;
        private bool IsOwner;
        /// <summary>
        /// Selects which ToInboxMessage fields identify the advert and the two users in each
        /// request; GetUserMessagesAsync shows the two layouts.
        /// </summary>
        private bool FromInboxPage;
        private bool isClicked;
        private bool LastImageQueryIsAd;
        private bool LastImageQueryIsAdMsg;
        /// <summary>
        /// True only between OnAppearing and OnDisappearing. CheckIfBlocked acts on a reply only
        /// while this is set, and clears it after a block so that the alert and the pop happen
        /// once.
        /// </summary>
        private bool willCheck;

        /// <summary>
        /// Order matters here. The navigation bar is hidden and the XAML is built before any field
        /// is set. The first fetch and the five-second timer start last, once thisContact,
        /// FromInboxPage and the other inputs they read are in place. The fetch is not awaited, so
        /// the constructor returns before any message arrives.
        /// </summary>
        public UserInboxMessage(ToInboxMessage msg, bool fromInboxPage)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            BindingContext = new UserInboxMessageVM();
            thisContact = msg;
            FromInboxPage = fromInboxPage;
            UserPermDelHistDate = msg.UserPermDelHistDate;
            TempRequestUnlockNow = msg.RequestUnlockNow;
            // The user counts as owner when the thread's owner GUID matches the signed-in user's
            // GUID. This controls the unlock button and the big image passed on when messages are
            // marked read.
            IsOwner = msg.OUGUID == Settings.UserGuid;
            // The owner unlocks from the request in the thread; only the replier asks.
            UnlockPicsStatusButtonText.IsVisible = !IsOwner;
            AdvertThumbImage = msg.MImageURL;
            // Inbox entries carry the advert ID in AdID and other entry points carry it in
            // decAdID, matching the choice made in every request payload.
            InitialAdID = fromInboxPage ? msg.AdID : msg.decAdID;
            // Replaces any handler an earlier instance set. The task returned by RefreshAdDetails
            // is not awaited.
            ChangeVisibility = (sender, adID) => RefreshAdDetails(adID);
            GetUserMessagesAsync(true);
            // Device.StartTimer calls BlockCheckTick every five seconds for as long as it returns
            // true.
            Device.StartTimer(TimeSpan.FromSeconds(5), BlockCheckTick);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Lets the periodic check act again once the page is back on screen.
            willCheck = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Keeps CheckIfBlocked from alerting, navigating or repopulating while another page
            // covers this one.
            willCheck = false;
        }

        private void Bug(string msg) {
        }

        /// <summary>
        /// Visibility and animation are set together, so the spinner is either shown and running or
        /// hidden and stopped.
        /// </summary>
        private void ShowLoading(bool show)
        {
            loadingSpinner.IsVisible = show;
            loadingSpinner.IsRunning = show;
        }

        private Task WaitForRetry()
        {
            return Task.Delay(5000);
        }

        /// <summary>
        /// Signing is delegated to the shared helper. MakeRequest appends the result to each signed
        /// URL.
        /// </summary>
        private string MakeHmac(string data)
        {
            return HelperMethods.Instance.MakeHmac(data);
        }

        private byte[] ReadFully(System.IO.Stream input)
        {
            return Calendar_DayAds.ReadFully(input);
        }

        /// <summary>
        /// Fetches the whole thread. The identity sent depends on FromInboxPage. From the inbox it
        /// is (AdID, signed-in user, FGUID). Otherwise it is (decAdID, UserGUID2, UserGUID), so the
        /// two user GUIDs trade places. SendUnlockMessageAsync and CheckIfBlocked build the same
        /// triple. On success, rendering is handed to PopulateListViewAsync, which is not awaited
        /// and clears isFetching itself.
        /// </summary>
        public async Task GetUserMessagesAsync(bool showLoading)
        {
            isFetching = true;
            if (showLoading)
            {
                ShowLoading(true);
            }
            JObject json = new JObject();
            json.Add("encAdvertGUID", !FromInboxPage ? thisContact.decAdID : thisContact.AdID);
            json.Add("encUserGUID", !FromInboxPage ? thisContact.UserGUID2 : Settings.UserGuid);
            json.Add("encUserGUID2", !FromInboxPage ? thisContact.UserGUID : thisContact.FGUID);
            Bug("Query Json: " + json.ToString());
            string ret = "";
            try
            {
                // Network errors, timeouts and cancellations thrown by ServerGetAsync land here.
                // Every failure path clears isFetching and the spinner before showing the alert.
                ret = await ServerGetAsync(APIs.SEARCH_MESSAGE, json);
            }
            catch (Exception e)
            {
                Bug("Get Messages Failed: " + e.ToString());
                isFetching = false;
                ShowLoading(false);
                await DisplayAlert("Error", "There was an error getting your messages", "OK");
                return;
            }
            Bug("Response: " + ret);
            SearchUserMsgJson response = null;
            try
            {
                // A body that cannot be parsed leaves response null. The check below then shows
                // the same error alert as it does for a non-ACK status.
                response = JsonConvert.DeserializeObject<SearchUserMsgJson>(ret);
            }
            catch (Exception e)
            {
                Bug("Get Messages Parse Failed: " + e.ToString());
            }
            if (response == null || response.Status != "ACK")
            {
                isFetching = false;
                ShowLoading(false);
                await DisplayAlert("Error", "There was an error getting your messages", "OK");
                return;
            }
            // Stored before populating because PopulateListViewAsync reads it when deciding
            // whether further pages exist.
            HasMore = response.HasMore;
            ShowLoading(false);
            PopulateListViewAsync(response);
        }

        /// <summary>
        /// Re-reads the advert, with its ID added to the query string, and updates the lock icon
        /// and the unlock button text. Only a non-owner's view changes; an owner reply or a non-ACK
        /// reply leaves the screen as it was. Any failure, including an unparseable body, is
        /// swallowed, so the previous state stays on screen.
        /// </summary>
        private async Task RefreshAdDetails(string adID)
        {
            JObject json = new JObject();
            json.Add("encUserGUID", Settings.UserGuid);
            try
            {
                AdDetailsObject response = JsonConvert.DeserializeObject<AdDetailsObject>(await ServerGetAsync(APIs.GET_ADVERT + "&aid=" + adID, json));
                if (response != null && response.Status == "ACK" && !response.Owner)
                {
                    IsAdImagesUnlocked = response.ImagesUnlocked;
                    AdLockedImage.Source = IsAdImagesUnlocked ? "imageunlocked" : "imagelock";
                    UnlockPicsStatusButtonText.Text = IsAdImagesUnlocked ? "Pictures Unlocked" : "Pictures Locked";
                }
            }
            catch (Exception e)
            {
                Bug("Refresh Ad Details Failed: " + e.ToString());
            }
        }

        /// <summary>
        /// Posts the advert and the user pair to the same search endpoint that loads the thread;
        /// the reply is only logged. PopulateListViewAsync calls this once per unread message.
        /// Errors are caught here, so one failure does not stop the remaining calls.
        /// </summary>
        public async Task MarkReadUserMessagesAsync(string aid, string uid)
        {
            JObject json = new JObject();
            json.Add("encAdvertGUID", aid);
            json.Add("encUserGUID", Settings.UserGuid);
            json.Add("encUserGUID2", uid);
            try
            {
                Bug("Mark Read Response: " + await ServerGetAsync(APIs.SEARCH_MESSAGE, json));
            }
            catch (Exception e)
            {
                Bug("Mark Messages As Read Failed: " + e.ToString());
            }
        }

        /// <summary>
        /// Not awaited by its callers; the count lands in Settings whenever the helper returns.
        /// </summary>
        private async void GetUnreadCount()
        {
            Settings.UnReadMessageCount = await HelperMethods.Instance.GetUnreadMessageCount(false);
        }

        /// <summary>
        /// Message type 4 is the unlock request. PopulateListViewAsync renders it as a "Picture
        /// Unlock Requested" banner and sets IsAdImagesUnlocked to false.
        /// </summary>
        private async void SendUserUnlockRequestMessage()
        {
            await SendUnlockMessageAsync(4, "Picture Unlock Requested");
        }

        /// <summary>
        /// Message type 5 grants the unlock. When rendered, it sets IsAdImagesUnlocked, switches
        /// the lock icon and, for a non-owner, hides the request button.
        /// </summary>
        private async void UnlockAdImagesAsync()
        {
            await SendUnlockMessageAsync(5, "Pictures Unlocked");
        }

        /// <summary>
        /// Creates a system message of the given type in this thread, with LastMsgGUID as the
        /// message it follows. On ACK it resets paging and sets isSendingMessage, so the refetch
        /// replaces the list wholesale. Three cases all fall through to the single error alert: a
        /// non-ACK status, a null reply (reading Status on it throws and is caught), and any
        /// network error.
        /// </summary>
        private async Task SendUnlockMessageAsync(int messageType, string body)
        {
            JObject json = new JObject();
            json.Add("encAdvertGUID", !FromInboxPage ? thisContact.decAdID : thisContact.AdID);
            json.Add("encUserGUID", !FromInboxPage ? thisContact.UserGUID2 : Settings.UserGuid);
            json.Add("encUserGUID2", !FromInboxPage ? thisContact.UserGUID : thisContact.FGUID);
            json.Add("encLastMessageGUID", LastMsgGUID);
            json.Add("MessageType", messageType);
            json.Add("Body", body);
            try
            {
                UnknownResponse response = JsonConvert.DeserializeObject<UnknownResponse>(await ServerGetAsync(APIs.CREATE_MESSAGE, json));
                if (response.Status == "ACK")
                {
                    PageNo = 1;
                    isSendingMessage = true;
                    await GetUserMessagesAsync(false);
                    return;
                }
            }
            catch (Exception e)
            {
                Bug("Send Unlock Message Failed: " + e.ToString());
            }
            await DisplayAlert("Error", "There was an Error sending this Message.", "OK");
        }

        private async void GetMessageDetailsAsync(string id)
        {
            // The details page is given the advert ID through Settings.UserRequestedAdID, so the
            // value is set before the push.
            Settings.UserRequestedAdID = id;
            await Navigation.PushAsync(new AdBrowsing_AdDetails(false, true, false, false, false));
        }

        /// <summary>
        /// Polls the thread with the same identity triple as GetUserMessagesAsync. Only the first
        /// advert's first user is inspected. If the Adverts, Users or Messages list is empty,
        /// indexing throws; the catch below absorbs it and the poll does nothing. No action is
        /// taken unless willCheck is still true when the reply arrives, because the page may have
        /// left the screen in the meantime.
        /// </summary>
        private async void CheckIfBlocked()
        {
            JObject json = new JObject();
            json.Add("encAdvertGUID", !FromInboxPage ? thisContact.decAdID : thisContact.AdID);
            json.Add("encUserGUID", !FromInboxPage ? thisContact.UserGUID2 : Settings.UserGuid);
            json.Add("encUserGUID2", !FromInboxPage ? thisContact.UserGUID : thisContact.FGUID);
            try
            {
                SearchUserMsgJson response = JsonConvert.DeserializeObject<SearchUserMsgJson>(await ServerGetAsync(APIs.SEARCH_MESSAGE, json));
                if (willCheck && response.Status == "ACK" && response.Adverts[0].Users[0].UserBlocked)
                {
                    // Cleared before alerting so that a later poll neither alerts nor pops a
                    // second time.
                    willCheck = false;
                    DisplayAlert("Thread Blocked", "You have been Blocked on this Thread.", "Okay");
                    await Navigation.PopAsync();
                }
                // This fetch marks the thread read, so a newer message it brings is shown here.
                else if (willCheck && !isFetching && response.Status == "ACK" && response.Adverts[0].Users[0].Messages[0].EncMessageGuid != LastMsgGUID)
                {
                    // After a population, LastMsgGUID holds Messages[0] of the last user
                    // processed, because messages are walked from the last index down to 0. With a
                    // single user, a new message at index 0 therefore makes the GUIDs differ and
                    // triggers this redraw.
                    PopulateListViewAsync(response);
                }
            }
            catch (Exception e)
            {
                Bug("Check If Blocked Failed: " + e.ToString());
            }
        }

        private async void SendMessageClicked(object sender, EventArgs e)
        {
            // Hands the entry's current text to SendUserMessagesAsync.
            await SendUserMessagesAsync(ReplyText_Entry.Text);
        }

        private async void SendPictureClicked(object sender, EventArgs e)
        {
            // The media plugin is initialised before picking. A null file means the user backed
            // out, and nothing is sent.
            await CrossMedia.Current.Initialize();
            MediaFile file = await CrossMedia.Current.PickPhotoAsync();
            if (file == null)
            {
                return;
            }
            // The path reaches SendUserImageAsync through the ImageToSend field rather than as an
            // argument, so the field is set first.
            ImageToSend = file.Path;
            await SendUserImageAsync();
        }

        private void SendLocationClicked(object sender, EventArgs e)
        {
            DownloadStaticMapAsync();
        }

        private void BigPicViewTapped(object sender, EventArgs e)
        {
            BigPicView.IsVisible = false;
        }

        private void MsgListView_UserAd_Clicked(object sender, EventArgs e)
        {
            Bug("Ad Image Clicked");
        }

        private void MsgListView_UserPicMsg_Clicked(object sender, EventArgs e)
        {
            // Reuses the tapped thumbnail's image source for the full-screen overlay;
            // BigPicViewTapped hides the overlay again.
            BigPhoto.Source = (sender as FFImageLoading.Forms.CachedImage).Source;
            BigPicView.IsVisible = true;
        }

        /// <summary>
        /// Turns one server response into list rows and installs them, in these steps: validate the
        /// response; drop messages the permanent-delete cut-off rejects; build one row per message,
        /// laid out by sender; put an advert header row at index 0; install the rows by replacing,
        /// clearing or appending; choose the list rotation; reset flags; mark unread messages read.
        /// It is async void, so callers cannot await it.
        /// </summary>
        async void PopulateListViewAsync (SearchUserMsgJson Response)
        {
            bool mustClearList = true;
            // Cleared at the start so rows from a previous response never mix with this one.
            msgList.Clear();
            // Set by any picture (type 2) or location (type 3) message. Later it decides between
            // the rotated and the plain layout for short threads.
            var hasImageOrLoc = false;

            try
            {
                // A null Adverts list throws here and is caught, so both a null and an empty list
                // end the method early.
                if (Response.Adverts.Count <= 0)
                {
                    Bug("Server Returned No Adverts");
                    return;
                }
            }
            catch (Exception e)
            {
                Bug("Error Checking Server Response Count: " + e.Message);
                return;
            }

            foreach (Advert Ad in Response.Adverts)
            {
                // Removes every cached copy of the advert thumbnail, so an image changed on the
                // server under the same URL is downloaded again.
                await FFImageLoading.ImageService.Instance.InvalidateCacheEntryAsync(Ad.ThumbUrl, FFImageLoading.Cache.CacheType.All, true);

                var hasNew = false;
                // Users and messages are walked from the highest index down, so removing
                // Messages[j] only shifts entries already visited. For example, with messages at
                // 0, 1 and 2 and index 2 removed, indices 1 and 0 are still visited.
                for (var i = Ad.Users.Count; i-- > 0;)
                {
                    hasNew = false;
                    if (UserPermDelHistDate != null && UserPermDelHistDate != "")
                    {
                        for (int j = Ad.Users[i].Messages.Count; j-- > 0;)
                        {
                            // A message is kept only if CheckIfPermaDeletedHasNewMsg accepts it
                            // against the cut-off date; the cut-off string is parsed again for
                            // each message.
                            if (!CheckIfPermaDeletedHasNewMsg(DateTime.Parse(UserPermDelHistDate), Ad.Users[i].Messages[j]))
                            {
                                Ad.Users[i].Messages.Remove(Ad.Users[i].Messages[j]);
                            }
                            else
                            {
                                hasNew = true;
                            }
                        }
                    }
                    else
                    {
                        Bug("User Perma Deleted Check: Ad was not Deleted: " + Ad.Headline);
                        hasNew = false;
                    }
                }

                // Each row gets a margin of 5 units on the left and right and none at the top and
                // bottom.
                var msgMargin = new Thickness(5, 0, 5, 0);

                var dateHeaderText = "";
                // Declared per advert, so day headers carry on across users within one advert but
                // start over for each advert.
                DateTime ReferDate = new DateTime();
                bool ShowHeaderUIFlag = false;

                // The owner and non-owner branches differ in three ways: the MessageID format,
                // whether BigAdImage is set, and which source supplies each bubble's online and
                // hidden state.
                if (Ad.Owner)
                {
                    string uMessageGUID = "";
                    try
                    {
                        if (Ad.Users[0].Messages[0].OwnerMessage)
                        {
                            uMessageGUID = Ad.EncAdvertGuid + ",false,true," + Ad.OwnerGuid;
                        }
                        else
                        {
                            uMessageGUID = Ad.Users[0].Messages[0].encOwnerMessageGUID + ",true,false," + Ad.OwnerGuid;
                        }

                    }
                    catch (Exception)
                    {
                        Bug("Failed To Get User Message Length For Inbox");
                        uMessageGUID = "";
                    }

                    foreach (var user in Ad.Users)
                    {
                        try
                        {
                            // Enumerable.Reverse runs over a copy, so messages are processed from
                            // the last element to the first and the server's list is left
                            // unchanged.
                            foreach (var message in new ObservableCollection<Message>(user.Messages.ToList()).Reverse())
                            {
                                // Overwritten for each message, so after the loop these hold the
                                // last processed message's GUID and the contact's AdID.
                                threadID = message.EncMessageGuid;
                                advertID = thisContact.AdID;
                                DateTime messageDate = message.EntryDate;
                                messageDate = messageDate.ToLocalTime();
                                // A day header is shown only when the local day of year differs
                                // from the previous message's day. ReferDate starts as the default
                                // DateTime, so the first message gets a header.
                                if (messageDate.Date == ReferDate.ToLocalTime().Date)
                                {
                                    // No header when the message falls on the same local calendar
                                    // day as the previous one. For example, messages at 9:00 and
                                    // 17:00 local time on one day give a header only on the first;
                                    // a message after local midnight gets a new "dddd, MMM d"
                                    // header.
                                    ShowHeaderUIFlag = false;
                                    dateHeaderText = "";
                                }
                                else
                                {
                                    ShowHeaderUIFlag = true;
                                    messageDate = message.EntryDate;
                                    messageDate = messageDate.ToLocalTime();
                                    dateHeaderText = messageDate.ToString("dddd, MMM d");
                                }
                                // Stored unconverted; the comparison above converts it to local
                                // time just as messageDate is converted.
                                ReferDate = message.EntryDate;

                                var thumbURL = "";

                                // A message URL that is empty, null or the literal text "null"
                                // counts as absent, and the advert thumbnail is used instead.
                                if (message.Url != "" && message.Url != "null" && message.Url != null)
                                {
                                    thumbURL = message.ThumbUrl;
                                }
                                else
                                {
                                    thumbURL = Ad.ThumbUrl;
                                }

                                string messageID = "";
                                try
                                {
                                    // MessageID packs comma-separated fields. The owner's own
                                    // message gets "<advert GUID>,false,true,<owner GUID>". Any
                                    // other message gets "<first message ID>,true,false,<owner
                                    // message GUID>".
                                    if (message.OwnerMessage)
                                    {
                                        messageID = Ad.EncAdvertGuid + ",false,true," + Ad.OwnerGuid;
                                    }
                                    else
                                    {
                                        messageID = message.FirstMessageID + ",true,false," + message.encOwnerMessageGUID;
                                    }

                                }
                                catch (Exception)
                                {
                                    Bug("Failed To Get User Message Length For Inbox");
                                    messageID = "";
                                }

                                var isPicMsg = false;
                                var hideBody = false;
                                var unlockLabelIsVisible = false;
                                var unlockLabelText = "";
                                var showUI = true;
                                var unlockRequestOwner = "";

                                // Types 2 and 3 become picture bubbles with the body shown. Every
                                // other type starts as a row with HideBody set, and the type 4 and
                                // type 5 blocks below override that.
                                if (message.MessageType == 2 || message.MessageType == 3)
                                {//Hides text, shows msg image
                                    isPicMsg = true;
                                    hideBody = false;
                                    hasImageOrLoc = true;
                                }
                                else
                                {
                                    isPicMsg = false;
                                    hideBody = true;
                                }

                                var classID = "";
                                if (message.MessageType == 3)
                                {//LOCATION
                                    // Coordinates go into the class ID using the invariant
                                    // culture, so the decimal separator is "." whatever the device
                                    // locale. For example, latitude 51.5 and longitude -0.12 give
                                    // "LocMsg,51.5,-0.12". If this throws, the row falls back to a
                                    // plain message.
                                    try
                                    {
                                        hasImageOrLoc = true;
                                        classID = "LocMsg," + message.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + message.Lng.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                        Bug("Failed To Check Type 3 Message (LOC) for params, Treating As Normal Message");
                                        classID = "";
                                        isPicMsg = false;
                                        hideBody = true;
                                    }
                                }
                                else
                                {
                                    classID = "";
                                }

                                // Types 4 and 5 become banners: ShowUI is off and the label is
                                // shown. The unlock flag set here holds only until
                                // RefreshAdDetails reads the server state later in this method,
                                // and only a non-owner's reply updates it there. This branch tags
                                // the banners "owner" and "ownerUnlocked".
                                if (message.MessageType == 4)
                                {//"Locked Pictures" Request Window
                                    unlockLabelIsVisible = true;
                                    unlockLabelText = "Picture Unlock Requested";
                                    isPicMsg = false;
                                    IsAdImagesUnlocked = false;
                                    hideBody = false;
                                    showUI = false;
                                    unlockRequestOwner = "owner";
                                }

                                if (message.MessageType == 5)
                                {//"Pictures Unlocked" Approved Window
                                    unlockLabelIsVisible = true;
                                    IsAdImagesUnlocked = true;
                                    unlockLabelText = "Pictures Unlocked";
                                    isPicMsg = false;
                                    hideBody = false;
                                    showUI = false;
                                    // Owners get no lock icon. The condition reads the first
                                    // advert, not the one being processed.
                                    AdLockedImage.Source = (Response.Adverts[0].Owner) ? "" : "imageunlocked";

                                    unlockRequestOwner = "ownerUnlocked";
                                }

                                // Updated for every row, so it ends as the GUID of the last
                                // message processed.
                                LastMsgGUID = message.EncMessageGuid;

                                // The owner's own messages sit on the right: image in column 2 at
                                // star width, body in column 1 at 100 units, end-aligned. Other
                                // messages mirror this on the left. In this branch the owner's
                                // bubble takes online and hidden state from the advert, and the
                                // other party's bubble takes it from the message.
                                if (message.OwnerMessage)
                                {
                                    msgList.Add(new InboxUserMessages
                                    {
                                        HeadlineTextColor = "Transparent",
                                        Description = (message.MessageType == 1) ? WebUtility.HtmlDecode(message.Body)
                                        : message.Body,
                                        AdImage = thumbURL,
                                        ReplyImage = "replyimage.png",
                                        HeadlineVisible = false,
                                        ShowReplyImage = false,
                                        ShowUI = showUI,
                                        MaxLines = 99,
                                        BackgroundColor = "Transparent",

                                        SpecialMargin = msgMargin,
                                        AdImageCol = "2",
                                        AdImageColWidth = new GridLength(1, GridUnitType.Star),
                                        BodyCol = "1",
                                        BodyColWidth = new GridLength(100, GridUnitType.Absolute),
                                        ReplyMsgColWidth = new GridLength(0, GridUnitType.Absolute),
                                        ShowImageLocked = false,
                                        MessageID = messageID,
                                        ShowDividerLine = false,
                                        UnlockRequestOwner = unlockRequestOwner,
                                        UnLockLabelIsVisible = unlockLabelIsVisible,
                                        UnlockLabelText = unlockLabelText,
                                        IsPicMsg = isPicMsg,
                                        HideBody = hideBody,
                                        PicMsgURL = message.Url2,
                                        AdImageHorizontalOptions = LayoutOptions.End,

                                        PicMsgClassID = classID,
                                        MsgDate = message.EntryDate.ToLocalTime().ToString("h:mm tt"),
                                        DateStampLeft = LayoutOptions.End,
                                        ShowTodayDateHeader = ShowHeaderUIFlag,
                                        DateTodayText = dateHeaderText,
                                        UniqueID = message.EncMessageGuid,
                                        IsOnline = Ad.IsOnline,
                                        Expired = message.Expired,
                                        IsHidden = !Ad.Active,
                                        Flagged = message.Flagged
                                    });
                                }
                                else
                                {
                                    // Only type 1 bodies are HTML-decoded, so "&amp;" shows as "&"
                                    // there, while other types show the body exactly as stored.
                                    msgList.Add(new InboxUserMessages
                                    {
                                        HeadlineTextColor = "Transparent",
                                        Description = (message.MessageType == 1) ? WebUtility.HtmlDecode(message.Body)
                                    : message.Body,
                                        AdImage = thumbURL,
                                        ReplyImage = "replyimage.png",
                                        HeadlineVisible = false,
                                        ShowReplyImage = false,
                                        ShowUI = showUI,
                                        MaxLines = 99,
                                        BackgroundColor = "Transparent",

                                        SpecialMargin = msgMargin,
                                        AdImageCol = "1",
                                        AdImageColWidth = new GridLength(100, GridUnitType.Absolute),
                                        BodyCol = "2",
                                        BodyColWidth = new GridLength(1, GridUnitType.Star),

                                        ReplyMsgColWidth = new GridLength(0, GridUnitType.Absolute),
                                        ShowImageLocked = false,
                                        MessageID = messageID,
                                        UnlockRequestOwner = unlockRequestOwner,
                                        UnLockLabelIsVisible = unlockLabelIsVisible,
                                        UnlockLabelText = unlockLabelText,
                                        ShowDividerLine = false,
                                        IsPicMsg = isPicMsg,
                                        HideBody = hideBody,
                                        PicMsgURL = message.Url2,
                                        PicMsgClassID = classID,
                                        AdImageHorizontalOptions = LayoutOptions.Start,
                                        MsgDate = message.EntryDate.ToLocalTime().ToString("h:mm tt"),
                                        DateStampLeft = LayoutOptions.Start,
                                        ShowTodayDateHeader = ShowHeaderUIFlag,
                                        DateTodayText = dateHeaderText,
                                        UniqueID = message.EncMessageGuid,
                                        IsOnline = message.IsOnline,
                                        Expired = message.Expired,
                                        IsHidden = !message.Active,
                                        Flagged = message.Flagged

                                    });

                                }//if / else "owner Message"

                            }//for each message in user
                        }
                        catch (Exception e)
                        {
                            // A failure while adding one user's messages skips the rest of that
                            // user's rows, keeps the rows already added, and moves on to the next
                            // user.
                            Bug("Error Adding User to List: " + e.ToString());
                        }
                    }//foreach user in ad.users

                }
                else
                {//not owner
                    // Non-owner IDs add a further "true" field and a trailing ",true" compared
                    // with the owner format. This initial value is overwritten for every message.
                    string messageID = "";
                    try
                    {
                        messageID = Ad.EncAdvertGuid + ",false,true,true," + Response.Adverts[0].OwnerGuid + ",true";
                    }
                    catch (Exception)
                    {
                        Bug("Failed To Get User Message Length For Inbox");
                        messageID = "";
                    }

                    foreach (var user in Ad.Users)
                    {
                        try
                        {
                            foreach (var message in new ObservableCollection<Message>(user.Messages.ToList()).Reverse())
                            {
                                DateTime messageDate = message.EntryDate;
                                messageDate = messageDate.ToLocalTime();
                                if (messageDate.Date == ReferDate.ToLocalTime().Date)
                                {
                                    ShowHeaderUIFlag = false;
                                    dateHeaderText = "";
                                }
                                else
                                {
                                    ShowHeaderUIFlag = true;
                                    messageDate = message.EntryDate;
                                    messageDate = messageDate.ToLocalTime();
                                    dateHeaderText = messageDate.ToString("dddd, MMM d");
                                }
                                ReferDate = message.EntryDate;

                                var thumbURL = "";
                                var bigURL = "";

                                // Unlike the owner branch, a full-size URL is also chosen: the
                                // message's URL when it has one, otherwise the advert's.
                                if (message.Url != "" && message.Url != "null" && message.Url != null)
                                {
                                    thumbURL = message.ThumbUrl;
                                    bigURL = message.Url;
                                }
                                else
                                {
                                    thumbURL = Ad.ThumbUrl;
                                    bigURL = Ad.Url;
                                }

                                messageID = "";
                                try
                                {
                                    // Here a message not from the owner gets the advert-based ID
                                    // and the owner's message gets the ID built from the first
                                    // message, the opposite pairing to the owner branch.
                                    if (!message.OwnerMessage)
                                    {
                                        messageID = Ad.EncAdvertGuid + ",false,true,true," + Ad.OwnerGuid + ",true";
                                    }
                                    else
                                    {
                                        messageID = message.FirstMessageID + ",true,false,true," + message.encOwnerMessageGUID + ",true";
                                    }

                                }
                                catch (Exception)
                                {
                                    Bug("Failed To Get User Message Length For Inbox");
                                    messageID = "";
                                }

                                var isPicMsg = false;
                                var hideBody = false;
                                var unlockLabelIsVisible = false;
                                var unlockLabelText = "";
                                var showUI = true;
                                var unlockRequestOwner = "";

                                if (message.MessageType == 2 || message.MessageType == 3)
                                {//Hides text, shows msg image
                                    isPicMsg = true;
                                    hideBody = false;
                                    hasImageOrLoc = true;
                                }
                                else
                                {
                                    isPicMsg = false;
                                    hideBody = true;
                                }

                                var classID = "";
                                if (message.MessageType == 3)
                                {//LOCATION
                                    try
                                    {
                                        hasImageOrLoc = true;
                                        classID = "LocMsg," + message.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + message.Lng.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                        Bug("Failed To Check Type 3 Message (LOC) for params, Treating As Normal Message");
                                        classID = "";
                                        isPicMsg = false;
                                        hideBody = true;
                                    }
                                }
                                else
                                {
                                    classID = "";
                                }

                                if (message.MessageType == 4)
                                {//"Locked Pictures" Request Window
                                    unlockLabelIsVisible = true;
                                    unlockLabelText = "Picture Unlock Requested";
                                    isPicMsg = false;
                                    hideBody = false;
                                    showUI = false;
                                    // This branch tags the banners "no" and "noUnlocked" instead
                                    // of the owner branch's "owner" tags.
                                    unlockRequestOwner = "no";
                                    IsAdImagesUnlocked = false;
                                }

                                if (message.MessageType == 5)
                                {//"Pictures Unlocked" Approved Window
                                    // The unlock request button is hidden. Apart from this, only
                                    // the constructor sets its visibility.
                                    UnlockPicsStatusButtonText.IsVisible = false;
                                    IsAdImagesUnlocked = true;
                                    unlockLabelIsVisible = true;
                                    unlockLabelText = "Pictures Unlocked";
                                    isPicMsg = false;
                                    hideBody = false;
                                    showUI = false;
                                    AdLockedImage.Source = (Response.Adverts[0].Owner) ? "" : "imageunlocked";

                                    unlockRequestOwner = "noUnlocked";
                                }

                                LastMsgGUID = message.EncMessageGuid;

                                // In this branch the owner's bubble takes online and hidden state
                                // from the message, and the signed-in user's bubble takes it from
                                // the advert, the reverse of the owner branch.
                                if (message.OwnerMessage)
                                {
                                    msgList.Add(new InboxUserMessages
                                    {
                                        HeadlineTextColor = "Transparent",
                                        Description = (message.MessageType == 1) ? WebUtility.HtmlDecode(message.Body)
                                        : message.Body,
                                        AdImage = thumbURL,
                                        BigAdImage = bigURL,
                                        ReplyImage = "replyimage.png",
                                        HeadlineVisible = false,
                                        ShowReplyImage = false,
                                        ShowUI = showUI,
                                        MaxLines = 99,
                                        BackgroundColor = "Transparent",

                                        SpecialMargin = msgMargin,
                                        AdImageCol = "2",
                                        AdImageColWidth = new GridLength(1, GridUnitType.Star),
                                        BodyCol = "1",
                                        BodyColWidth = new GridLength(100, GridUnitType.Absolute),
                                        ReplyMsgColWidth = new GridLength(0, GridUnitType.Absolute),
                                        ShowImageLocked = false,
                                        MessageID = messageID,
                                        UnlockRequestOwner = unlockRequestOwner,
                                        UnLockLabelIsVisible = unlockLabelIsVisible,
                                        UnlockLabelText = unlockLabelText,
                                        ShowDividerLine = false,
                                        IsPicMsg = isPicMsg,
                                        HideBody = hideBody,
                                        PicMsgURL = message.Url2,
                                        AdImageHorizontalOptions = LayoutOptions.End,

                                        PicMsgClassID = classID,
                                        MsgDate = message.EntryDate.ToLocalTime().ToString("h:mm tt"),
                                        DateStampLeft = LayoutOptions.End,
                                        ShowTodayDateHeader = ShowHeaderUIFlag,
                                        DateTodayText = dateHeaderText,
                                        UniqueID = message.EncMessageGuid,
                                        IsOnline = message.IsOnline,
                                        Expired = message.Expired,
                                        IsHidden = !message.Active,
                                        Flagged = message.Flagged

                                    });

                                }
                                else
                                {
                                    msgList.Add(new InboxUserMessages
                                    {
                                        HeadlineTextColor = "Transparent",
                                        Description = (message.MessageType == 1) ? WebUtility.HtmlDecode(message.Body)
                                             : message.Body,
                                        AdImage = thumbURL,
                                        BigAdImage = bigURL,
                                        ReplyImage = "replyimage.png",
                                        HeadlineVisible = false,
                                        ShowReplyImage = false,
                                        ShowUI = showUI,
                                        MaxLines = 99,
                                        BackgroundColor = "Transparent",

                                        SpecialMargin = msgMargin,
                                        AdImageCol = "1",
                                        AdImageColWidth = new GridLength(100, GridUnitType.Absolute),
                                        BodyCol = "2",
                                        BodyColWidth = new GridLength(1, GridUnitType.Star),

                                        ReplyMsgColWidth = new GridLength(0, GridUnitType.Absolute),
                                        ShowImageLocked = false,
                                        MessageID = messageID,
                                        UnlockRequestOwner = unlockRequestOwner,
                                        UnLockLabelIsVisible = unlockLabelIsVisible,
                                        UnlockLabelText = unlockLabelText,
                                        ShowDividerLine = false,
                                        IsPicMsg = isPicMsg,
                                        HideBody = hideBody,
                                        PicMsgURL = message.Url2,
                                        PicMsgClassID = classID,
                                        AdImageHorizontalOptions = LayoutOptions.Start,
                                        MsgDate = message.EntryDate.ToLocalTime().ToString("h:mm tt"),
                                        DateStampLeft = LayoutOptions.Start,
                                        ShowTodayDateHeader = ShowHeaderUIFlag,
                                        DateTodayText = dateHeaderText,
                                        UniqueID = message.EncMessageGuid,
                                        IsOnline = Ad.IsOnline,
                                        Expired = message.Expired,
                                        IsHidden = !Ad.Active,
                                        Flagged = message.Flagged

                                    });

                                }//if / else "owner Message"
                            }//for each message in user
                        }
                        catch (Exception e)
                        {
                            Bug("Error Adding User to List: " + e.ToString());
                        }
                    }//foreach user in ad.users
                }
            }

            // The advert header row is built from the first advert, however many adverts were
            // returned, and goes at index 0 of msgList.
            msgList.Insert(0, new InboxUserMessages
            {
                IsAd = true,
                AdID = Response.Adverts[0].EncAdvertGuid,
                Description = WebUtility.HtmlDecode(Response.Adverts[0].Headline),
                HideBody = true,
                MaxLines = 1,
                HeadlineTextColor = "Transparent",
                AdImage = Response.Adverts[0].ThumbUrl,
                BigAdImage = Response.Adverts[0].Url,
                ShowUI = true,
                BackgroundColor = "Transparent",
                AdImageCol = "1",
                AdImageColWidth = new GridLength(100, GridUnitType.Absolute),
                BodyCol = "2",
                BodyColWidth = new GridLength(1, GridUnitType.Star),
                ReplyMsgColWidth = new GridLength(0, GridUnitType.Absolute),
                ShowDividerLine = true
            });
            try
            {
                var lastItem = PageNo != 1 ? (BindingContext as UserInboxMessageVM).messagesList[0] : null;
                isAdding = true;

                // After a send, messagesList is replaced by a new reversed collection, so the
                // advert header ends up last. Otherwise the rows go into the same reversed order,
                // and the existing collection is either cleared once and refilled (page 1) or
                // appended to (later pages).
                if (isSendingMessage)
                {
                    if (Device.RuntimePlatform == Device.Android && PageNo == 1)
                    {
                        // On Android, page 1 is made almost transparent while it is rebuilt. Full
                        // opacity returns after the 450 ms wait below.
                        MsgListView.Opacity = 0.01;
                    }
                    var sMsglist = new ObservableCollection<InboxUserMessages>(msgList);

                    (BindingContext as UserInboxMessageVM).messagesList = new ObservableCollection<InboxUserMessages>(sMsglist.Reverse());
                }
                else
                {
                    if (Device.RuntimePlatform == Device.Android && PageNo == 1)
                    {
                        MsgListView.Opacity = 0.01;
                    }
                    var reverse = new ObservableCollection<InboxUserMessages>(msgList).Reverse();

                    foreach (var item in reverse)
                    {
                        if (PageNo == 1)
                        {
                            // Clearing happens on the first row only, so the old rows disappear
                            // just before the new ones start arriving.
                            if (mustClearList)
                            {
                                (BindingContext as UserInboxMessageVM).messagesList.Clear();
                                mustClearList = false;
                            }

                            (BindingContext as UserInboxMessageVM).messagesList.Add(item);
                        }
                        else
                        {
                            var copyList = (BindingContext as UserInboxMessageVM).messagesList.ToList();
                            // All is used as a loop here: the lambda always returns true, so every
                            // existing row is visited. A row whose day text matches the incoming
                            // row loses its header, so the same day is not headed twice.
                            copyList.All(thread => {
                                if(thread.DateTodayText == item.DateTodayText)
                                {
                                    thread.ShowTodayDateHeader = false;
                                }
                                return true;
                            });

                            (BindingContext as UserInboxMessageVM).messagesList.Add(item);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Bug("Failed To Load List Items: " + e.Message);
            }
            // A first page with no further pages to load turns isThirdScroll off.
            if (PageNo == 1)
            {
                if (!HasMore)
                    isThirdScroll = false;
            }
            Constants.DidNavigate = false;
            try
            {

                // The rotated layout turns the list 180 degrees and each row back again, so the
                // last item, the advert header, appears at the top. Lists of three rows or fewer
                // are shown unrotated in msgList order, header first, except when exactly three
                // rows include a picture or location. For example, a header plus two text messages
                // uses the plain order; a header plus four messages is five rows and is rotated.
                if ((BindingContext as UserInboxMessageVM).messagesList.ToList().Count()  <= 3)
                {
                    if ((BindingContext as UserInboxMessageVM).messagesList.ToList().Count() == 3 & hasImageOrLoc)
                    {
                        MsgListView.Rotation = 180;
                        foreach(var item in new ObservableCollection<InboxUserMessages>((BindingContext as UserInboxMessageVM).messagesList).Reverse())
                        {
                            item.AndroidRotation = 180;
                        }
                        // The exact-three-rows-with-media case also turns off both scroll flags.
                        isSecondScroll = false;
                        isThirdScroll = false;
                        pullToRefresh.IsRefreshing = true;
                    }
                    else
                    {
                        MsgListView.Rotation = 0;
                        foreach (var item in new ObservableCollection<InboxUserMessages>((BindingContext as UserInboxMessageVM).messagesList).Reverse())
                        {
                            item.AndroidRotation = 0;
                        }

                        (BindingContext as UserInboxMessageVM).messagesList = new ObservableCollection<InboxUserMessages>(msgList);
                        pullToRefresh.IsRefreshing = false;
                    }
     
                }
                else
                {
                    MsgListView.Rotation = 180;
                    foreach (var item in new ObservableCollection<InboxUserMessages>((BindingContext as UserInboxMessageVM).messagesList).Reverse())
                    {
                        item.AndroidRotation = 180;
                    }
                    pullToRefresh.IsRefreshing = true;


                }

                // Runs after the rows are installed, so for a non-owner the server's unlock state
                // replaces whatever type 4 and 5 messages set while the rows were built.
                await RefreshAdDetails(thisContact.AdID);

                await Task.Delay(450);
                MsgListView.Opacity = 1;
            }

            catch (Exception e)
            {
                Bug("Failed To Scroll List Down: " + e.Message);
            }

            // Cleared before sending because a successful send refetches and repopulates, which
            // would otherwise send the request again.
            if (TempRequestUnlockNow)
            {
                TempRequestUnlockNow = false;
                SendUserUnlockRequestMessage();
            }
            // Flags are reset only after layout is done; isAdding stays set 100 ms longer than
            // isFetching.
            isFetching = false;
            await Task.Delay(100);
            isAdding = false;
            Settings.IsFirstLoad = true;
            isSendingMessage = false;

            var hasUnread = false;
            // The shared unread counters are zeroed here; GetUnreadCount refreshes the stored
            // total at the end.
            Constants.InboxUnreadCount = 0;
            Constants.OwnedAdsUnreadCount = 0;
            Constants.RepliedAdsUnreadCount = 0;
            var InboxAdMsg = new Models.InboxAdMessages();
            foreach (Advert Ad in Response.Adverts)
            {
                // Reset for each advert, so picture messages in one advert do not affect the icon
                // recorded for another.
                var hasImage = false;
                // Only the first user's messages are checked for unread state, and an advert with no
                // users has none. Any message that has already been filtered out above is not marked.
                foreach (var message in Ad.Users.Take(1).SelectMany(user => user.Messages))
                {
                    // hasImage only reflects messages up to the current one, so the icon recorded
                    // for an unread message depends on type 2 messages at or before it. For
                    // example, [unread text, picture] records no icon, while [picture, unread
                    // text] records "imagecount".
                    hasImage = (message.MessageType == 2 ? true : hasImage);
                    if (!message.WasRead && !message.OwnerMessage)
                    {
                        // One mark-read request is sent per unread message from the other party,
                        // each awaited in turn. InboxAdMsg keeps the values from the last such
                        // message.
                        await MarkReadUserMessagesAsync(Ad.EncAdvertGuid, !FromInboxPage ? thisContact.UserGUID : thisContact.FGUID);
                        hasUnread = true;
                        InboxAdMsg = new Models.InboxAdMessages
                        {
                            AdID = thisContact.AdID,
                            BigImageUrl = (IsOwner) ? thisContact.MBigImageURL : "",
                            ImageIconSrc = (hasImage) ? "imagecount" : ""
                        };
                    }
                }
            }
            try
            {
                if (hasUnread)
                {
                    // The inbox is notified once, after all marking is done, and any exception
                    // from it is ignored.
                    UserInbox.ReadMessageIcon(this, InboxAdMsg);
                }
            }
            catch (Exception)
            {
            }

            GetUnreadCount();
            if (FromInboxPage == false)
            {
                // Opening a conversation from anywhere other than the inbox is reported as a
                // notification open, tagged with the advert headline.
                DependencyService.Get<IEventTracker>().SendEvent("notification_open", "Conversation", thisContact.UserAdHeadline);
            }
            return;
        }

        /// <summary>
        /// Despite its name, this POSTs the JSON as a UTF-8 body to the signed URL. Both the client
        /// timeout and the token cancel after 20 seconds. Exceptions, including cancellation, reach
        /// the caller. A non-success status still returns the body text, which callers accept or
        /// reject by its Status field.
        /// </summary>
        public async Task<string> ServerGetAsync(string originalUrl, JObject oJson)
        {
            string url = MakeRequest(originalUrl);
            Bug("Final Query: " + url);

            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(20);

            StringContent inputJson = new StringContent(oJson.ToString(), Encoding.UTF8, "application/json");
            Bug("Json Query Length: " + oJson.ToString().Length.ToString());

            CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            HttpResponseMessage response = await httpClient.PostAsync(url, inputJson, cts.Token);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Signed GET that returns the body text, or an empty string on any exception. The body is
        /// read through Result, which blocks inside the async method until the read completes.
        /// </summary>
        public async Task<string> ServerGetRequestAsync(string originalUrl)
        {
            try
            {
                string url = MakeRequest(originalUrl);
                Bug("Final Query: " + url);

                var httpClient = new HttpClient();
                httpClient.Timeout = TimeSpan.FromSeconds(20);

                var response = await httpClient.GetAsync(url);
                Bug(response.ToString());
                var responseText = response.Content.ReadAsStringAsync().Result;
                Bug(responseText);
                return responseText;
            }catch(Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// Signed POST of form-encoded key/value pairs with the same 20-second timeout. Exceptions
        /// are not caught here, and the body is read through Result.
        /// </summary>
        public async Task<string> ServerPostAsync(string originalUrl, List<KeyValuePair<string, string>> keys)
        {
            string url = MakeRequest(originalUrl);

            var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(20);
            httpClient.DefaultRequestHeaders.Add("Accept", "application/x-www-form-urlencoded");

            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(keys)
            };

            var response = await httpClient.SendAsync(request);

            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Appends "&amp;ts=&lt;UTC timestamp&gt;&amp;huid=&lt;user GUID&gt;" to the relative URL,
        /// computes the HMAC of that string, and returns base URL, relative URL and HMAC joined
        /// with no separator added. Any exception yields an empty string.
        /// </summary>
        public string MakeRequest(string url)
        {
            try
            {
                url += "&ts=" + getTimeStamp() + "&huid=" + Settings.UserGuid;
                // The hash covers the relative URL including ts and huid but not the server base
                // address, so the signature does not depend on which base is configured.
                var hsh = MakeHmac(url);
                return Settings.MainServerURL + url + hsh;
            }
            catch(Exception e)
            {
                Bug("Failed To Make Request Query" + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Builds the UTC time as yyyyMMddHHmmss. Month, day, hour, minute and second are
        /// left-padded to two digits, so hour 7 becomes "07" and a four-digit year always gives 14
        /// characters. Any exception yields an empty string.
        /// </summary>
        string getTimeStamp()
        {
            try
            {
                DateTime utc_now = DateTime.UtcNow;
                String mon = utc_now.Month.ToString();
                String day = utc_now.Day.ToString();
                String hr = utc_now.Hour.ToString();
                String min = utc_now.Minute.ToString();
                String sec = utc_now.Second.ToString();

                if (mon.Length < 2)
                {
                    mon = "0" + mon;
                }
                if (day.Length < 2)
                {
                    day = "0" + day;
                }
                if (hr.Length < 2)
                {
                    hr = "0" + hr;
                }
                if (min.Length < 2)
                {
                    min = "0" + min;
                }
                if (sec.Length < 2)
                {
                    sec = "0" + sec;
                }

                return utc_now.Year.ToString() + mon + day
                        + hr + min + sec;
            }catch(Exception e)
            {
                Bug("Failed To Get TimeStamp" + e.ToString());
                return "";
            }
        }
    }
}
