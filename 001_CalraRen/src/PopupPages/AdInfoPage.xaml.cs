/*
 * Popup page that displays an ad message as its binding context and lets the caller await its
 * closing through Show. Show creates a completion source that the dismiss button, the report
 * button and the static Android back handler each complete with false.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.Helper;
using CalraRen.Models;

namespace CalraRen.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdInfoPage 
    {
        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Static event that each constructed page subscribes to, so raising it completes the
        /// pending Show of every subscribed instance.
        /// </summary>
        public static EventHandler AndroidHardwareBackHandler;

        Models.InboxAdMessages adMessages = new Models.InboxAdMessages();
        public AdInfoPage(Models.InboxAdMessages adMessages)
        {
            InitializeComponent();
            BindingContext = adMessages;
            if(Device.RuntimePlatform == "iOS")
            {
                HasSystemPadding = false;
            }

            this.adMessages = adMessages;
            AndroidHardwareBackHandler += AndroidHardwareBackControl;
        }

        private void AndroidHardwareBackControl(object sender, EventArgs e)
        {
            _tcs?.TrySetResult(false);
        }

        private void DismissButton_Clicked(object sender, EventArgs e)
        {
            _tcs?.TrySetResult(false);
        }


        public async Task<bool> Show()
        {
            // Before Show runs, _tcs is null, so the ?. calls in the handlers do nothing.
            _tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(this);
            return await _tcs.Task;
        }

        private async void ReportButton_Clicked(object sender, EventArgs e)
        {
            // Completes Show before the report popup opens. The top popup is popped only after
            // that report popup's Show returns.
            _tcs?.TrySetResult(false);
            ReportUserPage reportUserPage = new ReportUserPage(adMessages.AdID, adMessages.encThreadGUID);
            await reportUserPage.Show();
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
    }
}
