/*
 * Clears the search box and either recenters the map on the saved last position or answers the
 * pending caller with false; the back button takes the close path.
 */
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace CalraRen.PopupPages
{
    public partial class SearchAdLocationPage : PopupPage
    {
        private async void ShowLastLocation_Tapped(object sender, EventArgs e)
        {
            try
            {
                this.searchText.Text = string.Empty;

                // A missing or non-numeric saved coordinate makes the parse throw, which the empty
                // catch absorbs, leaving the map where it was.
                var lastLocation = new Location(double.Parse(Settings.LastPositionLatitude), double.Parse(Settings.LastPositionLongitude));
                if (lastLocation != null)
                {
                    var lastPosition = new Position(lastLocation.Latitude, lastLocation.Longitude);

                    // The view spans a 500-metre radius around the saved point.
                    customMap.MoveToRegion(MapSpan.FromCenterAndRadius(lastPosition, Distance.FromMeters(500)));

                }
            }
            catch (Exception ) { }
        }

        private async void close_Tapped(object sender, EventArgs e)
        {
            try
            {
                this.searchText.Text = string.Empty;
                // A second close after the result is set throws, and the catch absorbs it.
                this._tcs?.SetResult(false);
            }
            catch (Exception ) { }
        }

        // Back closes the map as Clear Location does; the caller pops the popup once it has its answer.
        protected override bool OnBackButtonPressed()
        {
            close_Tapped(this, EventArgs.Empty);
            // True stops the platform's default back navigation.
            return true;
        }
    }
}
