/*
 * Tests of the own-ads pages: the list, the month view, the day list and the own-ad view. They
 * also cover offline behaviour and the three-ad limit. Ads seeds one account's ads through signed
 * server calls, and OpenAds logs the phone in and opens the list. Row cuts one row out of the
 * screen text, so assertions look only at that row. Day is shared by every test, both as the ads'
 * meet day and as the source of expected labels. Offline tests dispose the server partway and
 * expect a toast and a page that still takes input.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue8_CalendarTests
    {
        /// <summary>
        /// Set once when the class is first used, and every seeded ad meets at 18:00 on this day.
        /// </summary>
        static readonly DateTime Day = DateTime.Today.AddDays(3);

        // Makes ann with `count` ads three days ahead, "Coffee by the river", "Hike up the hill" (then hidden) and "Old dinner" (then expired); the list shows the newest first.
        static string[] Ads(TestServer server, int count = 3)
        {
            var ann = server.User("ann@example.com");
            // Adds the account's encUserGUID to each body before it is signed and sent.
            JsonObject Signed(string q, JsonObject body)
            {
                body["encUserGUID"] = ann.Id;
                return server.Signed(ann, q, body.ToJsonString());
            }
            // There are only three headlines, so a count above 3 throws when heads[i] is read.
            string[] heads = { "Coffee by the river", "Hike up the hill", "Old dinner" };
            var ids = new string[count];
            for (int i = 0; i < count; i++)
            {
                // Ad 1 is the only one with Host false. MeetTime is Day at 18:00 with no zone, and
                // every ad gets one BlankPng image.
                ids[i] = Signed("qr=createadvert", new JsonObject { ["Headline"] = heads[i], ["Description"] = "About " + i, ["Category"] = "Friends", ["Host"] = i != 1, ["Lat"] = 40.7, ["Lng"] = -74.0, ["Radius"] = 500, ["MeetTime"] = Day.ToString("yyyy-MM-dd") + "T18:00:00", ["Images"] = new JsonArray(new JsonObject { ["ContentType"] = "image/png", ["ImageData"] = Convert.ToBase64String(CalraRen.Server.ServerApp.BlankPng) }) })["encAdvertGUID"].ToString();
            }
            // Only the full set gets statuses: the second ad is hidden and the third is expired
            // through the admin query. Smaller sets stay all live.
            if (count == 3)
            {
                Signed("qr=deactivateadvert&aid=" + ids[1], new JsonObject());
                server.Call("qr=admin&expireadvert=" + ids[2]);
            }
            return ids;
        }

        // Logs ann in and taps the calendar icon on the ads page, which loads her ads and opens the list.
        static TestPhone OpenAds(TestServer server)
        {
            var phone = TestPhone.Start(server.Url);
            phone.LogIn("ann@example.com");
            phone.Run("tap calendarIcon");
            phone.WaitFor(screen => screen.Contains("page Calendar_Simple") && TestPhone.Loaded(screen));
            return phone;
        }

        /// <summary>
        /// Slices from the marker "    row N:" to the marker of row N+1, or to the end of the
        /// screen for the last row. A missing row gives "". With three rows, row 2 runs from its
        /// marker to the end of the text.
        /// </summary>
        static string Row(string screen, int row)
        {
            int start = screen.IndexOf("    row " + row + ":"), end = screen.IndexOf("    row " + (row + 1) + ":");
            return start < 0 ? "" : screen.Substring(start, (end < 0 ? screen.Length : end) - start);
        }

        [Fact]
        public void The_list_shows_each_status_and_pulling_reloads_it()
        {
            using var server = new TestServer();
            var ids = Ads(server);
            using var phone = OpenAds(server);
            var screen = phone.Run("screen");
            Assert.Contains("page Calendar_Simple", screen);
            Assert.Contains("Label \"Manage Your Ads\"", screen);
            Assert.Contains("ListView rows 3", screen);
            Assert.Contains("Status: Expired", Row(screen, 0));
            Assert.Contains("new_expired_icon.png", Row(screen, 0));
            Assert.Contains("Status: Hidden", Row(screen, 1));
            Assert.Contains("mask.png", Row(screen, 1));
            Assert.Contains("Status: Live", Row(screen, 2));
            Assert.Contains("Expires: " + Day.ToString("d"), Row(screen, 2));
            Assert.Contains("/pictures/", Row(screen, 2));

            server.Call("qr=admin&flagadvert=" + ids[0]);
            // Swiping down on the rows' pictures pulls the list, which reloads it from the server.
            phone.Run("swipe http://127.0.0.1 down");
            Assert.Contains("Status: Flagged", Row(phone.WaitFor(screen => Row(screen, 2).Contains("Status: Flagged")), 2));

            phone.Run("back");
            Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));
            // No error may be reported across the load, the reload and the navigation.
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void Without_ads_the_tutorial_leads_to_the_search()
        {
            using var server = new TestServer();
            server.User("ann@example.com");
            using var phone = OpenAds(server);
            var screen = phone.Run("screen");
            Assert.Contains("ListView rows 0", screen);
            Assert.Contains("simCalTut2.png", screen);
            phone.Run("tap simCalTut3.png");
            Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));
        }

        /// <summary>
        /// Hides the live ad in row 2, unhides the hidden one in row 1 and deletes row 2. It then
        /// taps row 0, whose expired ad offers Edit &amp; Repost instead. After the delete only two
        /// ads remain, so messages.png opens the creation page rather than the limit alert.
        /// </summary>
        [Fact]
        public void List_rows_hide_unhide_delete_and_send_an_expired_ad_to_repost()
        {
            using var server = new TestServer();
            Ads(server);
            using var phone = OpenAds(server);
            phone.Run("tap row 2 cal_day_visibility");
            Assert.Contains("alert \"Change Visibility of this Ad?\" \"*This will Hide your Ad.", phone.WaitFor("alert \"Change Visibility of this Ad?\" \"*This will Hide your Ad."));
            phone.Run("answer Yes");
            Assert.Contains("Status: Hidden", Row(phone.WaitFor(screen => Row(screen, 2).Contains("Status: Hidden")), 2));

            phone.Run("tap row 1 cal_day_visibility_hid");
            phone.Run("answer Yes");
            Assert.Contains("Status: Live", Row(phone.WaitFor(screen => Row(screen, 1).Contains("Status: Live")), 1));

            phone.Run("tap row 2 cal_day_delete");
            phone.Run("answer Yes");
            var screen = phone.WaitFor("alert \"Success\" \"Your Ad Was Deleted.\"");
            Assert.Contains("alert \"Success\" \"Your Ad Was Deleted.\"", screen);
            Assert.Contains("ListView rows 2", screen);
            Assert.DoesNotContain("Coffee by the river", screen);
            phone.Run("answer OK");

            phone.Run("tap row 0 cal_day_visibility");
            Assert.Contains("alert \"This Ad is Expired\"", phone.WaitFor("alert \"This Ad is Expired\""));
            phone.Run("answer Edit & Repost");
            Assert.Contains("page Calendar_Ad_Edit_Confirm", phone.WaitFor("page Calendar_Ad_Edit_Confirm"));
            Assert.Contains(" YO | \"", phone.WaitFor(" YO | \""));

            phone.Run("back");
            phone.WaitFor(shown => shown.StartsWith("page Calendar_Simple") && TestPhone.Loaded(shown));
            phone.Run("tap messages.png");
            Assert.Contains("page AdCreation", phone.WaitFor("page AdCreation"));
        }

        [Fact]
        public void The_month_view_opens_the_local_day_with_its_ads()
        {
            using var server = new TestServer();
            Ads(server);
            using var phone = OpenAds(server);
            phone.Run("tap calendaricon_on.png");
            var screen = phone.WaitFor("page Calendar_Month");
            Assert.Contains("page Calendar_Month", screen);
            // MMMM yyyy is formatted in the current culture, matching how the page labels the
            // month.
            Assert.Contains("Label \"" + Day.ToString("MMMM yyyy") + "\"", screen);
            Assert.Contains("Image source cal_legs_hid", screen);

            phone.Run("tap cal_legs_hid");
            screen = phone.WaitFor("ListView #AdListView rows 3");
            Assert.Contains("page Calendar_DayAds", screen);
            Assert.Contains("#WeekDayLabel \"" + Day.DayOfWeek + "\"", screen);
            Assert.Contains("#MonthLabel \"" + Day.ToString("MMMM") + " " + Day.Day + "\"", screen);
            Assert.Contains("#YearLabel \"" + Day.Year + "\"", screen);
            Assert.Contains("#calendarIcon source calendaricon_on_1", screen);
            Assert.Contains("ListView #AdListView rows 3", screen);
            Assert.Contains("Total Replies: 0", screen);
            Assert.Contains("expired_icon.png", screen);
            Assert.Contains("mask.png", screen);

            // The test does not fix the day list's order, so the hidden ad's row is searched for
            // in rows 0 to 2. FindIndex gives -1 if no row holds it.
            phone.Run("tap row " + Array.FindIndex(new[] { 0, 1, 2 }, r => Row(screen, r).Contains("Hike up the hill")));
            screen = phone.WaitFor("#AddPhotoAdHidden");
            Assert.Contains("page AdBrowsing_AdDetails", screen);
            Assert.Contains("#AddPhotoAdHidden source mask.png", screen);
        }

        // Opens the day of the hidden ad from the month view and returns the row of "Hike up the hill".
        static int OpenHikeDay(TestPhone phone)
        {
            phone.Run("tap calendaricon_on.png");
            phone.Run("tap cal_legs_hid");
            // Waits for a loaded page that already holds the headline, so Row can find it.
            var screen = phone.WaitFor(shown => shown.Contains("page Calendar_DayAds") && shown.Contains("Hike up the hill") && TestPhone.Loaded(shown));
            return Array.FindIndex(new[] { 0, 1, 2 }, r => Row(screen, r).Contains("Hike up the hill"));
        }

        [Fact]
        public void Day_rows_show_the_map_and_photos_unhide_and_delete()
        {
            using var server = new TestServer();
            Ads(server);
            using var phone = OpenAds(server);
            int hike = OpenHikeDay(phone);

            // legs.png shows the map with a marker at the ad's point. Hide Map closes it before
            // the next tap.
            phone.Run("tap legs.png");
            var screen = phone.WaitFor("Label \"Hide Map\"");
            Assert.Contains("Label \"Hide Map\"", screen);
            Assert.Contains("marker \"\" at 40.7,-74", screen);
            phone.Run("tap Hide Map");

            // The row's picture opens the big photo, and View Stats shows the stats. The two backs
            // return to the day list.
            phone.Run("tap row " + hike + " http://127.0.0.1");
            Assert.Contains("#BigPhoto source http://", phone.WaitFor("#BigPhoto source http://"));
            phone.Run("tap View Stats");
            Assert.Contains("Label \"Hide Stats\"", phone.WaitFor("Label \"Hide Stats\""));
            phone.Run("back");
            phone.Run("back");

            // Only the hidden ad shows cal_day_visibility_hid, so no row index is needed. Unhiding
            // removes its mask.png.
            phone.Run("tap cal_day_visibility_hid");
            phone.Run("answer Yes");
            Assert.DoesNotContain("mask.png", Row(phone.WaitFor(shown => !Row(shown, hike).Contains("mask.png")), hike));

            phone.Run("tap row " + hike + " cal_day_delete");
            phone.Run("answer Yes");
            Assert.Contains("alert \"Success\" \"Your Ad Was Deleted.\"", phone.WaitFor("alert \"Success\" \"Your Ad Was Deleted.\""));
            phone.Run("answer OK");
            screen = phone.Run("screen");
            // Two rows are left after the delete, so messages.png opens the creation page.
            Assert.Contains("rows 2", screen);
            Assert.DoesNotContain("Hike up the hill", screen);
            phone.Run("tap messages.png");
            Assert.Contains("page AdCreation", phone.WaitFor("page AdCreation"));
        }

        [Fact]
        public void A_row_opens_the_own_ad_view_and_an_expired_ad_shows_its_popup()
        {
            using var server = new TestServer();
            Ads(server);
            // A height of 168 with no measure unit shows as 168cm in the own-ad view.
            server.Signed(server.User("ann@example.com"), "qr=edituser", "{\"Height\":168}");
            using var phone = OpenAds(server);
            phone.Run("tap row 1");
            var screen = phone.WaitFor("168cm");
            Assert.Contains("168cm | \"", screen);
            // The view's first picture icon is named after the file the AdSearchTempFirstPic
            // setting points to.
            Assert.Contains("icon " + Path.GetFileName((string)phone.Setting("AdSearchTempFirstPic")) + ";", phone.WaitFor("icon tempfirstpic"));
            Assert.Contains("page Calendar_Ad_Hide_Confirm", screen);
            Assert.Contains("#AdHeadlineLabel \"\"Hike up the hill\"\"", screen);
            // 18:00 shows as 6PM with no minutes, while the test on 15:05 below expects 3:05PM.
            Assert.Contains("#AdTimeLabel \"For: " + Day.ToString("d") + " 6PM\"", screen);
            Assert.DoesNotContain("popup", screen);
            phone.Run("tap AddPhoto1");
            Assert.Contains("#BigPhoto source http://", phone.WaitFor("#BigPhoto source http://"));
            phone.Run("back");
            phone.WaitFor(shown => shown.StartsWith("page Calendar_Simple") && TestPhone.Loaded(shown));

            // Row 0 is the expired ad, and its view opens under AdExpiredAndroidPopupPage until
            // Okay closes it.
            screen = phone.TapUntil("row 0", "#AdHeadlineLabel \"\"Old dinner\"\"");
            Assert.Contains("#AdHeadlineLabel \"\"Old dinner\"\"", screen);
            Assert.Contains("popup AdExpiredAndroidPopupPage", screen);
            Assert.Contains("Label \"Ad Expired\"", screen);
            phone.Run("tap Okay");
            Assert.DoesNotContain("popup", phone.WaitFor(shown => !shown.Contains("popup")));
        }

        [Fact]
        public void Own_rows_show_the_ads_circle_and_photo_viewer_and_ninety_days_without_a_day()
        {
            using var server = new TestServer();
            Ads(server, 1);
            server.Signed(server.User("ann@example.com"), "qr=createadvert", "{\"Headline\":\"Any day\",\"Category\":\"M4W\",\"Lat\":40.7,\"Lng\":-74.0}");
            using var phone = OpenAds(server);
            Assert.Contains("Expires: " + DateTime.Now.AddDays(90).ToString("d"), Row(phone.Run("screen"), 0));

            phone.Run("tap row 1 house.png");
            Assert.Contains("circle at 40.7,-74 radius 500 m", phone.WaitFor("Hide Map"));
            phone.Run("tap Hide Map");

            phone.Run("tap row 1 http://127.0.0.1");
            phone.Run("tap View Stats");
            var screen = phone.WaitFor("Hide Stats");
            // The stats open on the list page itself, not on a new page.
            Assert.StartsWith("page Calendar_Simple", screen);
            Assert.Contains("redx.png", screen);
            Assert.Contains("Label \"Smoking\"", screen);
        }

        [Fact]
        public void The_own_ad_view_shows_the_short_date_and_padded_minutes_and_bears_a_picture_it_cannot_fetch()
        {
            using var server = new TestServer();
            // March 5 of next year at 15:05 local always lies ahead of today. The ad's only image
            // points at a URL the phone cannot fetch, yet the view must load with no error after a
            // one-second wait.
            var meet = new DateTime(DateTime.Today.Year + 1, 3, 5, 15, 5, 0, DateTimeKind.Local);
            server.Signed(server.User("ann@example.com"), "qr=createadvert", "{\"Headline\":\"Tea\",\"Category\":\"Friends\",\"Host\":true,\"Lat\":40.7,\"Lng\":-74.0,\"Radius\":500,\"MeetTime\":\"" + meet.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ") + "\",\"Images\":[{\"Url\":\"http://127.0.0.1:9/gone.png\"}]}");
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            try
            {
                using var phone = OpenAds(server);
                phone.Run("tap row 0");
                var screen = phone.WaitFor("#AdTimeLabel \"For: ");
                // The en-US short date M/d/yyyy gives 3/5/ and the year, and 15:05 gives 3:05PM
                // with its minutes padded.
                Assert.Contains("#AdTimeLabel \"For: 3/5/" + meet.Year + " 3:05PM\"", screen);
                phone.Run("wait 1000");
                Assert.Empty(phone.Errors);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
            }
        }

        [Fact]
        public void A_day_whose_ads_fail_to_load_closes_only_itself()
        {
            using var server = new TestServer();
            Ads(server);
            using var phone = OpenAds(server);
            phone.Run("tap calendaricon_on.png");
            phone.WaitFor("page Calendar_Month");
            // Banning the account after the month view loads makes the day's ads fail to load.
            // Answering the alert must close only the alert and leave the month view open.
            server.Call("qr=admin&ban=ann@example.com");
            phone.Run("tap cal_legs_hid");
            Assert.Contains("alert \"Error\" \"There was an Error viewing this Ad.\"", phone.WaitFor("alert \"Error\""));
            phone.Run("answer OK");
            var screen = phone.WaitFor(shown => !shown.Contains("alert"));
            Assert.StartsWith("page Calendar_Month", screen);
            Assert.DoesNotContain("alert", screen);
        }

        [Fact]
        public void Offline_the_day_list_gives_up_on_its_ad_and_says_so()
        {
            using var server = new TestServer();
            Ads(server, 1);
            using var phone = OpenAds(server);
            phone.Run("tap calendaricon_on.png");
            phone.WaitFor("page Calendar_Month");
            // The server goes away after the month view has loaded, and the day list must give up
            // with a toast and an empty list.
            server.Dispose();
            phone.Run("tap cal_house");
            var screen = phone.WaitFor(shown => shown.Contains("toast \"Failed to fetch the Ad. Please check your internet connection.\"") && shown.Contains("ListView #AdListView rows 0") && TestPhone.Loaded(shown));
            Assert.Contains("toast \"Failed to fetch the Ad. Please check your internet connection.\"", screen);
            Assert.Contains("ListView #AdListView rows 0", screen);
            Assert.True(TestPhone.Loaded(screen), screen);
        }

        [Fact]
        public void Offline_the_day_rows_map_and_delete_give_up_and_reopen_the_page()
        {
            using var server = new TestServer();
            Ads(server);
            using var phone = OpenAds(server);
            int hike = OpenHikeDay(phone);
            // After the day list loads, both the map and the delete fail with a toast on a loaded
            // page. A second delete tap must still ask for confirmation.
            server.Dispose();

            phone.Run("tap legs.png");
            var screen = phone.WaitFor(shown => shown.Contains("toast \"Failed to fetch the location. Please check your internet connection.\"") && TestPhone.Loaded(shown));
            Assert.Contains("toast \"Failed to fetch the location. Please check your internet connection.\"", screen);
            Assert.True(TestPhone.Loaded(screen), screen);
            Assert.DoesNotContain("Hide Map", screen);

            phone.Run("tap row " + hike + " cal_day_delete");
            Assert.Contains("alert \"Delete this Ad?\"", phone.WaitFor("alert \"Delete this Ad?\""));
            phone.Run("answer Yes");
            screen = phone.WaitFor(shown => shown.Contains("toast \"Failed to delete the Ad. Please check your internet connection.\"") && TestPhone.Loaded(shown));
            Assert.Contains("toast \"Failed to delete the Ad. Please check your internet connection.\"", screen);
            Assert.True(TestPhone.Loaded(screen), screen);
            phone.Run("tap row " + hike + " cal_day_delete");
            Assert.Contains("alert \"Delete this Ad?\"", phone.WaitFor("alert \"Delete this Ad?\""));
        }

        [Fact]
        public void Offline_the_ads_loader_gives_up_and_says_so()
        {
            using var server = new TestServer();
            server.User("ann@example.com");
            using var phone = TestPhone.Start(server.Url);
            phone.LogIn("ann@example.com");
            // The server is gone before the calendar icon is tapped, so the loader stays on
            // CalendarProxy and shows its toast.
            server.Dispose();
            phone.Run("tap calendarIcon");
            var screen = phone.WaitFor(shown => shown.Contains("toast \"Failed to fetch your Ads. Please check your internet connection.\"") && TestPhone.Loaded(shown));
            Assert.Contains("toast \"Failed to fetch your Ads. Please check your internet connection.\"", screen);
            Assert.StartsWith("page CalendarProxy", screen);
            Assert.True(TestPhone.Loaded(screen), screen);
        }

        /// <summary>
        /// Three ads reach the limit even though Ads(server, 3) hides one and expires another, so
        /// those ads still count. Two ads still let the creation page open.
        /// </summary>
        [Theory]
        [InlineData(3, "alert \"Ad Limit Reached\"")]
        [InlineData(2, "page AdCreation")]
        public void Creating_stops_at_three_ads(int ads, string expected)
        {
            using var server = new TestServer();
            Ads(server, ads);
            using var phone = OpenAds(server);
            phone.Run("tap messages.png");
            Assert.Contains(expected, phone.WaitFor(expected));
        }
    }
}
