using Xamarin.Forms;

namespace CalraRen
{
    public partial class UserInboxMessage : ContentPage
    {
    }
}
