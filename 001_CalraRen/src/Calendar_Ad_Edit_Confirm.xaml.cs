using System;
using CalraRen;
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
        /// Handler taking a string it never reads; clears the pending edit details, then reloads
        /// the listing data, in that order, so the reload does not pick up the stale edit.
        /// </summary>
        void bwm(String nn) {
            ClearAdEditDetails ();
            // Called without await, so this method returns before the reload finishes and any
            // exception from it is not observed here.
            GetTableAsync ();
        }

        /// <summary>
        /// Runtime path for wiring the page: inflates the XAML, then binds each named element to
        /// its field. Every field below stays null until this runs, so it must come before any code
        /// touches them.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(Calendar_Ad_Edit_Confirm));
            // FindByName returns null rather than throwing when a name is missing from the XAML,
            // so a renamed element shows up later as a null field, not here.
            mainGrid = this.FindByName<Grid>("mainGrid");
            // Row definition rather than a view, so the banner row's height can be adjusted from
            // code.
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
            // The banner ad control from the MarcTron AdMob plugin.
            AdMobView = this.FindByName<MarcTron.Plugin.Controls.MTAdView>("AdMobView");
            StatsOverlayFrameLayout = this.FindByName<Frame>("StatsOverlayFrameLayout");
            AgeLabel = this.FindByName<Label>("AgeLabel");
            HeightLabel = this.FindByName<Label>("HeightLabel");
            WeightLabel = this.FindByName<Label>("WeightLabel");
            StatsOverylaySubStatsStacklayout = this.FindByName<StackLayout>("StatsOverylaySubStatsStacklayout");
            BigPicFrameLayout = this.FindByName<Frame>("BigPicFrameLayout");
            // Zoom container for the enlarged photo shown in BigPhoto.
            ZoomContent = this.FindByName<ImageZoom>("ZoomContent");
            BigPhoto = this.FindByName<FFImageLoading.Forms.CachedImage>("BigPhoto");
            bgBoxview = this.FindByName<BoxView>("bgBoxview");
            OverlayMessage = this.FindByName<StackLayout>("OverlayMessage");
            OverlayText = this.FindByName<Image>("OverlayText");
            OverlayIcon = this.FindByName<Image>("OverlayIcon");
            tutButton = this.FindByName<Button>("tutButton");
            MapOverlayFrameLayout = this.FindByName<Frame>("MapOverlayFrameLayout");
            // Map control for the listing's location.
            customMap = this.FindByName<CustomMapUnMove>("customMap");
            loadingSpinner = this.FindByName<ActivityIndicator>("loadingSpinner");
            M4MLegendFrame = this.FindByName<Frame>("M4MLegendFrame");
        }
    }
}
