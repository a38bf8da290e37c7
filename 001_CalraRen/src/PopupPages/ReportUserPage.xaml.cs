/*
 * Presents a report popup where the user picks one reason from image checkboxes and sends it
 * through HelperMethods.ReportAdvert, together with the advert id and tid given to the
 * constructor. Show pushes the page and waits on a TaskCompletionSource. The cancel, report and
 * entry-completion handlers settle it, so the caller gets false on cancel or the report outcome.
 * The chosen reason is held in code, which tapping keeps in step with the checked image and which
 * also decides which hidden entry a pinch reveals.
 */
namespace CalraRen.PopupPages {
    using System;
    using System.Threading.Tasks;
    using Rg.Plugins.Popup.Extensions;
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using CalraRen.DependencyServices;
    using CalraRen.Helper;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportUserPage : PopupPage {
        /// <summary>
        /// Created anew by each Show call; handlers use TrySetResult, so only the first outcome
        /// reaches the awaiting caller.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Zero means no reason is selected; otherwise it holds the ClassId of the checked image.
        /// </summary>
        private int code;
        private double scale;
        private string adID = "";
        private string tid = "";

        public ReportUserPage(string adId, string tid) {
            this.InitializeComponent();
            this.adID = adId;
            this.tid = tid;
        }

        public async Task<bool> Show() {
            _tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(this);
            return await _tcs.Task;
        }

        private async void Checkbox_Tapped(object sender, EventArgs e) {
            var checkbox = sender as Image;

            await checkbox.ScaleTo(0.8, 100, Easing.Linear);
            await checkbox.ScaleTo(1, 100, Easing.Linear);
            // Toggles by image name, so tapping a checked box clears it and code below drops back
            // to 0; tapping an unchecked box with ClassId 21 sets code to 21.
            checkbox.Source = checkbox.Source.ToString().Contains("circleUnchecked")
                ? "circleCheck"
                : "circleUnchecked";
            // Clears every other box so at most one reason stays checked.
            UncheckOther(int.Parse(checkbox.ClassId.ToString()));
            code = checkbox.Source.ToString().Contains("circleUnchecked") ? 0 : int.Parse(checkbox.ClassId.ToString());
        }

        private void cancelButton_Clicked(object sender, EventArgs e) {
            _tcs?.TrySetResult(false);
        }

        private async void reportButton_Clicked(object sender, EventArgs e) {
            if (code == 0) {
                DependencyService.Get<IToast>().Show("Please select a reason for report.");
                return;
            }

            var reported = await HelperMethods.Instance.ReportAdvert(adID, code, tid);
            _tcs?.TrySetResult(reported);
        }

        private async void CustomEntry_Completed(object sender, EventArgs e) {
            // Only this exact text submits; the report result is ignored and true is always
            // returned to Show's caller.
            if ((sender as Entry).Text == "327680") {
                // Replaces the selected reason with 98 when code was 22, and with 99 for any other
                // value.
                code = code == 22 ? 98 : 99;
                await HelperMethods.Instance.ReportAdvert(adID, code, tid);

                _tcs?.TrySetResult(true);
            } else {
                DependencyService.Get<IToast>().Show("Invalid Code");
            }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e) {
            if (e.Status == GestureStatus.Started) {
                scale = e.Scale;
            }

            // Any pinch growing past scale 1 reveals the entry matching the current reason;
            // reasons other than 22 and 23 show nothing.
            if (e.Status == GestureStatus.Running && e.Scale > 1) {
                ShowEntry();
            }
        }

        private void ShowEntry() {
            if (code == 22) {
                SpamEntry.IsVisible = true;
            } else if (code == 23) {
                HarassmentEntry.IsVisible = true;
            }
        }

        private async void UncheckOther(int id) {
            SpamEntry.IsVisible = false;
            HarassmentEntry.IsVisible = false;

            // Expects images named CheckBox20 through CheckBox26; the tapped one is skipped so its
            // new state stays.
            for (var i = 20; i <= 26; i++) {
                var checkBox = this.FindByName<Image>("CheckBox" + i);

                if (i == id)
                    continue;
                if (checkBox.Source.ToString().Contains("circleCheck")) {
                    await checkBox.ScaleTo(0.8, 100, Easing.Linear);
                    await checkBox.ScaleTo(1, 100, Easing.Linear);
                    checkBox.Source = "circleUnchecked";
                }
            }
        }
    }
}
