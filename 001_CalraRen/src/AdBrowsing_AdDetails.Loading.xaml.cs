/*
 * Loads one ad for the ad details page and fills the page from the server's answer.
 * GetAdDetailsAsync requests the ad named in Settings.UserRequestedAdID and parses the JSON into
 * AdDetailsObject. It then writes the labels, photo slots, stats and tutorial animations, and
 * starts GetTableAsync with the same object, which rebuilds the attribute rows from the server's
 * lookup table. The two methods share statLabels: GetTableAsync fills it with value labels tagged
 * by attribute Id, and GetAdDetailsAsync's stats loop finds labels by that tag. Settings.OpenTime
 * must be stored from the response before GetMeetTime runs, because GetMeetTime reads it to choose
 * between a fixed and an open meet time.
 */
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CalraRen.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using FFImageLoading;
using CalraRen.DependencyServices;
using Settings = CalraRen.Settings;
using FFImageLoading.Forms;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class AdBrowsing_AdDetails : ContentPage
    {

        /// <summary>
        /// Copies input from its current position to the end into a memory buffer and returns those
        /// bytes. Only the MemoryStream is disposed here, so input stays with the caller.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Enables all five photo slots, then disables each slot above the image count. For
        /// example, a count of 3 disables AddPhoto4 and AddPhoto5. A count of 5 or more, or of 0,
        /// matches no branch, so all five slots stay enabled.
        /// </summary>
        private void DisableEmptyImages(int imageCount)
        {
            // Every slot is re-enabled first, so a reload with more images than the previous ad
            // clears the earlier disabling.
            AddPhoto1.IsEnabled = true;
            AddPhoto2.IsEnabled = true;
            AddPhoto3.IsEnabled = true;
            AddPhoto4.IsEnabled = true;
            AddPhoto5.IsEnabled = true;

            if (imageCount < 5)
            {
                if (imageCount == 4)
                {
                    AddPhoto5.IsEnabled = false;
                }
                else if (imageCount == 3)
                {
                    AddPhoto5.IsEnabled = false;
                    AddPhoto4.IsEnabled = false;
                }
                else if (imageCount == 2)
                {
                    AddPhoto5.IsEnabled = false;
                    AddPhoto4.IsEnabled = false;
                    AddPhoto3.IsEnabled = false;
                }
                else if (imageCount == 1)
                {
                    AddPhoto5.IsEnabled = false;
                    AddPhoto4.IsEnabled = false;
                    AddPhoto3.IsEnabled = false;
                    AddPhoto2.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Loads the ad in Settings.UserRequestedAdID and fills the whole page. The ban check runs
        /// before the hidden-ad check so a banned user is sent to BannedUserPage and never sees the
        /// not-found alert. Every failed answer ends by popping this page, so a parse error behaves
        /// like a missing ad. A request that still fails after three retries stops with a toast.
        /// </summary>
        public async Task GetAdDetailsAsync(int retry = 0)
        {
            // The loading overlay goes up before the request. The success path and the error paths
            // below each take it down again.
            ShowLoading(true);
            isClicked = true;
            string requestUrl;
            string apiResponse = "";

            // The two URLs differ only in the convview flag. The same flag decides below whether
            // the hidden-ad check applies.
            if (fromConversation)
            {
                requestUrl = APIs.GET_ADVERT + "&aid=" + Settings.UserRequestedAdID + "&uid=" + Settings.UserGuid + "&convview=true";
            }
            else
            {
                requestUrl = APIs.GET_ADVERT + "&aid=" + Settings.UserRequestedAdID + "&uid=" + Settings.UserGuid + "&convview=false";
            }

            Bug(" Query: " + requestUrl);

            try
            {
                // On failure this method calls itself with retry + 1 after WaitForRetry. Attempts
                // with retry 0, 1 and 2 are each retried, and the attempt with retry 3 gives up,
                // so there are at most four requests in all.
                apiResponse = await ServerGetRequestAsync(requestUrl);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    // The return after the recursive call stops this attempt from going on with an
                    // empty response once the retried call has finished.
                    await GetAdDetailsAsync(retry + 1);
                    return;
                }
                isClicked = false;
                ShowLoading(false);
                DependencyService.Get<IToast>().Show("Failed to fetch the Ad. Please check your internet connection.");
                return;
            }

            Bug(" Response: " + apiResponse);

            try
            {
                var GetAdDetailsResponse = JsonConvert.DeserializeObject<AdDetailsObject>(apiResponse);

                string errorDesc = GetAdDetailsResponse.ErrorDesc;
                string status = GetAdDetailsResponse.Status;
                string procName = GetAdDetailsResponse.ProcName;
                Bug("Server Response: " + status);
                Bug("Server Response: " + procName);

                if (status == "ERR" && errorDesc.Contains("BANNEDUSER"))
                {
                    Settings.IsBanned = true;
                    Settings.UserEmail = Settings.UserEmail;
                    Settings.UserPassword = Settings.UserPassword;

                    // Checks the top of the navigation stack so that repeated loads do not stack a
                    // second BannedUserPage.
                    if (Navigation.NavigationStack.Last().ToString().Contains("BannedUserPage") == false)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new View.BannedUserPage(Settings.UserEmail));
                    }

                    return;
                }

                // Only non-owners outside a conversation are turned away from an inactive,
                // expired, flagged or deleted ad. An owner still sees an inactive ad, and it is
                // masked as hidden further down.
                if (fromConversation == false && GetAdDetailsResponse.Owner == false)
                {
                    if (GetAdDetailsResponse.Active == false || GetAdDetailsResponse.Expired == true || GetAdDetailsResponse.Flagged == true || GetAdDetailsResponse.IsDeleted == true)
                    {
                        await DisplayAlert("", "Sorry we can’t find that Ad.\n\nIt may have been Hidden or Deleted by the Poster.", "OK");
                        isClicked = true;
                        ShowLoading(false);
                        Application.Current.MainPage.Navigation.PopAsync();
                        return;
                    }
                }

               

                if (status == "ACK")
                {
                    Bug(" Success");
                    // Replaces the requested ID with the encoded ID from the response, so later
                    // reads of Settings.UserRequestedAdID get the server's form of the ID.
                    Settings.UserRequestedAdID = GetAdDetailsResponse.encAdvertGUID;
                    adAlreadyReported = GetAdDetailsResponse.FlaggedByUser;
                    // Must be stored before GetMeetTime is called further down, because
                    // GetMeetTime reads Settings.OpenTime to choose its output.
                    Settings.OpenTime = GetAdDetailsResponse.OpenTime;

                    // Server meet time is converted to local time once here; GetAdTime and
                    // GetMeetTime both receive this local value. A null MeetTime stays null,
                    // which GetMeetTime only tolerates when Settings.OpenTime is true.
                    localAdTime = GetAdDetailsResponse.MeetTime == null ? (DateTime?)null : GetAdDetailsResponse.MeetTime.Value.ToLocalTime();

                    // Any message count above zero marks the ad as having an RSVP.
                    if (GetAdDetailsResponse.MessageCnt > 0)
                    {
                        HasRSVP = true;
                    }
                    else
                    {
                        HasRSVP = false;
                    }

                    // Owners get the shortcut controls. If their ad is inactive, they also get the
                    // mask and the hidden badge over the first photo.
                    if (GetAdDetailsResponse.Owner)
                    {
                        IsAdOwner = true;

                        if (GetAdDetailsResponse.Active == false)
                        {
                            MaskImageIsOn = true;
                            AddPhotoAdHidden.IsVisible = true;
                        }

                        ShowAdShortcuts(true);
                    }

                    // "No Response" is stored as 0, and every display branch below treats 0 as
                    // "not given" rather than as a real height.
                    if (GetAdDetailsResponse.Height == "No Response")
                    {
                        adHeight = 0;
                    }
                    else
                    {
                        adHeight = int.Parse(GetAdDetailsResponse.Height);
                    }

                    if (GetAdDetailsResponse.Weight == "No Response")
                    {
                        adWeight = 0;
                    }
                    else
                    {
                        // Parsed with the invariant culture, so "72.5" reads the same on devices
                        // whose locale uses a comma decimal. It is then rounded away from zero:
                        // 72.5 becomes 73 and 72.4 becomes 72.
                        adWeight = double.Parse(GetAdDetailsResponse.Weight, CultureInfo.InvariantCulture);
                        adWeight = Math.Round(adWeight, MidpointRounding.AwayFromZero);
                    }

                    Bug(Settings.UserMeasurementUnit);
                    // Any unit setting other than "Metric" takes the imperial branch. That branch
                    // uses ConvertToFT with no suffix added here, and ConvertToLB with "lb"
                    // appended.
                    if (Settings.UserMeasurementUnit == "Metric")
                    {
                        if (adHeight == 0)
                        {
                            HeightLabel.Text = "No Response";
                            // A missing value is shown as grey "No Response" text, and a given
                            // value is shown in white.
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


                    Settings.AdSearchOwnerGUID = GetAdDetailsResponse.OwnerGUID;
                    // The Host flag drives both the label text and a red headline. The travel
                    // branch further down sets the headline white again.
                    AdHostTravelLabel.Text = "Looking To: " + (GetAdDetailsResponse.Host ? "Host" : "Travel");
                    AdHeadlineLabel.TextColor = GetAdDetailsResponse.Host ? Color.Red : Color.White;
                    // Headline and description are HTML-decoded, so an entity such as &amp; shows
                    // as &. The decoded headline is also kept in the headline field.
                    AdHeadlineLabel.Text = "\"" + WebUtility.HtmlDecode(GetAdDetailsResponse.Headline) + "\"";
                    headline = WebUtility.HtmlDecode(GetAdDetailsResponse.Headline);
                    // Both time labels get the local time computed above. The meet time goes into
                    // the label named for the postal code.
                    AdTimeLabel.Text = GetAdTime(localAdTime);
                    AdDescriptionLabel.Text = WebUtility.HtmlDecode(GetAdDetailsResponse.Description);
                    AdNearPostalCodeLabel.Text = GetMeetTime(localAdTime);

                    DisableEmptyImages(GetAdDetailsResponse.Images.Count);

                    // The list is cleared before refilling so that a reload does not append the
                    // same images twice.
                    RSVPImageList.Clear();

                    // MaxImages holds the last image index, so three images give 2.
                    MaxImages = GetAdDetailsResponse.Images.Count - 1;

                    bool setImageControlForLocked = false;

                    Bug("Ad Images Unlocked: " + GetAdDetailsResponse.ImagesUnlocked);

                    // Images are unlocked for the owner or when the server says so. Otherwise only
                    // the first photo is shown clear, and the rest are blurred thumbnails under a
                    // lock overlay.
                    if (GetAdDetailsResponse.Owner || GetAdDetailsResponse.ImagesUnlocked == true)
                    {
                        IsAdImagesLockedBig = false;
                        setImageControlForLocked = false;
                    }
                    else
                    {
                        IsAdImagesLockedBig = true;
                        setImageControlForLocked = true;
                    }

                    // IsOnline 0 gives a dimmed dark bubble, 1 gives a green bubble, and any other
                    // value hides the bubble with a transparent background.
                    if (GetAdDetailsResponse.IsOnline == 0)
                    {
                        BubbleImage.BackgroundColor = Color.FromHex("1E1313");
                        BubbleImage.Opacity = 0.25;
                    }
                    else if (GetAdDetailsResponse.IsOnline == 1)
                    {
                        BubbleImage.BackgroundColor = Color.FromHex("3CFF00");
                    }
                    else
                    {
                        BubbleImage.BackgroundColor = Color.Transparent;
                    }

                    // Locked path: slot 1 gets the full first image URL, and slots 2 onward get
                    // blurred copies of ThumbImages starting at index 1. This loop is bounded by
                    // the thumbnail count, not the image count.
                    if (setImageControlForLocked)
                    {
                        GetImageControl("AddPhoto1").Source = GetAdDetailsResponse.Images[0].Url.ToString();
                        RSVPImageList.Add(GetAdDetailsResponse.Images[0].Url.ToString());

                        for (int i = 1; i < GetAdDetailsResponse.ThumbImages.Count; i++)
                        {
                            // iOS uses the base blur level, and every other platform uses twice
                            // that level.
                            double blurVal = Device.RuntimePlatform == "iOS" ? Constants.blurLevel : Constants.blurLevel * 2;
                            if (GetAdDetailsResponse.Host)
                            {
                                // The lock overlay colour follows the host flag, red for hosting
                                // and white for travelling, matching the headline colour.
                                GetPhotoOverlayControl("AddPhotoOverLay" + (i + 1)).Source = "imagesLockedThumb_Red.png";
                            }
                            else
                            {
                                GetPhotoOverlayControl("AddPhotoOverLay" + (i + 1)).Source = "imagesLockedThumb_White.png";
                            }

                            // FFImageLoading downloads the thumbnail, applies the blur
                            // transformation and returns the result as a PNG stream.
                            var blurredImage = await ImageService.Instance.LoadUrl(GetAdDetailsResponse.ThumbImages[i].Url)
                                                                      .Transform(new BlurredTransformation(blurVal))
                                                                      .AsPNGStreamAsync();

                            // Each blurred slot is written to a fixed file, "2.png" to "5.png", in
                            // local app data. The cache entry for that path is invalidated first
                            // because the same file name is reused for every ad, and a cached
                            // image from an earlier ad would otherwise be shown.
                            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                            string fileName = System.IO.Path.Combine(appDataFolder, (i + 1).ToString() + ".png");
                            await ImageService.Instance.InvalidateCacheEntryAsync(fileName, FFImageLoading.Cache.CacheType.All, true);
                            // FileMode.Create overwrites the file left by the previous ad.
                            using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                            {
                                blurredImage.CopyTo(fileStream);
                            }

                            GetImageControl("AddPhoto" + (i + 1)).Source = fileName;
                            // For locked ads the RSVP list holds the first image's URL followed by
                            // local paths of the blurred files.
                            RSVPImageList.Add(fileName);

                            // The overlay is made visible first, and the blurred photo appears 100
                            // ms later.
                            GetPhotoOverlayControl("AddPhotoOverLay" + (i + 1)).IsVisible = true;
                            await Task.Delay(100);
                            GetImageControl("AddPhoto" + (i + 1)).IsVisible = true;
                        }
                    }
                    else
                    {
                        
                        // Unlocked path: every image goes into slot AddPhoto(index + 1), and its
                        // URL goes into the RSVP list.
                        for (int i = 0; i < GetAdDetailsResponse.Images.Count; i++)
                        {
                            RSVPImageList.Add(GetAdDetailsResponse.Images[i].Url.ToString());

                            var imageControl = GetImageControl("AddPhoto" + (i + 1));

                            // Caching is disabled with zero validity, so each visit downloads the
                            // photo again instead of reusing a stored copy.
                            imageControl.Source = new UriImageSource
                            {
                                Uri = new Uri(GetAdDetailsResponse.Images[i].Url),
                                CachingEnabled = false,
                                CacheValidity = TimeSpan.Zero
                            };

                            imageControl.IsVisible = true;
                        }
                    }

                    SaveCircularImage(GetAdDetailsResponse.ThumbImages[0].Url, GetAdDetailsResponse.Host);
                    // Builds "id+value" pairs joined by commas, with CRLF removed from each value.
                    // For attributes A = "x" and B = "y", the string becomes ",A+x,B+y", and after
                    // the leading comma is trimmed and the string split it becomes ["A+x", "B+y"].
                    var adStatsList = "";
                    for (int i = 0; i < GetAdDetailsResponse.AttribList.Count; i++)
                    {
                        adStatsList = adStatsList + "," + GetAdDetailsResponse.AttribList[i].Id.ToString() + "+" + GetAdDetailsResponse.AttribList[i].Value.ToString().Replace("\r\n", "");
                    }
                    if (adStatsList.StartsWith(","))
                    {
                        adStatsList = adStatsList.TrimStart(new char[] { ',' });
                    }
                    Bug("adStats Array: " + adStatsList);
                    string[] AllAdStats = adStatsList.Split(new char[] { ',' });

                    // Starts the preview line with height and weight, each followed by " | ".
                    // Metric examples: 180 cm and 75 kg give "180cm | 75kg | ". 180 cm alone gives
                    // "180cm | ". 75 kg alone gives "75kg | ". Neither gives an empty start.
                    string AdStatsPreviewString = "";
                    if (Settings.UserMeasurementUnit == "Metric")
                    {
                        if (adHeight > 0)
                        {
                            AdStatsPreviewString = AdStatsPreviewString + adHeight + "cm";
                            if (adWeight == 0)
                            {
                                AdStatsPreviewString = AdStatsPreviewString + " | ";
                            }
                            else if (adWeight > 0)
                            {
                                AdStatsPreviewString = AdStatsPreviewString + " | " + adWeight + "kg | ";
                            }
                        }
                        else if (adHeight == 0 && adWeight > 0)
                        {
                            AdStatsPreviewString = AdStatsPreviewString + adWeight + "kg | ";
                        }
                    }
                    else
                    {
                        if (adHeight > 0)
                        {
                            AdStatsPreviewString = AdStatsPreviewString + ConvertToFT(adHeight);
                            if (adWeight == 0)
                            {
                                AdStatsPreviewString = AdStatsPreviewString + " | ";
                            }
                            else if (adWeight > 0)
                            {
                                AdStatsPreviewString = AdStatsPreviewString + " | " + ConvertToLB(adWeight) + "lb | ";
                            }
                        }
                        else if (adHeight == 0 && adWeight > 0)
                        {
                            AdStatsPreviewString = AdStatsPreviewString + ConvertToLB(adWeight) + "lb | ";
                        }
                    }

                    // Each pair is split on '+'. A pair without '+', including the single empty
                    // entry produced when there are no attributes, throws at index 1 and is
                    // skipped by the empty catch.
                    for (int i = 0; i < AllAdStats.Length; i++)
                    {
                        try
                        {
                            var currentAdStat = AllAdStats[i].Split(new char[] { '+' });
                            // A given value turns its matching label white and is appended to the
                            // preview. A "No Response" value turns the label grey and leaves the
                            // preview unchanged. Labels are matched when ClassId equals the
                            // attribute Id, as set by GetTableAsync.
                            if (currentAdStat[1] != "No Response")
                            {
                                for (int y = 0; y < statLabels.Count; y++)
                                {
                                    if (statLabels[y].ClassId == currentAdStat[0])
                                    {
                                        statLabels[y].Text = currentAdStat[1];
                                        statLabels[y].TextColor = Color.White;
                                    }

                                }
                                AdStatsPreviewString = AdStatsPreviewString + currentAdStat[1] + " | ";
                            }
                            else
                            {
                                for (int y = 0; y < statLabels.Count; y++)
                                {
                                    if (statLabels[y].ClassId == currentAdStat[0])
                                    {
                                        statLabels[y].Text = currentAdStat[1];
                                        statLabels[y].TextColor = Color.FromHex("#5D5B5B");
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // The time elapsed since the date of birth is added to the first day of year
                    // 1, and the resulting year minus one gives whole years. A span just under 34
                    // years lands in year 34, so Age is 33.
                    var CBirthday = new DateTime(1, 1, 1) + (DateTime.Now - GetAdDetailsResponse.DOB);
                    int Age = CBirthday.Year - 1;

                    string AgeString = Age.ToString() + " YO";
                    // When age is shown, it is put in front of the preview, as in "33 YO | 180cm |
                    // ".
                    if (GetAdDetailsResponse.ShowAge)
                    {
                        AdStatsPreviewString = AgeString + " | " + AdStatsPreviewString;
                    }

                    if (!GetAdDetailsResponse.ShowAge)
                    {
                        AgeLabel.Text = "No Response";
                        AgeLabel.TextColor = Color.FromHex("#5D5B5B");

                    }
                    else
                    {
                        AgeLabel.Text = AgeString;
                        AgeLabel.TextColor = Color.White;
                    }

                    AdStatsLabel.Text = AdStatsPreviewString;

                    // The ad's radius and coordinates are stored in Settings for use outside this
                    // page.
                    Settings.AdSearchRadius = GetAdDetailsResponse.Radius;
                    Settings.AdSearchLat = GetAdDetailsResponse.Lat;
                    Settings.AdSearchLon = GetAdDetailsResponse.Lng;

                    // Badge file names are built from the category, lowercased with spaces
                    // removed. A category "Ab Cd" gives "abcdpreviewbadge.png", and the legend
                    // image below gives "abcd_ex.png".
                    catpreviewbadge.Source = GetAdDetailsResponse.Category.ToLower().Replace(" ", "") + "previewbadge.png";
                    tutCatpreviewbadge.Source = GetAdDetailsResponse.Category.ToLower().Replace(" ", "") + "previewbadge.png";
                    catpreviewbadge.IsVisible = true;

                    M4MLegendImage.Source = GetAdDetailsResponse.Category.ToLower().Replace(" ", "") + "_ex.png";


                    // Shown as a two-digit day, the current culture's abbreviated month name and a
                    // four-digit year, after conversion to local time.
                    PublishedOnText.Text = "Ad Published: " + GetAdDetailsResponse.EntryDate.ToLocalTime().ToString("dd-MMM-yyyy");

                    // When the tutorial flag is stored and true, the page waits two seconds and
                    // then hides the loading overlay before the tutorial animations. A stored
                    // value that is not a bool throws on the cast, and the empty catch skips this
                    // step.
                    try
                    {
                        if (Application.Current.Properties.ContainsKey("ShowAdDetailsTutorial"))
                        {
                            if ((bool)Application.Current.Properties["ShowAdDetailsTutorial"] == true)
                            {
                                await Task.Delay(2000);
                                ShowLoading(false);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                    // Each branch stores the host or travel choice in Settings and sets both the
                    // page icon and the tutorial icon to the same image.
                    if (GetAdDetailsResponse.Host) //Hosting
                    {
                        Settings.AdSearchHostTravel = "Host";
                        HostOrTravelImage.Source = "house.png";
                        tutHostOrTravelImage.Source = "house.png";
                        HostOrTravelImage.IsVisible = true;

                        try
                        {
                            if (Application.Current.Properties.ContainsKey("ShowAdDetailsTutorial"))
                            {
                                // The tutorial icon pulses only on tutorial page 1: it grows to
                                // 1.5 times its size over 250 ms, then shrinks back over 250 ms.
                                // isAnimating stays true until the reset further down.
                                if (currentPage == 1 && (bool)Application.Current.Properties["ShowAdDetailsTutorial"] == true)
                                {
                                    isAnimating = true;
                                    await tutHostOrTravelImage.ScaleTo(1.5, 250, Easing.Linear);
                                    await tutHostOrTravelImage.ScaleTo(1.0, 250, Easing.Linear);
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        IsAdHost = true;
                    }
                    else  // Traveling
                    {
                        Settings.AdSearchHostTravel = "Travel";
                        AdHeadlineLabel.TextColor = Color.White;
                        HostOrTravelImage.Source = "legs.png";
                        tutHostOrTravelImage.Source = "legs.png";
                        HostOrTravelImage.IsVisible = true;

                        try
                        {
                            if (Application.Current.Properties.ContainsKey("ShowAdDetailsTutorial"))
                            {
                                if (currentPage == 1 && (bool)Application.Current.Properties["ShowAdDetailsTutorial"] == true)
                                {
                                    isAnimating = true;
                                    await tutHostOrTravelImage.ScaleTo(1.5, 250, Easing.Linear);
                                    await tutHostOrTravelImage.ScaleTo(1.0, 250, Easing.Linear);
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        IsAdHost = false;
                    }

                    // The tutorial image is shrunk to zero while still hidden and then scaled up
                    // to full size, so it pops in. The dots appear next, and the Next button
                    // appears 150 ms later.
                    try
                    {
                        if (Application.Current.Properties.ContainsKey("ShowAdDetailsTutorial"))
                        {
                            if (currentPage == 1 && (bool)Application.Current.Properties["ShowAdDetailsTutorial"] == true)
                            {
                                await tutorialImage.ScaleTo(0, 100, Easing.Linear);
                                tutorialImage.IsVisible = true;

                                await tutorialImage.ScaleTo(1, 250, Easing.Linear);
                                DotIndicators.IsVisible = true;
                                await Task.Delay(150);
                                TutNextButton.IsVisible = true;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }


                    // Flags and the loading overlay are reset only after all labels, images and
                    // tutorial steps are done.
                    isAnimating = false;
                    isClicked = false;
                    ShowLoading(false);

                    // Not awaited, so the table request runs while the analytics event below is
                    // sent. The table rows are built from the same response object.
                    GetTableAsync(GetAdDetailsResponse);

                    // The event records the email, headline and encoded ID, with the ad's
                    // coordinates rounded to four decimal places.
                    Analytics.TrackEvent("Ad Details Page", new Dictionary<string, string>
                    {
                        {"Email - Headline - Ad ID - LOC", Settings.UserEmail + " - " + GetAdDetailsResponse.Headline + " - " + GetAdDetailsResponse.encAdvertGUID + " - " + Math.Round(GetAdDetailsResponse.Lat, 4) + "," + Math.Round(GetAdDetailsResponse.Lng, 4) }
                     });
                }
                else if(status == "BADADVERT")
                {
                    await DisplayAlert("", "Sorry we can’t find that Ad.\n\nIt may have been Hidden or Deleted by the Poster.", "OK");
                    isClicked = false;
                    ShowLoading(false);
                    Application.Current.MainPage.Navigation.PopAsync();
                }
                else if(GetAdDetailsResponse.Flagged && GetAdDetailsResponse.Owner)
                {
                    await DisplayAlert("", "Sorry we can’t find that Ad.\n\nIt may have been Hidden or Deleted by the Poster.", "OK");
                    isClicked = false;
                    ShowLoading(false);
                    Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    Bug(" Did Not Return ACK");
                    await DisplayAlert("", "Sorry we can’t find that Ad.\n\nIt may have been Hidden or Deleted by the Poster.", "OK");
                    isClicked = true;
                    ShowLoading(false);
                    Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception)
            {
                Bug(" Did Not Return ACK");
                await DisplayAlert("", "Sorry we can’t find that Ad.\n\nIt may have been Hidden or Deleted by the Poster.", "OK");
                isClicked = true;
                ShowLoading(false);
                Application.Current.MainPage.Navigation.PopAsync();
            }

        }

        /// <summary>
        /// Fetches the lookup table through LoginServerGetAsync and rebuilds the stats overlay as
        /// one framed row per table entry. Each row has a grey description and a value label tagged
        /// with the field name. Network failures follow the same retry scheme as GetAdDetailsAsync,
        /// with at most four requests, and end with a toast.
        /// </summary>
        public async Task GetTableAsync(AdDetailsObject obj, int retry = 0)
        {
            string apiResponse = "";
            string requestUrl;

            requestUrl = APIs.GET_TABLES;
            Bug("GetTable Query: " + requestUrl);

            try
            {
                apiResponse = await LoginServerGetAsync(requestUrl);
            }
            catch (Exception e)
            {
                Bug("Create User Failed, Retrying: " + e.ToString());
                if (retry < 3)
                {
                    await WaitForRetry();
                    await GetTableAsync(obj, retry + 1);
                    return;
                }
                DependencyService.Get<IToast>().Show("Failed to fetch the Ad's details. Please check your internet connection.");
                return;
            }

            Bug("GetTable Response: " + apiResponse);

            try
            {
                var GetTableResponse = JsonConvert.DeserializeObject<GetTablesObjects>(apiResponse);

                string status = GetTableResponse.Status;
                string procName = GetTableResponse.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procName);


                // Only an ACK clears and rebuilds the rows. Any other status leaves the earlier
                // rows and statLabels in place and shows an alert.
                if (status == "ACK")
                {
                    Bug("GetTable Success");
                    string[] savedUserDetails = Settings.SavedUserDetails.Split(new char[] { ',' });

                    // Both the visible rows and statLabels are cleared together, so every label in
                    // statLabels belongs to a row on screen.
                    StatsOverylaySubStatsStacklayout.Children.Clear();
                    statLabels.Clear();

                    for (int x = 0; x < GetTableResponse.LookupTableListList.Length; x++)
                    {
                        try
                        {
                            string fieldName = GetTableResponse.LookupTableListList[x].FldName;
                            string fieldDescription = GetTableResponse.LookupTableListList[x].Description;

                            string adAttributeValue = "";
                            // If several attributes share the field's Id, the last one wins. A
                            // null or empty value becomes "No Response". No match at all leaves an
                            // empty value shown in white.
                            foreach (var item in obj.AttribList)
                            {
                                if (item.Id == fieldName)
                                {
                                    adAttributeValue = string.IsNullOrEmpty(item.Value) ? "No Response" : item.Value;
                                }
                            }

                            // attribute list
                            Frame attributeFrame = new Frame
                            {
                                Margin = 0,
                                BackgroundColor = Color.FromHex("#2E2020"),
                                Padding = 3,
                                BorderColor = Color.FromHex("#4D9C8888"),
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };

                            StackLayout attributeRow = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };

                            Label LabelAttrib = new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                TextColor = Color.Gray,
                                Text = fieldDescription,
                                FontSize = 14
                            };

                            // This is where the value goes - User's attribute value
                            Label LabelValue = new Label
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.End,
                                TextColor = adAttributeValue == "No Response" ? Color.Gray : Color.White,
                                Text = adAttributeValue,
                                FontSize = 14,
                                ClassId = fieldName
                            };

                            attributeRow.Children.Add(LabelAttrib);
                            // The label joins statLabels before the row is added to the layout, so
                            // the list keeps the lookup table's order.
                            statLabels.Add(LabelValue);
                            attributeRow.Children.Add(LabelValue);

                            attributeFrame.Content = attributeRow;

                            StatsOverylaySubStatsStacklayout.Children.Add(attributeFrame);


                        }
                        catch (Exception)
                        {
                            // if there was an exception just skip that one
                        }
                    }


                }
                else
                {
                    Bug("GetTable Did Not Return ACK");
                    DisplayAlert("Error", "There was an Error getting your Settings.", "OK");
                }
                ShowLoading(false);
            }
            catch (Exception)
            {
                Bug("GetTable Did Not Return ACK");
                DisplayAlert("Error", "There was an Error getting your Settings.", "OK");
            }

        }

        /// <summary>
        /// Maps a slot name to one of the five photo controls. Any other name returns null.
        /// </summary>
        private CachedImage GetImageControl(string PhotoIDSlot)
        {
            CachedImage ctlImage = null;
            if (PhotoIDSlot == "AddPhoto1")
            {
                ctlImage = AddPhoto1;
            }
            else if (PhotoIDSlot == "AddPhoto2")
            {
                ctlImage = AddPhoto2;
            }
            else if (PhotoIDSlot == "AddPhoto3")
            {
                ctlImage = AddPhoto3;
            }
            else if (PhotoIDSlot == "AddPhoto4")
            {
                ctlImage = AddPhoto4;
            }
            else if (PhotoIDSlot == "AddPhoto5")
            {
                ctlImage = AddPhoto5;
            }
            return ctlImage;
        }

        /// <summary>
        /// Only slots 2 to 5 have lock overlays, because the first photo is never blurred. Any
        /// other name, including "AddPhotoOverLay1", returns null.
        /// </summary>
        private CachedImage GetPhotoOverlayControl(string PhotoIDSlot)
        {
            CachedImage ctlImage = null;
            if (PhotoIDSlot == "AddPhotoOverLay2")
            {
                ctlImage = AddPhotoOverLay2;
            }
            else if (PhotoIDSlot == "AddPhotoOverLay3")
            {
                ctlImage = AddPhotoOverLay3;
            }
            else if (PhotoIDSlot == "AddPhotoOverLay4")
            {
                ctlImage = AddPhotoOverLay4;
            }
            else if (PhotoIDSlot == "AddPhotoOverLay5")
            {
                ctlImage = AddPhotoOverLay5;
            }
            return ctlImage;
        }

        /// <summary>
        /// Formats the meet time as a 12-hour clock with am or pm. Example: 13:05 gives "Meet Time:
        /// 1:05pm". Noon gives "12:00pm" and
        /// midnight gives "12:00am". When OpenTime is false, a null adTime throws at adTime.Value.
        /// </summary>
        private string GetMeetTime(DateTime? adTime)
        {
            if (Settings.OpenTime == false)
            {
                // The time is turned into text and parsed back with the current culture. The
                // result is also stored in Settings.UserAdDateTime.
                String inputTime = adTime.ToString();
                DateTime adDate = DateTime.Parse(adTime.Value.Date.ToString());

                DateTime now = DateTime.Now;

                DateTime adDateTime = DateTime.Parse(inputTime);
                Settings.UserAdDateTime = adDateTime.ToString();

                Bug("Final Ad Date: " + adDate.ToString());
                Bug("Final Ad Time: " + adDateTime.TimeOfDay.ToString());

                Bug("Today Date: " + now.ToString() + ", Ad Date: " + adDate.Date.ToString());

                var hours = adDateTime.TimeOfDay.Hours;
                // Minutes are padded to two digits, so 5 becomes "05", giving "9:05am" for a time
                // of 09:05.
                var minutes = adDateTime.Minute.ToString("00");

                var hourResult = "";

                // Hours 0 to 12 take this branch: 12 is labelled pm, 0 is shown as 12 am, and 1 to
                // 11 keep their value with am. Hours 13 to 23 go to the else branch and have 12
                // subtracted.
                if (hours < 13)
                {
                    if (hours == 12)
                    {
                        hourResult = hours.ToString();
                        if (minutes == "0")
                        {
                            minutes = ":00pm";
                        }
                        else if (minutes == "0")
                        {
                            minutes = ":00pm";
                        }
                        else
                        {
                            minutes = ":" + minutes + "pm";
                        }
                    }
                    else if (hours == 0)
                    {
                        hourResult = "12";
                        if (minutes == "0")
                        {
                            minutes = ":00am";
                        }
                        else
                        {
                            minutes = ":" + minutes + "am";
                        }
                    }
                    else
                    {
                        hourResult = hours.ToString();
                        if (minutes == "0")
                        {
                            minutes = ":00am";
                        }
                        else
                        {
                            minutes = ":" + minutes + "am";
                        }
                    }
                }
                else
                {
                    hourResult = (hours - 12).ToString();
                    if (minutes == "0")
                    {
                        minutes = ":00pm";
                    }
                    else
                    {
                        minutes = ":" + minutes + "pm";
                    }
                }

                return "Meet Time: " + hourResult + minutes;
            }
            else
            {
                // With an open time there is no DateTime to format, so a fixed text is returned
                // and adTime is not read.
                return "Meet Time: Open";
            }
        }

        /// <summary>
        /// Reporting stops early with a toast if this user already flagged the ad, a value set from
        /// FlaggedByUser when the ad loaded, or if the user owns it. Otherwise ReportAd runs only
        /// after the user picks "Report" in the confirmation dialog, which returns true for that
        /// button.
        /// </summary>
        private async void ReportAdImage_Tapped(object sender, EventArgs e)
        {
            if (adAlreadyReported == true)
            {
                DependencyService.Get<IToast>().Show("You have already Reported this Ad. We'll take care of it. Thank you.");
                return;
            }
            else if (IsAdOwner)
            {
                DependencyService.Get<IToast>().Show("You can't Report your own Ad.");
                return;
            }
            else
            {
                bool answer = await DisplayAlert("Flag this Ad?", "If you think this Ad is in Violation of our Terms of Service please Report it and we’ll take care of it.", "Report", "Cancel");

                if (answer == false)
                {
                    return;
                }

                if (IsAdOwner == false)
                {
                    ReportAd();
                }
            }

        }
    }
}
