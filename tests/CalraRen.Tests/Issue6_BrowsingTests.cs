/*
 * Tests the ad browsing screens end to end against a test server. Other users' ads are created on
 * the server first. A phone logged in at a fixed GPS position then searches, filters by date and
 * by map place, opens an ad's details, photos and map, reports the ad, replies with a photo, and,
 * as the owner, hides and deletes it. Further tests cover ads that vanish after the search, a
 * server that stops answering, the saved search surviving a restart, and date text under another
 * culture. Each test waits on screen text because the phone updates asynchronously, and most end
 * by requiring that the phone recorded no errors.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue6_BrowsingTests
    {
        /// <summary>
        /// A base64 PNG used as the photo attached to ads and, once written to a temp file, as the
        /// photo sent with a reply.
        /// </summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR4nGM4IScHRwzEcQCxYxBBO0tjggAAAABJRU5ErkJggg==";
        /// <summary>
        /// One image entry in the shape the createadvert query takes: a content type plus base64
        /// data.
        /// </summary>
        const string Image = "{\"ContentType\":\"image/png\",\"ImageData\":\"" + Png + "\"}";

        // An ad another user made, with its photos held by the server.
        static string Ad(TestServer server, Account owner, string headline, double lat, double lng, string meetTime, bool host = true, int photos = 2)
        {
            // Builds the createadvert body by concatenation. The headline also fills the
            // description as "About <headline>", the category is fixed, the radius is 2000 m, and
            // Images repeats the one PNG as many times as photos says. host sets the Host flag.
            var json = "{\"Headline\":\"" + headline + "\",\"Description\":\"About " + headline + "\",\"Category\":\"Day Trip\",\"Host\":" + (host ? "true" : "false")
                + ",\"Lat\":" + lat + ",\"Lng\":" + lng + ",\"Radius\":2000,\"MeetTime\":\"" + meetTime + "\",\"Images\":[" + string.Join(",", Enumerable.Repeat(Image, photos)) + "]}";
            // The call is signed as the owner. The ad's id comes back as encAdvertGUID, which
            // tests later use to expire or deactivate the ad.
            return server.Signed(owner, "qr=createadvert", json)["encAdvertGUID"].ToString();
        }

        /// <summary>
        /// Sets the GPS close to the ads placed at 51.5,-0.12 before logging in, so the default
        /// search centres on them.
        /// </summary>
        static TestPhone LogIn(TestServer server, string email)
        {
            var phone = TestPhone.Start(server.Url);
            phone.Run("gps 51.51 -0.12");
            phone.LogIn(email);
            return phone;
        }

        [Fact]
        public void Browsing_finds_the_ads_near_the_place_on_the_chosen_day()
        {
            using var server = new TestServer();
            var ann = server.User("ann@example.com");
            server.User("bob@example.com");
            // Coffee and Dinner lie close to the phone but a month apart, while Paris is far away.
            // The first list must show both nearby ads and leave Paris out.
            Ad(server, ann, "Coffee in town", 51.5, -0.12, "2030-06-01T12:05:00Z");
            Ad(server, ann, "Walk in Paris", 48.85, 2.35, "2030-06-02T10:00:00Z", false, 1);
            Ad(server, ann, "Dinner later", 51.51, -0.13, "2030-07-01T19:00:00Z", false, 1);
            using var phone = LogIn(server, "bob@example.com");

            var screen = phone.WaitFor("Coffee in town");
            Assert.Contains("page AdBrowsing", screen);
            Assert.Contains("Coffee in town", screen);
            Assert.Contains("\"+1\"", screen);
            Assert.Contains("imagelock.png", screen);
            Assert.Contains("Dinner later", screen);
            Assert.DoesNotContain("Walk in Paris", screen);

            // Picking 1 June 2030 narrows the list to Coffee. The predicate waits until both
            // conditions hold, because the list refreshes after the tap.
            phone.Run("tap calendaricon.png");
            phone.Run("pick AdDateCalendar 2030-06-01");
            phone.Run("tap Set Date");
            screen = phone.WaitFor(shown => shown.Contains("Coffee in town") && !shown.Contains("Dinner later"));
            Assert.Contains("Coffee in town", screen);
            Assert.DoesNotContain("Dinner later", screen);
            phone.Run("tap calendaricon.png");
            // Any Date removes the date filter, so Dinner comes back.
            phone.Run("tap Any Date");
            Assert.Contains("Dinner later", phone.WaitFor("Dinner later"));

            // TapUntil retries map_return until the location page is shown. The page is then left
            // with back and opened again, to check that it opens a second time.
            phone.TapUntil("map_return", "SearchAdLocationPage");
            phone.Run("back");
            Assert.Contains("SearchAdLocationPage", phone.TapUntil("map_return", "SearchAdLocationPage"));
            // Moves the map camera to Paris and searches there, so Paris appears and the nearby
            // ads drop out. Clear Location then brings Coffee back.
            phone.Run("camera 48.85 2.35 10");
            phone.Run("tap Search Location");
            screen = phone.WaitFor("Walk in Paris");
            Assert.Contains("Walk in Paris", screen);
            Assert.DoesNotContain("Coffee in town", screen);
            phone.Run("tap map_return");
            phone.Run("tap Clear Location");
            Assert.Contains("Coffee in town", phone.WaitFor("Coffee in town"));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void The_chosen_place_and_date_stay_after_a_restart()
        {
            using var server = new TestServer();
            var ann = server.User("ann@example.com");
            server.User("bob@example.com");
            Ad(server, ann, "Walk in Paris", 48.85, 2.35, "2030-06-02T10:00:00Z");
            Ad(server, ann, "Dinner in Paris", 48.86, 2.35, "2030-07-01T19:00:00Z");
            using (var phone = LogIn(server, "bob@example.com"))
            {
                phone.Run("tap calendaricon.png");
                // Tapping Set Date without picking a day is expected to leave the label at "---".
                // The wait ends once the Set Date button is gone from the screen.
                phone.Run("tap Set Date");
                Assert.Contains("#AdSearchDateLabel \"---\"", phone.WaitFor(screen => !screen.Contains("\"Set Date\"")));
                phone.TapUntil("map_return", "SearchAdLocationPage");
                phone.Run("camera 48.85 2.35 10");
                phone.Run("tap Search Location");
                // Dinner in Paris appearing shows that the Paris search is active and that no date
                // filter applies.
                phone.WaitFor("Dinner in Paris");
                phone.Run("tap calendaricon.png");
                phone.Run("pick AdDateCalendar 2030-06-02");
                phone.Run("tap Set Date");
                phone.WaitFor(screen => !screen.Contains("Dinner in Paris"));
            }
            // After a restart both choices must still apply: only the 2 June Paris ad shows, and
            // the label reads 06/02/2030 in month/day/year order.
            using var again = TestPhone.Restart();
            // Waits until AdBrowsing has finished loading, so the absence of Dinner is not just a
            // list that has not been filled yet.
            var shown = again.WaitFor(screen => screen.Contains("page AdBrowsing") && TestPhone.Loaded(screen));
            Assert.Contains("Walk in Paris", shown);
            Assert.DoesNotContain("Dinner in Paris", shown);
            Assert.Contains("#AdSearchDateLabel \"06/02/2030\"", shown);
        }

        [Fact]
        public void A_row_opens_the_ad_with_its_photos_and_map_and_it_can_be_reported_once()
        {
            using var server = new TestServer();
            var ann = server.User("ann@example.com");
            server.User("bob@example.com");
            Ad(server, ann, "Coffee in town", 51.5, -0.12, "2030-06-01T12:05:00Z");
            using var phone = LogIn(server, "bob@example.com");

            // Opens the first list row; Body Type appearing is taken as the sign that the details
            // have loaded.
            phone.Run("tap row 0");
            phone.WaitFor("Body Type");
            var screen = phone.Run("screen");
            Assert.Contains("page AdBrowsing_AdDetails", screen);
            // The label text itself holds the headline in quotes, so the screen shows the quotes
            // doubled.
            Assert.Contains("#AdHeadlineLabel \"\"Coffee in town\"\"", screen);
            Assert.Contains("Looking To: Host", screen);
            Assert.Contains("Meet Time: 12:05pm", screen);
            Assert.Contains("Body Type", screen);

            // Opens the big photo view. Swiping left is expected to show the call-to-action panel;
            // the test then swipes back and taps the photo before going on.
            phone.Run("tap AddPhoto1");
            phone.Run("swipe BigPhoto left");
            Assert.Contains("#BigPhotoCallToAction", phone.WaitFor("#BigPhotoCallToAction"));
            phone.Run("swipe BigPhoto right");
            phone.Run("tap BigPhoto");

            // The own ads' day map leaves its preview mode on; the ad's map still shows this ad's picture.
            phone.SetSetting("MapStaticPreviewMode", true);
            phone.Run("tap HostOrTravelImage");
            screen = phone.WaitFor("circle at 51.5,-0.12 radius 2000 m");
            Assert.Contains("circle at 51.5,-0.12 radius 2000 m", screen);
            // The file name of the map marker's icon must match the one in the
            // AdSearchTempFirstPic setting.
            Assert.Contains("icon " + Path.GetFileName((string)phone.Setting("AdSearchTempFirstPic")) + ";", screen);
            phone.Run("tap Hide Map");

            // The flag asks for confirmation first. Tapping Report with no reason ticked is
            // refused; CheckBox2 then supplies a reason and the report goes through, after which a
            // second tap on the flag is turned away.
            phone.Run("tap flag.png");
            phone.Run("answer Report");
            phone.Run("tap Report");
            Assert.Contains("Please select a reason for report.", phone.WaitFor("Please select a reason for report."));
            phone.Run("tap CheckBox2");
            phone.Run("tap Report");
            phone.Run("tap flag.png");
            Assert.Contains("You have already Reported this Ad.", phone.WaitFor("You have already Reported this Ad."));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void A_reply_with_a_photo_opens_the_conversation()
        {
            using var server = new TestServer();
            var ann = server.User("ann@example.com");
            server.User("bob@example.com");
            Ad(server, ann, "Coffee in town", 51.5, -0.12, "2030-06-01T12:05:00Z");
            // A unique temp file holds the PNG. It is handed to the phone with the photo command
            // before AddPhoto attaches it.
            var photo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(photo, Convert.FromBase64String(Png));
            using var phone = LogIn(server, "bob@example.com");

            phone.Run("tap Coffee in town");
            phone.WaitFor("Body Type");
            phone.Run("tap Reply");
            Assert.Contains("#AdHeadlineLabel \"Coffee in town\"", phone.WaitFor("#AdHeadlineLabel \"Coffee in town\""));
            // Sending before typing anything must be refused with an alert.
            phone.Run("tap Send");
            Assert.Contains("You can not send an Empty Message.", phone.WaitFor("You can not send an Empty Message."));
            phone.Run("answer OK");
            phone.Run("type ReplyText_Entry I'd like to come");
            phone.Run("photo " + photo);
            phone.Run("tap AddPhoto");
            phone.Run("tap Send");
            var screen = phone.WaitFor("#PicMsgImage");
            Assert.Contains("page UserInboxMessage", screen);
            Assert.Contains("I'd like to come", screen);
            Assert.Contains("#PicMsgImage", screen);

            // Checked from the owner's side: after one send with text and a photo, the first
            // replying user on the first ad must have two messages.
            var thread = server.Signed(ann, "qr=searchmessage", "{}")["Adverts"][0]["Users"][0]["Messages"].AsArray();
            Assert.Equal(2, thread.Count);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void The_owner_gets_shortcuts_instead_of_reply_and_report_and_can_hide_and_delete()
        {
            using var server = new TestServer();
            var ann = server.User("ann@example.com");
            Ad(server, ann, "Coffee in town", 51.5, -0.12, "2030-06-01T12:05:00Z");
            using var phone = LogIn(server, "ann@example.com");

            phone.Run("tap Coffee in town");
            phone.WaitFor("Body Type");
            phone.Run("tap Reply");
            // The owner is refused when tapping Reply. Hide/Unhide then toggles the hidden marker
            // on and off, each time after answering Yes.
            Assert.Contains("Sorry you can't RSVP to your own Ad.", phone.WaitFor("Sorry you can't RSVP to your own Ad."));
            phone.Run("tap Hide/Unhide");
            phone.Run("answer Yes");
            Assert.Contains("#AddPhotoAdHidden", phone.WaitFor("#AddPhotoAdHidden"));
            phone.Run("tap Hide/Unhide");
            phone.Run("answer Yes");
            Assert.DoesNotContain("#AddPhotoAdHidden", phone.WaitFor(screen => !screen.Contains("#AddPhotoAdHidden")));
            phone.Run("tap Delete");
            phone.Run("answer Yes");
            Assert.Contains("Your Ad Was Deleted.", phone.WaitFor("Your Ad Was Deleted."));
            phone.Run("answer OK");
            // Waits for AdBrowsing with its spinner stopped, so the check that Coffee is gone runs
            // on the refreshed list.
            var shown = phone.WaitFor(screen => screen.StartsWith("page AdBrowsing") && !screen.Contains("#loadingSpinner running"));
            Assert.Contains("page AdBrowsing", shown);
            Assert.DoesNotContain("Coffee in town", shown);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void An_ad_hidden_or_expired_after_the_search_cannot_be_opened()
        {
            using var server = new TestServer();
            var ann = server.User("ann@example.com");
            server.User("bob@example.com");
            var coffee = Ad(server, ann, "Coffee in town", 51.5, -0.12, "2030-06-01T12:05:00Z");
            var tea = Ad(server, ann, "Tea by the river", 51.505, -0.12, "2030-06-03T15:00:00Z");
            using var phone = LogIn(server, "bob@example.com");

            // Both ads are taken away after the phone's search has already listed them: the admin
            // command expires Coffee, and its owner deactivates Tea with a signed call. Their rows
            // remain, but opening either must give the not-found alert, whose message uses a
            // typographic apostrophe.
            server.Call("qr=admin&expireadvert=" + coffee);
            server.Signed(ann, "qr=deactivateadvert&aid=" + tea, "{\"encUserGUID\":\"" + ann.Id + "\"}");
            foreach (var headline in new[] { "Coffee in town", "Tea by the river" })
            {
                Assert.Contains("Sorry we can’t find that Ad.", phone.TapUntil(headline, "Sorry we can’t find that Ad."));
                phone.Run("answer OK");
                // The page name is the first line of the screen text, so StartsWith confirms that
                // the phone is back on AdBrowsing itself.
                Assert.StartsWith("page AdBrowsing\n", phone.WaitFor(screen => screen.StartsWith("page AdBrowsing\n")));
            }
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void An_ad_that_cannot_be_fetched_stops_its_spinner_and_says_so()
        {
            // Not in a using block, because it is disposed part-way through, after the list has
            // loaded, so that only fetching the details fails.
            var server = new TestServer();
            var ann = server.User("ann@example.com");
            server.User("bob@example.com");
            Ad(server, ann, "Coffee in town", 51.5, -0.12, "2030-06-01T12:05:00Z");
            using var phone = LogIn(server, "bob@example.com");
            phone.WaitFor("Coffee in town");
            server.Dispose();

            phone.Run("tap row 0");
            var screen = phone.WaitFor("Failed to fetch the Ad.");
            Assert.Contains("toast \"Failed to fetch the Ad. Please check your internet connection.\"", screen);
            Assert.Contains("page AdBrowsing_AdDetails", screen);
            // The details page must stay open, with its spinner stopped, after the failed fetch.
            Assert.DoesNotContain("#loadingSpinner running", screen);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void The_owner_shortcuts_stop_and_say_so_when_the_server_cannot_be_reached()
        {
            // Disposed once the details page has loaded, so hiding, the Calendar fetch and
            // deleting each fail in turn.
            var server = new TestServer();
            var ann = server.User("ann@example.com");
            Ad(server, ann, "Coffee in town", 51.5, -0.12, "2030-06-01T12:05:00Z");
            using var phone = LogIn(server, "ann@example.com");
            phone.Run("tap Coffee in town");
            phone.WaitFor("Body Type");
            server.Dispose();

            phone.Run("tap Hide/Unhide");
            phone.Run("answer Yes");
            var screen = phone.WaitFor("Failed to hide the Ad.");
            Assert.Contains("toast \"Failed to hide the Ad. Please check your internet connection.\"", screen);
            Assert.DoesNotContain("#loadingSpinner running", screen);
            // The failed hide must not leave the ad marked as hidden.
            Assert.DoesNotContain("#AddPhotoAdHidden", screen);
            phone.Run("tap Calendar");
            Assert.Contains("toast \"Failed to fetch your Ads. Please check your internet connection.\"", phone.WaitFor("Failed to fetch your Ads."));
            phone.Run("tap Delete");
            phone.Run("answer Yes");
            screen = phone.WaitFor("Failed to delete the Ad.");
            Assert.Contains("toast \"Failed to delete the Ad. Please check your internet connection.\"", screen);
            // A failed delete keeps the phone on the details page instead of returning it to
            // AdBrowsing.
            Assert.StartsWith("page AdBrowsing_AdDetails", screen);
            Assert.DoesNotContain("#loadingSpinner running", screen);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void A_later_meet_date_shows_under_a_culture_with_short_month_names()
        {
            using var server = new TestServer();
            var ann = server.User("ann@example.com");
            server.User("bob@example.com");
            Ad(server, ann, "Coffee in town", 51.5, -0.12, "2030-06-01T12:05:00Z");
            // DefaultThreadCurrentCulture applies to threads that have not set their own culture,
            // so the phone started inside the try runs under ja-JP. The old default is restored in
            // finally.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ja-JP");
            try
            {
                using var phone = LogIn(server, "bob@example.com");
                phone.Run("tap row 0");
                var screen = phone.WaitFor("Body Type");
                // The expected label is built with the same dd-MMM-yyyy pattern under ja-JP, so
                // the test does not hard-code the month text.
                Assert.Contains("#AdTimeLabel \"Meet Date: " + new DateTime(2030, 6, 1).ToString("dd-MMM-yyyy", new CultureInfo("ja-JP")) + "\"", screen);
                // The culture change must not make the details fetch fail.
                Assert.DoesNotContain("Sorry we can’t find that Ad.", screen);
                Assert.Empty(phone.Errors);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }
    }
}
