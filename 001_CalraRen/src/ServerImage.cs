/*
 * Wraps a single image URL string in a settable property.
 */
namespace CalraRen
{
    public class ServerImage
    {
        public string Url { get; set; }
    }
}
