/*
 * Once location permission is granted and geolocation is on, this takes one position, saves it to
 * Settings and reports it via UpdateLocation. It then subscribes so that every later position
 * change is saved and reported the same way.
 */
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalraRen.Helper
{
    public class LocationManager
    {
        static async internal Task Initialize()
        {
            var permissionStatus = await PermissionHelper.CheckPermissions(Permission.LocationWhenInUse);

            if (permissionStatus == PermissionStatus.Granted)
            {
                var locator = Plugin.Geolocator.CrossGeolocator.Current;
                locator.DesiredAccuracy = 20;
                if (locator.IsGeolocationEnabled)
                {
                    var position = await locator.GetPositionAsync();
                    if (position != null)
                    {
                        Settings.LastPositionLatitude = position.Latitude.ToString();
                        Settings.LastPositionLongitude = position.Longitude.ToString();
                        // UpdateLocation reads the coordinates just saved; with both above zero it
                        // posts them without requesting another fix.
                        await HelperMethods.Instance.UpdateLocation();
                    }
                    Plugin.Geolocator.CrossGeolocator.Current.PositionChanged += async (sender, e) =>
                    {
                        // The write is awaited before reporting, so UpdateLocation sees the new
                        // position.
                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            Settings.LastPositionLatitude = e.Position.Latitude.ToString();
                            Settings.LastPositionLongitude = e.Position.Longitude.ToString();
                        });
                        await HelperMethods.Instance.UpdateLocation();
                    };
                }

            }

        }

    }
}
