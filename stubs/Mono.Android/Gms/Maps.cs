// Stands in for Google Play services maps (Android.Gms.Maps, .Model): a map kept in memory with its camera, markers and circles, raising CameraIdle when the camera moves.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : Android.Views.View
    {
        GoogleMap map;

        public MapView(Context context) : base(context)
        {
        }

        // As on a device, the callback runs later on the main thread, once for every call.
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (map == null)
            {
                map = new GoogleMap();
            }
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => callback.OnMapReady(map));
        }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition position)
        {
            Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate(new CameraPosition(latLng, zoom));
    }

    public class GoogleMap
    {
        public const int MapTypeNormal = 1;

        readonly List<Marker> markers = new List<Marker>();
        readonly List<Circle> circles = new List<Circle>();
        float maxZoom = 21f;

        public event EventHandler CameraIdle;

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2f);

        /// <summary>
        /// The real GoogleMap offers no list of its markers or circles. These let code read back
        /// what was drawn.
        /// </summary>
        public IReadOnlyList<Marker> Markers => markers;

        public IReadOnlyList<Circle> Circles => circles;

        public void SetMaxZoomPreference(float maxZoomPreference)
        {
            maxZoom = maxZoomPreference;
        }

        public void MoveCamera(CameraUpdate update)
        {
            var zoom = Math.Max(2f, Math.Min(maxZoom, update.Position.Zoom));
            CameraPosition = new CameraPosition(update.Position.Target, zoom);
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => CameraIdle?.Invoke(this, EventArgs.Empty));
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            markers.Add(marker);
            return marker;
        }

        public Circle AddCircle(CircleOptions options)
        {
            var circle = new Circle(options);
            circles.Add(circle);
            return circle;
        }

        public void Clear()
        {
            markers.Clear();
            circles.Clear();
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public sealed class CameraPosition
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }

        public float Zoom { get; }
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public static class BitmapDescriptorFactory
    {
        /// <summary>
        /// A real descriptor holds an image, while this one keeps only a name: the bitmap's Source
        /// or the resource's entry name.
        /// </summary>
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image.Source);

        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(Android.Content.Res.Resources.System.GetResourceEntryName(resourceId));
    }

    public class MarkerOptions
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public string Snippet { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }

        public MarkerOptions Anchor(float u, float v)
        {
            // The anchor is ignored here, while the real options store it for the marker's icon.
            return this;
        }
    }

    public sealed class Marker
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
            Icon = options.Icon;
        }

        public LatLng Position { get; }

        public string Title { get; }

        public string Snippet { get; }

        public BitmapDescriptor Icon { get; }
    }

    public class CircleOptions
    {
        public LatLng Center { get; private set; }

        public double Radius { get; private set; }

        public int FillColor { get; private set; }

        public int StrokeColor { get; private set; }

        public float StrokeWidth { get; private set; }

        public CircleOptions InvokeCenter(LatLng center)
        {
            Center = center;
            return this;
        }

        public CircleOptions InvokeRadius(double radius)
        {
            Radius = radius;
            return this;
        }

        public CircleOptions InvokeFillColor(int color)
        {
            FillColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeColor(int color)
        {
            StrokeColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeWidth(float width)
        {
            StrokeWidth = width;
            return this;
        }
    }

    public sealed class Circle
    {
        internal Circle(CircleOptions options)
        {
            Center = options.Center;
            Radius = options.Radius;
            // Stroke color and width from the options are dropped here, while the real Circle
            // keeps them.
            FillColor = options.FillColor;
        }

        public LatLng Center { get; }

        public double Radius { get; }

        public int FillColor { get; }
    }
}
