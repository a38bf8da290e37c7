using Xamarin.Forms.Maps;

namespace CalraRen
{
    /// <summary>
    /// A map that shows a stored ad or search area; the Android renderer takes the centre and
    /// radius from Settings.
    /// </summary>
    public class CustomMapStatic : Map
    {
    }
}
