/*
 * Sends text, picture and location messages in one conversation to the server and acts on the
 * reply, as part of the UserInboxMessage page. The three send methods build the same JSON head
 * from thisContact, picking fields by FromInboxPage and IsOwner, add their own payload, post it
 * through ServerGetAsync and read Status and ErrorDesc from the answer. An ACK moves the thread to
 * the top of UserInbox, resets PageNo to 1, sets isSendingMessage and reloads the messages; a
 * banned user is sent to BannedUserPage, while a blocked thread or other error pops the page. A
 * location send first finds the device position, downloads a map image to a file and stores the
 * coordinates and ImageToSend before calling the location sender. The tap handlers open the tapped
 * advert or act on unlock labels by their ClassId.
 */
using FFImageLoading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using Syncfusion.ListView.XForms;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using CalraRen.Helper;
using CalraRen.Models;

using Console = System.Console;


/// <summary>
/// Public UserInboxMessage Class Codebehind
/// </summary>
namespace CalraRen
{
  /// <summary>
  /// Default Class
  /// </summary>
  public partial class UserInboxMessage : ContentPage
  {
    #region Get Checks
    /// <summary>
    /// Posts one text message. It returns at once while isSendingMessage is set; this method only
    /// ever sets that flag, on ACK, just before the reload starts.
    /// </summary>
    public async Task SendUserMessagesAsync(string msgBody)
    {
      if (isSendingMessage) return;
      try
      {
        // A null msgBody throws here and lands in the catch, which shows the same empty-message
        // alert as a zero length; text of only spaces passes, since only Length is checked.
        if (msgBody.Length < 1)
        {
          Bug("Conversation MsgBody was empty");
          DisplayAlert("Error Sending Your Message", "You can not send an Empty Message. Please enter some Text before you hit send.", "OK");
          return;
        }
      }
      catch (Exception ex)
      {
        Bug("Conversation MsgBody had an error checking it's length");
        DisplayAlert("Error Sending Your Message", "You can not send an Empty Message. Please enter some Text before you hit send.", "OK");
        return;
      }
      ShowLoading(true);
      var ret = "";
      var query = APIs.CREATE_MESSAGE;
      var json = new JObject();

      // thumbUrl is only filled when the page was not opened from the inbox, where the owner gets
      // the big image URL and others the small one; from the inbox it stays empty and the
      // thumbnail comes from another branch below.
      string thumbUrl = "";
      if (!FromInboxPage)
      {
        thumbUrl = IsOwner ? thisContact.MBigImageURL : thisContact.MImageURL;
      }
      // Not from the inbox, the advert id is decAdID and the two user ids are UserGUID2 then
      // UserGUID; from the inbox they are AdID, the signed-in Settings.UserGuid and FGUID.
      json.Add("encAdvertGUID", !FromInboxPage ? thisContact.decAdID : thisContact.AdID);
      json.Add("encUserGUID", !FromInboxPage ? thisContact.UserGUID2 : Settings.UserGuid);
      json.Add("encUserGUID2", !FromInboxPage ? thisContact.UserGUID : thisContact.FGUID);
      json.Add("encLastMessageGUID", LastMsgGUID);
      json.Add("Body", msgBody);
      // From the inbox page a non-owner's image URLs come from the first item of messagesList, so
      // that list must hold at least one item; otherwise ToList()[0] throws before any request is
      // made and outside any catch.
      json.Add("ImageURL", !FromInboxPage ? thisContact.MBigImageURL : IsOwner ? AdvertThumbImage : (BindingContext as UserInboxMessageVM).messagesList.ToList()[0].BigAdImage);
      json.Add("ThumbImageURL", !FromInboxPage ? thumbUrl : IsOwner ? AdvertThumbImage : (BindingContext as UserInboxMessageVM).messagesList.ToList()[0].AdImage);
      Bug("Query Json: " + json.ToString());
      try
      {
        // ServerGetAsync returns the raw response text, which is parsed below.
        ret = await ServerGetAsync(query, json);
      }
      catch (Exception ex)
      {
        // On a transport failure it waits, clears isClicked and the spinner and shows an error;
        // the message is not sent again and the typed text stays in the entry.
        Bug("Send Message Failed, Retrying: " + ex.ToString());
        await WaitForRetry();
        isClicked = false;
        ShowLoading(false);
        await DisplayAlert("Error", "There was an Error sending this Message.", "OK");
        return;
      }
      Bug("Response: " + ret);

      try
      {
        // If the reply can't be parsed, or a field read below is null, the exception goes to the
        // outer catch at the end.
        var response = JsonConvert.DeserializeObject<UnknownResponse>(ret);
        string err = response.ErrorDesc;
        string stat = response.Status;
        string proc = response.ProcName;
        Bug("Server Response: " + stat);
        Bug("Server Response: " + proc);

        // BANNEDUSER marks Settings.IsBanned and pushes BannedUserPage unless the top page's type
        // name already contains that name, so repeated sends don't stack the page.
        if (stat == "ERR" && err.Contains("BANNEDUSER"))
        {
          Settings.IsBanned = true;
          Settings.UserEmail = Settings.UserEmail;
          Settings.UserPassword = Settings.UserPassword;
          if (!Navigation.NavigationStack.Last().ToString().Contains("BannedUserPage"))
          {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new View.BannedUserPage(Settings.UserEmail));
          }
          return;
        }

        // On ACK the thread summary (advert, text, owner flag, big image) goes to
        // UserInbox.BringToTop; any exception there is swallowed so the send still counts as done.
        if (stat == "ACK")
        {
          Bug("Success");
          AdToExpand = "";
          try
          {
            Models.InboxAdMessages nInbox = new Models.InboxAdMessages();
            nInbox.AdID = thisContact.AdID;
            nInbox.Description = msgBody;
            nInbox.IsOwner = IsOwner;
            nInbox.BigImageUrl = thisContact.MBigImageURL;
            UserInbox.BringToTop(this, nInbox);
          }
          catch (Exception ex)
          {
          }
          ReplyText_Entry.Text = "";
          isClicked = false;
          // PageNo goes back to 1 and isSendingMessage is set before GetUserMessagesAsync(false),
          // which is not awaited, so the reload starts from the first page while later sends
          // return early.
          PageNo = 1;
          isSendingMessage = true;
          GetUserMessagesAsync(false);
        }
        else if (response.ErrorDesc.Contains("THREAD BLOCKED"))
        {
          ReplyText_Entry.Text = "";
          DisplayAlert("Thread Blocked", "You have been Blocked on this Thread.", "Okay");
          Application.Current.MainPage.Navigation.PopAsync();
        }
        else
        {
          // Any other answer waits for the alert to close before hiding the spinner and popping
          // the page.
          Bug("Did Not Return ACK");
          ReplyText_Entry.Text = "";
          await DisplayAlert("Error", "There was an Error sending this Message.", "OK");
          isClicked = false;
          ShowLoading(false);
          Application.Current.MainPage.Navigation.PopAsync();
        }
      }
      catch (Exception ex)
      {
        // A failure while handling the reply still clears the entry and reloads the messages, so
        // the list shows whatever the server stored.
        isClicked = false;
        ReplyText_Entry.Text = "";
        GetUserMessagesAsync(false);
        await DisplayAlert("Error", "There was an Error sending this Message.", "OK");
      }
      // Reached by every path that does not return early; the empty-text and banned paths skip it.
      isClicked = false;
    }
    /// <summary>
    /// Posts the picture at the path in ImageToSend with a fixed body text; retry counts how many
    /// times it has already called itself.
    /// </summary>
    public async Task SendUserImageAsync(int retry = 0)
    {
      if (isSendingMessage) return;
      ShowLoading(true);
      var ret = "";
      var query = APIs.CREATE_MESSAGE_PICTURE;
      var json = new JObject();
      string thumbUrl = "";
      if (!FromInboxPage)
      {
        thumbUrl = IsOwner ? thisContact.MBigImageURL : thisContact.MImageURL;
      }
      json.Add("encAdvertGUID", !FromInboxPage ? thisContact.decAdID : thisContact.AdID);
      json.Add("encUserGUID", !FromInboxPage ? thisContact.UserGUID2 : Settings.UserGuid);
      json.Add("encUserGUID2", !FromInboxPage ? thisContact.UserGUID : thisContact.FGUID);
      json.Add("encLastMessageGUID", LastMsgGUID);
      json.Add("Body", "You have received a picture");
      json.Add("ImageURL", !FromInboxPage ? thisContact.MBigImageURL : IsOwner ? AdvertThumbImage : (BindingContext as UserInboxMessageVM).messagesList.ToList()[0].BigAdImage);
      json.Add("ThumbImageURL", !FromInboxPage ? thumbUrl : IsOwner ? AdvertThumbImage : (BindingContext as UserInboxMessageVM).messagesList.ToList()[0].AdImage);

      // The file is read and base64 encoded into Images, then read again into ThumbImages, so both
      // arrays carry the same bytes labelled image/png. A missing file throws from ReadAllBytes
      // before the request, outside any catch.
      JArray jarray = new JArray();
      string imageURL = ImageToSend;
      byte[] imageArray = System.IO.File.ReadAllBytes(imageURL);
      var jimage = new JObject();
      string base64ImageRepresentation = Convert.ToBase64String(imageArray);
      jimage.Add("ContentType", "image/png");
      jimage.Add("ImageData", base64ImageRepresentation);
      jarray.Add(jimage);
      json.Add("Images", jarray);

      JArray jthumbarray = new JArray();
      byte[] thumbImageArray = System.IO.File.ReadAllBytes(imageURL);
      var jthumbimage = new JObject();
      string thumbbase64ImageRepresentation = Convert.ToBase64String(thumbImageArray);
      jthumbimage.Add("ContentType", "image/png");
      jthumbimage.Add("ImageData", thumbbase64ImageRepresentation);
      jthumbarray.Add(jthumbimage);
      json.Add("ThumbImages", jthumbarray);

      Bug("Query Json: " + json.ToString());
      try
      {
        ret = await ServerGetAsync(query, json);
      }
      catch (Exception ex)
      {
        // On a transport failure it waits, then calls itself again, up to 3 times. The request is
        // rebuilt from current state, including ImageToSend.
        Bug("Send Image Failed, Retrying: " + ex.ToString());
        if (retry < 3)
        {
          await WaitForRetry();
          // Worked count: calls run with retry 0, 1, 2 and 3, since 3 < 3 is false, so a dead
          // network gives four requests before the toast.
          await SendUserImageAsync(retry + 1);
          return;
        }
        ShowLoading(false);
        DependencyService.Get<DependencyServices.IToast>().Show("Failed to send the picture. Please check your internet connection.");
        return;
      }
      Bug("Response: " + ret);
      try
      {
        // The reply is handled as in SendUserMessagesAsync, parsed as ImageMessageSentResponse.
        var response = JsonConvert.DeserializeObject<ImageMessageSentResponse>(ret);
        string err = response.ErrorDesc;
        string stat = response.Status;
        string proc = response.ProcName;
        Bug("Server Response: " + stat);
        Bug("Server Response: " + proc);

        if (stat == "ERR" && err.Contains("BANNEDUSER"))
        {
          Settings.IsBanned = true;
          Settings.UserEmail = Settings.UserEmail;
          Settings.UserPassword = Settings.UserPassword;
          if (!Navigation.NavigationStack.Last().ToString().Contains("BannedUserPage"))
          {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new View.BannedUserPage(Settings.UserEmail));
          }
          return;
        }

        if (stat == "ACK")
        {
          Bug("Success");
          AdToExpand = "";
          // Here the entry is cleared before BringToTop, and the summary carries the
          // imagecount.png icon instead of message text.
          ReplyText_Entry.Text = "";
          try
          {
            Models.InboxAdMessages nInbox = new Models.InboxAdMessages();
            nInbox.AdID = thisContact.AdID;
            nInbox.ImageIconSrc = "imagecount.png";
            nInbox.IsOwner = IsOwner;
            nInbox.BigImageUrl = thisContact.MBigImageURL;
            UserInbox.BringToTop(this, nInbox);
          }
          catch (Exception ex)
          {
          }
          PageNo = 1;
          isSendingMessage = true;
          GetUserMessagesAsync(false);
        }
        else if (response.ErrorDesc.Contains("THREAD BLOCKED"))
        {
          DisplayAlert("Thread Blocked", "You have been Blocked on this Thread.", "Okay");
          Application.Current.MainPage.Navigation.PopAsync();
        }
        else
        {
          Bug("Did Not Return ACK");
          await DisplayAlert("Error", "There was an error sending this picture", "OK");
          ShowLoading(false);
          Application.Current.MainPage.Navigation.PopAsync();
        }
      }
      catch (Exception ex)
      {
        isClicked = false;
        GetUserMessagesAsync(false);
        await DisplayAlert("Error", "There was an error sending this picture", "OK");
      }
    }

    /// <summary>
    /// Posts the stored position and map picture; DownloadStaticMapAsync must first set
    /// thisLOCMsgLat, thisLOCMsgLng and ImageToSend, and it calls this method once the map file is
    /// written.
    /// </summary>
    public async Task SendUserLocationAsync(int retry = 0)
    {
      if (isSendingMessage) return;
      ShowLoading(true);
      var ret = "";
      var query = APIs.CREATE_MESSAGE_LOCATION;
      var json = new JObject();

      string thumbUrl = "";
      if (!FromInboxPage)
      {
        thumbUrl = IsOwner ? thisContact.MBigImageURL : thisContact.MImageURL;
      }

      json.Add("encAdvertGUID", !FromInboxPage ? thisContact.decAdID : thisContact.AdID);
      json.Add("encUserGUID", !FromInboxPage ? thisContact.UserGUID2 : Settings.UserGuid);
      json.Add("encUserGUID2", !FromInboxPage ? thisContact.UserGUID : thisContact.FGUID);
      json.Add("encLastMessageGUID", LastMsgGUID);
      json.Add("Body", "You have received a location.");
      json.Add("ImageURL", !FromInboxPage ? thisContact.MBigImageURL : IsOwner ? AdvertThumbImage : (BindingContext as UserInboxMessageVM).messagesList.ToList()[0].BigAdImage);
      json.Add("ThumbImageURL", !FromInboxPage ? thumbUrl : IsOwner ? AdvertThumbImage : (BindingContext as UserInboxMessageVM).messagesList.ToList()[0].AdImage);

      // Unlike the picture sender, only one image array is added here and no ThumbImages.
      json.Add("lat", thisLOCMsgLat);
      json.Add("lng", thisLOCMsgLng);

      JArray jarray = new JArray();
      byte[] imageArray = System.IO.File.ReadAllBytes(ImageToSend);
      var jimage = new JObject();
      string base64ImageRepresentation = Convert.ToBase64String(imageArray);
      jimage.Add("ContentType", "image/png");
      jimage.Add("ImageData", base64ImageRepresentation);
      jarray.Add(jimage);
      json.Add("Images", jarray);

      Bug("Query Json: " + json.ToString());
      try
      {
        ret = await ServerGetAsync(query, json);
      }
      catch (Exception ex)
      {
        Bug("Send Location Failed, Retrying: " + ex.ToString());
        // On a transport failure it waits, then calls itself again with the same stored
        // coordinates and map file, up to 3 times.
        if (retry < 3)
        {
          await WaitForRetry();
          await SendUserLocationAsync(retry + 1);
          return;
        }
        ShowLoading(false);
        DependencyService.Get<DependencyServices.IToast>().Show("Failed to send the location. Please check your internet connection.");
        return;
      }
      Bug("Response: " + ret);

      try
      {
        // Same reply handling as the picture sender, with location wording in its alerts.
        var response = JsonConvert.DeserializeObject<ImageMessageSentResponse>(ret);
        string err = response.ErrorDesc;
        string stat = response.Status;
        string proc = response.ProcName;
        Bug("Server Response: " + stat);
        Bug("Server Response: " + proc);

        if (stat == "ERR" && err.Contains("BANNEDUSER"))
        {
          Settings.IsBanned = true;
          Settings.UserEmail = Settings.UserEmail;
          Settings.UserPassword = Settings.UserPassword;
          if (!Navigation.NavigationStack.Last().ToString().Contains("BannedUserPage"))
          {
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new View.BannedUserPage(Settings.UserEmail));
          }
          return;
        }

        if (stat == "ACK")
        {
          Bug("Success");
          AdToExpand = "";
          ReplyText_Entry.Text = "";
          try
          {
            Models.InboxAdMessages nInbox = new Models.InboxAdMessages();
            nInbox.AdID = thisContact.AdID;
            nInbox.IsOwner = IsOwner;
            nInbox.BigImageUrl = thisContact.MBigImageURL;
            UserInbox.BringToTop(this, nInbox);
          }
          catch (Exception ex)
          {
          }
          PageNo = 1;
          isSendingMessage = true;
          GetUserMessagesAsync(false);
        }
        else if (response.ErrorDesc.Contains("THREAD BLOCKED"))
        {
          DisplayAlert("Thread Blocked", "You have been Blocked on this Thread.", "Okay");
          Application.Current.MainPage.Navigation.PopAsync();
        }
        else
        {
          Bug("Did Not Return ACK");
          await DisplayAlert("Error", "There was an error sending this location", "OK");
          ShowLoading(false);
          Application.Current.MainPage.Navigation.PopAsync();
        }
      }
      catch (Exception ex)
      {
        isClicked = false;
        GetUserMessagesAsync(false);
        await DisplayAlert("Error", "There was an error sending this location", "OK");
      }
    }
    #endregion

    #region XAML Events
    /// <summary>
    /// Finds the device position, builds a map image URL for it, downloads that image and hands it
    /// to SendUserLocationAsync. Being async void, callers can't await it, so errors are shown
    /// here.
    /// </summary>
    private async void DownloadStaticMapAsync()
    {
      try
      {
        ShowLoading(true);
        // The cached fix is tried first; failing that, a fresh fix is asked for up to twice, 2
        // seconds apart, before giving up with an alert.
        var location = await Geolocation.GetLastKnownLocationAsync();

        if (location != null)
        {
          Bug($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
        }
        else
        {
          Bug("Failed To Get Last Known Location, Attempting GPS");
          // On iOS a 500 ms pause comes before the first fresh location request.
          if (Device.RuntimePlatform == Device.iOS)
          {
            await Task.Delay(500);
          }
          location = await Geolocation.GetLocationAsync();
          if (location != null)
          {
            Bug($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
          }
          else
          {
            Bug("Failed To Get Location, trying again");
            await Task.Delay(2000);
            location = await Geolocation.GetLocationAsync();
            if (location != null)
            {
              Bug($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
            }
            else
            {
              Bug("Failed To Get Location");
              ShowLoading(false);
              await DisplayAlert("Error", "Your location could not be found.", "OK");
              return;
            }
          }
        }

        string url = APIs.STATIC_MAP_URL;
        // Invariant culture keeps a dot as decimal mark, since a comma already separates latitude
        // and longitude; for 51.5 and -0.12 this gives "&center=51.5,-0.12" and, after the encoded
        // pipe %7C, the same pair as the red marker.
        url = url + "&center=" + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture);
        url += "&markers=color:red";
        url = url + "%7C" + location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture);
        url += "&zoom=17&size=300x180&maptype=roadmap&key=YOUR_GOOGLE_MAPS_API_KEY";

        // The coordinates are stored before the download so SendUserLocationAsync later sends the
        // same point the map shows.
        thisLOCMsgLat = location.Latitude;
        thisLOCMsgLng = location.Longitude;

        Bug("Downloading Static Map URL: " + url);
        // DownloadDataAsync returns at once; the handler runs when the download ends, and an error
        // or cancellation there hides the spinner and alerts.
        WebClient client = new WebClient();
        client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(async (s, e) =>
        {
          if (e.Error != null || e.Cancelled)
          {
            ShowLoading(false);
            await DisplayAlert("Error", "There was an error sending this location", "OK");
            return;
          }
          byte[] bytes = e.Result;
          // The image goes to a random name under MyDocuments, which is also recorded in
          // Settings.AdSearchTempFirstPic; File.Delete does not throw when no file exists.
          string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
          Random rand = new Random();
          string randomname = "templocpic" + rand.Next().ToString() + ".png";
          string localPath = Path.Combine(folder, randomname);
          Settings.AdSearchTempFirstPic = localPath;
          await Task.Run(() => File.Delete(localPath));
          await Task.Run(() => File.Delete(localPath));
          await Task.Run(() => File.WriteAllBytes(localPath, bytes));
          // The raw bytes are reloaded through ImageService as a PNG stream and written back, so
          // the file holds PNG data to match the image/png label used when sending.
          var stream = await ImageService.Instance.LoadFile(localPath).AsPNGStreamAsync();
          byte[] data = ReadFully(stream);
          await Task.Run(() => File.WriteAllBytes(localPath, data));
          ImageToSend = localPath;
          Bug("Saved Location Image To: " + localPath);

          // Called without await and with retry 0.
          SendUserLocationAsync();

        });
        client.DownloadDataAsync(new Uri(url));
      }
      catch (Exception ex)
      {
        // Only exceptions raised before DownloadDataAsync returns land here; the completed handler
        // runs later, outside this try.
        ShowLoading(false);
        await DisplayAlert("Error", "There was an error sending this location", "OK");
      }
    }

    /// <summary>
    /// Hides the keyboard, then opens the advert details for an advert item or clears the selection
    /// for any other. ItemData must be an InboxUserMessages, or reading IsAd throws.
    /// </summary>
    private void MsgListView_Clicked(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
    {
      ReplyText_Entry.Unfocus();
      InboxUserMessages tappedItem = e.ItemData as InboxUserMessages;
      if (tappedItem.IsAd)
      {
        Settings.UserRequestedAdID = tappedItem.AdID;
        // When not opened from the inbox, thisContact.AdID replaces the tapped item's AdID before
        // the details page reads Settings.UserRequestedAdID.
        if (!FromInboxPage)
        {
          Settings.UserRequestedAdID = thisContact.AdID;
        }
        Application.Current.MainPage.Navigation.PushAsync(new AdBrowsing_AdDetails(false, true, false, false, false));
      }
      else
      {
        MsgListView.SelectedItem = null;
      }
    }

    /// <summary>
    /// ClassId on the tapped label picks the action. "owner" unlocks the pictures. "ownerUnlocked"
    /// and "noUnlocked" show the pictures of InitialAdID. "no" asks the owner to unlock and shows the
    /// request-sent notice.
    /// </summary>
    private void UnlockRequestMessageClicked(object sender, EventArgs e)
    {
      // The sender must be a Label; the ClassId checks are separate ifs, but the values differ, so
      // at most one branch runs.
      Label l = sender as Label;
      if (l.ClassId == "owner")
      {
        if (IsAdImagesUnlocked)
        {
          DisplayAlert("Already Unlocked", "The Pictures for this Ad are already Unlocked.", "OK");
        }
        else
        {
          UnlockAdImagesAsync();
        }

      }
      if (l.ClassId == "ownerUnlocked")
      {
        // Records that the last image query is advert-level, clearing the message owner id, before
        // loading the pictures of InitialAdID.
        LastImageQueryIsAd = true;
        LastImageAdID = InitialAdID;
        LastImageQueryIsAdMsg = false;
        LastImageQueryIsAdMsgOwnerID = "";
        GetMessageDetailsAsync(InitialAdID);
      }

      if (l.ClassId == "noUnlocked")
      {
        LastImageQueryIsAd = true;
        LastImageAdID = InitialAdID;
        LastImageQueryIsAdMsg = false;
        LastImageQueryIsAdMsgOwnerID = "";
        GetMessageDetailsAsync(InitialAdID);
      }

      if (l.ClassId == "no")
      {
        if (IsAdImagesUnlocked)
        {
          DisplayAlert("Already Unlocked", "The Pictures for this Ad are already Unlocked.", "OK");
          return;
        }
        // The confirmation is shown as soon as SendUserUnlockRequestMessage returns, without
        // checking any result.
        SendUserUnlockRequestMessage();
        DisplayAlert("Unlock Request Sent.", "Your Unlock Request has been Sent. Please wait until the Poster of this Ad Unlocks.", "OK");
      }
    }
    /// <summary>
    /// True only when the message is later than DeletedDate; equal times give false, e.g. deleted
    /// 10:00 and message 10:05 gives true.
    /// </summary>
    private bool CheckIfPermaDeletedHasNewMsg(DateTime DeletedDate, Message msg)
    {
      if (DeletedDate < msg.EntryDate)
        return true;
      return false;
    }
    #endregion
  }
}
