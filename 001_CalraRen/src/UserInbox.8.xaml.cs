using FFImageLoading.Forms;
using Newtonsoft.Json;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInbox : ContentPage
    {
    }
}
