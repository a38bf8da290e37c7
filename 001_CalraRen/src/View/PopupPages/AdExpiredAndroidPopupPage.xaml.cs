/*
 * Popup for one ad: the button only closes it, while the tap opens the ad-editing page for the
 * stored ad id and then closes the popup.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen.View.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdExpiredAndroidPopupPage : PopupPage
    {
        string id = "";
        public AdExpiredAndroidPopupPage(string adId)
        {
            InitializeComponent();
            // Keeps the id so the tap handler can pass it on.
            id = adId;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            
			// Pushes onto the main page's navigation stack, not the popup stack.
			await Application.Current.MainPage.Navigation.PushAsync(new Edit_AdCreation(id));
			await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
