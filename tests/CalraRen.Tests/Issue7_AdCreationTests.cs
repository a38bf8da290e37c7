/*
 * End-to-end tests for posting and editing ads. A TestPhone runs text commands such as tap, type,
 * pick and photo against a TestServer and returns the rendered screen as text. Each test starts
 * its own server and registers accounts. It then logs a phone in at a fixed GPS point, reaches the
 * creation page through the own-ads page and fills the form with FillForm. Assertions check the
 * screen text or signed server queries. The helpers must run in that order, because each waits for
 * the page the next one taps on.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue7_AdCreationTests
    {
        /// <summary>
        /// Writes a five-byte file into the temp folder and returns its path. The last byte and the
        /// file name both come from shade, so photos from different tests differ in path and
        /// content. A second call with the same shade overwrites the file.
        /// </summary>
        static string Photo(byte shade)
        {
            string path = Path.Combine(Path.GetTempPath(), "issue7-" + shade + ".png");
            File.WriteAllBytes(path, new byte[] { 0x89, 0x50, 0x4E, 0x47, shade });
            return path;
        }

        /// <summary>
        /// Sets the GPS to 40.7, -74.0 before logging in. That is the point the first test's search
        /// centres on, so an ad placed with Use My Location falls inside its radius of 50.
        /// </summary>
        static TestPhone LoggedIn(TestServer server, string email)
        {
            var phone = TestPhone.Start(server.Url);
            phone.Run("gps 40.7 -74.0");
            phone.LogIn(email);
            return phone;
        }

        // The own-ads page, from the header's calendar icon.
        static void OwnAds(TestPhone phone)
        {
            phone.Run("tap calendarIcon");
            phone.WaitFor(screen => screen.Contains("page Calendar_Simple") && TestPhone.Loaded(screen));
        }

        // The own-ads page and its post shortcut, as a user goes.
        static void OpenCreation(TestPhone phone)
        {
            OwnAds(phone);
            // The post shortcut on the own-ads page is the simCalTut2.png image, so the phone must
            // already be logged in.
            phone.Run("tap simCalTut2.png");
            phone.WaitFor("page AdCreation");
        }

        /// <summary>
        /// Fills every field Next checks except photos. The date is two days after local now,
        /// written with the invariant culture so the picker always gets yyyy-MM-dd whatever the
        /// thread culture. Tests that need another day pick the date again afterwards, and the
        /// preview shows 18:30 as 6:30pm.
        /// </summary>
        static void FillForm(TestPhone phone, string headline)
        {
            phone.Run("pick HostTravelPicker Host");
            phone.Run("pick CategoryPicker W4M");
            phone.Run("type HeadlineEntry " + headline);
            phone.Run("type DescriptionEditor Lunch by the river");
            phone.Run("pick MeetDatePicker " + DateTime.Now.AddDays(2).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            phone.Run("pick MeetTimePicker 18:30");
            phone.Run("tap Use My Location");
        }

        /// <summary>
        /// Puts two photos into slots 1 and 2, previews, posts and sees the new row on the own-ads
        /// list. A second account then searches and must find the ad with both photos.
        /// </summary>
        [Fact]
        public void A_user_creates_an_ad_with_two_photos_and_another_user_finds_it()
        {
            using var server = new TestServer();
            var bob = server.User("bob7@example.com");
            server.User("ann7@example.com");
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
            // The preview puts the headline in its own quotes inside the quoted label text, hence
            // the doubled quotes.
            Assert.Contains("\"\"Picnic in the park\"\"", preview);
            Assert.Contains("Meet Time: 6:30pm", preview);

            phone.Run("tap Post");
            Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));
            phone.Run("back");
            Assert.Contains("Picnic in the park", phone.WaitFor(screen => screen.Contains("page Calendar_Simple") && screen.Contains("Picnic in the park")));

            // Searches as the second account around the phone's point. The only ad comes first in
            // Results, and a Cnt of 2 matches the two photos added.
            var found = server.Signed(bob, "qr=searchadvert", "{\"Lat\":40.7,\"Lng\":-74.0,\"Radius\":50}");
            var ad = found["Results"][0];
            Assert.Equal("Picnic in the park", ad["Headline"].ToString());
            Assert.Equal(2, (int)ad["Cnt"]);
        }

        /// <summary>
        /// The preview shows Open instead of a time, but the ad keeps the picked day. Its own-ads
        /// row expires five days ahead, in the current culture's short date format.
        /// </summary>
        [Fact]
        public void An_open_time_ad_keeps_its_day()
        {
            using var server = new TestServer();
            server.User("ann7@example.com");
            using var phone = LoggedIn(server, "ann7@example.com");
            OpenCreation(phone);
            FillForm(phone, "Boxing Day walk");
            phone.Run("pick MeetDatePicker " + DateTime.Now.AddDays(5).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            phone.Run("tap OpenTimeSwitch");
            phone.Run("photo " + Photo(6));
            phone.Run("tap AddPhoto1");
            phone.Run("tap Next");
            Assert.Contains("Meet Time: Open", phone.WaitFor("Meet Time: Open"));
            phone.Run("tap Post");
            phone.WaitFor("page AdBrowsing");
            phone.Run("back");
            Assert.Contains("Expires: " + DateTime.Now.AddDays(5).ToString("d"), phone.WaitFor("Boxing Day walk"));
        }

        [Fact]
        public void The_owner_edits_the_headline_and_others_see_the_new_one()
        {
            using var server = new TestServer();
            var bob = server.User("bob7@example.com");
            var ann = server.User("ann7@example.com");
            // Creates the ad straight on the server with a meet time three days ahead in UTC. The
            // returned encAdvertGUID is how the second account reads the ad back after the edit.
            string id = server.Signed(ann, "qr=createadvert", "{\"Headline\":\"Old headline\",\"Category\":\"M4W\",\"Host\":true,\"Lat\":40.7,\"Lng\":-74.0,\"Radius\":1000,\"MeetTime\":\"" + DateTime.UtcNow.AddDays(3).ToString("yyyy-MM-ddTHH:mm:ssZ") + "\"}")["encAdvertGUID"].ToString();
            using var phone = LoggedIn(server, "ann7@example.com");
            OwnAds(phone);
            phone.Run("tap EditAdLabel");
            Assert.Contains("Old headline", phone.WaitFor("Old headline"));

            phone.Run("tap Edit & Repost");
            Assert.Contains("#HeadlineEntry \"Old headline\"", phone.WaitFor("#HeadlineEntry \"Old headline\""));
            phone.Run("type HeadlineEntry New headline");
            // Photo(4) only supplies the path here, since the file's content is then replaced by
            // ServerApp.BlankPng.
            string png = Photo(4);
            File.WriteAllBytes(png, CalraRen.Server.ServerApp.BlankPng);
            phone.Run("photo " + png);
            phone.Run("tap AddPhoto1");
            phone.Run("tap Next");
            Assert.Contains("page Edit_AdCreation_Ad_Preview", phone.WaitFor("page Edit_AdCreation_Ad_Preview"));
            Assert.Contains("icon tempfirstpic", phone.TapUntil("HostOrTravelImage", "icon tempfirstpic"));
            phone.Run("tap Post");
            var screen = phone.WaitFor("page Calendar_Ad_Edit_Confirm");
            Assert.Contains("page Calendar_Ad_Edit_Confirm", screen);
            Assert.Contains("New headline", screen);
            // The ad was created without images, so the single image the second account sees is
            // the one added during the edit.
            Assert.Equal("New headline", server.Signed(bob, "qr=getadvert&aid=" + id, "{}")["Headline"].ToString());
            Assert.Single(server.Signed(bob, "qr=getadvert&aid=" + id, "{}")["Images"].AsArray());
        }

        [Fact]
        public void The_banners_create_ad_target_opens_the_ad_creation()
        {
            using var server = new TestServer();
            server.User("ann7@example.com");
            using var phone = LoggedIn(server, "ann7@example.com");
            // The banner rotates at random: leave only the create-ad one in the phone's app.
            var app = phone.AppType("CalraRen", "CalraRen.App");
            ((System.Collections.Generic.List<string>)app.GetField("BannerList").GetValue(null)).RemoveAll(b => !b.EndsWith("_createAd"));
            // With only the create-ad banner left, these settings make "creation" the current
            // banner with the target createAd. Tapping it on the own-ads page must open the
            // creation page.
            phone.SetSetting("BannerCurrent", "creation");
            phone.SetSetting("BannerCurrentURL", "createAd");
            OwnAds(phone);
            phone.Run("tap creation");
            Assert.Contains("page AdCreation", phone.WaitFor("page AdCreation"));
        }

        /// <summary>
        /// The back arrow from the preview keeps the draft headline in the form. A confirmed
        /// Discard clears the draft, so reopening shows an empty headline and the addphoto.png
        /// placeholder in slot 1.
        /// </summary>
        [Fact]
        public void Back_keeps_the_draft_and_discard_clears_it()
        {
            using var server = new TestServer();
            server.User("ann7@example.com");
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

        /// <summary>
        /// Next checks in a fixed order: headline first, then photo, then a past date. Each alert
        /// is answered before the next attempt, and the form stays on AdCreation after the last
        /// one.
        /// </summary>
        [Fact]
        public void Next_refuses_a_missing_headline_no_photo_and_a_past_date()
        {
            using var server = new TestServer();
            server.User("ann7@example.com");
            using var phone = LoggedIn(server, "ann7@example.com");
            phone.Run("tap LetterIcon");
            phone.WaitFor("page UserInbox");
            phone.Run("back");
            phone.WaitFor("page AdBrowsing");
            OpenCreation(phone);
            Assert.Contains("#LocationLabel \"Place: not set\"", phone.WaitFor("#LocationLabel"));
            // A headline of a single space must count as missing.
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
            // With a headline and a photo now in place, yesterday's date is the only thing left
            // for Next to refuse.
            phone.Run("pick MeetDatePicker " + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            phone.Run("tap Next");
            Assert.Contains("can not be in the Past", phone.WaitFor("can not be in the Past"));
            phone.Run("answer OK");
            Assert.Contains("page AdCreation", phone.WaitFor("page AdCreation"));
        }

        /// <summary>
        /// Under de-DE, whose decimal separator is a comma, the preview must still pad 18:05 to
        /// 6:05pm. It must show the date as a two-digit day, the German abbreviated month and a
        /// four-digit year.
        /// </summary>
        [Fact]
        public void Under_a_comma_culture_the_preview_shows_the_whole_date_and_padded_minutes()
        {
            using var server = new TestServer();
            server.User("ann7@example.com");
            var german = new CultureInfo("de-DE");
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // DefaultThreadCurrentCulture applies to threads that set no culture of their own. The
            // old value is saved first and restored in finally so later tests do not run in de-DE.
            CultureInfo.DefaultThreadCurrentCulture = german;
            try
            {
                using var phone = LoggedIn(server, "ann7@example.com");
                OpenCreation(phone);
                FillForm(phone, "Picnic");
                phone.Run("pick MeetDatePicker " + DateTime.Now.AddDays(5).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                phone.Run("pick MeetTimePicker 18:05");
                phone.Run("photo " + Photo(7));
                phone.Run("tap AddPhoto1");
                phone.Run("tap Next");
                var screen = phone.WaitFor("page AdCreation_Ad_Preview");
                Assert.Contains("#AdNearPostalCodeLabel \"Meet Time: 6:05pm\"", screen);
                Assert.Contains("#AdTimeLabel \"Meet Date: " + DateTime.Now.AddDays(5).ToString("dd-MMM-yyyy", german) + "\"", screen);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void Under_a_comma_culture_the_edit_preview_pads_the_minutes_and_converts_and_separates_the_stats()
        {
            using var server = new TestServer();
            var ann = server.User("ann7@example.com");
            // Sets an imperial profile with a height of 182 cm. 182 / 2.54 is about 71.7 inches,
            // and the expected "6ft 0in" is that value rounded to 72 inches, six feet and no
            // inches.
            server.Signed(ann, "qr=edituser", "{\"MeasureUnit\":\"Imperial\",\"Height\":182,\"AttribList\":[{\"Id\":\"Ethnicity\",\"Value\":\"Black\"},{\"Id\":\"EyeColor\",\"Value\":\"Grey\"}]}");
            // Today plus five days at 18:05 local, sent as UTC with the invariant culture so the
            // timestamp does not depend on the culture set below.
            var meet = DateTime.Today.AddDays(5).AddHours(18).AddMinutes(5);
            server.Signed(ann, "qr=createadvert", "{\"Headline\":\"Old headline\",\"Category\":\"M4W\",\"Host\":true,\"Lat\":40.7,\"Lng\":-74.0,\"Radius\":1000,\"MeetTime\":\"" + meet.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + "\",\"Images\":[{\"ContentType\":\"image/png\",\"ImageData\":\"" + Convert.ToBase64String(CalraRen.Server.ServerApp.BlankPng) + "\"}]}");
            var german = new CultureInfo("de-DE");
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = german;
            try
            {
                using var phone = LoggedIn(server, "ann7@example.com");
                OwnAds(phone);
                phone.Run("tap EditAdLabel");
                phone.WaitFor("Old headline");
                phone.Run("tap Edit & Repost");
                phone.WaitFor("#HeadlineEntry \"Old headline\"");
                phone.Run("tap Next");
                var screen = phone.WaitFor(shown => shown.Contains("page Edit_AdCreation_Ad_Preview") && TestPhone.Loaded(shown));
                Assert.DoesNotContain("alert", screen);
                Assert.Contains("#AdNearPostalCodeLabel \"Meet Time: 6:05pm\"", screen);
                Assert.Contains("#AdTimeLabel \"Meet Date: " + meet.ToString("dd-MMM-yyyy", german) + "\"", screen);
                // Height, ethnicity and eye colour follow one another, each closed by " | ", and
                // the stats label ends there.
                Assert.Contains(" | 6ft 0in | Black | Grey | \"", screen);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }
    }
}
