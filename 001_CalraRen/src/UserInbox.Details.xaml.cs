/*
 * Loads the details behind an inbox image tap (a user profile, an advert or a message) from the
 * server and shows them in the big-photo overlay, and handles taps on inbox rows and on the
 * overlay's call-to-action. A tap on an image splits its ClassId into shared page fields
 * (LastImageAdID, LastFGUID, LastImageQueryIsAd, LastImageQueryIsAdMsg,
 * LastAdIndexBigPhotoClicked), then calls GetMessageDetailsAsync, which either goes straight to
 * GetTableAsync for ads or fills RSVPImageList with the message's image URLs. GetUserDetailsAsync
 * reads those same flags to choose whose profile to fetch, fills the stat labels, and then either
 * calls GetAdDetailsAsync or opens the overlay on RSVPImageList[0]. Every server call is retried
 * after WaitForRetry when ServerGetAsync throws. The isClicked flag, set by the tap handlers,
 * blocks further taps until a handler or a details method clears it.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using CalraRen.DependencyServices;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        /// <summary>
        /// Fetches a profile with the "getuser" query. The uid comes from the shared tap flags: the
        /// ad-message owner when LastImageQueryIsAdMsg is set, the signed-in user's own GUID when
        /// LastImageQueryIsAd is set, and otherwise LastFGUID. Because LastImageQueryIsAdMsg is
        /// tested first, it wins when both flags are true. retry starts at 0 and is raised by one
        /// on each nested call.
        /// </summary>
        public async Task GetUserDetailsAsync(int retry = 0)
        {
            // Each way out of this method turns the indicator off again. On the retry path the
            // nested call does this.
            ShowLoading(true);

            /*Get User Profile details
*/

            string queryName = "getuser";
            string rec_result = "";
            string query = "";

            if (LastImageQueryIsAdMsg)
            {
                query = "qr=" + queryName + "&uid=" + LastImageQueryIsAdMsgOwnerID;
            }
            else if (LastImageQueryIsAd)
            {
                query = "qr=" + queryName + "&uid=" + Settings.UserGuid;
            }
            else
            {
                query = "qr=" + queryName + "&uid=" + LastFGUID;
            }

            Bug(queryName + " Query: " + query);

            var body = new JObject();

            // The request body always carries the signed-in user's GUID, whichever uid the query
            // names.
            body.Add("encUserGUID", Settings.UserGuid);
            Bug(queryName + " Query Json: " + body.ToString());

            try
            {

                rec_result = await ServerGetAsync(query, body);

            }
            catch(Exception e)
            {
                // Logs, waits, then starts the same request again, up to 3 times. The return stops
                // this call from going on with an empty result.
                Bug("Create User Failed, Retrying: " + e.ToString());
                // Nested calls run with retry values 1, 2 and 3. The call made with 3 gives up, so
                // at most four requests are sent.
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetUserDetailsAsync(retry + 1);
                    return;
                }
                // Clearing isClicked after the last failure lets the tap handlers accept new taps
                // again.
                isClicked = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the profile. Please check your internet connection.");
                return;
            }


            Bug(queryName + " Response: " + rec_result);

            try
            {

                // A response that can't be read, or that leaves Response or a field null, throws
                // inside this try. The outer catch then shows an alert and pops the page.
                var Response = JsonConvert.DeserializeObject<AdDetailsObject>(rec_result);

                string status = Response.Status;
                string procname = Response.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);

                if (status == "ACK")
                {
                    Bug(queryName + " Success");

                    // The text "No Response" becomes 0, which later means "show as unanswered".
                    // Any other text must parse: "180" gives 180, and a non-numeric height makes
                    // int.Parse throw into the outer catch. Weight is parsed as a double, so
                    // "75.5" gives 75.5.
                    if (Response.Height == "No Response")
                    {
                        adHeight = 0;
                    }
                    else
                    {
                        adHeight = int.Parse(Response.Height);
                    }
                    if (Response.Weight == "No Response")
                    {
                        adWeight = 0;
                    }
                    else
                    {
                        adWeight = Double.Parse(Response.Weight);
                    }

                    Bug(Settings.UserMeasurementUnit);
                    // Any unit setting other than exactly "Metric" takes the imperial branch. In
                    // both branches a value of 0 is shown as grey "No Response" and a real value
                    // in white.
                    if (Settings.UserMeasurementUnit == "Metric")
                    {
                        //Metric                    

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
                        //Imperial   

                        if (adHeight == 0)
                        {
                            HeightLabel.Text = "No Response";
                            HeightLabel.TextColor = Color.FromHex("#5D5B5B");
                        }
                        else
                        {
                            // The text from ConvertToFT is shown with no suffix added, while "lb"
                            // is appended to the ConvertToLB result below.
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

                    // Stores the profile owner's GUID in Settings so other code can read it after
                    // this call.
                    Settings.AdSearchOwnerGUID = Response.OwnerGUID;//FGUID of profile to dipslays

                    //**********Create Attributes List***********
                    string attributesList = "";
                    // Joins the attributes as "id+value" pairs separated by commas. For (3,"Yes")
                    // and (7,"No Response") the loop builds ",3+Yes,7+No Response", and the trim
                    // below turns it into "3+Yes,7+No Response".
                    for (int i = 0; i < Response.AttribList.Count; i++)
                    {
                        attributesList = attributesList + "," + Response.AttribList[i].Id.ToString() + "+" + Response.AttribList[i].Value.ToString();
                    }

                    if (attributesList.StartsWith(","))
                    {
                        attributesList = attributesList.TrimStart(',');
                    }

                    Bug("adStats Array: " + attributesList);
                    //**********Create Attributes List***********

                    string[] adStats = attributesList.Split(',');
                    string adStatString = "";

                    // Summary order is height, then weight, then each answered attribute, each
                    // followed by " | ". Age is put in front later. Metric 180 and 75 gives "180cm
                    // | 75kg | ".
                    if (Settings.UserMeasurementUnit == "Metric")
                    {
                        //Metric   
                        if (adHeight > 0)
                        {
                            adStatString = adStatString + adHeight.ToString() + "cm | ";
                        }
                        if (adWeight > 0)
                        {
                            adStatString = adStatString + adWeight.ToString() + "kg | ";

                        }
                    }
                    else
                    {
                        //Imperial  
                        if (adHeight > 0)
                        {
                            adStatString = adStatString + ConvertToFT(adHeight) + " | ";
                        }
                        if (adWeight > 0)
                        {
                            adStatString = adStatString + ConvertToLB(adWeight) + "lb | ";
                        }

                    }

                    // Each pair sets the text of the stat label whose ClassId equals the attribute
                    // id. Answered values turn white and are added to the summary; "No Response"
                    // values turn grey and are left out. An empty attribute list splits into one
                    // empty entry that has no "+" part, so reading individualStats[1] throws, and
                    // the empty catch skips that entry.
                    for (int i = 0; i < adStats.Length; i++)
                    {

                        // The per-entry try means a malformed pair only skips itself, and the
                        // remaining pairs are still processed.
                        try
                        {

                            string[] individualStats = adStats[i].Split('+');

                            Bug(individualStats[0] + "," + individualStats[1]);

                            //Update age and RSVP Labels on Big Pic Frame
                            if (individualStats[1] != "No Response")
                            {

                                for (int j = 0; j < statLabels.Count; j++)
                                {
                                    if (statLabels[j].ClassId == individualStats[0])
                                    {
                                        statLabels[j].Text = individualStats[1];
                                        statLabels[j].TextColor = Color.White;
                                    }
                                }

                                adStatString = adStatString + individualStats[1] + " | ";


                            }
                            else
                            {
                                for (int j = 0; j < statLabels.Count; j++)
                                {
                                    if (statLabels[j].ClassId == individualStats[0])
                                    {
                                        statLabels[j].Text = individualStats[1];
                                        statLabels[j].TextColor = Color.FromHex("#5D5B5B");
                                    }
                                }

                            }

                        }
                        catch (Exception e)
                        {

                        }

                    }

                    // Adding the elapsed span to year 1 turns it into a year count. A span of just
                    // over 30 years lands in year 31, which gives 30. A date of birth in the
                    // future makes the span negative, the addition throws, and the outer catch
                    // handles it.
                    DateTime zeroTime = new DateTime(1, 1, 1);
                    TimeSpan span = DateTime.Now - Response.DOB;
                    // because we start at year 1 for the Gregorian
                    // calendar, we must subtract a year here.
                    var yearsDOB = (zeroTime + span).Year - 1;
                    var ageString = yearsDOB.ToString() + " YO";

                    // With ShowAge set, the age goes in front of the summary, for example "30 YO |
                    // 180cm | 75kg | ". Without it, the age is left out of the summary and its
                    // label shows grey "No Response".
                    if (Response.ShowAge)
                    {
                        adStatString = ageString + " | " + adStatString;
                    }

                    if (!Response.ShowAge)
                    {
                        AgeLabel.Text = "No Response";
                        AgeLabel.TextColor = Color.FromHex("#5D5B5B");
                    }
                    else
                    {
                        AgeLabel.Text = ageString;
                        AgeLabel.TextColor = Color.White;
                    }


                    AdStatsLabel.Text = adStatString;


                    // Saves the profile's search radius and coordinates in Settings for use
                    // outside this page.
                    Settings.AdSearchRadius = Response.Radius;
                    Settings.AdSearchLat = Response.Lat;
                    Settings.AdSearchLon = Response.Lng;






                    Position adPosition = new Position(Response.Lat, Response.Lng);



                    // When the tap was on an ad, GetAdDetailsAsync is called without await. It
                    // rebuilds RSVPImageList and opens the overlay itself while this method goes
                    // on to its delay below.
                    if (LastImageQueryIsAd)//Load as Ad
                    {
                        GetAdDetailsAsync();

                    }
                    else //Load as User
                    {

                        //Fire Off Big Photo

                        BigPhoto.Source = new UriImageSource
                        {
                            Uri = new Uri(RSVPImageList[0]),//UseProfile Image
                            CachingEnabled = false,
                            CacheValidity = new TimeSpan(0)
                        };

                        

                        // Clearing the lock flag makes BigPhotoCallToActionTapped show a toast
                        // instead of opening an unlock request. The photo above reads
                        // RSVPImageList[0], so the list must already be filled, normally by
                        // GetMessageDetailsAsync; if it is empty, the access throws into the outer
                        // catch.
                        IsAdImagesLockedBig = false;

                        BigPhotoCallToAction.IsVisible = false;
                        BigPhotoObscure.Opacity = .001;
                        BigPhoto.IsVisible = true;
                        CurrentRSVPImageSwipe = 0;


                        //Fire Off Big Photo
                        BigPicFrameLayout.Opacity = 0;

                        // The frame is set to opacity 0 before it becomes visible and then fades
                        // to 1 over 100 ms, so it doesn't flash in at full opacity.
                        BigPicFrameLayout.IsVisible = true;
                        await BigPicFrameLayout.FadeTo(1, 100, Easing.BounceIn);
                    }
                    
                    // Taps stay blocked and the loading indicator stays up for two more seconds
                    // after the overlay is shown.
                    await Task.Delay(2000);
                    isClicked = false;
                    ShowLoading(false);

                }
                else
                {
                    // If the status isn't ACK, an alert is shown and then the current page is
                    // popped off the navigation stack.
                    Bug(queryName + " Did Not Return ACK");
                    await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                    isClicked = false;
                    ShowLoading(false);
                    Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {

                await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                isClicked = false;
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }



        }

        /// <summary>
        /// Fetches an advert with the "getadvert" query using LastImageAdID and rebuilds
        /// RSVPImageList from its images. When the images are locked, every image after the first
        /// is blurred. Unlike the user and message loaders, this method never clears isClicked.
        /// </summary>
        public async Task GetAdDetailsAsync(int retry = 0)
        {
            ShowLoading(true);

            string queryName = "getadvert";
            string rec_result = "";
            string query = "qr=" + queryName + "&aid=" + LastImageAdID;


            var body = new JObject();

            body.Add("encUserGUID", Settings.UserGuid);
            Bug(queryName + " Query: " + query);
            Bug(queryName + " Query Json: " + body.ToString());


            try
            {
                rec_result = await ServerGetAsync(query, body);

            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetAdDetailsAsync(retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the Ad. Please check your internet connection.");
                return;
            }


            Bug(queryName + " Response: " + rec_result);

            try
            {

                var Response = JsonConvert.DeserializeObject<AdDetailsObject>(rec_result);

                string status = Response.Status;
                string procname = Response.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);

                if (status == "ACK")
                {
                    Bug(queryName + " Success");

                    // The list is cleared before refilling, so images from the previous ad or
                    // message don't remain.
                    RSVPImageList.Clear();

                    bool AdImagesLocked = false;

                    Bug("Ad Images Unlocked: " + Response.ImagesUnlocked.ToString());
                    // The owner of the ad, or a user whose images are unlocked, sees clear images.
                    // Anyone else gets blurred images, and IsAdImagesLockedBig is set so the
                    // call-to-action opens an unlock request.
                    if (Response.Owner || Response.ImagesUnlocked)
                    {
                        AdImagesLocked = false;
                        IsAdImagesLockedBig = false;

                    }
                    else
                    {
                        AdImagesLocked = true;
                        IsAdImagesLockedBig = true;
                    }

                    if (Response.Host)
                    {
                        IsAdHost = true;
                    }
                    else
                    {
                        IsAdHost = false;
                    }
                    

                    // MaxImages holds the last valid index: 4 images give 3. An ad with no images
                    // gives -1, and RSVPImageList[0] further down then throws into the outer
                    // catch.
                    MaxImages = Response.Images.Count - 1;


                    for (int i = 0; i < Response.Images.Count; i++)
                    {
                        Bug("Image URL: " + Response.Images[i].Url);
                        // Index 0, the cover image, is always kept as its plain URL. Only later
                        // images of a locked ad are blurred.
                        if (AdImagesLocked && i > 0)
                        {
                            Bug("GetUserMessageDetails adding Image URL: Adding Stream");

                            int iosBlur = 10;
                            int androidBlur = 300;

                            // The blur radius is 10 on iOS and 300 on every other platform.
                            int Blur = Device.RuntimePlatform == "iOS" ? iosBlur : androidBlur;

                            // FFImageLoading downloads the image, applies the blur transformation
                            // and returns the result as a PNG stream.
                            var newStream = await ImageService.Instance.LoadUrl(Response.Images[i].Url).Transform(new BlurredTransformation(Blur)).AsPNGStreamAsync();



                            Bug("ImgToUseBlur: " + newStream.Length);


                            //***Save image to Storage to allow caching *********
                            string filename = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), (i + 1).ToString() + ".png");
                            // The file is named after the image's position, so index 1 is written
                            // to "2.png" in local app data. FileMode.Create overwrites the file of
                            // the same name from an earlier ad. The list then holds this local
                            // path in place of the URL.
                            using (var destStream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                            {
                                // Use CopyTo method provided by FileStream object  
                                // to copy stream object to another stream object.  

                                newStream.CopyTo(destStream);
                            }
                            //***Save image to storage

                            RSVPImageList.Add(filename);

                        }
                        else
                        {

                            Bug("GetUserMessageDetails adding Image URL: " + Response.Images[i].Url.ToString());


                            RSVPImageList.Add(Response.Images[i].Url.ToString());
                        }

                    }




                    BigPhoto.Source = new UriImageSource
                    {
                        Uri = new Uri(RSVPImageList[0]),//UseProfile Image
                        CachingEnabled = false,
                        CacheValidity = new TimeSpan(0)
                    };

                    // The image source gets 100 ms before the overlay is reset and faded in.
                    await Task.Delay(100);

                    BigPhotoCallToAction.IsVisible = false;
                    BigPhotoObscure.Opacity = .001;
                    BigPhoto.IsVisible = true;
                    CurrentRSVPImageSwipe = 0;


                    //Fire Off Big Photo
                    BigPicFrameLayout.Opacity = 0;

                    BigPicFrameLayout.IsVisible = true;
                    await BigPicFrameLayout.FadeTo(1, 100, Easing.BounceIn);
                    //Fire Off Big Photo

                    ShowLoading(false);


                }
                else
                {
                    Bug(queryName + " Did Not Return ACK");
                    await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                    ShowLoading(false);
                    Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {

                await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }



        }

        /// <summary>
        /// When the tapped item is an ad, no request is made: GetTableAsync is started without
        /// await and the method returns, leaving the loading indicator and isClicked as they are.
        /// Otherwise it fetches the message with the "getmessage" query.
        /// </summary>
        public async Task GetMessageDetailsAsync(string MessageID, int retry = 0)
        {



            //Check if this is an ad
            if (LastImageQueryIsAd)
            {
                GetTableAsync();//messages

                return;
            }





            ShowLoading(true);

            string queryName = "getmessage";
            string rec_result = "";
            string query = "qr=" + queryName + "&mid=" + MessageID;


            // This body stays empty; unlike the other queries, no user GUID is added.
            var body = new JObject();

            Bug(queryName + " Query: " + query);
            Bug(queryName + " Query Json: " + body.ToString());




            try
            {

                rec_result = await ServerGetAsync(query, body);

            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetMessageDetailsAsync(MessageID, retry + 1);
                    return;
                }
                isClicked = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the message details. Please check your internet connection.");
                return;
            }


            Bug(queryName + " Response: " + rec_result);

            // When an exception is caught, failed is set to 1 and the alert is shown after the
            // try/catch, not inside the catch.
            var failed = 0;

            try
            {

                var Response = JsonConvert.DeserializeObject<GetMessageResponse>(rec_result);

                string status = Response.Status;
                string procname = Response.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);

                if (status == "ACK")
                {
                    Bug(queryName + " Success");

                    RSVPImageList.Clear();
                    // Each message image URL is added in server order, replacing any earlier list.
                    // MaxImages is then the last index.
                    foreach (MsgImage image in Response.Images)
                    {
                        Bug("GetUserMessageDetails adding Image URL: " + image.Url.ToString());
                        RSVPImageList.Add(image.Url.ToString());

                    }

                    MaxImages = Response.Images.Length - 1;

                    // GetTableAsync runs without await, so the loading indicator is hidden as soon
                    // as it starts. isClicked is not cleared on this path.
                    GetTableAsync();//messages
                    ShowLoading(false);



                }
                else
                {
                    Bug(queryName + " Did Not Return ACK");
                    await DisplayAlert("Error", "There was an error viewing this message details", "OK");
                    isClicked = false;
                    ShowLoading(false);
                    

                }
            }

            catch (Exception e)
            {
                failed = 1;
            }
            if (failed == 1)
            {
                await DisplayAlert("Error", "There was an error viewing this message details", "OK");
                isClicked = false;
                ShowLoading(false);
                
            }
        }

        /// <summary>
        /// Turns "more replies" for an ad on or off with the "setmorerepliesadvert" query. SetOn is
        /// sent as .NET's "True" or "False". On ACK the inbox reloads through GetUserMessagesAsync;
        /// this path does not hide the loading indicator itself.
        /// </summary>
        public async Task ShowMoreRepliesAsync(string AdID, bool SetOn, int retry = 0)
        {
            ShowLoading(true);

            string queryName = "setmorerepliesadvert";
            string rec_result = "";
            string query = "qr=" + queryName + "&aid=" + AdID + "&set=" + SetOn.ToString();


            var body = new JObject();

            body.Add("encUserGUID", Settings.UserGuid);

            Bug(queryName + " Query: " + query);


            Bug(queryName + " Query Json: " + body.ToString());

            try
            {
                rec_result = await ServerGetAsync(query, body);

            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await ShowMoreRepliesAsync(AdID, SetOn, retry + 1);
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to expand this Ad. Please check your internet connection.");
                return;
            }


            Bug(queryName + " Response: " + rec_result);

            try
            {

                var Response = JsonConvert.DeserializeObject<GetMessageResponse>(rec_result);

                string status = Response.Status;
                string procname = Response.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procname);

                if (status == "ACK")
                {

                    Bug(queryName + " Success");

                    GetUserMessagesAsync();//messages


                }
                else
                {
                    Bug(queryName + " Did Not Return ACK");
                    await DisplayAlert("Error", "There was an Error Expanding this Ad", "OK");
                    ShowLoading(false);
                }
            }

            catch (Exception e)
            {
                Bug(queryName + " Did Not Return ACK");
                await DisplayAlert("Error", "There was an Error Expanding this Ad", "OK");
                ShowLoading(false);
            }
        }

        /// <summary>
        /// Handles a tap on an inbox row. A second tap while isClicked is set only shows the
        /// isClickedMessage toast. In inbox mode, a ShowHideReply row toggles extra replies for its
        /// ad, and a User or Advert row opens the conversation.
        /// </summary>
        async void MsgListView_Clicked(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {

            if (!isClicked)
            {
                isClicked = true;
                isClickedMessage = "Loading conversation. Please wait...";

                Models.InboxAdMessages selectedUsr = (Models.InboxAdMessages)e.ItemData;

                if (InboxMode)
                {
                    if (selectedUsr.Classification == Models.InboxClassification.ShowHideReply)
                    {
                        await ShowMoreRepliesAsync(selectedUsr.AdID, !selectedUsr.SetMoreReplies);
                        Bug("More Reply Item");
                    }
                    else if (selectedUsr.Classification == Models.InboxClassification.User || selectedUsr.Classification == Models.InboxClassification.Advert)
                    {
                        // In the owned-ads mode the other party is the replier; otherwise it is
                        // the ad owner.
                        string otherID = Settings.UserInboxMode ? selectedUsr.ReplierID : selectedUsr.OwnerID;
                        if (selectedUsr.MessageIconSrc == "letter")
                        {
                            // Each read call takes one message off the counts, so it is made once per
                            // unread message of the thread, as the trash does.
                            foreach (var message in (Settings.UserInboxMode ? OwnedAds : RepliedAds).Where(ad => ad.EncAdvertGuid == selectedUsr.AdID).SelectMany(ad => ad.Users).Where(user => user.EncUserGuid == selectedUsr.ReplierID).SelectMany(user => user.Messages).Where(message => !message.WasRead))
                            {
                                await MarkReadUserMessagesAsync(selectedUsr.AdID, otherID);
                            }
                            // The row's icon is switched only after every read call has finished,
                            // and then the badges and unread counts are recalculated.
                            selectedUsr.MessageIconSrc = "letter_read";
                            UpdateBadges();
                            UpdateUnreadCount();
                        }

                        // WasAReply is true when the inbox is not showing the user's own ads.
                        // RequestUnlockNow is false because this opens an ordinary conversation.
                        ToInboxMessage inboxMessage = new ToInboxMessage()
                        {
                            //Form Elements
                            UserAdHeadline = selectedUsr.Headline,
                            AdID = selectedUsr.AdID,
                            decAdID = selectedUsr.AdID,
                            UserID = otherID,
                            UserGUID = otherID,
                            UserGUID2 = Settings.UserGuid,
                            OUGUID = selectedUsr.OwnerID,
                            FGUID = otherID,
                            MImageURL = selectedUsr.ThumbUrl,
                            MBigImageURL = selectedUsr.BigImageUrl,
                            WasAReply = !Settings.UserInboxMode,
                            RequestUnlockNow = false,
                            Expired = selectedUsr.IsExpired,
                            IsHidden = selectedUsr.IsHidden,
                            Flagged = selectedUsr.IsFlagged
                        };

                        // The ad id goes into Settings before the conversation page is pushed. The
                        // push is awaited, so isClicked is only cleared after navigation.
                        Settings.UserRequestedAdIDHolder = selectedUsr.AdID;
                        await Application.Current.MainPage.Navigation.PushAsync(new UserInboxMessage(inboxMessage, false));
                    }
                }

                // Clearing the selection lets the same row be tapped again. The short delay keeps
                // the tap guard up a little longer.
                MsgListView.SelectedItem = null;
                await Task.Delay(100);

                isClicked = false;
            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }


        }

        /// <summary>
        /// Only acts when the overlay's images are locked. It takes the row at
        /// LastAdIndexBigPhotoClicked from the view model's msgList, which the image tap handler
        /// stored, and opens its conversation with RequestUnlockNow set. When the images are
        /// unlocked it only shows a toast.
        /// </summary>
        private void BigPhotoCallToActionTapped(Object sender, EventArgs e)
        {
            Bug("BigPhotoCallToAction Clicked");
            if (IsAdImagesLockedBig)
            {
                InboxAdMessages selectedUsr = ((UserInboxVM)BindingContext).msgList[LastAdIndexBigPhotoClicked];
                Bug("OtherBox");

                ToInboxMessage inboxMessage = new ToInboxMessage()
                {
                    //Form Elements
                    UserAdHeadline = selectedUsr.Headline,
                    AdID = selectedUsr.AdID,
                    UserID = selectedUsr.UserID,
                    OUGUID = selectedUsr.OUGUID,
                    FGUID = selectedUsr.FGUID,
                    MImageURL = selectedUsr.MImageURL,
                    MBigImageURL = selectedUsr.AdBigImage,
                    WasAReply = selectedUsr.WasAReply,
                    RequestUnlockNow = true,
                    IsHidden = selectedUsr.IsHidden
                };

                Settings.UserRequestedAdIDHolder = selectedUsr.AdID;
                Application.Current.MainPage.Navigation.PushAsync(new UserInboxMessage(inboxMessage, true));
            }
            else
            {
                MakeToast("Pics are already unlocked");
            }
           
        }

        /// <summary>
        /// The tapped image's ClassId holds comma-separated fields: ad id, FGUID, ad flag,
        /// ad-message flag, owner id and list index. For example, "A1,U9,false,true,O3,2" sets
        /// LastImageAdID to "A1", LastFGUID to "U9", LastImageQueryIsAd to false,
        /// LastImageQueryIsAdMsg to true with owner "O3", and the index to 2. It then loads message
        /// "A1".
        /// </summary>
        async void MsgListView_UserAd_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                isClicked = true;
                isClickedMessage = "Loading image. Please wait...";

                // The lock flag is cleared at the start of every image tap; GetAdDetailsAsync sets
                // it again when it loads a locked ad.
                IsAdImagesLockedBig = false;




                try
                {
                    CurOverlay = "Image";

                    CachedImage view = sender as CachedImage;

                    Bug("Inbox User Image Tapped: " + view.Source.ToString());
                    Bug("Inbox User Image Tapped: " + view.ClassId.ToString());

                    //Get UserID from tapped imaage

                    LastFGUID = view.ClassId.ToString().Split(',')[1];
                    LastImageAdID = view.ClassId.ToString().Split(',')[0];

                    // A source of mask.png marks a hidden ad. The user is told, and the tap guard
                    // is cleared so other taps work.
                    if ( view.Source.ToString().Contains ("File: mask.png") )
                    {
                        DisplayAlert("This Ad is Hidden.", "If you want your Ad to show on the Looking Screen you can Unhide it on your Calendar.", "Ok");
                        isClicked = false;
                        return;
                    }

                    // Only the exact lowercase text "true" counts. Any other value clears the
                    // ad-message flag and its owner id.
                    if (view.ClassId.ToString().Split(',')[3] == "true")
                    {
                        LastImageQueryIsAdMsg = true;
                        LastImageQueryIsAdMsgOwnerID = view.ClassId.ToString().Split(',')[4];
                    }
                    else
                    {
                        LastImageQueryIsAdMsg = false;
                        LastImageQueryIsAdMsgOwnerID = "";
                    }

                    //get index of clicked image
                    try
                    {
                        // If the index field is missing or not a number, the failure is only
                        // logged and the previous index stays in place.
                        LastAdIndexBigPhotoClicked = int.Parse(view.ClassId.ToString().Split(',')[5]);
                    }
                    catch (Exception e1)
                    {
                        Bug("Failed To Get Index of ad from Image Click");
                    }
                    


                    if (view.ClassId.ToString().Split(',')[2] == "true")
                    {
                        LastImageQueryIsAd = true;
                    }
                    else
                    {
                        LastImageQueryIsAd = false;

                    }

                    // The details load is not awaited, so this handler returns at once and the
                    // details path decides when isClicked is cleared.
                    GetMessageDetailsAsync(view.ClassId.ToString().Split(',')[0]);


                }
                catch (Exception ex)
                {
                    // The fallback is reached when the ClassId lacks the id, flag or owner fields,
                    // or when the sender isn't a CachedImage. It treats the tap as an ad using
                    // only the first field: "A1" alone sets LastImageAdID to "A1" and
                    // LastImageQueryIsAd to true. Fields parsed before the failure, such as
                    // LastFGUID, keep their new values.
                    Bug("Error Tapping on User Image, attempting ad only");
                    try
                    {
                        CachedImage view = sender as CachedImage;

                        if (view.Source.ToString().Contains("File: mask.png"))
                        {
                            DisplayAlert("This Ad is Hidden.", "If you want your Ad to show on the Looking Screen you can Unhide it on your Calendar.", "Ok");
                            isClicked = false;
                            return;
                        }

                        // Setting the ad flag makes GetMessageDetailsAsync skip the server and go
                        // straight to GetTableAsync.
                        LastImageQueryIsAd = true;
                        LastImageAdID = view.ClassId.ToString().Split(',')[0];


                        GetMessageDetailsAsync(view.ClassId.ToString().Split(',')[0]);


                    }
                    catch (Exception e3)
                    {
                        // Only a failure in the fallback clears isClicked here, so taps are
                        // accepted again.
                        isClicked = false;
                        Bug("Error Tapping on User Image");
                    }


                }
            

            }
            else
            {
                DependencyService.Get<IToast>().Show(isClickedMessage);
            }
        }

        
        /// <summary>
        /// Returns true when any of the user's messages has an entry time strictly after the
        /// deletion time. A message at exactly the deletion time does not count, and a user with no
        /// messages gives false.
        /// </summary>
        private bool CheckIfDeletedHasNewMsg(DateTime DeletedDate, User user)
        {
            foreach (Message msg in user.Messages)
            {
                if (DeletedDate < msg.EntryDate)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The single-message form of the check above, using the same strict later-than comparison.
        /// </summary>
        private bool CheckIfPermaDeletedHasNewMsg(DateTime DeletedDate, Message msg)
        {
            if (DeletedDate < msg.EntryDate)
            {
                return true;
            }
            return false;
        }
    }
}
