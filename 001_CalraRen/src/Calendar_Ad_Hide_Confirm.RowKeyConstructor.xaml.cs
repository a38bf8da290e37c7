/*
 * Defines a Xamarin.Forms page whose constructor builds its layout from the XAML markup compiled
 * with this partial class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using Plugin.Geolocator;
using LeoJHarris.FormsPlugin.Abstractions;
using CalraRen;
using FFImageLoading.Transformations;
using Plugin.Connectivity;

namespace CalraRen
{
	public partial class Calendar_Ad_Hide_Confirm : ContentPage
	{
		public Calendar_Ad_Hide_Confirm(string Caller, string UserRowkey, string RowKey)
		{
			// Creates the XAML-declared controls; named elements stay null until this runs.
			InitializeComponent ();
		}
	}
}
