using System;
using Plugin.Connectivity;
using System.Threading.Tasks;
using System.Diagnostics;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalraRen.DependencyServices;
using CalraRen.Helper;
using Syncfusion.ListView.XForms;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalraRen.Models;
using System.Net;
using System.Net.Http;
using Rg.Plugins.Popup.Services;
using PCLCrypto;
using XamForms.Controls;
using CalraRen.PopupPages;
using FFImageLoading.Forms;
using System.ComponentModel;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        async Task DeleteMessage(string adID, string userID, Models.InboxAdMessages user, string mid)
        {
            ShowLoading(true);
            isClicked = true;
            isClickedMessage = "Deleting Ad. Please wait...";

            string serverResponse = "";
            string sTimeUTC = "&settime=" + ConvertToServerUTC(DateTime.UtcNow);
            string _body = APIs.SET_USER_HISTORY_DELETE_DATE + "&aid=" + adID + "&uid=" + userID + "&mid=" + mid + sTimeUTC;

            Bug("Query: " + _body);
            try
            {
                serverResponse = await ServerGetAsync(_body);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                isClicked = false;
                return;
            }

            Bug("Response: " + serverResponse);
            try
            {
                SearchUserMsgJson jsonResponse = JsonConvert.DeserializeObject<SearchUserMsgJson>(serverResponse);
                string statusResponse = jsonResponse.Status;

                if (statusResponse == "ACK")
                {
                    (BindingContext as UserInboxVM).trashList.Add(user);
                    SetTrashCount((BindingContext as UserInboxVM).trashList.Count);

                    (BindingContext as UserInboxVM).messagesList.Remove(user);
                    try
                    {
                        otherUsers.Remove(user);
                    }
                    catch (Exception e)
                    {
                    }

                    if ((BindingContext as UserInboxVM).messagesList.Count == 0)
                    {
                        EmptyInboxAdsYouOwn.IsVisible = Settings.UserInboxMode;
                        EmptyInboxAdsYouRSVP.IsVisible = !Settings.UserInboxMode;
                    }

                    isClicked = false;
                    ShowLoading(false);

                }
                else
                {
                    isClicked = false;
                    ShowLoading(false);
                }

            }
            catch (Exception)
            {
                isClicked = false;
                ShowLoading(false);
            }

        }

        public async Task MarkReadUserMessagesAsync(string aid, string uid, int retry = 0)
        {
            string serverResponse = "";

            string _body = APIs.SEARCH_MESSAGE;

            JObject oJsonObject = new JObject();
            oJsonObject.Add("encAdvertGUID", aid);
            oJsonObject.Add("encUserGUID", Settings.UserGuid);
            oJsonObject.Add("encUserGUID2", uid);

            Bug(" Query Json: " + oJsonObject.ToString());

            try
            {
                serverResponse = await ServerPostAsync(_body, oJsonObject);
            }
            catch (Exception e)
            {
                Bug("Mark Messages As Read Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await MarkReadUserMessagesAsync(aid, uid, retry + 1);
                    return;
                }
                DependencyService.Get<IToast>().Show("Failed to mark your messages as read. Please check your internet connection.");
                return;
            }

            Bug("Server Response: " + serverResponse);
            try
            {
                SearchUserMsgJson jsonResponse = JsonConvert.DeserializeObject<SearchUserMsgJson>(serverResponse);
                string statusResponse = jsonResponse.Status;
                string procName = jsonResponse.ProcName;

                Bug("Server Response: " + statusResponse);
                Bug("Server Response: " + procName);

                if (statusResponse == "ACK")
                {
                    Bug(" Success");
                    if(Settings.UserInboxMode)
                    {
                        Settings.OwnerUnreadCount -= 1;
                    }
                    else
                    {
                        Settings.RepliedToUnreadCount -= 1;
                    }
                    Settings.UnReadMessageCount -= 1;
                }
                else
                {
                    Bug(" Did Not Return ACK");
                }

            }
            catch (Exception)
            {
            }

        }

        private void PopulateListView(List<Advert> ResAds)
        {
            OwnedAds = new ObservableCollection<Advert>();
            RepliedAds = new ObservableCollection<Advert>();
            threadCount = 0;
            foreach (var ad in ResAds)
            {
                if (ad.Owner)
                {

                    OwnedAds.Add(ad);
                }
                else
                {
                    RepliedAds.Add(ad);
                }
            }
            PopulateOwnedAds();
            PopulateRepliedAds();

            GetBadgeCount();
            UpdateBadges();
            GetTrashCount();
            SetTrashCount((BindingContext as UserInboxVM).trashList.Count());

            isClicked = false;
            ShowLoading(false);

        }

        private void PopulateRepliedAds()
        {
            Settings.RepliedToUnreadCount = 0;
            var newMessages = new ObservableCollection<Models.InboxAdMessages>();

            isAdding = true;

            foreach (var ad in RepliedAds)
            {
                foreach (var user in ad.Users.Where(u => !IsInTrash(u)))
                {
                    threadCount++;
                    string unlockIcon = "";
                    string imgLocDescription = "";


                    if (user.Messages[0].UnlockGrantedMessage)
                    {
                        unlockIcon = "picsunlockreq";
                        imgLocDescription = "Pic Unlock Granted";
                    }
                    else if (user.Messages[0].ThreadImage == 2)
                    {
                        imgLocDescription = "New Picture Received";
                    }
                    else if (user.Messages[0].LocationMessage)
                    {
                        imgLocDescription = "New Location Received";
                    }
                    else if (user.Messages[0].MessageType == 1 && user.Messages[0].WasRead == false)
                    {
                        imgLocDescription = "New Message Received";
                    }

                    var inboxMessage = new Models.InboxAdMessages
                    {
                        AdID = ad.EncAdvertGuid,
                        Headline = WebUtility.HtmlDecode(ad.Headline),
                        Description = "\"" + WebUtility.HtmlDecode(user.Messages[0].Body) + "\"",
                        OwnerID = ad.OwnerGuid,

                        ReplierID = user.EncUserGuid,
                        CompareID = ad.CompareGUID,
                        ThumbUrl = ad.ThumbUrl,

                        BigImageUrl = ad.Url,
                        Latitude = ad.Lat,
                        Longitude = ad.Lng,
                        IsExpired = false,
                        IsHidden = !ad.Active,
                        IsFlagged = false,
                        IsOwner = false,
                        Status = AdStatus.Active,
                        IsOnline = ad.IsOnline,
                        Classification = InboxClassification.Advert,
                        Host = ad.Host,
                        ImagesUnlocked = ad.ImagesUnlocked,
                        ImagesUnlockedSrc = ad.ImagesUnlocked ? "imageunlocked" : "imagelock",
                        ImageCount = ad.ImageCnt,
                        MessageIconSrc = user.Messages[0].WasRead ? "letter_read" : "letter",
                        ImageIconSrc = unlockIcon != "" ? unlockIcon : user.Messages[0].ThreadImage == 0 ? "" : user.Messages[0].ThreadImage == 1 ? "imagecount" : "imagecount_unread",
                        LocationIconSrc = user.Messages[0].LocationMessage ? "inboxlocation" : "",
                        ImgLocDescription = imgLocDescription,
                        PhotoCount = ad.ImageCnt == 1 ? "" : "+" + (ad.ImageCnt - 1).ToString(),
                        Category = ad.Category.ToLower() + "badge.png",
                        LastMessageDate = user.Messages[0].LastMessageDate,
                        FirstMessageID = user.Messages[0].FirstMessageID,
                        MessageOwnerID = user.EncUserGuid,
                        encThreadGUID = user.Messages[0].encThreadGUID
                    };
                    
                    if(!Settings.UserInboxMode)
                    {
                        if (!(BindingContext as UserInboxVM).messagesList.Any(p => p.BigImageUrl == inboxMessage.BigImageUrl))
                        {
                            newMessages.Add(inboxMessage);
                        }
                    }
                }
            }
            newMessages = new ObservableCollection<Models.InboxAdMessages>(newMessages);

            foreach (var user in newMessages)
            {
                if (!Settings.UserInboxMode)
                {
                    (BindingContext as UserInboxVM).messagesList.Add(user);
                }
            }

            isAdding = false;

            UpdateBadges();
            EmptyInboxAdsYouOwn.IsVisible = (BindingContext as UserInboxVM).messagesList.Count == 0 && Settings.UserInboxMode;
            EmptyInboxAdsYouRSVP.IsVisible = (BindingContext as UserInboxVM).messagesList.Count == 0 && !Settings.UserInboxMode;
        }

        private void PopulateOwnedAds()
        {
            Settings.OwnerUnreadCount = 0;
            otherUsers = new ObservableCollection<Models.InboxAdMessages>();
            var newMessages = new ObservableCollection<Models.InboxAdMessages>();
            foreach (var ad in OwnedAds)
            {
                foreach (var user in ad.Users.Where(u => !IsInTrash(u)))
                {
                    if (!string.IsNullOrEmpty(user.EncUserGuid))
                    {


                        string unlockIcon = "";
                        string imgLocDescription = "";

                        if (user.Messages[0].UnlockRequestMessage)
                        {
                            unlockIcon = "picsunlocked";
                            imgLocDescription = "Pic Unlock Requested";
                        }
                        else if (user.Messages[0].ThreadImage == 2)
                        {
                            imgLocDescription = "New Picture Received";
                        }
                        else if (user.Messages[0].LocationMessage)
                        {
                            imgLocDescription = "New Location Received";
                        }
                        else if (user.Messages[0].MessageType == 1 && user.Messages[0].WasRead == false)
                        {
                            imgLocDescription = "New Message Received";
                        }


                        var inboxMessage = new Models.InboxAdMessages
                        {
                            AdID = ad.EncAdvertGuid,
                            Headline = WebUtility.HtmlDecode(ad.Headline),
                            Description = "\"" + WebUtility.HtmlDecode(user.Messages[0].Body) + "\"",

                            OwnerID = ad.OwnerGuid,

                            ReplierID = user.EncUserGuid,
                            CompareID = ad.CompareGUID,
                            ThumbUrl = user.Messages[0].ThumbUrl,

                            BigImageUrl = user.Messages[0].Url,
                            Latitude = ad.Lat,
                            Longitude = ad.Lng,

                            IsExpired = ad.Expired,
                            IsHidden = !user.Messages[0].Active,
                            IsFlagged = ad.Flagged,
                            Status = AdStatus.Active,
                            SetMoreReplies = ad.SetMoreReplies,
                            Classification = InboxClassification.User,
                            Host = ad.Host,
                            ImagesUnlocked = ad.ImagesUnlocked,
                            IsOnline = user.Messages[0].IsOnline,
                            MessageIconSrc = user.Messages[0].WasRead ? "letter_read" : "letter",
                            ImageIconSrc = unlockIcon != "" ? unlockIcon : user.Messages[0].ThreadImage == 0 ? "" : user.Messages[0].ThreadImage == 1 ? "imagecount" : "imagecount_unread",
                            LocationIconSrc = user.Messages[0].LocationMessage ? "inboxlocation" : "",
                            ImgLocDescription = imgLocDescription,
                            LastMessageDate = user.Messages[0].LastMessageDate,
                            FirstMessageID = user.Messages[0].FirstMessageID,
                            MessageOwnerID = user.EncUserGuid,
                            ImageCount = user.Messages[0].ImageCnt,
                            PhotoCount = user.Messages[0].ImageCnt == 1 ? "" : "+" + (user.Messages[0].ImageCnt - 1).ToString(),
                            encThreadGUID = user.Messages[0].encThreadGUID
                        };


                        if (Settings.UserInboxMode)
                        {
                            newMessages.Add(inboxMessage);
                        }


                    }
                }
            }

            newMessages = new ObservableCollection<Models.InboxAdMessages>(newMessages);

            foreach (var user in newMessages)
            {
                if (!(BindingContext as UserInboxVM).messagesList.Any(p => p.BigImageUrl == user.BigImageUrl))
                {
                    (BindingContext as UserInboxVM).messagesList.Add(user);
                }
            }

            isAdding = false;

            UpdateBadges();
            EmptyInboxAdsYouOwn.IsVisible = (BindingContext as UserInboxVM).messagesList.Count == 0 && Settings.UserInboxMode;
            EmptyInboxAdsYouRSVP.IsVisible = (BindingContext as UserInboxVM).messagesList.Count == 0 && !Settings.UserInboxMode;
        }

        private async void pullToRefresh_Refreshing(object sender, EventArgs e)
        {
            pullToRefresh.IsRefreshing = true;
            pullToRefresh.IsRefreshing = false;

            if (Settings.UserInboxMode)
                OwnedPageNo = 1;
            else
                RepliedPageNo = 1;

            didReachedEnd = false;
            hasShownEndToast = false;
                        
            (BindingContext as UserInboxVM).trashList.Clear();
            (BindingContext as UserInboxVM).messagesList.Clear();
            (BindingContext as UserInboxVM).permaDeletedList.Clear();

            await GetUserMessages();
            calendarIcon.Source = await HelperMethods.Instance.GetExpiredAds(false);
            Settings.UnReadMessageCount = await HelperMethods.Instance.GetUnreadMessageCount(false);
            UpdateUnreadCount();
            UpdateBadges();
        }

        private void ListView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            Bug(DateTime.UtcNow.ToString());
            var message = e.ItemData as Models.InboxAdMessages;

            if (message.Classification == InboxClassification.Advert && message.IsOwner)
            {
                e.Cancel = true;
            }

        }
        void ImageOverlay_Tapped(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                var item = ((sender as CachedImage).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter.ToString();
                Models.InboxAdMessages adMessage = new Models.InboxAdMessages();
                foreach (Models.InboxAdMessages message in (BindingContext as UserInboxVM).messagesList.ToList())
                {
                    if (item == message.AdID)
                    {
                        adMessage = message;
                        break;
                    }
                }
                if (adMessage.IsFlagged)
                {
                    DisplayAlert("This Ad has been Flagged.", "If you want to Update this Ad so it no longer Violates our Terms of Service go to the Calendar Ad Management Screen to Edit & Repost it.", "Ok");
                    isClicked = false;
                }
                else if (adMessage.IsExpired)
                {
                    DisplayAlert("This Ad is Expired.", "If you want your Ad to show on the Looking Screen again you can Edit & Repost it on your Calendar.", "Ok");
                    isClicked = false;
                }
                else if (adMessage.IsHidden)
                {
                    DisplayAlert("This Ad is Hidden.", "If you want your Ad to show on the Looking Screen you can Unhide it on your Calendar.", "Ok");
                    isClicked = false;
                }
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }

        }

        async void TravelHostImage_Tapped(object sender, EventArgs e)
        {
            if (!isClicked)
            {

                ShowLoading(true);
                var item = ((sender as CachedImage).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter.ToString();
                isClicked = true;
                isClickedMessage = "Fetching ad location. Please wait...";

                Models.InboxAdMessages adMessage = new Models.InboxAdMessages();
                foreach (Models.InboxAdMessages message in (BindingContext as UserInboxVM).messagesList.ToList())
                {
                    if (item == message.AdID)
                    {
                        adMessage = message;
                        break;
                    }
                }
                if (adMessage.IsFlagged)
                {
                    DisplayAlert("This Ad has been Flagged.", "If you want to Update this Ad so it no longer Violates our Terms of Service go to the Calendar Ad Management Screen to Edit & Repost it.", "Ok");
                    isClicked = false;
                    isClickedMessage = "";
                }
                else if (adMessage.IsExpired)
                {
                    DisplayAlert("This Ad is Expired.", "If you want your Ad to show on the Looking Screen again you can Edit & Repost it on your Calendar.", "Ok");
                    isClicked = false;
                    isClickedMessage = "";
                }
                else if (adMessage.IsHidden)
                {
                    DisplayAlert("This Ad is Hidden.", "If you want your Ad to show on the Looking Screen you can Unhide it on your Calendar.", "Ok");
                    isClicked = false;
                    isClickedMessage = "";
                }
                else
                {
                    CurOverlay = "MapPopup";
                    await SaveCircularImage(adMessage.ThumbUrl, adMessage.Host);
                    await PopupNavigation.Instance.PushAsync(new CalraRen.PopupPages.AdMapPage(adMessage.Latitude, adMessage.Longitude, adMessage.ThumbUrl), true);
                    isClicked = false;
                    isClickedMessage = "";
                }
                ShowLoading(false);
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }


        async void DeleteMessagesUserImageTapped(object sender, EventArgs e)
        {
            if (await DisplayAlert("Send to Trash?", "Are you sure you want to send this Thread to the Trash?", "Confirm", "Cancel"))
            {
                isClickedMessage = "Adding thread to trash. Please wait...";

                var image = sender as Xamarin.Forms.Image;
                var item = ((image.GestureRecognizers[0] as TapGestureRecognizer).CommandParameter.ToString());
                Models.InboxAdMessages adMessage = new Models.InboxAdMessages();

                foreach (Models.InboxAdMessages message in (BindingContext as UserInboxVM).messagesList.ToList())
                {
                    if (item == message.AdID && image.ClassId.ToString() == message.ReplierID)
                    {
                        adMessage = message;
                        break;
                    }
                }
                ShowLoading(true);

                List<Advert> adsList = Settings.UserInboxMode ? OwnedAds.ToList() : RepliedAds.ToList();
                foreach (var ad in adsList)
                {
                    if (ad.EncAdvertGuid == adMessage.AdID)
                    {
                        foreach (var user in ad.Users)
                        {
                            if (user.EncUserGuid == adMessage.ReplierID)
                            {
                                foreach (var message in user.Messages)
                                {
                                    if (!message.WasRead)
                                    {
                                        await MarkReadUserMessagesAsync(adMessage.AdID, Settings.UserInboxMode ? adMessage.ReplierID : adMessage.OwnerID);
                                    }
                                }
                            }
                        }
                    }
                }
                DeleteMessage(adMessage.AdID, adMessage.ReplierID, adMessage, adMessage.FirstMessageID);
            }
        }


        async void ThumbImage_Tapped(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                var item = ((sender as CachedImage).GestureRecognizers[0] as TapGestureRecognizer).CommandParameter.ToString();
                Models.InboxAdMessages adMessage = new Models.InboxAdMessages();
                foreach (Models.InboxAdMessages message in (BindingContext as UserInboxVM).messagesList.ToList())
                {
                    if (item == message.AdID)
                    {
                        adMessage = message;
                        break;
                    }
                }
                CurOverlay = "BigImagePopup";
                await PopupNavigation.Instance.PushAsync(new CalraRen.PopupPages.BigImagePopupPage(adMessage), true);
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }

        }

        async void UserThumbImage_Tapped(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                var image = sender as CachedImage;
                var item = ((image.GestureRecognizers[0] as TapGestureRecognizer).CommandParameter.ToString());
                Models.InboxAdMessages adMessage = new Models.InboxAdMessages();
                foreach (Models.InboxAdMessages message in (BindingContext as UserInboxVM).messagesList.ToList())
                {
                    if (item == message.AdID && image.ClassId.ToString() == message.ReplierID)
                    {

                        adMessage = message;
                        break;
                    }
                }
                CurOverlay = "BigImagePopup";
                await PopupNavigation.Instance.PushAsync(new CalraRen.PopupPages.BigImagePopupPage(adMessage), true);
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        async void TrashIcon_Tapped(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                isClicked = true;
                CurOverlay = "TrashPopup";
                await PopupNavigation.Instance.PushAsync(new CalraRen.PopupPages.TrashPage((BindingContext as UserInboxVM)), true);
                isClicked = false;
            }
        }

        async void InfoIcon_Tapped(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                var item = (sender as BoxView).ClassId.ToString();
                Models.InboxAdMessages adMessage = new Models.InboxAdMessages();
                foreach (Models.InboxAdMessages message in (BindingContext as UserInboxVM).messagesList.ToList())
                {
                    if (message.ThumbUrl == item)
                    {
                        adMessage = message;
                    }
                }
                MsgListView.SelectedItem = adMessage;

                bool popAnswer = await DisplayAlert("", "This user has replied to your Ad: \n\n\"" + adMessage.Headline + "\"", "Report", "Dismiss");
                MsgListView.SelectedItem = null;
                if (popAnswer)
                {
                    var reportPage = new ReportUserPage(adMessage.AdID, adMessage.encThreadGUID);
                    bool reported = await reportPage.Show();
                    await PopupNavigation.Instance.PopAsync();
                    if (reported)
                    {
                        DisplayAlert("Report Sent", "\nThanks for helping keep LookingList safe.", "Ok");
                        DependencyService.Get<IToast>().Show("Blocking now. Please wait…");

                        isClicked = true;
                        ShowLoading(true);
                        await SetUserBlocked(adMessage.MessageOwnerID, adMessage.OwnerID, adMessage, false);

                        await Task.Delay(1000);

                        await SetUserBlocked(adMessage.OwnerID, adMessage.MessageOwnerID, adMessage, true);
                        isClicked = false;
                        isClickedMessage = "";
                    }

                }




            }
        }
        private void GetBadgeCount()
        {
            Settings.OwnerUnreadCount = OwnedAds.SelectMany(ad => ad.Users).SelectMany(user => user.Messages).Count(message => !message.WasRead);
            Settings.RepliedToUnreadCount = RepliedAds.SelectMany(ad => ad.Users).SelectMany(user => user.Messages).Count(message => !message.WasRead);
            Settings.UnReadMessageCount = Settings.OwnerUnreadCount + Settings.RepliedToUnreadCount;
        }

        private void GetTrashCount()
        {
            (BindingContext as UserInboxVM).trashList.Clear();
            foreach (var ad in OwnedAds.Concat(RepliedAds))
            {
                foreach (var user in ad.Users.Where(IsInTrash))
                {
                    (BindingContext as UserInboxVM).trashList.Add(new Models.InboxAdMessages
                    {
                        AdID = ad.EncAdvertGuid,
                        Headline = WebUtility.HtmlDecode(ad.Headline),
                        Description = "\"" + WebUtility.HtmlDecode(user.Messages[0].Body) + "\"",
                        OwnerID = ad.OwnerGuid,
                        ReplierID = user.EncUserGuid,
                        ThumbUrl = ad.ThumbUrl
                    });
                }
            }
        }

        private bool IsInTrash(User user)
        {
            return !string.IsNullOrEmpty(user.UserDeleteHistoryDate) && !CheckIfDeletedHasNewMsg(DateTime.Parse(user.UserDeleteHistoryDate, System.Globalization.CultureInfo.InvariantCulture), user);
        }

        private void UpdateBadges()
        {
            InboxSwitchUnreadOwnerImage.IsVisible = Settings.OwnerUnreadCount > 0;
            InboxSwitchUnreadOwnerImage.Source = "inbox_Unread_" + (Settings.OwnerUnreadCount > 9 ? "10" : Settings.OwnerUnreadCount.ToString());
            InboxSwitchUnreadReplyImage.IsVisible = Settings.RepliedToUnreadCount > 0;
            InboxSwitchUnreadReplyImage.Source = "inbox_Unread_" + (Settings.RepliedToUnreadCount > 9 ? "10" : Settings.RepliedToUnreadCount.ToString());
        }

        private Task GetUserMessages()
        {
            return GetUserMessagesAsync();
        }

        private string ConvertToServerUTC(DateTime time)
        {
            return time.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        private Task SaveCircularImage(string imageURL, bool IsHost)
        {
            return Calendar_DayAds.SaveCircularImage(imageURL, IsHost);
        }

        public Task SetUserBlocked(string uid, string uid2, Models.InboxAdMessages adMessage, bool block)
        {
            return SetUserBlocked(adMessage.AdID, uid, uid2, adMessage.encThreadGUID, block);
        }

        async void BlockUser_Tapped(object sender, EventArgs e)
        {
            if (isClicked)
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
                return;
            }
            var image = sender as Xamarin.Forms.Image;
            var item = (image.GestureRecognizers[0] as TapGestureRecognizer).CommandParameter?.ToString();
            Models.InboxAdMessages adMessage = (BindingContext as UserInboxVM).messagesList.FirstOrDefault(message => item == message.AdID && image.ClassId == message.ReplierID);
            if (adMessage != null && await DisplayAlert("Block User?", "Are you sure you want to block this user?", "Confirm", "Cancel"))
            {
                isClicked = true;
                isClickedMessage = "Blocking now. Please wait…";
                await SetUserBlocked(Settings.UserGuid, Settings.UserInboxMode ? adMessage.ReplierID : adMessage.OwnerID, adMessage, true);
                isClicked = false;
                isClickedMessage = "";
            }
        }

        public async Task<string> ServerPostAsync(string originalUrl, JObject oJson)
        {
            string url = MakeRequest(originalUrl);
            Bug("Final Query: " + url);
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);
            var content = new StringContent(oJson.ToString(), Encoding.UTF8, "application/json");
            Bug("Json Query Length: " + oJson.ToString().Length);
            var response = await client.PostAsync(url, content);
            string server_response = response.Content.ReadAsStringAsync().Result;
            return server_response;
        }

        public async Task<string> ServerGetAsync(string originalUrl)
        {
            string responseBody;

            try
            {
                string url = MakeRequest(originalUrl);
                Bug("Final Query: " + url);
                var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(20);

                HttpResponseMessage response = await client.GetAsync(url);
                Bug(response.ToString());
               
                responseBody = response.Content.ReadAsStringAsync().Result;

                Bug(responseBody);

                return responseBody;
            }
            catch (Exception e)
            {
                return "";
            }

        }


        public string MakeRequest(string url)
        {
            try
            {
                url = url + "&ts=" + getTimeStamp() + "&huid=" + Settings.UserGuid;
                string hmac = MakeHmac(url);

                return Settings.MainServerURL + url + hmac;
            }
            catch (Exception e)
            {
                Bug("Failed To Make Request Query" + e.ToString());
                return "";
            }
        }

        public string MakeRequest(string url, bool willGoSB)
        {
            try
            {
                url = url + "&ts=" + getTimeStamp() + "&huid=" + Settings.UserGuid;
                string hmac = MakeHmac(url);

                return (willGoSB ? "https://api-sb.example/appserver?" : APIs.MAIN_URL) + url + hmac;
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
                DateTime now = DateTime.UtcNow;
                return now.Year.ToString()
                    + now.Month.ToString("00")
                    + now.Day.ToString("00")
                    + now.Hour.ToString("00")
                    + now.Minute.ToString("00")
                    + now.Second.ToString("00");
            }
            catch (Exception e)
            {
                Bug("Failed To Get TimeStamp" + e.ToString());
                return "";
            }
        }

        public string MakeHmac(string data)
        {
            byte[] keyData = Encoding.UTF8.GetBytes(Settings.UserSecret);
            byte[] digData = Encoding.UTF8.GetBytes(data);
            var mac = WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacSha256);
            var key = mac.CreateHash(keyData);

            key.Append(digData);

            // Extract the MAC.
            var myMac = key.GetValueAndReset();
            // Convert the MAC bytes to lowercase hexadecimal.
            var sb = new StringBuilder();
            for (int i = 0; i < myMac.Length; i++)
            {
                sb.Append(myMac[i].ToString("X2"));
            }

            string hmac = sb.ToString().Replace("-", "").ToLower();

            return "&hmac=" + hmac;
        }

        void Bug(string msg)
        {
            try
            {
#if DEBUG
                Debug.WriteLine(msg);
#endif
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.ToString());
            }
        }
    }
}
