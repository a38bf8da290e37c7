/*
 * Holds a map circle's centre position and radius as plain settable data.
 */
using Xamarin.Forms.Maps;

namespace CalraRen
{
    public class CustomCircleStatic
    {
        public Position Position { get; set; }
        public double Radius { get; set; }
    }
}
