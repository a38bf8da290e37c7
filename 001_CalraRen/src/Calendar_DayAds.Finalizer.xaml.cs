/*
 * Resets the shared current-page reference to the previous page when a Calendar_DayAds instance is
 * finalized.
 */
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    public partial class Calendar_DayAds : ContentPage
    {
        /// <summary>
        /// The garbage collector decides when this runs, so the reset may happen long after leaving
        /// the page.
        /// </summary>
        ~Calendar_DayAds()
        {
            GlobalResources._CurrentActivePage = GlobalResources._PreviousActivePage;
        }
    }
}
