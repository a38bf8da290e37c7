using Xamarin.Forms.Maps;

namespace CalraRen
{
    /// <summary>
    /// The search map: the Android renderer draws Circle and writes the camera's altitude into
    /// ZoomLevel when the camera comes to rest.
    /// </summary>
    public class CustomMap : Map
    {
        public CustomCircle Circle { get; set; }
        public double ZoomLevel { get; set; }
    }
}
