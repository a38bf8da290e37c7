/*
 * Drives a simulated phone against a test server through the login screens: sign-up, log-in with
 * stored credentials, automatic log-in after a restart, forgotten password, the banned-user page,
 * connectivity toasts, sleep and resume, and the validation messages of both forms. Phones are
 * steered by text commands passed to Run. Results are read back from the screen text, from
 * WaitFor, from stored settings and from Errors. Server-side users come from CreateUser and server
 * behaviour from the admin query, and several tests dispose the server part-way through so that
 * later requests fail.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using CalraRen.Device;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue5_LoginTests
    {
        /// <summary>
        /// Creates the account through the createuser query with a fixed date of birth of
        /// 1990-01-01, which the log-in test later expects in the stored settings. The email and
        /// password are pasted into the JSON as they are, and the call must answer with Status ACK.
        /// </summary>
        static void CreateUser(TestServer server, string email, string passwd = "password1") =>
            Assert.Equal("ACK", server.Call("qr=createuser", "{\"dob\":\"1990-01-01T00:00:00+00:00\",\"Email\":\"" + email + "\",\"Passwd\":\"" + passwd + "\",\"ActiveNews\":false}")["Status"].ToString());

        /// <summary>
        /// Sends an admin command as extra query parameters, for example refuseversion=1.0.0, and
        /// requires an ACK.
        /// </summary>
        static void Admin(TestServer server, string query) => Assert.Equal("ACK", server.Call("qr=admin&" + query)["Status"].ToString());

        /// <summary>
        /// Only types the credentials and taps Login; it does not wait. Each caller waits for the
        /// page it expects, AdBrowsing for a normal user or BannedUserPage for a banned one.
        /// </summary>
        static TestPhone LogIn(TestServer server, string email, string passwd = "password1")
        {
            var phone = TestPhone.Start(server.Url);
            phone.Run("type EmailText " + email);
            phone.Run("type PasswordText " + passwd);
            phone.Run("tap Login");
            return phone;
        }

        [Fact]
        public void Sign_up_logs_the_new_user_in_and_opens_ad_browsing()
        {
            using var server = new TestServer();
            using var phone = TestPhone.Start(server.Url);
            phone.Run("tap Sign Up");
            phone.Run("type EmailText new@example.com");
            phone.Run("type PasswordText password1");
            phone.Run("type ConfirmPasswordText password1");
            phone.Run("tap TOSCheckBox");
            // Nineteen years before today. The picker gets the day as yyyy-MM-dd in the invariant
            // culture, and the stored date of birth is compared by its date part only.
            var born = DateTime.Today.AddYears(-19);
            phone.Run("tap DOB_Label");
            phone.Run("pick DOB_Date_Picker " + born.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            phone.Run("tap DOB_Done_Button");
            phone.Run("tap Sign Up");

            Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));
            Assert.Equal("new@example.com", phone.Setting("UserEmail"));
            Assert.Equal(born, ((DateTime)phone.Setting("UserDateOfBirth")).Date);
            // Only checked as non-empty, because the test does not know its value.
            Assert.NotEqual("", phone.Setting("UserGuid"));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void Log_in_stores_the_user_and_a_restart_logs_in_by_itself()
        {
            using var server = new TestServer();
            CreateUser(server, "ann@example.com");
            using (var phone = LogIn(server, "ann@example.com"))
            {
                Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));
                Assert.Equal("password1", phone.Setting("UserPassword"));
                Assert.Equal(32, ((string)phone.Setting("UserGuid")).Length);
                Assert.Equal(32, ((string)phone.Setting("UserSecret")).Length);
                // Matches the 1990-01-01 date of birth sent by CreateUser, compared by date only.
                Assert.Equal(new DateTime(1990, 1, 1), ((DateTime)phone.Setting("UserDateOfBirth")).Date);
                Assert.Contains("+No Response", (string)phone.Setting("SavedUserDetails"));
            }
            // The UserPassword setting hands back password1, yet no file under the phone's config
            // or data folders, searched recursively, may hold that text as written.
            foreach (var folder in new[] { "XDG_CONFIG_HOME", "XDG_DATA_HOME" })
            {
                foreach (var file in Directory.GetFiles(Environment.GetEnvironmentVariable(folder), "*", SearchOption.AllDirectories))
                {
                    Assert.DoesNotContain("password1", File.ReadAllText(file));
                }
            }

            // Restart takes no server address or credentials, so reaching AdBrowsing without any
            // typing shows that the login stored by the phone above is used.
            using var again = TestPhone.Restart();
            Assert.Contains("page AdBrowsing", again.WaitFor("page AdBrowsing"));
            Assert.Empty(again.Errors);
        }

        [Fact]
        public void Forgot_password_answers_for_a_known_and_an_unknown_address()
        {
            using var server = new TestServer();
            CreateUser(server, "a+b@example.com");
            using var phone = TestPhone.Start(server.Url);
            phone.Run("type EmailText a+b@example.com");
            phone.Run("tap Forgot Password?");
            // A known address containing a plus sign is expected to be found.
            Assert.Contains("alert \"Success\" \"Password Sent.", phone.WaitFor("alert \"Success\" \"Password Sent."));
            phone.Run("answer OK");
            phone.Run("type EmailText nobody@example.com");
            phone.Run("tap Forgot Password?");
            Assert.Contains("alert \"Error\" \"That Email Address was not found.\"", phone.WaitFor("alert \"Error\" \"That Email Address was not found.\""));
            phone.Run("answer OK");

            // Stopping the server makes the third request fail, which must end in a toast rather
            // than an alert.
            server.Dispose();
            phone.Run("tap Forgot Password?");
            var offline = phone.WaitFor("toast \"Failed to send your password. Please check your internet connection.\"");
            Assert.Contains("toast \"Failed to send your password. Please check your internet connection.\"", offline);
            // TestPhone.Loaded must accept the screen shown after the failure; the screen text is
            // passed as the message, so a failing run prints it.
            Assert.True(TestPhone.Loaded(offline), offline);
        }

        [Fact]
        public void A_banned_user_sees_the_banned_page_whose_links_open_and_logout_clears_the_login()
        {
            using var server = new TestServer("--Ban", "bad@example.com");
            CreateUser(server, "bad@example.com");
            using var phone = LogIn(server, "bad@example.com");
            // The banned page shows the address that logged in.
            Assert.Contains("#EmailLabel \"bad@example.com\"", phone.WaitFor("page BannedUserPage"));

            // The tapped links are expected to show up as "open: <url>" lines on the console.
            // Console.Out is therefore swapped for a StringWriter while the three links are
            // tapped, and it is restored in finally even if a tap throws.
            var stdout = Console.Out;
            var opened = new StringWriter();
            Console.SetOut(opened);
            try
            {
                phone.Run("tap Guidelines");
                phone.Run("tap Terms of Service.");
                phone.Run("tap here.");
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("open: https://datingapp.example/Guidelines.html", opened.ToString());
            Assert.Contains("open: https://datingapp.example/TermsService.html", opened.ToString());
            Assert.Contains("open: https://datingapp.example/CONTACT.html", opened.ToString());

            // Going back from the banned page logs out: MainPage shows an empty email box and both
            // stored credentials are cleared.
            phone.Run("back");
            Assert.Contains("#EmailText \"\"", phone.WaitFor("page MainPage"));
            Assert.Equal("", phone.Setting("UserEmail"));
            Assert.Equal("", phone.Setting("UserPassword"));
        }

        [Fact]
        public void The_pages_report_when_the_connection_goes_and_comes_back()
        {
            using var server = new TestServer();
            CreateUser(server, "ann@example.com");
            using var phone = TestPhone.Start(server.Url);
            // Turning the network off and on must each raise its own toast, before any login.
            phone.Run("network off");
            Assert.Contains("toast \"Something went wrong. Please check your internet connection.\"", phone.WaitFor("toast \"Something went wrong. Please check your internet connection.\""));
            phone.Run("network on");
            Assert.Contains("toast \"Awesome. Your internet connection was restored.\"", phone.WaitFor("toast \"Awesome. Your internet connection was restored.\""));

            // Each change is told once, however many pages have been opened.
            phone.LogIn("ann@example.com", "password1");
            // Opens and closes the settings and calendar pages once each, so several pages have
            // been visited. It then waits 4 seconds and reads the screen before switching the
            // network. The screen read after the switch is searched for toasts starting with the
            // given text, and each change must yield exactly one.
            int Toasts(string change, string told)
            {
                foreach (var (open, page) in new[] { ("gearicon.png", "page UserSettings"), ("calendarIcon", "page Calendar_Simple") })
                {
                    phone.Run("tap " + open);
                    phone.WaitFor(page);
                    phone.Run("back");
                    phone.WaitFor("page AdBrowsing");
                }
                phone.Run("wait 4000");
                phone.Run("screen");
                phone.Run("network " + change);
                return Regex.Matches(phone.Run("screen"), "toast \"" + told).Count;
            }
            Assert.Equal(1, Toasts("off", "Something went wrong"));
            Assert.Equal(1, Toasts("on", "Awesome"));
        }

        [Fact]
        public void Sleep_stops_the_banner_timers_and_resume_restarts_both_and_rereads_the_location()
        {
            using var phone = TestPhone.Start();
            // Reaches Xamarin.Forms Application.Current through the app's own loaded assembly. It
            // then reads the private instance fields by name as System.Timers.Timer and checks
            // Enabled.
            var app = phone.AppType("Xamarin.Forms.Core", "Xamarin.Forms.Application").GetProperty("Current").GetValue(null);
            Func<string, bool> running = name => ((System.Timers.Timer)app.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app)).Enabled;
            Assert.True(running("TimeTillAd_Timer") && running("HouseAdsTimer"));
            phone.Run("sleep");
            Assert.False(running("TimeTillAd_Timer") || running("HouseAdsTimer"));
            phone.Run("gps 51.5 -0.12");
            // The GPS was set to 51.5 while the phone was asleep, and the stored latitude is
            // cleared before resume. A value that appears afterwards can therefore only come from
            // the location read on resume.
            phone.SetSetting("LastPositionLatitude", "");
            phone.Run("resume");
            // Polls every 250 ms, at most 80 times (about 20 seconds), until the latitude is
            // filled in.
            for (int i = 0; i < 80 && (string)phone.Setting("LastPositionLatitude") == ""; i++)
            {
                phone.Run("wait 250");
            }
            Assert.True(running("TimeTillAd_Timer") && running("HouseAdsTimer"));
            Assert.Equal(51.5, double.Parse((string)phone.Setting("LastPositionLatitude")));
        }

        [Fact]
        public void Sign_up_checks_answer_with_their_messages_and_a_taken_email_is_refused()
        {
            using var server = new TestServer();
            CreateUser(server, "taken@example.com");
            using var phone = TestPhone.Start(server.Url);
            phone.Run("tap Sign Up");
            // Taps Sign Up and returns the screen. Each following step fixes one field so that the
            // next check answers, in the order email, password, length, banned characters,
            // confirmation, match, terms of service.
            string Tap() { phone.Run("tap Sign Up"); return phone.Run("screen"); }

            Assert.Contains("toast \"Please Enter Your Email Address.\"", Tap());
            phone.Run("type EmailText taken@example.com");
            Assert.Contains("toast \"Please Enter A Password.\"", Tap());
            phone.Run("type PasswordText short");
            Assert.Contains("toast \"Password Is Too Short\"", Tap());
            phone.Run("type PasswordText pass;word1");
            // A semicolon counts as a banned character. This check answers with an alert, which
            // must be dismissed before typing again.
            Assert.Contains("alert \"Banned characters in Password.\"", Tap());
            phone.Run("answer Ok");
            phone.Run("type PasswordText password1");
            Assert.Contains("toast \"Please Confirm Password.\"", Tap());
            phone.Run("type ConfirmPasswordText password2");
            Assert.Contains("toast \"Password Does Not Match.\"", Tap());
            phone.Run("type ConfirmPasswordText password1");
            Assert.Contains("toast \"You Must Agree To Our Terms Of Service.\"", Tap());
            phone.Run("tap TOSCheckBox");
            // With every field valid the request reaches the server, which refuses the already
            // registered address.
            phone.Run("tap Sign Up");
            Assert.Contains("alert \"Error\" \"Sorry we can't accept that Email Address.", phone.WaitFor("alert \"Error\" \"Sorry we can't accept that Email Address."));
        }

        [Fact]
        public void Login_checks_a_wrong_password_and_a_refused_version_answer_as_written()
        {
            using var server = new TestServer();
            CreateUser(server, "ann@example.com");
            using var phone = TestPhone.Start(server.Url);
            // Three failing attempts in a row, and a single screen read afterwards must show all
            // three toasts. The address "ann", which has no domain, is expected to get the same
            // message as an empty one.
            phone.Run("type EmailText ann");
            phone.Run("tap Login");
            phone.Run("type EmailText ann@example.com");
            phone.Run("tap Login");
            phone.Run("type PasswordText pass");
            phone.Run("tap Login");
            var screen = phone.Run("screen");
            Assert.Contains("toast \"Please Enter Your Email Address.\"", screen);
            Assert.Contains("toast \"Please Enter Your Password.\"", screen);
            Assert.Contains("toast \"Password Is Too Short.\"", screen);

            // A password that is long enough but wrong reaches the server and gets the not-found
            // alert.
            phone.Run("type PasswordText password9");
            phone.Run("tap Login");
            Assert.Contains("alert \"Error\" \"That User and Password was not found.\"", phone.WaitFor("alert \"Error\" \"That User and Password was not found.\""));
            phone.Run("answer OK");

            // Makes the server refuse version 1.0.0; the next correct login is then expected to
            // answer with the Update Ready alert.
            Admin(server, "refuseversion=1.0.0");
            phone.Run("type PasswordText password1");
            phone.Run("tap Login");
            Assert.Contains("alert \"Update Ready\"", phone.WaitFor("alert \"Update Ready\""));
            // Errors must stay empty across the whole run, including the refused login.
            Assert.Empty(phone.Errors);
        }
    }
}
