using System;
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue11_SettingsTests
    {
        static readonly HttpClient http = new HttpClient();

        static JsonObject Post(string url, HttpContent content)
        {
            return JsonNode.Parse(http.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result).AsObject();
        }

        static JsonObject Login(TestServer server, string email, string pw = "secret123")
        {
            return Post(server.Url + "qr=loginuser", new FormUrlEncodedContent(new[] { KeyValuePair("email", email), KeyValuePair("passwd", pw), KeyValuePair("version", "1.0.0") }));
        }

        static System.Collections.Generic.KeyValuePair<string, string> KeyValuePair(string k, string v) => new System.Collections.Generic.KeyValuePair<string, string>(k, v);

        // A user made and edited over HTTP as another phone would.
        static void MakeUser(TestServer server, string email, string profile)
        {
            Post(server.Url + "qr=createuser", new StringContent("{\"Email\":\"" + email + "\",\"Passwd\":\"secret123\",\"dob\":\"1990-05-01T00:00:00Z\"}", Encoding.UTF8, "application/json"));
            var me = Login(server, email);
            var q = "qr=edituser&ts=" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "&huid=" + me["encUserGUID"];
            using var h = new HMACSHA256(Encoding.UTF8.GetBytes(me["GuidSecret"].ToString()));
            var sig = Convert.ToHexString(h.ComputeHash(Encoding.UTF8.GetBytes(q))).ToLowerInvariant();
            Post(server.Url + q + "&hmac=" + sig, new StringContent(profile, Encoding.UTF8, "application/json"));
        }

        static TestPhone OpenSettings(TestServer server, string email)
        {
            var phone = TestPhone.Start(server.Url);
            phone.Run("type EmailText " + email);
            phone.Run("type PasswordText secret123");
            phone.Run("tap Login");
            var shown = phone.WaitFor("page AdBrowsing");
            Assert.True(shown.Contains("page AdBrowsing"), shown);
            phone.Run("tap gearicon.png");
            phone.WaitFor(screen => screen.Contains("#EmailText \"" + email + "\"") && screen.Contains("#Height \"") && !screen.Contains(" running"));
            return phone;
        }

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
            Assert.Contains("#HairColor \"No Response\"", screen);
            Assert.Contains("#EyeColor \"Grey\"", screen);
            Assert.Contains("#ShowOnlineOnMyAdsCheck checked", screen);
            Assert.Contains("#W4MSwitch on", screen);
            Assert.Contains("#M4MSwitch off", screen);
            Assert.Contains("#NearbyGeneralSwitch on", screen);
            Assert.DoesNotContain("#loadingSpinner running", screen);
            Assert.Empty(phone.Errors);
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
            Assert.Equal("170", saved["Height"].ToString());
            Assert.Equal("70", saved["Weight"].ToString());
            Assert.True((bool)saved["NotifySound"]);
            Assert.StartsWith("1985-03-0", saved["DOB"].ToString());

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
            Assert.Equal("ERR", Login(server, "ann@example.com")["Status"].ToString());
        }

        [Fact]
        public void Opening_settings_clears_the_ad_drafts_and_back_returns()
        {
            using var server = new TestServer();
            MakeUser(server, "ann@example.com", Profile);
            using var phone = OpenSettings(server, "ann@example.com");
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
            http.GetAsync(server.Url + "qr=admin&ban=ann@example.com").Wait();
            phone.Run("tap Save");
            Assert.Contains("page BannedUserPage", phone.WaitFor("page BannedUserPage"));
        }

        [Fact]
        public void Imperial_heights_convert_under_a_comma_culture_and_pickers_match_their_own_field()
        {
            using var server = new TestServer();
            MakeUser(server, "ann@example.com", Profile.Replace("\"Metric\"", "\"Imperial\"").Replace("170", "183").Replace("\"Value\":\"Grey\"", "\"Value\":\"Blue\""));
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var phone = OpenSettings(server, "ann@example.com");
                var screen = phone.Run("screen");
                Assert.Contains("#Height \"6ft 0in\"", screen);
                Assert.Contains("#Weight \"154 lb\"", screen);
                Assert.Contains("#EyeColor \"Blue\"", screen);
                Assert.Contains("#HairColor \"No Response\"", screen);
                phone.Run("tap Metric");
                screen = phone.Run("screen");
                Assert.Contains("#Height \"183 cm\"", screen);
                Assert.Contains("#Weight \"70 kg\"", screen);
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
