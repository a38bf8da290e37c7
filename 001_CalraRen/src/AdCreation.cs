using Xamarin.Forms;

namespace CalraRen
{
    public class AdCreation : ContentPage
    {
        public AdCreation()
        {
        }
    }
}
