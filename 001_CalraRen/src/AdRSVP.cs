using Xamarin.Forms;

namespace CalraRen
{
    /// <summary>
    /// The reply to the ad in Settings.AdSearchAdToRSVP; fromPhotoCallToAction is true when it was
    /// opened from the locked photos rather than from the RSVP button.
    /// </summary>
    public class AdRSVP : ContentPage
    {
        private readonly bool fromPhotoCallToAction;

        public AdRSVP(bool fromPhotoCallToAction)
        {
            this.fromPhotoCallToAction = fromPhotoCallToAction;
        }
    }
}
