/*
 * Shows a banned account's email with links to the policy pages and logs the user out on the
 * logout tap or the back button. Logout clears the stored credentials and tutorial flags, saves
 * the app properties, unsubscribes from the "All" push topic and replaces the root page.
 */
using Plugin.FirebasePushNotification;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalraRen.View
{
    public partial class BannedUserPage : ContentPage
    {

        public BannedUserPage(string email)
        {
            InitializeComponent();

            // An empty or null argument falls back to the email saved in settings.
            EmailLabel.Text = string.IsNullOrEmpty(email) ? Settings.UserEmail : email;

        }

        private void GuidelinesLabel_Tapped(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://datingapp.example/Guidelines.html"));
        }

        private void TOSLabel_Tapped(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://datingapp.example/TermsService.html"));
        }

        private void ContactLabel_Tapped(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://datingapp.example/CONTACT.html"));
        }

        private void LogoutLabel_Tapped(object sender, EventArgs e)
        {
            SetLogoutProperties();
        }

        protected override bool OnBackButtonPressed()
        {
            SetLogoutProperties();
            // Returning true swallows the back press, so the page is never popped; the logout
            // swaps the root page instead.
            return true;
        }

        private async void SetLogoutProperties()
        {
            Settings.IsBanned = false;
            Settings.UserEmail = "";
            Settings.UserPassword = "";
            Settings.InSandboxMode = false;

            Settings.TutorialHasSeenAdBrowsingTutorial = false;
            Settings.TutorialHasSeenAdBrowsingTutorialShowOnce = false;

            // Setting these flags back to true makes the tutorials show again after the next
            // login.
            Application.Current.Properties["ShowSearchTutorial"] = true;
            Application.Current.Properties["ShowAdDetailsTutorial"] = true;
            Application.Current.Properties["WillOpenFilterTutorial"] = true;

            // The root page is swapped only after this save finishes, so the reset flags are
            // stored before leaving.
            await Application.Current.SavePropertiesAsync();

            CrossFirebasePushNotification.Current.Unsubscribe("All");

            // Assigning MainPage throws away the whole navigation stack, this page included, and
            // starts a fresh one.
            Application.Current.MainPage = new NavigationPage(new MainPage()) { BarTextColor = Color.White };

        }

    }
}
