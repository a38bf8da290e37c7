/*
 * Shows a popup that asks the user to pick one reason for reporting an ad, and passes the outcome
 * back through the task returned by Show. Show pushes the popup and then waits on a
 * TaskCompletionSource, which the cancel, report and code-entry handlers complete. Tapping a
 * checkbox toggles it, clears the others and stores its ClassId as the selected reason, where 0
 * means none. A pinch-out while reason 3 or 4 is selected reveals a matching entry, and submitting
 * text there sends a different code.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalraRen.DependencyServices;
using CalraRen.Helper;

namespace CalraRen.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportAdPage : PopupPage
    {
        /// <summary>
        /// A new one is created on each Show call, and the handlers use TrySetResult, so any taps
        /// after the first result are ignored.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        private string adID = "";
        /// <summary>
        /// Holds the selected reason: 0 when nothing is selected, otherwise the ClassId of the
        /// checked box.
        /// </summary>
        int code;
        double scale;

        public ReportAdPage()
        {
            InitializeComponent();
        }

        public async Task<bool> Show(string id)
        {
            _tcs = new TaskCompletionSource<bool>();
            await Navigation.PushPopupAsync(this);
            adID = id;
            return await _tcs.Task;
        }

        private async void Checkbox_Tapped(object sender, EventArgs e)
        {
            Image checkbox = sender as Image;
            await checkbox.ScaleTo(0.8, 100, Easing.Linear);
            await checkbox.ScaleTo(1, 100, Easing.Linear);

            checkbox.Source = checkbox.Source.ToString().Contains("circleUnchecked") ? "circleCheck" : "circleUnchecked";

            // Runs even when a box is being unchecked, and it always hides both extra entries.
            UncheckOther(Int32.Parse(checkbox.ClassId.ToString()));

            // The code is read after the toggle, so checking the box with ClassId 4 sets code to
            // 4, and tapping it again resets code to 0.
            code = checkbox.Source.ToString().Contains("circleUnchecked") ? 0 : Int32.Parse(checkbox.ClassId.ToString());

        }

        private void cancelButton_Clicked(object sender, EventArgs e)
        {
            _tcs?.TrySetResult(false);
        }

        private async void reportButton_Clicked(object sender, EventArgs e)
        {
            if(code == 0)
            {
                DependencyService.Get<IToast>().Show("Please select a reason for report.");
            }
            else
            {
                var reported = await HelperMethods.Instance.ReportAdvert(adID, code, "");
                _tcs?.TrySetResult(reported);
            }
        }

        private async void CustomEntry_Completed(object sender, EventArgs e)
        {
            if((sender as Entry).Text == "327680")
            {
                // Reason 3 maps to 98, and any other selection, including none, maps to 99. The
                // popup then resolves true whatever ReportAdvert returns.
                code = code == 3 ? 98 : 99;
                await HelperMethods.Instance.ReportAdvert(adID, code, "");
                _tcs?.TrySetResult(true);
            }
            else
            {
                DependencyService.Get<IToast>().Show("Invalid Code");
            }
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                scale = e.Scale;
            }

            if(e.Status == GestureStatus.Running)
            {
                // Only a spreading pinch, with a scale above 1, reveals an entry.
                if(e.Scale > 1)
                {
                    ShowEntry();
                }
            }
        }

        private void ShowEntry()
        {
            // Entries appear only for codes 3 and 4; any other code shows nothing.
            if(code == 3)
            {
                SpamEntry.IsVisible = true;
            }
            else if(code == 4)
            {
                HarassmentEntry.IsVisible = true;
            }
        }

        private async void UncheckOther(int id)
        {
            SpamEntry.IsVisible = false;
            HarassmentEntry.IsVisible = false;

            // Expects controls named CheckBox1 through CheckBox7, and leaves the box matching id
            // as the tap handler set it.
            for (int i = 1; i < 8; i++)
            {
                var checkBox = this.FindByName<Image>("CheckBox" + i);

                if (i != id)
                {
                    // Only boxes that are currently checked get the bounce animation before they
                    // are reset.
                    if (checkBox.Source.ToString().Contains("circleCheck"))
                    {
                        await checkBox.ScaleTo(0.8, 100, Easing.Linear);
                        await checkBox.ScaleTo(1, 100, Easing.Linear);
                        checkBox.Source = "circleUnchecked";
                    }
                }
            }
        }
    }
}
