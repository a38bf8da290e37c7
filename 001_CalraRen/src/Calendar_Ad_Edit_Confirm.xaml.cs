/*
 * A Xamarin.Forms page that shows a read-only preview of one ad and lets the user go back or open
 * that ad in the editor. The constructor clears the stored ad edit details and starts loading the
 * stat lookup tables without awaiting them. Each time the page appears, GetAdDetailsAsync awaits
 * that same task before fetching the ad, so the stat rows built by GetTableAsync exist before
 * ShowStats fills them. Both loaders share statLabels and the loading spinner.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalraRen;
using CalraRen.Helper;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using PanUpdatedEventArgs = Xamarin.Forms.PanUpdatedEventArgs;
using MarcTron.Plugin;
using Xamarin.Forms.Xaml;
using LeoJHarris.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Plugin.Connectivity;
using Command = Xamarin.Forms.Command;

namespace CalraRen {
    public partial class Calendar_Ad_Edit_Confirm : ContentPage {
        /// <summary>
        /// The ad id given to the constructor, used both in the GET_ADVERT query and when opening
        /// the editor.
        /// </summary>
        string adToEdit;
        /// <summary>
        /// Assigned once in the constructor and awaited on every appearance; after the first
        /// completion, later awaits return at once. A failed table load is caught inside
        /// GetTableAsync, so awaiting this never stops the ad from loading.
        /// </summary>
        Task tables;
        /// <summary>
        /// Starts empty and stays empty unless the tables come back with ACK, in which case
        /// AddStatRows replaces the list.
        /// </summary>
        List<Label> statLabels = new List<Label>();

        public Calendar_Ad_Edit_Confirm(string adId, bool firstFlag, bool secondFlag)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            adToEdit = adId;
            // This runs after InitializeComponent because GetTableAsync writes to loadingSpinner
            // and StatsOverylaySubStatsStacklayout, which are only set once the XAML is loaded.
            ResetEditAndLoadTables(adId);
        }

        private void Bug(string msg)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The method is async void, so OnAppearing returns before the ad arrives. Because it
            // runs on every appearance, coming back from Edit_AdCreation shows the ad again with
            // any changes.
            GetAdDetailsAsync();
        }

        async void GetAdDetailsAsync()
        {
            loadingSpinner.IsRunning = true;
            try
            {
                // Waits for the stat rows, so ShowStats below gets the labels AddStatRows made
                // rather than the empty initial list.
                await tables;
                // The ad id goes in the query string and the user GUID in the request body; a null
                // or unparseable reply throws and lands in the catch.
                var ad = JsonConvert.DeserializeObject<AdDetailsObject>(await HelperMethods.Instance.ServerGetAsync(APIs.GET_ADVERT + "&aid=" + adToEdit, new Newtonsoft.Json.Linq.JObject { { "encUserGUID", Settings.UserGuid } }));
                if (ad.Status == "ACK")
                {
                    AdHeadlineLabel.Text = "\"" + ad.Headline + "\"";
                    AdHostTravelLabel.Text = "Looking To: " + (ad.Host ? "Host" : "Travel");
                    HostOrTravelImage.Source = ad.Host ? "house.png" : "legs.png";
                    // A null MeetTime shows "Open". Otherwise the time is converted to local time
                    // and shown as date only when OpenTime is set, or as date plus hour and AM/PM
                    // when it is not.
                    AdTimeLabel.Text = "Meet Date: " + (ad.MeetTime == null ? "Open" : ad.MeetTime.Value.ToLocalTime().ToString(ad.OpenTime ? "dd-MMM-yyyy" : "dd-MMM-yyyy h:mmtt"));
                    AdDescriptionLabel.Text = ad.Description;
                    // The category is lowercased with its spaces removed, so "Night Out" gives
                    // "nightoutpreviewbadge.png" and a null category gives "previewbadge.png".
                    catpreviewbadge.Source = (ad.Category ?? "").ToLower().Replace(" ", "") + "previewbadge.png";
                    ExpiredIcon.IsVisible = ad.Expired;
                    FlaggedIcon.IsVisible = ad.Flagged;
                    // Shown only for an ad that is neither active nor expired.
                    AddPhotoAdHidden.IsVisible = !ad.Active && !ad.Expired;
                    AdStatsLabel.Text = HelperMethods.Instance.ShowStats(ad, AgeLabel, HeightLabel, WeightLabel, statLabels);
                    // Fills the five fixed slots AddPhoto1 to AddPhoto5 in order. With two images,
                    // slots 1 and 2 load their URLs and slots 3 to 5 show addphoto.png; any images
                    // past the fifth are not shown.
                    for (int i = 0; i < 5; i++)
                    {
                        ((FFImageLoading.Forms.CachedImage)FindByName("AddPhoto" + (i + 1))).Source = i < ad.Images.Count ? ImageSource.FromUri(new Uri(ad.Images[i].Url)) : "addphoto.png";
                    }
                }
                else
                {
                    // Reached when the server answers with any status other than ACK.
                    await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
                }
            }
            catch (Exception ex)
            {
                Bug("Get Ad Failed: " + ex.ToString());
                await DisplayAlert("Error", "There was an Error viewing this Ad.", "OK");
            }
            // Runs after success or failure alike. It comes after the table load has already set
            // the spinner off, because the tables were awaited first.
            loadingSpinner.IsRunning = false;
        }

        private async void Back_Button_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void Edit_Button_Clicked(object sender, EventArgs e)
        {
            // Opens the editor on the same ad id; returning from it fires OnAppearing, which
            // reloads the preview.
            await Navigation.PushAsync(new Edit_AdCreation(adToEdit));
        }

        /// <summary>
        /// Builds one stats row per lookup field; the value labels carry the field name in ClassId.
        /// </summary>
        public async Task GetTableAsync()
        {
            loadingSpinner.IsRunning = true;
            try
            {
                // Unlike the ad request, this call sends no body.
                GetTablesObjects getTableObj = JsonConvert.DeserializeObject<GetTablesObjects>(await HelperMethods.Instance.ServerGetRequestAsync(APIs.GET_TABLES));
                if (getTableObj.Status == "ACK")
                {
                    // Replaces the list rather than adding to it, so only the rows from the latest
                    // table load are kept.
                    statLabels = HelperMethods.Instance.AddStatRows(getTableObj, StatsOverylaySubStatsStacklayout);
                }
                else
                {
                    Bug("GetTable Did Not Return ACK");
                }
            }
            catch (Exception ex)
            {
                Bug("GetTable Failed: " + ex.ToString());
            }
            loadingSpinner.IsRunning = false;
        }

        /// <summary>
        /// Clears the ad edit details held in UserSettings on every construction of this page,
        /// before the tables start loading.
        /// </summary>
        void ResetEditAndLoadTables(String adId) {
            UserSettings.ClearAdEditDetails ();
            // Not awaited here: the ad's details wait for the rows they fill.
            tables = GetTableAsync ();
        }

        /// <summary>
        /// Loads the page's XAML and binds each named element to its field by x:Name. A name with
        /// no matching element in the XAML leaves its field null.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(Calendar_Ad_Edit_Confirm));
            mainGrid = this.FindByName<Grid>("mainGrid");
            BannerSpace = this.FindByName<RowDefinition>("BannerSpace");
            calendarIcon = this.FindByName<FFImageLoading.Forms.CachedImage>("calendarIcon");
            LetterIcon = this.FindByName<FFImageLoading.Forms.CachedImage>("LetterIcon");
            AdHeadlinesFrame = this.FindByName<Frame>("AdHeadlinesFrame");
            AdHeadlineLabel = this.FindByName<Label>("AdHeadlineLabel");
            AdHostTravelLabel = this.FindByName<Label>("AdHostTravelLabel");
            AdTimeLabel = this.FindByName<Label>("AdTimeLabel");
            AdNearPostalCodeLabel = this.FindByName<Label>("AdNearPostalCodeLabel");
            AdRSVPLabel = this.FindByName<Label>("AdRSVPLabel");
            PhotosFrame = this.FindByName<Frame>("PhotosFrame");
            AddPhoto1 = this.FindByName<FFImageLoading.Forms.CachedImage>("AddPhoto1");
            BubbleImage = this.FindByName<Frame>("BubbleImage");
            AddPhotoAdHidden = this.FindByName<FFImageLoading.Forms.CachedImage>("AddPhotoAdHidden");
            ExpiredIcon = this.FindByName<FFImageLoading.Forms.CachedImage>("ExpiredIcon");
            FlaggedIcon = this.FindByName<FFImageLoading.Forms.CachedImage>("FlaggedIcon");
            AddPhoto2 = this.FindByName<FFImageLoading.Forms.CachedImage>("AddPhoto2");
            AddPhoto3 = this.FindByName<FFImageLoading.Forms.CachedImage>("AddPhoto3");
            AddPhoto4 = this.FindByName<FFImageLoading.Forms.CachedImage>("AddPhoto4");
            AddPhoto5 = this.FindByName<FFImageLoading.Forms.CachedImage>("AddPhoto5");
            AdDescriptionFrameLayout = this.FindByName<Frame>("AdDescriptionFrameLayout");
            AdDescriptionLabel = this.FindByName<Label>("AdDescriptionLabel");
            HostOrTravelImage = this.FindByName<FFImageLoading.Forms.CachedImage>("HostOrTravelImage");
            catpreviewbadge = this.FindByName<FFImageLoading.Forms.CachedImage>("catpreviewbadge");
            M4MLegendImage = this.FindByName<Image>("M4MLegendImage");
            StatsFrameLayout = this.FindByName<Frame>("StatsFrameLayout");
            AdStatsLabel = this.FindByName<Label>("AdStatsLabel");
            BannerImage = this.FindByName<FFImageLoading.Forms.CachedImage>("BannerImage");
            AdMobView = this.FindByName<MarcTron.Plugin.Controls.MTAdView>("AdMobView");
            StatsOverlayFrameLayout = this.FindByName<Frame>("StatsOverlayFrameLayout");
            AgeLabel = this.FindByName<Label>("AgeLabel");
            HeightLabel = this.FindByName<Label>("HeightLabel");
            WeightLabel = this.FindByName<Label>("WeightLabel");
            StatsOverylaySubStatsStacklayout = this.FindByName<StackLayout>("StatsOverylaySubStatsStacklayout");
            BigPicFrameLayout = this.FindByName<Frame>("BigPicFrameLayout");
            ZoomContent = this.FindByName<ImageZoom>("ZoomContent");
            BigPhoto = this.FindByName<FFImageLoading.Forms.CachedImage>("BigPhoto");
            bgBoxview = this.FindByName<BoxView>("bgBoxview");
            OverlayMessage = this.FindByName<StackLayout>("OverlayMessage");
            OverlayText = this.FindByName<Image>("OverlayText");
            OverlayIcon = this.FindByName<Image>("OverlayIcon");
            tutButton = this.FindByName<Button>("tutButton");
            MapOverlayFrameLayout = this.FindByName<Frame>("MapOverlayFrameLayout");
            customMap = this.FindByName<CustomMapUnMove>("customMap");
            loadingSpinner = this.FindByName<ActivityIndicator>("loadingSpinner");
            M4MLegendFrame = this.FindByName<Frame>("M4MLegendFrame");
        }
    }
}
