/*
 * Switches which banner view is visible in response to signals from App. "Update" reloads the
 * house image from settings. "ShowHouseAds" shows the house banner. "HideHouseAds" switches to the
 * AdMob view only when that view has not failed to load.
 */
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml; 
using Plugin.FirebasePushNotification;
using Syncfusion.ListView.XForms;
using FFImageLoading.Forms;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        private async void OnBannerLoadedUpdateEventFired(App sender, string arg)
        {
            // Signals other than these three strings change nothing.
            if (arg.ToString() == "Update")
            {
                // Only the image changes here; which banner is visible stays as the last show or
                // hide signal left it.
                BannerImage.Source = Settings.BannerCurrent;
            }
            else if (arg.ToString() == "ShowHouseAds")
            {
                // Setting both flags keeps exactly one banner visible.
                BannerImage.IsVisible = true;
                AdMobView.IsVisible = false;//only the banner
            }
            else if (arg.ToString() == "HideHouseAds" && loadingAdmobFailed == false)//then show admob if it loaded otherwise use the house ad still
            {
                BannerImage.IsVisible = false;
                AdMobView.IsVisible = true;
            }
        }
    }
}
