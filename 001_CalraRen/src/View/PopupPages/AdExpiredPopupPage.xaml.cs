/*
 * A popup tied to one ad: the button dismisses it, while the tap opens the ad's edit page on the
 * main navigation stack and then closes the popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen.View.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdExpiredPopupPage : PopupPage
    {
        /// <summary>
        /// Set once by the constructor and read only when the tap opens the edit page.
        /// </summary>
        string id;
        public AdExpiredPopupPage(string adId)
        {
            InitializeComponent();
            id = adId;
        }

        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The edit page is pushed before the popup is dismissed.
            await Application.Current.MainPage.Navigation.PushAsync(new Edit_AdCreation(id));
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
           
        }
    }
}
