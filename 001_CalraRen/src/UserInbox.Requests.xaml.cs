using System;
using Newtonsoft.Json;
using Plugin.Settings;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Timers;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using System.Linq;
using CalraRen.DependencyServices;
using Microsoft.AppCenter.Analytics;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        public async Task SetUserBlocked(string aid, string uid, string uid2, string mid, bool block, bool IsFromTrash = false, int retry = 0)
        {
            ShowLoading(true);
            string queryName = "setuserblocked";
            string getCallResponse = "";
            bool block2 = false;
            if (block)
            {
                block2 = true;
            }
            else
            {
                block2 = false;
            }



            string url = "qr=" + queryName + "&aid=" + aid + "&uid=" + uid + "&uid2=" + uid2 + "&tid=" + mid + "&set=" + block2.ToString();
            Bug(queryName + " Query: " + url);
            JObject parameters = new JObject();
            parameters.Add("aid", aid);
            parameters.Add("uid", uid);
            parameters.Add("uid2", uid2);
            parameters.Add("tid", mid);
            parameters.Add("set", block2);

            Bug(queryName + " Query Json: " + parameters.ToString());
            try
            {
                getCallResponse = await ServerGetAsync(url, parameters);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await SetUserBlocked(aid, uid, uid2, mid, block, IsFromTrash, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to " + (block ? "block" : "unblock") + " the user. Please check your internet connection.");
                return;
            }

            Bug(queryName + " Response: " + getCallResponse);
            try
            {
                SearchUserMsgJson Response = JsonConvert.DeserializeObject<SearchUserMsgJson>(getCallResponse);
                string status = Response.Status;
                string procname = Response.ProcName;
                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);
                if (status == "ACK")
                {
                    ShowLoading(false);
                    if (!IsFromTrash)
                    {
                        GetUserMessagesAsync();
                    }

                    TrashOverlay.IsVisible = false;
                }
                else
                {
                    Bug(queryName + " Did Not Return ACK");
                    await DisplayAlert("Error", "There was an error deleting your messages", "OK");
                    ShowLoading(false);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error deleting your messages", "OK");
                ShowLoading(false);
            }
        }
        public async Task LoginUserAsync(string Email, string Pass, int retry = 0)
        {

            string deviceid = Settings.AppCenterInstallID;
            string currentAppVersion = Settings.AppCurrentVersion;

            string queryName = "loginuser";
            string getCallResponse = "";
            string url = "";


            url = "qr=loginuser";

            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>
            {
               new KeyValuePair<string, string>("email", Settings.UserEmail),
               new KeyValuePair<string, string>("passwd",Settings.UserPassword),
               new KeyValuePair<string, string>("AppCenterGUID",Settings.DeviceToken),
               new KeyValuePair<string, string>("version",currentAppVersion),
               new KeyValuePair<string, string>("phonetype",Device.RuntimePlatform == "Android" ? "FCM" : "APNS"),
            };

            try
            {
                getCallResponse = await ServerPostAsync(url, pairs);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await LoginUserAsync(Email, Pass, retry + 1);
                    return;
                }
                DependencyService.Get<IToast>().Show("Failed to update your unread messages. Please check your internet connection.");
                return;
            }

            Bug(queryName + " Response: " + getCallResponse);
            try
            {
                UnknownResponse Response = JsonConvert.DeserializeObject<UnknownResponse>(getCallResponse);
                string status = "";
                string procname = "";
                try
                {
                    status = Response.Status;
                    procname = Response.ProcName;
                    Bug("Server Response: " + status);
                    Bug("Server Response: " + procname);
                }
                catch (Exception e)
                {
                }

                if (status == "ACK")
                {
                    Bug("Login APP LoginUser For Unread Success");
                    LoginUserObjects loginReply = JsonConvert.DeserializeObject<LoginUserObjects>(getCallResponse);
                    Bug("Setting APP LoginUser Unread Count To: " + loginReply.UnreadMessageCount);
                    Settings.UnReadMessageCount = loginReply.UnreadMessageCount;
                    UpdateUnreadCount();

                }
                else
                {
                    Bug("Login User UnreadCount Did Not Return ACK");
                }
            }
            catch (Exception e)
            {
            }


        }

        public async Task SetUserPermDeleteHistoryDate(string aid, string uid, string settime, bool isFromTrash, int retry = 0)
        {
            ShowLoading(true);
            string queryName = "setuserpermdeletehistorydate";
            string getCallResponse = "";
            string setString = "";
            if (settime == "")
            {
                setString = "";
            }
            else
            {
                setString = "&settime=" + settime;
            }
            string url = "qr=" + queryName + "&aid=" + aid + "&uid=" + uid + setString;
            JObject parameters = new JObject();
            parameters.Add("encUserGUID", uid);

            Bug(queryName + " Query: " + url);
            Bug(queryName + " Query Json: " + parameters.ToString());
            try
            {
                getCallResponse = await ServerGetAsync(url, parameters);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await SetUserPermDeleteHistoryDate(aid, uid, settime, isFromTrash, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to delete your messages. Please check your internet connection.");
                return;
            }

            Bug(queryName + " Response: " + getCallResponse);
            try
            {
                SearchUserMsgJson Response = JsonConvert.DeserializeObject<SearchUserMsgJson>(getCallResponse);
                string status = Response.Status;
                string procname = Response.ProcName;
                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);
                if (status == "ACK")
                {
                    if (isFromTrash)
                    {
                        await MarkReadUserMessagesAsync(aid, uid);
                        ShowLoading(false);

                    }
                    else
                    {
                        await MarkReadUserMessagesAsync(aid, uid);
                        ShowLoading(false);
                        GetUserMessagesAsync();

                        TrashOverlay.IsVisible = false;
                    }
                }
                else
                {
                    Bug(queryName + " Did Not Return ACK");
                    await DisplayAlert("Error", "There was an error deleting your messages", "OK");
                    ShowLoading(false);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error deleting your messages", "OK");
                ShowLoading(false);
            }
        }

        public async Task SetUserDeleteHistoryDate(string aid, string uid, string settime, bool isFromTrash, string ouid, int retry = 0)
        {
            ShowLoading(true);
            isClicked = true;
            string queryName = "setuserdeletehistorydate";
            string getCallResponse = "";
            string setString = "";
            if (settime == "")
            {
                setString = "";
            }
            else
            {
                setString = "&settime=" + settime;
            }


            string url = "qr=" + queryName + "&aid=" + aid + "&uid=" + uid + setString;
            Bug(queryName + " Query: " + url);
            JObject parameters = new JObject();
            parameters.Add("encUserGUID", uid);
            Bug(queryName + " Query Json: " + parameters.ToString());
            try
            {
                getCallResponse = await ServerGetAsync(url, parameters);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await SetUserDeleteHistoryDate(aid, uid, settime, isFromTrash, ouid, retry + 1);
                    return;
                }
                isClicked = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to " + (isFromTrash ? "restore" : "delete") + " your messages. Please check your internet connection.");
                return;
            }

            Bug(queryName + " Response: " + getCallResponse);
            try
            {
                SearchUserMsgJson Response = JsonConvert.DeserializeObject<SearchUserMsgJson>(getCallResponse);
                string status = Response.Status;
                string procname = Response.ProcName;
                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);
                if (status == "ACK")
                {

                    string tempUID = "";
                    if (InboxMode)
                    {
                        tempUID = uid;
                    }
                    else
                    {
                        tempUID = ouid;
                    }
                    if (isFromTrash)
                    {
                        await MarkReadUserMessagesAsync(aid, tempUID);
                        isClicked = false;
                        ShowLoading(false);

                    }
                    else
                    {
                        await MarkReadUserMessagesAsync(aid, tempUID);
                        int InsertPosition = 0;
                        string AdID = "";
                        int replyCount = 0;
                        int readmessages = 0;
                        bool isowner = false;
                        foreach (InboxAdMessages msg in ((UserInboxVM)BindingContext).msgList.ToList())
                        {

                            if (msg.AdID == aid && msg.UserID == swipe_userID)
                            {
                                InsertPosition = ((UserInboxVM)BindingContext).msgList.IndexOf(msg);
                                msg.ReplyCount = msg.ReplyCount - 1;
                                replyCount = msg.ReplyCount;
                                AdID = msg.AdID;

                                ((UserInboxVM)BindingContext).msgList.Remove(msg);

                                foreach (Advert adv in SavedResponse.ToList())
                                {
                                    if (adv.EncAdvertGuid == msg.AdID)
                                    {
                                        isowner = adv.Owner;
                                        if (!adv.Owner)
                                        {
                                            foreach (Message rm in adv.Users[0].Messages)
                                            {
                                                if (!rm.WasRead)
                                                {
                                                    readmessages++;
                                                }
                                            }
                                            SavedResponse.Remove(adv);
                                        }
                                        else
                                        {
                                            foreach (User usr in adv.Users.ToList())
                                            {
                                                if (msg.AdBigImage == usr.Messages[0].Url)
                                                {
                                                    foreach (Message rm in usr.Messages.ToList())
                                                    {
                                                        if (!rm.WasRead)
                                                        {
                                                            readmessages++;
                                                        }
                                                    }
                                                    adv.Users.Remove(usr);
                                                }

                                            }
                                        }
                                    }

                                }

                                foreach (InboxAdMessages msg2 in ((UserInboxVM)BindingContext).msgList)
                                {
                                    if (msg2.AdID == AdID)
                                    {
                                        msg2.ReplyCount = replyCount;
                                    }
                                }

                                if (replyCount <= 0)
                                {
                                    if (Settings.UserInboxMode)
                                    {
                                        InboxAdMessages newmsg = new InboxAdMessages()
                                        {
                                            ShowUI = false,
                                            ShowMoreReplies = true,
                                            MoreReplyText = "This Ad Has No Replies",
                                            NoReplyYetText = "Yet",
                                            AdID = AdID
                                        };
                                        ((UserInboxVM)BindingContext).msgList.Insert(InsertPosition, newmsg);
                                    }
                                    else
                                    {
                                        // Dont Show Ads With no Messages
                                    }
                                }

                                string[] temp = msg.MessageID.Split(',');
                                string mid = msg.AdID + "," + msg.OUGUID + "," + temp[4];
                                DateTime myDate = DateTime.Parse(DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss"));
                                trashList.Insert(0, new TrashUser
                                {
                                    Headline = msg.Headline,
                                    Description = msg.Description,
                                    AdImage = msg.AdImage,
                                    DeleteRelatedAdID = mid,
                                    UserDeleteHistoryDate = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss"),
                                    DeleteHistoryDate = DateTime.SpecifyKind(myDate, DateTimeKind.Utc)
                                });
                                SetTrashCount(trashList.Count);
                            }

                        }




                        TrashOverlay.IsVisible = false;
                        if (isowner)
                        {
                            Settings.OwnerUnreadCount = Settings.OwnerUnreadCount - readmessages;
                        }
                        else
                        {
                            Settings.RepliedToUnreadCount = Settings.RepliedToUnreadCount - readmessages;
                        }

                        if (Settings.OwnerUnreadCount > 0)
                        {
                            if (Settings.OwnerUnreadCount > 9)
                            {
                                InboxSwitchUnreadOwnerImage.Source = "inbox_Unread_10";
                                InboxSwitchUnreadOwnerImage.IsVisible = true;
                            }
                            else
                            {
                                InboxSwitchUnreadOwnerImage.Source = "inbox_Unread_" + Settings.OwnerUnreadCount;
                                InboxSwitchUnreadOwnerImage.IsVisible = true;
                            }
                        }
                        else
                        {
                            InboxSwitchUnreadOwnerImage.IsVisible = false;
                        }

                        if (Settings.RepliedToUnreadCount > 0)
                        {
                            if (Settings.RepliedToUnreadCount > 9)
                            {
                                InboxSwitchUnreadReplyImage.Source = "inbox_Unread_10";
                                InboxSwitchUnreadReplyImage.IsVisible = true;
                            }
                            else
                            {
                                InboxSwitchUnreadReplyImage.Source = "inbox_Unread_" + Settings.RepliedToUnreadCount;
                                InboxSwitchUnreadReplyImage.IsVisible = true;
                            }
                        }
                        else
                        {
                            InboxSwitchUnreadReplyImage.IsVisible = false;
                        }

                        Settings.UnReadMessageCount = Settings.RepliedToUnreadCount + Settings.OwnerUnreadCount;

                        UpdateUnreadCount();
                        isClicked = false;
                        ShowLoading(false);
                    }
                }
                else
                {
                    Bug(queryName + " Did Not Return ACK");
                    await DisplayAlert("Error", "There was an error " + (isFromTrash ? "restoring" : "deleting") + @" your messages", "OK");
                    isClicked = false;
                    ShowLoading(false);
                }
            }
            catch (Exception ex)
            {
                Bug(queryName + " Did Not Return ACK");
                await DisplayAlert("Error", "There was an error " + (isFromTrash ? "restoring" : "deleting") + @" your messages", "OK");
                isClicked = false;
                ShowLoading(false);
            }
        }

        public async Task GetUserMessagesAsync()
        {
            ShowLoading(true);
            isClicked = true;
            string queryName = "searchmessage";
            string getCallResponse = "";
            string url = "qr=" + queryName;

            JObject parameters = new JObject();
            parameters.Add("encUserGUID", Settings.UserGuid);
            if (Settings.UserInboxMode)
            {
                parameters.Add("PageNo", OwnedPageNo);
            }
            else
            {
                parameters.Add("PageNo", RepliedPageNo);
            }
            parameters.Add("PerPage", 50);
            Bug(queryName + " Query Json: " + parameters.ToString());

            try
            {
                getCallResponse = await ServerGetAsync(url, parameters);
            }
            catch (Exception e)
            {
                if (retrySendCount == 3)
                {
                    await Task.Delay(3000);
                    DependencyService.Get<IToast>().Show("Failed to fetch messages. Please check your internet connection.");
                    retrySendCount = 0;
                    ShowLoading(false);
                    return;
                }
                else
                {
                    retrySendCount = retrySendCount + 1;
                }
                await Task.Delay(5000);
                if (retrySendCount == 1)
                    DependencyService.Get<IToast>().Show("Attempting to fetch messages...");
                else
                    DependencyService.Get<IToast>().Show("Fetching messages...");
                await GetUserMessagesAsync();
                isClicked = false;
                return;
            }
            retrySendCount = 0;
            Bug(queryName + " Response: " + getCallResponse);
            try
            {
                SearchUserMsgJson Response = JsonConvert.DeserializeObject<SearchUserMsgJson>(getCallResponse);
                string status = Response.Status;
                if (status == "ACK")
                {
                    Bug(queryName + " Success");
                    Analytics.TrackEvent("Inbox Search", new Dictionary<string, string>
                   {
                   { "Email", Settings.UserEmail }
                   });
                    trashList.Clear(); SavedResponse = null;

                    (BindingContext as UserInboxVM).messagesList.Clear();

                    MsgListView.ListViewCachingStrategy = Syncfusion.ListView.XForms.ListViewCachingStrategy.RecycleTemplate;
                    TrashListView.ListViewCachingStrategy = Syncfusion.ListView.XForms.ListViewCachingStrategy.RecycleTemplate;

                    SavedResponse = Response.Adverts;

                    await LoginUserAsync(Settings.UserEmail, Settings.UserPassword);

                    PopulateListView(Response.Adverts);
                    ShowLoading(false);


                }
                else
                {
                    Bug(queryName + " Did Not Return ACK");
                    await DisplayAlert("Error", "There was an error getting your messages", "OK");
                    ShowLoading(false);
                    Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "There was an error getting your messages", "OK");
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }

            if (Device.RuntimePlatform == "iOS")
            {
                isClicked = false;
            }
        }
        public async Task<string> LoginServerGetAsync(string originalUrl)
        {
            string url = MakeRequest(originalUrl);
            HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(20);

            var response = await client.GetAsync(url);
            var text = response.Content.ReadAsStringAsync().Result;
            return text;
        }
        public async Task GetTableAsync(int retry = 0)
        {
            ShowLoading(true);
            string getCallResponse = "";
            string url = "qr=gettables";
            Bug("GetTable Query: " + url);


            try
            {
                getCallResponse = await LoginServerGetAsync(url);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetTableAsync(retry + 1);
                    return;
                }
                isClicked = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the details. Please check your internet connection.");
                return;
            }

            Bug("GetTable Response: " + getCallResponse);
            try
            {
                GetTablesObjects Response = JsonConvert.DeserializeObject<GetTablesObjects>(getCallResponse);
                string status = Response.Status;
                string procname = Response.ProcName;
                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);
                if (status == "ACK")
                {
                    Bug("GetTable Success");
                    string[] tempUserDetails = Settings.SavedUserDetails.Split(',');
                    StatsOverylaySubStatsStacklayout.Children.Clear();
                    statLabels.Clear();
                    for (int i = 0; i < Response.LookupTableListList.Length; i++)
                    {
                        string fieldName = Response.LookupTableListList[i].FldName;
                        string displayCaption = Response.LookupTableListList[i].Description;
                        Frame statFrame = new Frame
                        {
                            Margin = 0,
                            BackgroundColor = Color.FromHex("#2E2020"),
                            Padding = 3,
                            BorderColor = Color.FromHex("#4D9C8888"),
                            HorizontalOptions = LayoutOptions.FillAndExpand
                        };

                        StackLayout stackLayout = new StackLayout();
                        stackLayout.Orientation = StackOrientation.Horizontal;
                        stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                        Label nameLabel = new Label();
                        nameLabel.HorizontalOptions = LayoutOptions.Start;
                        nameLabel.TextColor = Color.Gray;
                        nameLabel.Text = displayCaption;
                        nameLabel.FontSize = 14;
                        Label valueLabel = new Label();
                        valueLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                        valueLabel.HorizontalTextAlignment = TextAlignment.End;
                        valueLabel.TextColor = Color.Gray;
                        valueLabel.Text = "Test";
                        valueLabel.FontSize = 14;
                        valueLabel.ClassId = fieldName;

                        stackLayout.Children.Add(nameLabel);
                        statLabels.Add(valueLabel);
                        stackLayout.Children.Add(valueLabel);
                        statFrame.Content = stackLayout;
                        StatsOverylaySubStatsStacklayout.Children.Add(statFrame);
                    }



                    ShowLoading(false);
                    GetUserDetailsAsync();


                }
                else
                {
                    isClicked = false;
                    Bug("GetTable Did Not Return ACK");
                    DisplayAlert("Error", "There was an Error getting your Settings.", "OK");
                    ShowLoading(false);
                }
            }
            catch (Exception ex)
            {
                isClicked = false;
                DisplayAlert("Error", "There was an Error getting your Settings.", "OK");
                ShowLoading(false);
            }

            ShowLoading(false);
        }
    }
}
