/*
 * Drives the ad form, both for a new ad and for editing an existing one. With no adID the form is
 * filled from a draft kept in Settings. With an adID the ad is fetched from the server and fills
 * the same controls through ShowDraft. Photos live in a five-slot array whose entries are empty,
 * local file paths or http URLs. Next runs CheckFields first, then writes the form either to the
 * draft settings or to the Edit_ settings and pushes the matching preview page. Discard clears the
 * draft only when this is a new ad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalraRen.Helper;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalraRen
{
    public partial class AdCreation : ContentPage
    {
        /// <summary>
        /// Null means a new ad built from the Settings draft; otherwise it is the ID of the ad
        /// being edited.
        /// </summary>
        readonly string adID;
        /// <summary>
        /// Slot i matches the image named "AddPhoto" + (i + 1). Each entry is empty, a picked file
        /// path, or a server URL when editing.
        /// </summary>
        string[] photos = new string[5];
        /// <summary>
        /// An empty adLat means no place is chosen; CheckFields tests adLat alone.
        /// </summary>
        string adLat = "";
        string adLon = "";

        public AdCreation() : this(null)
        {
        }

        /// <summary>
        /// Every path sets adID before InitializeComponent, so the controls exist before ShowDraft
        /// or the load touches them.
        /// </summary>
        protected AdCreation(string adID)
        {
            this.adID = adID;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Yesterday is the earliest date the picker accepts; CheckFields still rejects any
            // meet time in the past.
            MeetDatePicker.MinimumDate = DateTime.Now.Date.AddDays(-1);
            if (adID == null)
            {
                photos = new[] { Settings.PhotoToAdd1, Settings.PhotoToAdd2, Settings.PhotoToAdd3, Settings.PhotoToAdd4, Settings.PhotoToAdd5 };
                ShowDraft(Settings.UserHostOrTravel, Settings.UserAdCategory, Settings.UserAdHeadline, Settings.UserAdDescription, Settings.UserAdDate, Settings.UserAdStartTime, Settings.UserAdLat, Settings.UserAdLon, Settings.AdSearchRadius);
            }
            else
            {
                TitleLabel.Text = "Edit Ad";
                // The load is started and not awaited, so the form shows its empty controls until
                // the reply arrives.
                GetAdDetailsAsync();
            }
        }

        private void Bug(string msg)
        {
        }

        void ShowDraft(string hostOrTravel, string category, string headline, string description, string date, string startTime, string lat, string lon, double radius)
        {
            // A value that is not one of the picker's items, such as an empty string from a
            // cleared draft, leaves the picker with no selection.
            HostTravelPicker.SelectedItem = HostTravelPicker.Items.Contains(hostOrTravel) ? hostOrTravel : null;
            CategoryPicker.SelectedItem = CategoryPicker.Items.Contains(category) ? category : null;
            HeadlineEntry.Text = headline;
            DescriptionEditor.Text = description;
            if (DateTime.TryParse(date, out DateTime day))
            {
                // A stored date before the minimum is raised to it. For example, a draft from
                // three days ago shows yesterday. Text that can't be parsed leaves the picker's
                // date unchanged.
                MeetDatePicker.Date = day < MeetDatePicker.MinimumDate ? MeetDatePicker.MinimumDate : day;
            }
            // The open-time switch turns on when there is a date but no start time, the shape
            // Next_Button_Clicked writes for open time.
            OpenTimeSwitch.IsToggled = date != "" && startTime == "";
            if (TimeSpan.TryParse(startTime, out TimeSpan time))
            {
                MeetTimePicker.Time = time;
            }
            // The inbox and the map renderer keep the placeholder 5, -5 there while no place is chosen.
            if (lat == "5" && lon == "-5")
            {
                lat = lon = "";
            }
            adLat = lat;
            adLon = lon;
            LocationLabel.Text = adLat != "" ? "Place: " + adLat + ", " + adLon : "Place: not set";
            // A radius of zero or less falls back to 1000, and the label shows it rounded, so
            // 1234.6 reads "Radius: 1235 m".
            RadiusSlider.Value = radius > 0 ? radius : 1000;
            RadiusLabel.Text = "Radius: " + Math.Round(RadiusSlider.Value) + " m";
            for (int i = 0; i < 5; i++)
            {
                ShowPhoto(i);
            }
        }

        void ShowPhoto(int slot)
        {
            var image = (CachedImage)FindByName("AddPhoto" + (slot + 1));
            // An empty slot shows the add-photo image, a value starting with "http" loads from its
            // URI, and anything else is read as a local file.
            image.Source = string.IsNullOrEmpty(photos[slot]) ? "addphoto.png" : photos[slot].StartsWith("http") ? ImageSource.FromUri(new Uri(photos[slot])) : ImageSource.FromFile(photos[slot]);
        }

        /// <summary>
        /// Loads the user's ad into the form, and its photos as URLs, for an edit.
        /// </summary>
        async void GetAdDetailsAsync()
        {
            try
            {
                // The ad ID goes in the query string and the user GUID in the JSON body.
                var ad = JsonConvert.DeserializeObject<AdDetailsObject>(await HelperMethods.Instance.ServerGetAsync(APIs.GET_ADVERT + "&aid=" + adID, new JObject { { "encUserGUID", Settings.UserGuid } }));
                if (ad.Status == "ACK")
                {
                    Settings.Edit_Ad_GUID = adID;
                    // The first five image URLs fill the slots in order, and any extra images are
                    // dropped. Two images give [url0, url1, "", "", ""].
                    photos = Enumerable.Range(0, 5).Select(i => i < ad.Images.Count ? ad.Images[i].Url : "").ToArray();
                    DateTime? meet = ad.MeetTime?.ToLocalTime();
                    // When the ad has no MeetTime, the date passed is "". Open time or no meet
                    // time passes an empty start time.
                    ShowDraft(ad.Host ? "Host" : "Travel", ad.Category, ad.Headline, ad.Description, meet?.ToString("yyyy-MM-dd") ?? "", ad.OpenTime || meet == null ? "" : meet.Value.ToString("HH:mm"), ad.Lat.ToString(), ad.Lng.ToString(), ad.Radius);
                    // This overrides ShowDraft, which leaves the switch off when the date is
                    // empty. An ad with no MeetTime therefore still shows as open time.
                    OpenTimeSwitch.IsToggled = ad.OpenTime || meet == null;
                    return;
                }
                Bug("Get Ad Did Not Return ACK");
            }
            catch (Exception ex)
            {
                Bug("Get Ad Failed: " + ex.ToString());
            }
            // Both a reply other than ACK and an exception end here, and the edit page is closed.
            await DisplayAlert("Error", "There was an Error getting this Ad.", "OK");
            await Navigation.PopAsync();
        }

        protected async void AddPhoto_Tapped(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();
            var file = await CrossMedia.Current.PickPhotoAsync();
            if (file == null)
            {
                return;
            }
            // The tapped image's ClassId holds its 1-based slot, so "3" fills photos[2].
            int slot = int.Parse(((CachedImage)sender).ClassId) - 1;
            photos[slot] = file.Path;
            ShowPhoto(slot);
        }

        protected async void MyLocation_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null location leaves the earlier place as it was. Errors such as denied
                // permission are caught, and the place stays unset.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best));
                if (location != null)
                {
                    adLat = location.Latitude.ToString();
                    adLon = location.Longitude.ToString();
                    LocationLabel.Text = "Place: " + adLat + ", " + adLon;
                }
            }
            catch (Exception ex)
            {
                Bug("Get Location Failed: " + ex.ToString());
            }
        }

        protected void RadiusSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            RadiusLabel.Text = "Radius: " + Math.Round(e.NewValue) + " m";
        }

        /// <summary>
        /// Returns the alert for the first field that is not filled in right, or null.
        /// </summary>
        string CheckFields()
        {
            // The checks run in this order, and only the first failing one is reported.
            if (HostTravelPicker.SelectedIndex < 0)
            {
                return "Please choose if you Host or Travel.";
            }
            if (CategoryPicker.SelectedIndex < 0)
            {
                return "Please choose a Category.";
            }
            if (string.IsNullOrWhiteSpace(HeadlineEntry.Text))
            {
                return "Please enter a Headline.";
            }
            if (photos.All(string.IsNullOrEmpty))
            {
                return "Please add at least one Photo.";
            }
            // With open time only the date counts, so today passes at any hour. Otherwise date
            // plus time must not be before now: today at 09:00 fails at 10:00.
            if (OpenTimeSwitch.IsToggled ? MeetDatePicker.Date < DateTime.Now.Date : MeetDatePicker.Date + MeetTimePicker.Time < DateTime.Now)
            {
                return "The Meet Date and Time can not be in the Past.";
            }
            if (adLat == "")
            {
                return "Please set the Place of your Ad.";
            }
            return null;
        }

        protected async void Next_Button_Clicked(object sender, EventArgs e)
        {
            string problem = CheckFields();
            if (problem != null)
            {
                await DisplayAlert("Missing Information", problem, "OK");
                return;
            }
            // The date is written as yyyy-MM-dd and the time as hh:mm. The colon is escaped
            // because TimeSpan custom formats require it.
            string date = MeetDatePicker.Date.ToString("yyyy-MM-dd");
            string startTime = OpenTimeSwitch.IsToggled ? "" : MeetTimePicker.Time.ToString(@"hh\:mm");
            Settings.OpenTime = OpenTimeSwitch.IsToggled;
            // CheckFields has already ensured one slot is filled, so First always finds a photo
            // here.
            Settings.UserAdFirstImageCircle = photos.First(p => !string.IsNullOrEmpty(p));
            // A new ad writes the draft settings that the parameterless constructor reads back
            // next time. An edit writes the separate Edit_ settings and leaves the draft
            // untouched.
            if (adID == null)
            {
                Settings.UserHostOrTravel = (string)HostTravelPicker.SelectedItem;
                Settings.UserAdCategory = (string)CategoryPicker.SelectedItem;
                Settings.UserAdHeadline = HeadlineEntry.Text.Trim();
                Settings.UserAdDescription = DescriptionEditor.Text ?? "";
                Settings.UserAdDate = date;
                Settings.UserAdStartTime = startTime;
                Settings.UserAdLat = adLat;
                Settings.UserAdLon = adLon;
                Settings.AdSearchRadius = Math.Round(RadiusSlider.Value);
                Settings.PhotoToAdd1 = photos[0];
                Settings.PhotoToAdd2 = photos[1];
                Settings.PhotoToAdd3 = photos[2];
                Settings.PhotoToAdd4 = photos[3];
                Settings.PhotoToAdd5 = photos[4];
                await Navigation.PushAsync(new AdCreation_Ad_Preview());
            }
            else
            {
                Settings.Edit_UserHostOrTravel = (string)HostTravelPicker.SelectedItem;
                Settings.Edit_UserAdCategory = (string)CategoryPicker.SelectedItem;
                Settings.Edit_UserAdHeadline = HeadlineEntry.Text.Trim();
                Settings.Edit_UserAdDescription = DescriptionEditor.Text ?? "";
                Settings.Edit_UserAdDate = date;
                Settings.Edit_UserAdStartTime = startTime;
                Settings.Edit_AdLat = adLat;
                Settings.Edit_AdLon = adLon;
                Settings.Edit_AdSearchRadius = Math.Round(RadiusSlider.Value);
                Settings.Edit_PhotoToAdd1 = photos[0];
                Settings.Edit_PhotoToAdd2 = photos[1];
                Settings.Edit_PhotoToAdd3 = photos[2];
                Settings.Edit_PhotoToAdd4 = photos[3];
                Settings.Edit_PhotoToAdd5 = photos[4];
                await Navigation.PushAsync(new Edit_AdCreation_Ad_Preview());
            }
        }

        protected async void Back_Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        protected async void Discard_Button_Clicked(object sender, EventArgs e)
        {
            // DisplayAlert returns true only for the "Discard" button.
            if (await DisplayAlert("Discard this Ad?", "If you Discard this Ad all information entered will be Lost.", "Discard", "Cancel"))
            {
                ClearDraft();
                await Navigation.PopAsync();
            }
        }

        protected async void SettingsButton_Tapped(object sender, EventArgs e)
        {
            // Confirming only pushes UserSettings; this handler does not call ClearDraft.
            if (await DisplayAlert("Discard this Ad?", "If you Discard this Ad all information entered will be Lost.", "Discard", "Cancel"))
            {
                await Navigation.PushAsync(new UserSettings());
            }
        }

        void ClearDraft()
        {
            // In edit mode nothing was loaded from the draft, so the draft settings are kept.
            if (adID != null)
            {
                return;
            }
            // AdSearchRadius is not reset, so the next new ad starts with the last radius used.
            Settings.PhotoToAdd1 = "";
            Settings.PhotoToAdd2 = "";
            Settings.PhotoToAdd3 = "";
            Settings.PhotoToAdd4 = "";
            Settings.PhotoToAdd5 = "";
            Settings.UserHostOrTravel = "";
            Settings.UserAdHeadline = "";
            Settings.UserAdDescription = "";
            Settings.UserAdStartTime = "";
            Settings.UserAdDate = "";
            Settings.UserAdDateTime = "";
            Settings.UserAdCategory = "";
            Settings.UserAdLat = "";
            Settings.UserAdLon = "";
        }
    }
}
