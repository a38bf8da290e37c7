/*
 * Checks the settings page end to end. Each test stores a profile for an account over signed HTTP,
 * logs a TestPhone in and opens settings from the browsing page. It then reads field texts,
 * switches and pickers from the screen dump, while Login reads back what the server kept. Profile
 * is the shared starting point that expected texts such as 170 cm and 70 kg are computed from. One
 * test swaps the default thread culture and puts it back in finally, so other tests keep theirs.
 */
using System;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue11_SettingsTests
    {
        /// <summary>
        /// Unsigned login returns the stored profile fields, or Status ERR when the login fails,
        /// which the delete test relies on.
        /// </summary>
        static JsonObject Login(TestServer server, string email) => server.Call("qr=loginuser", "{\"email\":\"" + email + "\",\"passwd\":\"secret123\"}");

        // A user made and edited over HTTP as another phone would.
        static void MakeUser(TestServer server, string email, string profile) => server.Signed(server.User(email), "qr=edituser", profile);

        static TestPhone OpenSettings(TestServer server, string email)
        {
            var phone = TestPhone.Start(server.Url);
            phone.LogIn(email);
            // The app lands on AdBrowsing after login, and the gear icon there opens settings.
            Assert.Contains("page AdBrowsing", phone.Run("screen"));
            phone.Run("tap gearicon.png");
            // Requiring the email, a Height value and Loaded together means the profile has been
            // filled in before any test reads the screen.
            phone.WaitFor(screen => screen.Contains("#EmailText \"" + email + "\"") && screen.Contains("#Height \"") && TestPhone.Loaded(screen));
            return phone;
        }

        /// <summary>
        /// Metric, 170 cm and 70 kg; Ethnicity and EyeColor are set while HairColor is absent; in
        /// the nearby list W4M is on and M4M off.
        /// </summary>
        const string Profile = "{\"MeasureUnit\":\"Metric\",\"Height\":170,\"Weight\":70,\"NotifySound\":false,\"ShowIsOnline\":true,"
            + "\"AttribList\":[{\"Id\":\"Ethnicity\",\"Value\":\"Black\"},{\"Id\":\"EyeColor\",\"Value\":\"Grey\"}],"
            + "\"NotifyAdvertNearbyList\":[{\"Id\":\"W4M\",\"Value\":true},{\"Id\":\"M4M\",\"Value\":false}]}";

        [Fact]
        public void Settings_load_the_profile_the_details_and_the_tables()
        {
            using var server = new TestServer();
            MakeUser(server, "ann@example.com", Profile);
            using var phone = OpenSettings(server, "ann@example.com");

            var screen = phone.Run("screen");
            Assert.True(screen.Contains("page UserSettings"), screen);
            Assert.Contains("#EmailText \"ann@example.com\"", screen);
            Assert.Contains("#DOB_Label \"", screen);
            Assert.Contains("#Height \"170 cm\"", screen);
            Assert.Contains("#Weight \"70 kg\"", screen);
            Assert.Contains("#Ethnicity \"Black\"", screen);
            // HairColor is missing from AttribList, so its picker shows No Response.
            Assert.Contains("#HairColor \"No Response\"", screen);
            Assert.Contains("#EyeColor \"Grey\"", screen);
            Assert.Contains("#ShowOnlineOnMyAdsCheck checked", screen);
            Assert.Contains("#W4MSwitch on", screen);
            Assert.Contains("#M4MSwitch off", screen);
            Assert.Contains("#NearbyGeneralSwitch on", screen);
            Assert.DoesNotContain("#loadingSpinner running", screen);
            Assert.Empty(phone.Errors);

            // A birth date 17 years back must be replaced by the date 18 years back, so the label
            // shows today minus 18 years and no age under 18 can be set.
            phone.Run("pick DOB_Date_Picker " + DateTime.Today.AddYears(-17).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            Assert.Contains("#DOB_Label \"" + DateTime.Today.AddYears(-18).ToLongDateString() + "\"", phone.Run("screen"));
        }

        [Fact]
        public void Switching_to_imperial_and_saving_keeps_the_values_for_the_next_login()
        {
            using var server = new TestServer();
            MakeUser(server, "ann@example.com", Profile);
            using (var phone = OpenSettings(server, "ann@example.com"))
            {
                phone.Run("tap Imperial");
                var screen = phone.Run("screen");
                // 170 cm is 66.93 in, shown as 5ft 7in; 70 kg is 154.32 lb, shown as 154 lb.
                Assert.Contains("#Height \"5ft 7in\"", screen);
                Assert.Contains("#Weight \"154 lb\"", screen);
                phone.Run("pick BodyType Athletic");
                phone.Run("tap NotifySoundsSwitch");
                phone.Run("pick DOB_Date_Picker 1985-03-04");
                phone.Run("tap Save");
                Assert.Contains("alert \"Success\" \"Your Settings Have Been Updated.\"", phone.WaitFor("alert \"Success\" \"Your Settings Have Been Updated.\""));
                phone.Run("answer OK");
                Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));
                Assert.Empty(phone.Errors);
            }
            var saved = Login(server, "ann@example.com");
            Assert.Equal("Imperial", saved["MeasureUnit"].ToString());
            // The server keeps the metric values after saving in Imperial; only MeasureUnit
            // changes.
            Assert.Equal("170", saved["Height"].ToString());
            Assert.Equal("70", saved["Weight"].ToString());
            Assert.True((bool)saved["NotifySound"]);
            // Matching on 1985-03-0 lets the stored date fall a day either side of the picked one.
            Assert.StartsWith("1985-03-0", saved["DOB"].ToString());

            // A fresh phone must show the saved unit, body type and sound switch again.
            using var again = OpenSettings(server, "ann@example.com");
            var next = again.Run("screen");
            Assert.Contains("#Height \"5ft 7in\"", next);
            Assert.Contains("#BodyType \"Athletic\"", next);
            Assert.Contains("#NotifySoundsSwitch on", next);
        }

        [Fact]
        public void Deleting_the_account_returns_to_login_and_the_old_login_fails()
        {
            using var server = new TestServer();
            MakeUser(server, "ann@example.com", Profile);
            using var phone = OpenSettings(server, "ann@example.com");
            phone.Run("tap Delete Account");
            Assert.Contains("alert \"Are You Sure?\"", phone.WaitFor("alert \"Are You Sure?\""));
            phone.Run("answer Yes");
            var screen = phone.WaitFor("\"Your Account has been Deleted.\"");
            Assert.Contains("\"Your Account has been Deleted.\"", screen);
            phone.Run("answer OK");
            Assert.Contains("page MainPage", phone.WaitFor("page MainPage"));
            // The deleted account can no longer log in.
            Assert.Equal("ERR", Login(server, "ann@example.com")["Status"].ToString());
        }

        [Fact]
        public void Opening_settings_clears_the_ad_drafts_and_back_returns()
        {
            using var server = new TestServer();
            MakeUser(server, "ann@example.com", Profile);
            using var phone = OpenSettings(server, "ann@example.com");
            // Drafts of an ad being written and of one being edited; reopening settings must clear
            // both to empty strings.
            phone.SetSetting("UserAdHeadline", "half written");
            phone.SetSetting("Edit_UserAdHeadline", "half edited");
            phone.Run("back");
            phone.Run("tap gearicon.png");
            phone.WaitFor("#Height \"");
            Assert.Equal("", phone.Setting("UserAdHeadline"));
            Assert.Equal("", phone.Setting("Edit_UserAdHeadline"));
            phone.Run("back");
            Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));
        }

        [Fact]
        public void Saving_as_a_banned_user_opens_the_banned_page()
        {
            using var server = new TestServer();
            MakeUser(server, "ann@example.com", Profile);
            using var phone = OpenSettings(server, "ann@example.com");
            // The ban is set on the server after the page opened, so it is the save that runs into
            // it.
            server.Call("qr=admin&ban=ann@example.com");
            phone.Run("tap Save");
            Assert.Contains("page BannedUserPage", phone.WaitFor("page BannedUserPage"));
        }

        [Fact]
        public void Imperial_heights_convert_under_a_comma_culture_and_pickers_match_their_own_field()
        {
            using var server = new TestServer();
            // The same profile switched to Imperial, height 183 and eye colour Blue.
            MakeUser(server, "ann@example.com", Profile.Replace("\"Metric\"", "\"Imperial\"").Replace("170", "183").Replace("\"Value\":\"Grey\"", "\"Value\":\"Blue\""));
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // German culture writes decimals with a comma; the height conversion must still come
            // out right under it.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var phone = OpenSettings(server, "ann@example.com");
                var screen = phone.Run("screen");
                // 183 cm is 72.05 in, shown as 6ft 0in, and the weight of 70 kg is still 154 lb.
                Assert.Contains("#Height \"6ft 0in\"", screen);
                Assert.Contains("#Weight \"154 lb\"", screen);
                Assert.Contains("#EyeColor \"Blue\"", screen);
                // EyeColor takes Blue while HairColor, absent from the profile, stays No Response,
                // so each picker reads only its own field.
                Assert.Contains("#HairColor \"No Response\"", screen);
                phone.Run("tap Metric");
                screen = phone.Run("screen");
                Assert.Contains("#Height \"183 cm\"", screen);
                Assert.Contains("#Weight \"70 kg\"", screen);
                // A height cleared to No Response must stay No Response after switching units, not
                // be converted.
                phone.Run("pick Height No Response");
                phone.Run("tap Imperial");
                Assert.Contains("#Height \"No Response\"", phone.WaitFor("#Height \"No Response\""));
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }
    }
}
