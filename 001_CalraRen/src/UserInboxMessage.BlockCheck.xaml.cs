/*
 * Calls CheckIfBlocked only while the willCheck flag is set, and returns true on every call.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    public partial class UserInboxMessage : ContentPage
    {
        private bool BlockCheckTick ()
        {
            if ( willCheck ) 
            {
                CheckIfBlocked();
            }
            // True comes back even when the check was skipped.
            return true;
        }
    }
}
