// Stand-in for Xamarin.Essentials' geolocation: the position is the one the phone stand-in last gave with SetLocation.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Altitude { get; set; }
    }

    public static class Geolocation
    {
        static Location current;

        public static void SetLocation(double latitude, double longitude)
        {
            current = new Location(latitude, longitude);
        }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Copy());

        public static Task<Location> GetLocationAsync() => Task.FromResult(Copy());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Copy());

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Copy());
        }

        /// <summary>
        /// Gives null until SetLocation has been called, and the requested accuracy is ignored.
        /// Altitude is never copied, so it is always null.
        /// </summary>
        static Location Copy()
        {
            var location = current;
            return location == null ? null : new Location(location.Latitude, location.Longitude);
        }
    }
}
