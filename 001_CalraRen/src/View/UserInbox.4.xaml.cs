using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPullToRefresh.XForms.Internals;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Connectivity.Abstractions;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using XamForms.Controls;
using FFImageLoading.Forms;
using EXIF = MetadataExtractor;
using System.Web.Services.Description;
using Plugin.Connectivity;
using System.Diagnostics.CodeAnalysis;
using LeoJHarris.FormsPlugin.Abstractions;

namespace CalraRen.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInbox : ContentPage
    {
    }
}
