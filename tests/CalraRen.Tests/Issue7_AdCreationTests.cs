using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue7_AdCreationTests
    {
        static readonly HttpClient http = new HttpClient();

        static JsonObject Post(string url, HttpContent body) => JsonNode.Parse(http.PostAsync(url, body).Result.Content.ReadAsStringAsync().Result).AsObject();

        // Signs up and logs in a user over HTTP; returns its id and secret.
        static (string Id, string Secret) User(TestServer server, string email)
        {
            Post(server.Url + "qr=createuser", new StringContent("Email=" + email + "&Passwd=secret12345&dob=1990-01-01", Encoding.UTF8, "application/x-www-form-urlencoded"));
            var r = Post(server.Url + "qr=loginuser", new StringContent("email=" + email + "&passwd=secret12345&version=1.0", Encoding.UTF8, "application/x-www-form-urlencoded"));
            return (r["encUserGUID"].ToString(), r["GuidSecret"].ToString());
        }

        static JsonObject Signed(TestServer server, (string Id, string Secret) user, string query, string json)
        {
            string q = query + "&ts=" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "&huid=" + user.Id;
            string hmac = Convert.ToHexString(new HMACSHA256(Encoding.UTF8.GetBytes(user.Secret)).ComputeHash(Encoding.UTF8.GetBytes(q))).ToLowerInvariant();
            return Post(server.Url + q + "&hmac=" + hmac, new StringContent(json, Encoding.UTF8, "application/json"));
        }

        static string Photo(byte shade)
        {
            string path = Path.Combine(Path.GetTempPath(), "issue7-" + shade + ".png");
            File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0x4E, 0x47, shade });
            return path;
        }

        static TestPhone LoggedIn(TestServer server, string email)
        {
            var phone = TestPhone.Start(server.Url);
            phone.Run("gps 40.7 -74.0");
            phone.Run("type EmailText " + email);
            phone.Run("type PasswordText secret12345");
            phone.Run("tap Login");
            phone.WaitFor(screen => screen.Contains("page AdBrowsing") && !screen.Contains(" running"));
            return phone;
        }

        // The own-ads page, from the header's calendar icon.
        static void OwnAds(TestPhone phone)
        {
            phone.Run("tap calendarIcon");
            phone.WaitFor(screen => screen.Contains("page Calendar_Simple") && !screen.Contains(" running"));
        }

        // The own-ads page and its post shortcut, as a user goes.
        static void OpenCreation(TestPhone phone)
        {
            OwnAds(phone);
            phone.Run("tap simCalTut2.png");
            phone.WaitFor("page AdCreation");
        }

        static void FillForm(TestPhone phone, string headline)
        {
            phone.Run("pick HostTravelPicker Host");
            phone.Run("pick CategoryPicker Day Trip");
            phone.Run("type HeadlineEntry " + headline);
            phone.Run("type DescriptionEditor Lunch by the river");
            phone.Run("pick MeetDatePicker " + DateTime.Now.AddDays(2).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            phone.Run("pick MeetTimePicker 18:30");
            phone.Run("tap Use My Location");
        }

        [Fact]
        public void A_user_creates_an_ad_with_two_photos_and_another_user_finds_it()
        {
            using var server = new TestServer();
            var bob = User(server, "bob7@example.com");
            User(server, "ann7@example.com");
            using var phone = LoggedIn(server, "ann7@example.com");
            OpenCreation(phone);
            FillForm(phone, "Picnic in the park");
            phone.Run("photo " + Photo(1));
            phone.Run("tap AddPhoto1");
            phone.Run("photo " + Photo(2));
            phone.Run("tap AddPhoto2");
            phone.Run("tap Next");
            var preview = phone.WaitFor("page AdCreation_Ad_Preview");
            Assert.Contains("page AdCreation_Ad_Preview", preview);
            Assert.Contains("\"\"Picnic in the park\"\"", preview);
            Assert.Contains("Meet Time: 6:30pm", preview);

            phone.Run("tap Post");
            Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));

            var found = Signed(server, bob, "qr=searchadvert", "{\"Lat\":40.7,\"Lng\":-74.0,\"Radius\":50}");
            var ad = found["Results"][0];
            Assert.Equal("Picnic in the park", ad["Headline"].ToString());
            Assert.Equal(2, (int)ad["Cnt"]);
        }

        [Fact]
        public void The_owner_edits_the_headline_and_others_see_the_new_one()
        {
            using var server = new TestServer();
            var bob = User(server, "bob7@example.com");
            var ann = User(server, "ann7@example.com");
            string id = Signed(server, ann, "qr=createadvert", "{\"Headline\":\"Old headline\",\"Category\":\"Day Trip\",\"Host\":true,\"Lat\":40.7,\"Lng\":-74.0,\"Radius\":1000,\"MeetTime\":\"" + DateTime.UtcNow.AddDays(3).ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"}")["encAdvertGUID"].ToString();
            using var phone = LoggedIn(server, "ann7@example.com");
            OwnAds(phone);
            phone.Run("tap EditAdLabel");
            Assert.Contains("Old headline", phone.WaitFor("Old headline"));

            phone.Run("tap Edit & Repost");
            Assert.Contains("#HeadlineEntry \"Old headline\"", phone.WaitFor("#HeadlineEntry \"Old headline\""));
            phone.Run("type HeadlineEntry New headline");
            phone.Run("photo " + Photo(4));
            phone.Run("tap AddPhoto1");
            phone.Run("tap Next");
            Assert.Contains("page Edit_AdCreation_Ad_Preview", phone.WaitFor("page Edit_AdCreation_Ad_Preview"));
            phone.Run("tap Post");
            var screen = phone.WaitFor("page Calendar_Ad_Edit_Confirm");
            Assert.Contains("page Calendar_Ad_Edit_Confirm", screen);
            Assert.Contains("New headline", screen);
            Assert.Equal("New headline", Signed(server, bob, "qr=getadvert&aid=" + id, "{}")["Headline"].ToString());
            Assert.Single(Signed(server, bob, "qr=getadvert&aid=" + id, "{}")["Images"].AsArray());
        }

        [Fact]
        public void The_banners_create_ad_target_opens_the_ad_creation()
        {
            using var server = new TestServer();
            User(server, "ann7@example.com");
            using var phone = LoggedIn(server, "ann7@example.com");
            // The banner rotates at random: leave only the create-ad one in the phone's app.
            var app = phone.AppType("CalraRen", "CalraRen.App");
            ((System.Collections.Generic.List<string>)app.GetField("BannerList").GetValue(null)).RemoveAll(b => !b.EndsWith("_createAd"));
            phone.SetSetting("BannerCurrent", "creation");
            phone.SetSetting("BannerCurrentURL", "createAd");
            OwnAds(phone);
            phone.Run("tap creation");
            Assert.Contains("page AdCreation", phone.WaitFor("page AdCreation"));
        }

        [Fact]
        public void Back_keeps_the_draft_and_discard_clears_it()
        {
            using var server = new TestServer();
            User(server, "ann7@example.com");
            using var phone = LoggedIn(server, "ann7@example.com");
            OpenCreation(phone);
            FillForm(phone, "Picnic");
            phone.Run("photo " + Photo(5));
            phone.Run("tap AddPhoto1");
            phone.Run("tap Next");
            phone.WaitFor("page AdCreation_Ad_Preview");
            phone.Run("tap backarrow.png");
            Assert.Contains("#HeadlineEntry \"Picnic\"", phone.WaitFor("#HeadlineEntry \"Picnic\""));
            phone.Run("tap Next");
            phone.WaitFor("page AdCreation_Ad_Preview");
            phone.Run("tap Discard");
            phone.Run("answer Discard");
            Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));

            OpenCreation(phone);
            Assert.Contains("#HeadlineEntry \"\"", phone.WaitFor("#HeadlineEntry \"\""));
            Assert.Contains("#AddPhoto1 source addphoto.png", phone.WaitFor("#AddPhoto1 source addphoto.png"));
        }

        [Fact]
        public void Next_refuses_a_missing_headline_no_photo_and_a_past_date()
        {
            using var server = new TestServer();
            User(server, "ann7@example.com");
            using var phone = LoggedIn(server, "ann7@example.com");
            OpenCreation(phone);
            FillForm(phone, " ");
            phone.Run("tap Next");
            Assert.Contains("Please enter a Headline.", phone.WaitFor("Please enter a Headline."));
            phone.Run("answer OK");

            phone.Run("type HeadlineEntry Picnic");
            phone.Run("tap Next");
            Assert.Contains("Please add at least one Photo.", phone.WaitFor("Please add at least one Photo."));
            phone.Run("answer OK");

            phone.Run("photo " + Photo(3));
            phone.Run("tap AddPhoto1");
            phone.Run("pick MeetDatePicker " + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            phone.Run("tap Next");
            Assert.Contains("can not be in the Past", phone.WaitFor("can not be in the Past"));
            phone.Run("answer OK");
            Assert.Contains("page AdCreation", phone.WaitFor("page AdCreation"));
        }
    }
}
