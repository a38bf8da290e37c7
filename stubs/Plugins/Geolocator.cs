// Stand-in for Plugin.Geolocator: the position is the one the phone stand-in last gave with SetPosition, which also raises PositionChanged.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        bool IsGeolocationEnabled { get; }

        event EventHandler<PositionEventArgs> PositionChanged;

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);

        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly GeolocatorImplementation implementation = new GeolocatorImplementation();

        public static IGeolocator Current => implementation;

        public static void SetPosition(double latitude, double longitude)
        {
            implementation.SetPosition(new Position(latitude, longitude));
        }
    }

    sealed class GeolocatorImplementation : IGeolocator
    {
        Position position;

        public double DesiredAccuracy { get; set; } = 100;

        bool IsListening { get; set; }

        public bool IsGeolocationEnabled => true;

        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>
        /// The timeout is ignored and the last position given to SetPosition comes back at once,
        /// null if none was given yet, while the plugin waits for a fix from the device.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();
            return Task.FromResult(position);
        }

        /// <summary>
        /// minimumTime and minimumDistance are ignored, so every later SetPosition raises
        /// PositionChanged, while the plugin uses them to limit how often updates arrive.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            IsListening = true;
            return Task.FromResult(true);
        }

        public void SetPosition(Position value)
        {
            position = value;
            if (IsListening)
            {
                PositionChanged?.Invoke(this, new PositionEventArgs(value));
            }
        }
    }
}
