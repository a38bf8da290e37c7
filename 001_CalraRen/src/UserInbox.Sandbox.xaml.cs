/*
 * Handles three actions on the inbox page: centring a map preview on the user's stored
 * coordinates, closing one of two sliding overlays, and sending a code that switches the app
 * between server environments. A button tap runs SwitchToSandbox. It posts the code to the server
 * and retries a failed post by calling itself. On an ACK reply it writes the mode, the version and
 * the server URL into Settings. The loading indicator is shown while the request runs.
 */
using FFImageLoading;
using Newtonsoft.Json;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using XamForms.Controls;
using CalraRen.Helper;

namespace CalraRen
{
    public partial class UserInbox : ContentPage
    {
        private async void ChooseLocation_MyLocation_Tapped(object sender, EventArgs e)
        {
            // Settings keeps the coordinates as strings, and Double.Parse throws FormatException
            // if either one can't be parsed.
            var my_location = new Position(Double.Parse(Settings.UserAdLat), Double.Parse(Settings.UserAdLon));
            var position = new Position(my_location.Latitude, my_location.Longitude); // Latitude, Longitude

            // A radius of 0 replaces any earlier circle with one that marks only the point.
            var circle = new CustomCircleStatic()
            {
                Position = position,
                Radius = 0
            };

            var pin = new Pin
            {
                Type = PinType.Place,
                Position = position,
                Label = "",
                Address = ""
            };

            customMapPreview.Circle = circle;
            // Clearing the pins first leaves exactly one pin, at the stored position.
            customMapPreview.Pins.Clear();
            customMapPreview.Pins.Add(pin);
            // Zooms the map to a region about 100 metres around the point.
            customMapPreview.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100)));
        }



        private void TapGestureRecognizer_Tapped(object sender, EventArgs args)
        {
            var image = sender as Image;
            // The tapped image's ClassId decides which overlay closes: "DedicationImage" closes
            // the dedication view, and any other image closes the sandbox view.
            if (image.ClassId == "DedicationImage")
            {
                dedicatedImageView.IsVisible = false;
                // The dedication view is moved one screen width to the right, and the sandbox view
                // one screen width to the left.
                dedicatedImageView.TranslationX = App.ScreenWidth;
            }
            else
            {
                sandboxView.IsVisible = false;
                sandboxView.TranslationX = -App.ScreenWidth;
                // Clears the entered code so the next opening of the sandbox view starts empty.
                CodeText.Text = "";
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (!isClicked)
            {
                // The task isn't awaited, so the handler returns while the request is still
                // running.
                SwitchToSandbox(CodeText.Text.ToString());
            }
        }

        /// <summary>
        /// Sends the code as "passwd" with mode "1" to the "passwdman" query. The retry argument
        /// counts earlier failed attempts, so there are at most four posts in total.
        /// </summary>
        private async Task SwitchToSandbox(string code, int retry = 0)
        {
            ShowLoading(true);
            string queryName = "passwdman";
            string response = "";
            string url_query = "qr=" + queryName;
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("mode", "1"));
            parameters.Add(new KeyValuePair<string, string>("passwd", code));

            Bug(queryName + " Query: " + url_query);
            try
            {
                response = await ServerPostAsync(url_query, parameters);
            }
            catch (Exception ex)
            {
                Bug("Create User Failed, Retrying: " + ex.ToString());
                // A failed post retries by calling this method again with the same code, up to 3
                // times; then the loader is cleared and the user is told.
                if (retry < 3)
                {
                    await WaitForRetry();
                    await SwitchToSandbox(code, retry + 1);
                    // Returning here stops this outer call from clearing the loader again; the
                    // innermost call clears it.
                    return;
                }
                ShowLoading(false);
                DependencyService.Get<DependencyServices.IToast>().Show("Failed to switch the environment. Please check your internet connection.");
                return;
            }
            Bug(queryName + " Response: " + response);

            try
            {
                SearchUserMsgJson reply = JsonConvert.DeserializeObject<SearchUserMsgJson>(response);
                var status = reply.Status;
                var procName = reply.ProcName;

                Bug("Server Response: " + status);
                Bug("Server Response: " + procName);

                if (status == "ACK")
                {
                    // For example, a Version of "2.1_sandbox" turns sandbox mode on and selects
                    // the sandbox URL, while "2.1" selects APIs.MAIN_URL.
                    Settings.InSandboxMode = reply.Version.Contains("_sandbox")?true:false;
                    Settings.SandboxModeVersion = reply.Version;
                    CodeText.Text = "";
                    Settings.MainServerURL = Settings.InSandboxMode ? "https://api-sandbox.example/appserver?" : APIs.MAIN_URL;
                    var msgSwitch = Settings.InSandboxMode ? "Congratulations you are now in Sandbox Mode!" + "Version : " + reply.Version : "You are now back in Production Mode" + "Version : " + reply.Version;
                    DisplayAlert("Success", msgSwitch, "Okay");
                }
                else if (status == "ERR")
                {
                    var errMsg = reply.ErrorDesc;
                    // Only the NOPASSWD error gets the wrong-code message; every other error text
                    // gets the generic one.
                    if (errMsg == "NOPASSWD")
                        DisplayAlert("Switching Failed", "The code you entered is incorrect! Please try again.", "Okay");
                    else
                        DisplayAlert("Error", "Something went wrong. Please try.", "Okay");
                }
            }
            catch (Exception)
            {
                // Reached when the reply can't be deserialized, or when a null reply or Version
                // throws.
                DisplayAlert("Error", "Something went wrong. Please try.", "Okay");
            }

            // Runs after ACK, after ERR, after an unknown status and after a parse failure.
            ShowLoading(false);
        }

        //This method will trigger while ListView scroll
        private async void MsgListView_ItemAppearing(object sender, Syncfusion.ListView.XForms.ItemAppearingEventArgs e)
        {
        
        }
    }    
}
