using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using Syncfusion.SfListView.XForms;
using Syncfusion.SfSchedule.XForms;
using FFImageLoading.Forms;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;

namespace CalraRen.View
{
	public partial class UserInbox : ContentPage
	{
		/// <summary>
		/// Code-behind for the inbox page; its layout lives in the paired XAML markup.
		/// </summary>
		public UserInbox ()
		{
			// Builds the controls declared in the markup, so named elements stay null until this
			// runs.
			InitializeComponent ();
		}
	}
}
