using Xamarin.Forms.Maps;

namespace CalraRen
{
    /// <summary>
    /// A pin carrying its own string Id (hiding the element's Guid Id) and a link.
    /// </summary>
    public class CustomPinUnMove : Pin
    {
        public new string Id { get; set; }
        public string Url { get; set; }
    }
}
