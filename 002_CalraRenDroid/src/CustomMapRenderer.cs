/*
 * Supplies three Android renderers for Google Maps views that draw a translucent radius circle and
 * a marker. CustomMapRenderer follows the camera: whenever the camera comes to rest it clears the
 * map and marks the camera target. It then turns the zoom into a distance with GetAltitude, draws
 * a circle of half that distance and writes the position and radius into Settings and Constants
 * for the shared code. CustomMapRendererStatic keeps its circle and marker on a position and
 * radius read from Settings, redrawing them at each camera stop. CustomMapRendererUnMove builds
 * pin markers with bitmap icons and a circle taken from the Forms map or from Settings. All three
 * request the native map in OnElementChanged and cap zoom at 18 in OnMapReady.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;

[assembly: ExportRenderer(typeof(CalraRen.CustomMap), typeof(CalraRen.Droid.CustomMapRenderer))]
[assembly: ExportRenderer(typeof(CalraRen.CustomMapStatic), typeof(CalraRen.Droid.CustomMapRendererStatic))]
[assembly: ExportRenderer(typeof(CalraRen.CustomMapUnMove), typeof(CalraRen.Droid.CustomMapRendererUnMove))]
namespace CalraRen.Droid
{ 
    /// <summary>
    /// The Forms element must be a CustomMap; its Circle supplies the centre of the first circle
    /// drawn in OnMapReady.
    /// </summary>
    public class CustomMapRenderer : MapRenderer
    {
        /// <summary>
        /// Captured from the Forms map in OnElementChanged and read once in OnMapReady. If
        /// CustomMap.Circle is null, the exception in OnMapReady is caught and no initial circle is
        /// drawn.
        /// </summary>
        private CustomCircle circle;

        public CustomMapRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<global::Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                // The cast throws if the element is not a CustomMap; the assembly registration at
                // the top routes only CustomMap to this renderer.
                var formsMap = (CustomMap)e.NewElement;
                circle = formsMap.Circle;
                Control.GetMapAsync(this);
                // Showing the user's location is switched off for this map whatever the page had
                // set.
                Element.IsShowingUser = false;
            }
        }


        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {

            base.OnMapReady(map);         
            try
            {
                // Zoom is capped at 18. This also bounds the smallest radius GetAltitude can
                // produce.
                NativeMap.SetMaxZoomPreference(18f);
                // The first circle is centred on the Forms circle, but its radius is
                // Settings.UserAdRadius times 1000. NativeMap_CameraIdle later overwrites
                // UserAdRadius with a radius taken from the zoom.
                var circleOptions = new CircleOptions();
                circleOptions.InvokeCenter(new Android.Gms.Maps.Model.LatLng(circle.Position.Latitude, circle.Position.Longitude));
                circleOptions.InvokeRadius(Settings.UserAdRadius * 1000);
                circleOptions.InvokeFillColor(0x66FF0000);
                circleOptions.InvokeStrokeColor(0x66C90707);
                circleOptions.InvokeStrokeWidth(1);  
                NativeMap.AddCircle(circleOptions);
            }
            catch (Exception exc)
            {
                
            }
                                  
            // The handler is attached after the initial circle, even when drawing that circle
            // threw, so camera moves still update the map.
            NativeMap.CameraIdle += NativeMap_CameraIdle;
        }

        /// <summary>
        /// Runs each time the camera stops. Clear removes every marker and circle, including the
        /// one from OnMapReady, so the marker and circle are rebuilt from scratch at the camera
        /// target every time.
        /// </summary>
        void NativeMap_CameraIdle(object sender, EventArgs e)
        { 
            try
            {
                NativeMap.Clear();

                LatLng latlng;
                latlng = new LatLng(NativeMap.CameraPosition.Target.Latitude, NativeMap.CameraPosition.Target.Longitude);

                MarkerOptions marker;
                if (Settings.OnMapBrowsing)
                {
                    int height = 200;
                    int width = 200;
                    float x_offset = 0.5f;
                    float y_offset = 0.5f;
                    // While browsing, the search icon is decoded and scaled to 200 by 200 pixels
                    // at every camera stop. The 0.5/0.5 anchor centres it on the target instead of
                    // the default bottom-centre anchor.
                    BitmapDescriptor bmp_descriptor = BitmapDescriptorFactory.FromBitmap(Bitmap.CreateScaledBitmap(BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.map_search), width, height, false));
                    marker = new MarkerOptions().SetPosition(latlng).SetTitle("Target").SetIcon(bmp_descriptor).Anchor(x_offset, y_offset);
                }
                else
                {
                    marker = new MarkerOptions().SetPosition(latlng).SetTitle("Target");
                }
                NativeMap.AddMarker(marker);

                // The zoom can be fractional; for example, zoom 10.5 gives an altitude of about
                // 22,152, between the values for zooms 10 and 11.
                float zoom = NativeMap.CameraPosition.Zoom;

                // The radius is derived from the zoom level. At zoom 10 GetAltitude gives about
                // 31,328, and each further zoom step halves it.
                float altitude = GetAltitude(zoom);
                Bug("Android MapAlt: " + zoom.ToString() + " Final Radius: " + altitude.ToString());
                Bug("GetAlt: " + GetAltitude(zoom).ToString());
                // While isClickSearchLocation is set, the shared current position and zoomLevel
                // keep their earlier values; otherwise they follow the camera.
                if (!CalraRen.Helper.Constants.isClickSearchLocation)
                {
                    CalraRen.Helper.Constants.currentLat = NativeMap.CameraPosition.Target.Latitude;
                    CalraRen.Helper.Constants.currentLong = NativeMap.CameraPosition.Target.Longitude;
                    // zoomLevel is the altitude itself below 62,500 (d under 250) and is reduced
                    // by 39.6645 per unit of d above that. At zoom 10, altitude 31,328 gives d of
                    // about 125, so zoomLevel is 31,328. At zoom 8, altitude 125,312 gives d of
                    // about 501 and zoomLevel of about 105,430.
                    float d = altitude / 250;
                    if (d < 250)
                    {
                        CalraRen.Helper.Constants.zoomLevel = altitude;
                    }
                    else
                    {
                        CalraRen.Helper.Constants.zoomLevel = altitude - 39.6645 * d;
                    }                
                }
                var formsMap = (CustomMap)Element;
                // The Forms map receives the unadjusted altitude, unlike Constants.zoomLevel.
                formsMap.ZoomLevel = altitude;

                var circleOptions = new CircleOptions();
                // Only the exact string "Host" selects the first fill colour; any other value,
                // null included, selects the second. The stroke is the same either way.
                if (Settings.UserHostOrTravel == "Host")
                {
                    circleOptions.InvokeFillColor(0x66FF0000);
                    circleOptions.InvokeStrokeColor(0x66C90707);
                    circleOptions.InvokeStrokeWidth(1);
                }
                else
                {
                    circleOptions.InvokeFillColor(0x66FFFFFF);
                    circleOptions.InvokeStrokeColor(0x66C90707);
                    circleOptions.InvokeStrokeWidth(1);
                }
                // In map search mode the circle radius is half the altitude but never above 75,000
                // m, and AdSearchAdsInRadius gets the same value divided by 1000. At zoom 8 half
                // the altitude is about 62,656, so that is used and the setting becomes about
                // 62.7. At zoom 7 half is about 125,312, so the cap gives 75,000 and 75.
                if (Settings.MapSearchMode)
                {
                    double maxradius = 75000;
                    // The search origin stored in Settings is the camera target, not a pin or the
                    // user's position.
                    Settings.AdSearchFromLat = latlng.Latitude;
                    Settings.AdSearchFromLon = latlng.Longitude;
                    if (altitude / 2 > maxradius)
                    {
                        circleOptions.InvokeCenter(latlng);
                        circleOptions.InvokeRadius(maxradius);
                        Settings.AdSearchAdsInRadius = maxradius / 1000;
                    }
                    else
                    {
                        circleOptions.InvokeCenter(latlng);
                        circleOptions.InvokeRadius(altitude / 2);
                        Settings.AdSearchAdsInRadius = (altitude / 2) / 1000;
                    }
                }
                else
                {
                    // Outside search mode the half-altitude radius goes straight into
                    // Settings.UserAdRadius with no cap; at zoom 10 that is about 15,664.
                    circleOptions.InvokeCenter(latlng);
                    circleOptions.InvokeRadius(altitude/2);
                    Settings.UserAdRadius = altitude/2;
                }               
                NativeMap.AddCircle(circleOptions);
            }
            catch(Java.Lang.Exception exc)
            {                     
            }
            catch (Java.Lang.OutOfMemoryError)
            {
              
            }
        }

        /// <summary>
        /// Writes diagnostics to standard output, which on Android appears in the device log.
        /// </summary>
        void Bug(string msg)
        {
            System.Console.WriteLine(msg);
        }

        /// <summary>
        /// Turns a map zoom level into a distance that halves with each zoom step. It divides
        /// 5.916575505E8 by 2^(zoom-1) and by 2, scales the result by 0.05, then multiplies by the
        /// cotangent of 42.681 degrees (about 1.0844). Zoom 18 gives about 122, and zoom 5 about
        /// 1,002,500.
        /// </summary>
        public float GetAltitude(float mapzoom)
        {
            float x = (float)(0.05 * (5.916575505E8 / Java.Lang.Math.Pow(2, mapzoom - 1f) / 2f));
            x = x * ((float)Java.Lang.Math.Cos(Java.Lang.Math.ToRadians(42.681)) / (float)Java.Lang.Math.Sin(Java.Lang.Math.ToRadians(42.681)));
            return x;
        }
    }

    /// <summary>
    /// Shows a fixed circle and pin. Position and radius come from the user's own ad settings in
    /// preview mode and from the ad-search settings otherwise, and camera moves never change them.
    /// </summary>
    public class CustomMapRendererStatic : MapRenderer
    {

        /// <summary>
        /// Filled in OnMapReady from the chosen settings and used there only for the circle centre.
        /// </summary>
        private CustomCircleStatic circle;

        public CustomMapRendererStatic(Context context) : base(context)
       {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Control.GetMapAsync(this);
            }
        }

        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {
            base.OnMapReady(map);
            try
            {
                NativeMap.SetMaxZoomPreference(18f);

                double lat = 0;
                double lon = 0;
                double rad = 0;

                // Double.Parse uses the current culture and throws on an empty or malformed stored
                // coordinate; the catch below then skips the initial circle.
                if (Settings.MapStaticPreviewMode)
                {
                    lat = Double.Parse(Settings.UserAdLat);
                    lon = Double.Parse(Settings.UserAdLon);
                    rad = Settings.UserAdRadius;
                }
                else
                {
                    lat = Settings.AdSearchLat;
                    lon = Settings.AdSearchLon;
                    rad = Settings.AdSearchRadius;
                }

                circle = new CustomCircleStatic { Position = new Position(lat, lon), Radius = rad };
                var circleOptions = new CircleOptions();
                circleOptions.InvokeCenter(new Android.Gms.Maps.Model.LatLng(circle.Position.Latitude, circle.Position.Longitude));
                // The radius is passed as stored, with no scaling.
                circleOptions.InvokeRadius(rad);
                circleOptions.InvokeFillColor(0x66FF0000);
                circleOptions.InvokeStrokeColor(0x66C90707);
                circleOptions.InvokeStrokeWidth(1);
                NativeMap.AddCircle(circleOptions);
            }
            catch (Exception exc)
            {               
            }

            // Attached even if drawing the initial circle failed, so the first camera stop can
            // still draw the overlay.
            NativeMap.CameraIdle += NativeMap_CameraIdle;
        }

        /// <summary>
        /// Runs each time the camera stops. It ignores the camera target: after Clear, the marker
        /// and circle are redrawn at the stored position with the stored radius, so the overlay
        /// stays put while the user pans or zooms.
        /// </summary>
        void NativeMap_CameraIdle(object sender, EventArgs e)
        {
            double lat = 0;
            double lon = 0;
            double rad = 0;

            if(Settings.MapStaticPreviewMode)
            {
                // With no stored ad position there is nothing to draw, as in OnMapReady.
                if (!Double.TryParse(Settings.UserAdLat, out lat) || !Double.TryParse(Settings.UserAdLon, out lon))
                {
                    return;
                }
                rad = Settings.UserAdRadius;
            }
            else
            {
                lat = Settings.AdSearchLat;
                lon = Settings.AdSearchLon;
                rad = Settings.AdSearchRadius;
            }
     
                // Clear also removes the marker and circle drawn earlier, which is why both are
                // added again below.
                NativeMap.Clear();
            
                LatLng latlng;
                latlng = new LatLng(lat, lon);

                var marker = new MarkerOptions().SetPosition(latlng).SetTitle("Target");

            // Both modes use the map_pin icon.
            if (Settings.MapStaticPreviewMode)
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.map_pin));
            }
            else
            {
                marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.map_pin));
            }          

            NativeMap.AddMarker(marker);
            float zoom = NativeMap.CameraPosition.Zoom;

            // The zoom-derived altitude only feeds the log lines; the circle keeps the stored
            // radius.
            float altitude = GetAltitude(zoom);
            Bug("Android MapAlt: " + zoom.ToString() + " Final Radius: " + altitude.ToString());
            Bug("GetAlt: " + GetAltitude(zoom).ToString());

            var circleOptions = new CircleOptions();
            circleOptions.InvokeCenter(latlng);
            circleOptions.InvokeRadius(rad);
            // The fill choice reads UserHostOrTravel in both modes, and only "Host" selects the
            // first colour.
            if (Settings.UserHostOrTravel == "Host")
            {
                circleOptions.InvokeFillColor(0x66FF0000);
                circleOptions.InvokeStrokeColor(0x66C90707);
                circleOptions.InvokeStrokeWidth(1);
            }
            else
            {
                circleOptions.InvokeFillColor(0x66FFFFFF);
                circleOptions.InvokeStrokeColor(0x66C90707);
                circleOptions.InvokeStrokeWidth(1);
            }          
            NativeMap.AddCircle(circleOptions);
        }

        void Bug(string msg)
        {
            System.Console.WriteLine(msg);
        }

        /// <summary>
        /// Same zoom-to-distance formula as CustomMapRenderer.GetAltitude; here it is used only for
        /// logging.
        /// </summary>
        public float GetAltitude(float mapzoom)
        {
            float x = (float)(0.05 * (5.916575505E8 / Java.Lang.Math.Pow(2, mapzoom - 1f) / 2f));
            x = x * ((float)Java.Lang.Math.Cos(Java.Lang.Math.ToRadians(42.681)) / (float)Java.Lang.Math.Sin(Java.Lang.Math.ToRadians(42.681)));
            return x;
        }
    }

    /// <summary>
    /// Renders a CustomMapUnMove. The Forms map's pins become markers with 200-pixel bitmap icons,
    /// and a circle is drawn from the Forms map's Circle or, when that is null, from Settings. It
    /// subscribes to no camera events.
    /// </summary>
    public class CustomMapRendererUnMove : MapRenderer
    {
        /// <summary>
        /// Taken from the Forms map's CustomPins in OnElementChanged and read by GetCustomPin.
        /// </summary>
        List<CustomPinUnMove> customPins;
        /// <summary>
        /// The Forms circle most recently added to the native map. DrawCircle compares against it,
        /// so repeated calls do not stack copies of the same circle.
        /// </summary>
        CustomCircleStatic drawnCircle;

        public CustomMapRendererUnMove(Context context) : base(context)
       {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var formsMap = (CustomMapUnMove)e.NewElement;
                customPins = formsMap.CustomPins;
                Control.GetMapAsync(this);
            }
        }

        protected override void OnMapReady(Android.Gms.Maps.GoogleMap map)
        {
            base.OnMapReady(map);
            NativeMap.SetMaxZoomPreference(18f);
            DrawCircle();
        }

        /// <summary>
        /// Draws the Forms map's Circle when it is non-null, has a positive radius and differs from
        /// the last one drawn. Called from OnMapReady and CreateMarker, so whichever runs first
        /// draws the circle and the other skips it. The fill reads UserHostOrTravel in preview mode
        /// and AdSearchHostTravel otherwise, with "Host" choosing the first colour.
        /// </summary>
        void DrawCircle()
        {
            var formsCircle = ((CustomMapUnMove)Element).Circle;
            if (drawnCircle != formsCircle && formsCircle != null && formsCircle.Radius > 0)
            {
                drawnCircle = formsCircle;
                NativeMap.AddCircle(new CircleOptions().InvokeCenter(new LatLng(formsCircle.Position.Latitude, formsCircle.Position.Longitude)).InvokeRadius(formsCircle.Radius).InvokeFillColor((Settings.MapStaticPreviewMode ? Settings.UserHostOrTravel : Settings.AdSearchHostTravel) == "Host" ? 0x66FF0000 : 0x66FFFFFF).InvokeStrokeColor(0x66C90707).InvokeStrokeWidth(1));
            }
        }

        /// <summary>
        /// Called by the base renderer for each Forms pin. Besides building the marker it also
        /// draws a circle, so with no Forms Circle one settings-based circle is added per pin.
        /// </summary>
        protected override MarkerOptions CreateMarker(Pin pin)
        {
            try
            { 
                double lat = 0;
                double lon = 0;
                double rad = 0;

                // An empty stored latitude is replaced in Settings by the fallback pair 5/-5, so
                // later readers of those settings see the fallback too.
                if(Settings.UserAdLat == "")
                {
                    Settings.UserAdLat = "5";
                    Settings.UserAdLon = "-5";
                }

                if (Settings.MapStaticPreviewMode)
                {
                    lat = Double.Parse(Settings.UserAdLat);
                    lon = Double.Parse(Settings.UserAdLon);
                    rad = Settings.UserAdRadius;
                }
                else
                {
                    lat = Settings.AdSearchLat;
                    lon = Settings.AdSearchLon;
                    rad = Settings.AdSearchRadius;
                }

                LatLng latlng;
                latlng = new LatLng(lat, lon);

                var circleOptions = new CircleOptions();
                circleOptions.InvokeCenter(latlng);
                circleOptions.InvokeRadius(rad);
                if (Settings.MapStaticPreviewMode)
                {
                    if (Settings.UserHostOrTravel == "Host")
                    {
                        circleOptions.InvokeFillColor(0x66FF0000);
                        circleOptions.InvokeStrokeColor(0x66C90707);
                        circleOptions.InvokeStrokeWidth(1);
                    }
                    else
                    {
                        circleOptions.InvokeFillColor(0x66FFFFFF);
                        circleOptions.InvokeStrokeColor(0x66C90707);
                        circleOptions.InvokeStrokeWidth(1);
                    }
                }
                else
                {
                    if(Settings.AdSearchHostTravel == "Host")
                    {
                        circleOptions.InvokeFillColor(0x66FF0000);
                        circleOptions.InvokeStrokeColor(0x66C90707);
                        circleOptions.InvokeStrokeWidth(1);
                    }
                    else
                    {
                        circleOptions.InvokeFillColor(0x66FFFFFF);
                        circleOptions.InvokeStrokeColor(0x66C90707);
                        circleOptions.InvokeStrokeWidth(1);
                    }
                }
                // Without a Forms Circle, the settings-based circle is added on every call; with
                // one, DrawCircle draws the Forms circle at most once.
                if (((CustomMapUnMove)Element).Circle == null)
                {
                    NativeMap.AddCircle(circleOptions);
                }
                else
                {
                    DrawCircle();
                }
                               

                // The marker sits at the pin's own position, not at the settings position used for
                // the circle.
                var marker = new MarkerOptions();
                marker.SetPosition(new Android.Gms.Maps.Model.LatLng(pin.Position.Latitude, pin.Position.Longitude));
                marker.SetTitle(pin.Label);
                marker.SetSnippet(pin.Address);
                // Every icon is scaled to 200 by 200 pixels without filtering and anchored at its
                // centre instead of the default bottom-centre.
                int height = 200;
                int width = 200;
                float x_offset = 0.5f;
                float y_offset = 0.5f;

                // A pin labelled "Ad" uses a stored image file: AdSearchTempFirstPic when browsing
                // outside preview mode, UserAdFirstImageCircleNewFile otherwise. Any other label
                // uses the app icon resource. A failure here only logs, and the marker keeps its
                // position and snippet with the default icon.
                try
                {
                    if (Settings.MapStaticPreviewMode)
                    {
                        if (pin.Label == "Ad")
                        {
                            Bug("AdEditPreviewFinalCircularImage: " + Settings.UserAdFirstImageCircleNewFile);
                            var bmp = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeFile(Settings.UserAdFirstImageCircleNewFile), width, height, false);
                            BitmapDescriptor bmp_descriptor = BitmapDescriptorFactory.FromBitmap(bmp);

                            marker.SetIcon(bmp_descriptor);

                            marker.Anchor(x_offset, y_offset);

                            Bug("Marker Size: Width: " + bmp.Width + ", Height: " + bmp.Height);
                        }
                        else
                        {
                            Bug("AdEditPreviewFinalCircularImage: " + Settings.UserAdFirstImageCircleNewFile);
                            var bmp = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.icon), width, height, false);
                            BitmapDescriptor bmp_descriptor = BitmapDescriptorFactory.FromBitmap(bmp);

                            marker.SetIcon(bmp_descriptor);

                            marker.Anchor(x_offset, y_offset);
                            
                            Bug("Marker Size: Width: " + bmp.Width + ", Height: " + bmp.Height);
                        }
                    }
                    else
                    {
                        if(pin.Label == "Ad")
                        {
                            if (Settings.OnMapBrowsing)
                            {
                                Bug("AdEditPreviewFinalCircularImage: " + Settings.UserAdFirstImageCircleNewFile);
                                var bmp = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeFile(Settings.AdSearchTempFirstPic), width, height, false);
                                BitmapDescriptor bmp_descriptor = BitmapDescriptorFactory.FromBitmap(bmp);

                                marker.SetIcon(bmp_descriptor);

                                marker.Anchor(x_offset, y_offset);

                                Bug("Marker Size: Width: " + bmp.Width + ", Height: " + bmp.Height);
                            }
                            else
                            {
                                Bug("AdEditPreviewFinalCircularImage: " + Settings.UserAdFirstImageCircleNewFile);
                                var bmp = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeFile(Settings.UserAdFirstImageCircleNewFile), width, height, false);
                                BitmapDescriptor bmp_descriptor = BitmapDescriptorFactory.FromBitmap(bmp);

                                marker.SetIcon(bmp_descriptor);

                                marker.Anchor(x_offset, y_offset);

                                Bug("Marker Size: Width: " + bmp.Width + ", Height: " + bmp.Height);

                            }
                        }
                        else
                        {
                            Bug("AdEditPreviewFinalCircularImage: " + Settings.UserAdFirstImageCircleNewFile);
                            var bmp = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.icon), width, height, false);
                            BitmapDescriptor bmp_descriptor = BitmapDescriptorFactory.FromBitmap(bmp);

                            marker.SetIcon(bmp_descriptor);

                            marker.Anchor(x_offset, y_offset);

                            Bug("Marker Size: Width: " + bmp.Width + ", Height: " + bmp.Height);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Bug("Error Making Map Images");
                }

                // The title is cleared after the label has picked the icon, so the label is not
                // kept as the marker title.
                marker.SetTitle("");
                return marker;
            }
            catch (Exception exc)
            {
                // Any other failure, such as an unparsable stored coordinate, yields a placeholder
                // marker at 5/-5 titled "Loading" rather than throwing into the base renderer.
                Bug("Failed Android Make Map Marker Options: " + exc?.ToString());
                var marker = new MarkerOptions();
                marker.SetPosition(new Android.Gms.Maps.Model.LatLng(5, -5));
                marker.SetTitle("Loading");
                marker.SetSnippet("Loading");
                return marker;
            }
        }


        private CustomPinUnMove GetCustomPin(Marker annotation)
        {
            foreach (var pin in customPins)
            {
                return pin;
            }
            return null;
        }

        void Bug(string msg)
        {
            System.Console.WriteLine(msg);
        }
    }
}
