/*
 * Shows one ad's location in a popup map. The constructor centres the map on the given
 * coordinates, adds a single pin that carries the url, and draws a circle whose radius is the ad
 * search radius. It also sets shared Settings flags for the browsing session, and OnDisappearing
 * clears the browsing flag again. The tap handlers either close the popup or recentre the map on
 * the stored ad coordinates.
 */
using FFImageLoading;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using CalraRen.Renderers;

namespace CalraRen.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdMapPage : PopupPage
    {
        readonly double lat, lng;
        public AdMapPage(double adLat, double adLng, string url)
        {
            InitializeComponent();

            // The system-area padding is turned off on iOS only.
            if(Device.RuntimePlatform == Device.iOS)
            {
                this.HasSystemPadding = false;
            }

            var location = new Position(adLat, adLng);
            var pin = new CustomPinUnMove
            {
                Type = PinType.Place,
                Position = location,
                Label = "Ad",
                Address = "",
                Id = "Xamarin",
                Url = url
            };

            customMap.Circle = new CustomCircleStatic
            {
                Position = location,
                Radius = Settings.AdSearchRadius
            };
            // The same pin object goes into both CustomPins and the standard Pins collection.
            customMap.CustomPins = new List<CustomPinUnMove> { pin };
            customMap.Pins.Add(pin);
            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(location, Distance.FromMeters(200)));

            // These coordinates are kept so that ChooseLocation_MyLocation_Tapped can recentre on
            // the ad, not on the device.
            lat = adLat;
            lng = adLng;
            Settings.MapStaticPreviewMode = false;
            Settings.OnMapBrowsing = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The flag is cleared however the popup was closed.
            Settings.OnMapBrowsing = false;
        }

        async void HideMap_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        void ChooseLocation_MyLocation_Tapped(object sender, EventArgs e)
        {
            var pinLocation = new Position(lat, lng);

            // Replaces the search-radius circle with a zero-radius one at the ad.
            customMap.Circle = new CustomCircleStatic
            {
                Position = pinLocation,
                Radius = 00
            };

            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(pinLocation, Distance.FromMeters(200)));
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
