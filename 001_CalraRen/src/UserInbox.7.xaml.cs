using System.Security.Cryptography;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Syncfusion.DataSource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Rg.Plugins.Popup.Models;
using Rg.Plugins.Popup.Services;
using Microsoft.AppCenter.Analytics;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Plugin;
using Plugin.Media.Abstractions;
using System.Collections.Concurrent;
using Syncfusion.SfCalendar.XForms;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Web.Services.Description;
using Syncfusion.SfSchedule.XForms;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInbox : ContentPage
    {   
    }
}
