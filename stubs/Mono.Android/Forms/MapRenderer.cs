// Stands in for Xamarin.Forms.Maps' Android MapRenderer: draws the Forms map's pins and region on a Google map and keeps the Forms map's visible region in step with the camera.
using System;
using System.Collections.Specialized;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context)
        {
        }

        protected GoogleMap NativeMap { get; private set; }

        // The Google map this renderer draws on, for the phone's screen.
        public GoogleMap Map => NativeMap;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
                MessagingCenter.Unsubscribe<Map, MapSpan>(this, "MapMoveToRegion");
            }
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new MapView(Context));
                }
                Control.GetMapAsync(this);
                ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
                MessagingCenter.Subscribe<Map, MapSpan>(this, "MapMoveToRegion", (map, span) =>
                {
                    if (map == Element)
                    {
                        MoveToRegion(span);
                    }
                }, e.NewElement);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            OnMapReady(map);
        }

        protected virtual void OnMapReady(GoogleMap map)
        {
            if (map == null || map == NativeMap)
            {
                return;
            }
            NativeMap = map;
            map.CameraIdle += OnCameraIdle;
            if (Element.LastMoveToRegion != null)
            {
                MoveToRegion(Element.LastMoveToRegion);
            }
            AddPins();
        }

        protected virtual MarkerOptions CreateMarker(Pin pin)
        {
            return new MarkerOptions()
                .SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude))
                .SetTitle(pin.Label)
                .SetSnippet(pin.Address);
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NativeMap == null)
            {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Pin pin in e.NewItems)
                {
                    NativeMap.AddMarker(CreateMarker(pin));
                }
                return;
            }
            NativeMap.Clear();
            AddPins();
        }

        void AddPins()
        {
            foreach (var pin in Element.Pins)
            {
                NativeMap.AddMarker(CreateMarker(pin));
            }
        }

        // A span is shown at the zoom whose width on a 411 dp wide screen covers its longitudes.
        void MoveToRegion(MapSpan span)
        {
            if (NativeMap == null)
            {
                return;
            }
            var width = Device.Info.ScaledScreenSize.Width;
            // Here the zoom comes from the span's longitudes alone, whereas the real renderer fits
            // the span's bounds with NewLatLngBounds. For example, 1 degree at a width of 411
            // gives log2(577.97) ≈ 9.18, and a zero-width span is floored to 1e-6 degrees.
            var degrees = Math.Max(span.LongitudeDegrees, 1e-6);
            var zoom = (float)(Math.Log(360.0 * width / 256.0 / degrees, 2));
            NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(span.Center.Latitude, span.Center.Longitude), zoom));
        }

        void OnCameraIdle(object sender, EventArgs e)
        {
            var camera = NativeMap.CameraPosition;
            var width = Device.Info.ScaledScreenSize.Width;
            var size = Device.Info.ScaledScreenSize;
            // The real renderer reads the visible region from the map's projection. Here it is
            // rebuilt from the zoom and the screen size, and its latitudes are the longitudes
            // scaled by height over width.
            var longitudes = 360.0 * width / 256.0 / Math.Pow(2, camera.Zoom);
            var latitudes = longitudes * size.Height / size.Width;
            Element.SetVisibleRegion(new MapSpan(new Position(camera.Target.Latitude, camera.Target.Longitude), latitudes, longitudes));
        }
    }
}
