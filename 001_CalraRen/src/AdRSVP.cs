/*
 * Builds in code a page for replying to the ad in Settings.AdSearchAdToRSVP. The constructor
 * builds the layout and starts GetAdAsync, which fills the headline or closes the page if the ad
 * can't be found. The user types a reply and may pick up to five photos. Send posts the text
 * first, then each photo as its own message, stopping at the first failure. On success the page
 * opens the conversation in UserInboxMessage and takes itself off the navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalraRen.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace CalraRen
{
    /// <summary>
    /// The reply to the ad in Settings.AdSearchAdToRSVP; fromPhotoCallToAction is true when it was
    /// opened from the locked photos rather than from the RSVP button.
    /// </summary>
    public class AdRSVP : ContentPage
    {
        private readonly bool fromPhotoCallToAction;
        /// <summary>
        /// Local file paths in the order they were picked; the add tile hides once there are five.
        /// </summary>
        private readonly List<string> photos = new List<string>();
        private readonly Label AdHeadlineLabel = new Label { StyleId = "AdHeadlineLabel", TextColor = Color.White, FontAttributes = FontAttributes.Bold };
        private readonly Editor ReplyText_Entry = new Editor { StyleId = "ReplyText_Entry", Placeholder = "Write your reply...", HeightRequest = 120 };
        private readonly StackLayout PhotoStack = new StackLayout { Orientation = StackOrientation.Horizontal };
        private readonly Image AddPhotoImage = new Image { StyleId = "AddPhoto", Source = "addphoto.png", HeightRequest = 60 };
        private readonly ActivityIndicator loadingSpinner = new ActivityIndicator { StyleId = "loadingSpinner", Color = Color.White };
        /// <summary>
        /// Stays null until the load succeeds, and is set back to null if it fails. Send does
        /// nothing while it is null.
        /// </summary>
        private AdDetailsObject ad;
        /// <summary>
        /// Set for the whole send, so a second tap can't start another send while the first is in
        /// flight.
        /// </summary>
        private bool isClicked;

        public AdRSVP(bool fromPhotoCallToAction)
        {
            this.fromPhotoCallToAction = fromPhotoCallToAction;
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.Black;
            var addPhotoTap = new TapGestureRecognizer();
            addPhotoTap.Tapped += AddPhotoImage_Tapped;
            AddPhotoImage.GestureRecognizers.Add(addPhotoTap);
            PhotoStack.Children.Add(AddPhotoImage);
            var sendButton = new Button { StyleId = "SendButton", Text = "Send" };
            sendButton.Clicked += SendButton_Clicked;
            Content = new StackLayout
            {
                Padding = 20,
                Children = { new Label { Text = "Reply to", TextColor = Color.White }, AdHeadlineLabel, ReplyText_Entry, PhotoStack, sendButton, loadingSpinner }
            };
            // The load runs without being awaited, so the page appears before the ad arrives.
            GetAdAsync();
        }

        private void ShowLoading(bool show)
        {
            loadingSpinner.IsVisible = show;
            loadingSpinner.IsRunning = show;
        }

        private async void GetAdAsync()
        {
            ShowLoading(true);
            try
            {
                ad = JsonConvert.DeserializeObject<AdDetailsObject>(await HelperMethods.Instance.ServerGetRequestAsync(APIs.GET_ADVERT + "&aid=" + Settings.AdSearchAdToRSVP + "&uid=" + Settings.UserGuid + "&convview=false"));
            }
            catch (Exception)
            {
                // Any failure, whether network or parsing, is handled the same way as a reply
                // other than ACK.
                ad = null;
            }
            ShowLoading(false);
            if (ad == null || ad.Status != "ACK")
            {
                await DisplayAlert("", "Sorry we can’t find that Ad.\n\nIt may have been Hidden or Deleted by the Poster.", "OK");
                await Navigation.PopAsync();
                return;
            }
            AdHeadlineLabel.Text = ad.Headline;
        }

        private async void AddPhotoImage_Tapped(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            MediaFile file = await CrossMedia.Current.PickPhotoAsync();
            if (file == null)
            {
                return;
            }
            photos.Add(file.Path);
            // Each new photo goes just before the add tile, which stays last: [p1, add] becomes
            // [p1, p2, add].
            PhotoStack.Children.Insert(PhotoStack.Children.Count - 1, new Image { StyleId = "Photo" + photos.Count, Source = file.Path, HeightRequest = 60 });
            // The add tile hides after the fifth photo, which caps the list at five.
            AddPhotoImage.IsVisible = photos.Count < 5;
        }

        private JObject MessageJson(string body)
        {
            JObject json = new JObject();
            json.Add("encAdvertGUID", ad.encAdvertGUID);
            json.Add("encUserGUID", Settings.UserGuid);
            json.Add("encUserGUID2", ad.OwnerGUID);
            // Every message goes out with an empty last-message GUID. The first image URLs, or ""
            // if there are none, are added for each one.
            json.Add("encLastMessageGUID", "");
            json.Add("Body", body);
            json.Add("ImageURL", ad.Images.FirstOrDefault()?.Url ?? "");
            json.Add("ThumbImageURL", ad.ThumbImages.FirstOrDefault()?.Url ?? "");
            return json;
        }

        private async Task<bool> SendAsync(string query, JObject json)
        {
            try
            {
                // Returns true only for an ACK status; any exception counts as a failure.
                return JsonConvert.DeserializeObject<UnknownResponse>(await HelperMethods.Instance.ServerGetAsync(query, json)).Status == "ACK";
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async void SendButton_Clicked(object sender, EventArgs e)
        {
            if (isClicked || ad == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(ReplyText_Entry.Text))
            {
                await DisplayAlert("Error Sending Your Message", "You can not send an Empty Message. Please enter some Text before you hit send.", "OK");
                return;
            }
            isClicked = true;
            ShowLoading(true);
            bool sent = await SendAsync(APIs.CREATE_MESSAGE, MessageJson(ReplyText_Entry.Text));
            // The loop stops at the first failed send. Later photos are not sent, and the text
            // message has already gone.
            for (int i = 0; sent && i < photos.Count; i++)
            {
                JObject json = MessageJson("You have received a picture");
                // The file is read whole into Base64, and the same data is sent as both the image
                // and the thumbnail.
                string image = Convert.ToBase64String(System.IO.File.ReadAllBytes(photos[i]));
                json.Add("Images", new JArray(new JObject { { "ContentType", "image/png" }, { "ImageData", image } }));
                json.Add("ThumbImages", new JArray(new JObject { { "ContentType", "image/png" }, { "ImageData", image } }));
                sent = await SendAsync(APIs.CREATE_MESSAGE_PICTURE, json);
            }
            ShowLoading(false);
            // The guard is cleared before the error alert, so the user can try again.
            isClicked = false;
            if (!sent)
            {
                await DisplayAlert("Error", "There was an Error sending this Message.", "OK");
                return;
            }
            // The event is raised only if it has subscribers.
            AdBrowsing_AdDetails.RefreshDetails?.Invoke(this, EventArgs.Empty);
            ToInboxMessage msg = new ToInboxMessage()
            {
                UserAdHeadline = ad.Headline,
                AdID = ad.encAdvertGUID,
                decAdID = ad.encAdvertGUID,
                UserID = ad.OwnerGUID,
                UserGUID = ad.OwnerGUID,
                UserGUID2 = Settings.UserGuid,
                OUGUID = ad.OwnerGUID,
                FGUID = ad.OwnerGUID,
                MImageURL = ad.ThumbImages.FirstOrDefault()?.Url,
                MBigImageURL = ad.Images.FirstOrDefault()?.Url,
                WasAReply = true,
                IsRSVP = true,
                RequestUnlockNow = fromPhotoCallToAction && !ad.ImagesUnlocked
            };
            await Navigation.PushAsync(new UserInboxMessage(msg, false));
            // This page is removed after the push, so going back from the conversation skips the
            // reply form.
            Navigation.RemovePage(this);
        }
    }
}
