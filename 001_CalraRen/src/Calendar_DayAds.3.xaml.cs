using Xamarin.Forms;

namespace CalraRen
{
    public partial class Calendar_DayAds : ContentPage
    {
    }
}
