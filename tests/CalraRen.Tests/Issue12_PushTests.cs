/*
 * Checks how the app handles push notifications and what it reports to the server. Push tests hand
 * the TestPhone a JSON payload, tap it and wait for the page the app should show. Other tests read
 * the server's admin view of a user, the phone's stored settings, or static fields of the app's
 * Constants class read by reflection. The map-search tests move the search map's camera and check
 * the circle, the radius and the zoom level that the next search uses. Ad and server.User set up
 * server data the way another phone would.
 */
using System;
using System.Text.Json.Nodes;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue12_PushTests
    {
        /// <summary>
        /// Admin view of a stored user, read here for DeviceToken, Lat and Lng.
        /// </summary>
        static JsonObject Admin(TestServer server, string email) => server.Call("qr=admin&user=" + email);

        /// <summary>
        /// A message push naming owner and other as the two sides of a thread on ad A1.
        /// </summary>
        static string MessagePush(string owner, string other, string title, string body) =>
            "push {\"PushType\":\"Message\",\"title\":\"" + title + "\",\"body\":\"" + body + "\",\"UserAdHeadline\":\"Coffee\",\"AdID\":\"A1\",\"OwnerGuid\":\"" + owner + "\",\"fguid\":\"" + other + "\",\"ImageURL\":\"\",\"ImageURL2\":\"\",\"RequestUnlockNow\":false,\"Expired\":false,\"UserGUID\":\"" + other + "\",\"UserGUID2\":\"" + owner + "\",\"IsRSVP\":false,\"WasAReply\":false}";

        [Fact]
        public void A_tapped_message_push_opens_the_conversation_over_the_inbox_and_browsing()
        {
            using var server = new TestServer();
            var owner = server.User("ann@example.com").Id;
            var other = server.User("bob@example.com").Id;
            using var phone = TestPhone.Start(server.Url);
            phone.LogIn("ann@example.com");
            Assert.Contains("page AdBrowsing", phone.WaitFor("page AdBrowsing"));

            phone.Run(MessagePush(owner, other, "You have received a new message", "Hi"));
            phone.Run("tap notification");
            Assert.Contains("page UserInboxMessage", phone.WaitFor("page UserInboxMessage"));
            // The conversation opens with an alert, which must be dismissed before going back.
            phone.Run("answer OK");
            phone.Run("back");
            // Back lands on the inbox, which the push placed under the conversation.
            Assert.Contains("page UserInbox", phone.WaitFor("page UserInbox"));
        }

        [Theory]
        [InlineData("Advert", "Status: Live")]
        [InlineData("Flagged", "Status: Flagged")]
        public void Tapped_ad_pushes_open_the_own_ads_with_their_status(string type, string status)
        {
            using var server = new TestServer();
            string id = Ad(server, server.User("ann@example.com"), "Coffee", 51.6, -0.1);
            // For the Flagged case the ad is flagged first; for Advert the admin call carries no
            // action.
            server.Call("qr=admin&" + (type == "Flagged" ? "flagadvert=" + id : ""));
            using var phone = TestPhone.Start(server.Url);
            phone.LogIn("ann@example.com");

            phone.Run("push {\"PushType\":\"" + type + "\",\"UserAdHeadline\":\"Coffee\"}");
            phone.Run("tap notification");
            // Both cases open the Calendar_Simple page, and the status line tells a Live ad from a
            // Flagged one.
            var screen = phone.WaitFor(shown => shown.StartsWith("page Calendar_Simple") && shown.Contains(status));
            Assert.StartsWith("page Calendar_Simple", screen);
            Assert.Contains(status, screen);
            Assert.Contains("Coffee", screen);
        }

        // On Android a tapped broadcast keeps its message and leaves the user on the page they were on.
        [Fact]
        public void A_tapped_broadcast_push_keeps_its_message_and_the_page()
        {
            using var server = new TestServer();
            server.User("ann@example.com");
            using var phone = TestPhone.Start(server.Url);
            phone.LogIn("ann@example.com");
            phone.TapUntil("LetterIcon", "page UserInbox");

            phone.Run("push {\"PushType\":\"Broadcast\",\"Message\":\"Hello\"}");
            phone.Run("tap notification");
            // The broadcast text is kept in the app's static broadcastMessage field, read by
            // reflection through Constant.
            Assert.Equal("Hello", Constant(phone, "broadcastMessage"));
            Assert.Contains("page UserInbox", phone.Run("screen"));
        }

        [Fact]
        public void A_push_without_a_login_leaves_the_login_page()
        {
            using var server = new TestServer();
            using var phone = TestPhone.Start(server.Url);

            // No one is logged in, so the tapped push must leave the phone on the login page.
            phone.Run(MessagePush("o", "u", "You have received a new message", "Hi"));
            phone.Run("tap notification");
            Assert.Contains("page MainPage", phone.WaitFor("page MainPage"));
        }

        [Fact]
        public void The_token_and_the_location_reach_the_server_for_the_logged_in_user()
        {
            using var server = new TestServer();
            server.User("ann@example.com");
            using var phone = TestPhone.Start(server.Url);
            // Before login the server holds no device token.
            Assert.Equal("", Admin(server, "ann@example.com")["DeviceToken"].ToString());
            phone.LogIn("ann@example.com");
            phone.Run("gps 51.5 0.25");
            phone.Run("sleep");
            phone.Run("resume");
            // Polls the server, ignoring the screen, until the position sent after sleep and
            // resume arrives.
            phone.WaitFor(_ => (double)Admin(server, "ann@example.com")["Lat"] == 51.5);

            var user = Admin(server, "ann@example.com");
            // Only the token's length, 32 characters, is checked.
            Assert.Equal(32, user["DeviceToken"].ToString().Length);
            Assert.Equal(51.5, (double)user["Lat"]);
            Assert.Equal(0.25, (double)user["Lng"]);
        }

        // An ad of ann's at the given place, made through the server as her phone would.
        static string Ad(TestServer server, Account ann, string headline, double lat, double lng) =>
            (string)server.Signed(ann, "qr=createadvert", "{\"encUserGUID\":\"" + ann.Id + "\",\"Headline\":\"" + headline + "\",\"Description\":\"About\",\"Category\":\"Friends\",\"Host\":true,\"Lat\":" + lat + ",\"Lng\":" + lng + ",\"Radius\":500,\"MeetTime\":\"2030-06-01T12:00:00\",\"Images\":[]}")["encAdvertGUID"];

        /// <summary>
        /// Reads a public static field of CalraRen.Helper.Constants in the app under test.
        /// </summary>
        static object Constant(TestPhone phone, string name) => phone.AppType("CalraRen", "CalraRen.Helper.Constants").GetField(name).GetValue(null);

        [Fact]
        public void Moving_the_search_map_sets_the_place_and_radius_the_next_search_uses()
        {
            using var server = new TestServer();
            var ann = server.User("ann@example.com");
            server.User("bob@example.com");
            Ad(server, ann, "Coffee up north", 51.6, -0.1);
            using var phone = TestPhone.Start(server.Url);
            phone.Run("gps 48.85 2.35");
            phone.LogIn("bob@example.com");
            // Bob's gps position is far from ann's ad, so his first search finds nothing.
            phone.WaitFor("No Ads found nearby");

            phone.TapUntil("map_return", "SearchAdLocationPage");
            phone.Run("camera 51.5 -0.1 12");
            // Each zoom step doubles the radius: 3916.01 m at zoom 12, 7832 m at 11, 15664.06 m at
            // 10.
            Assert.Contains("marker \"Target\" at 51.5,-0.1; circle at 51.5,-0.1 radius 3916.01", phone.WaitFor("marker \"Target\" at 51.5,-0.1; circle at 51.5,-0.1 radius 3916.01"));
            phone.Run("tap Search Location");
            // Ann's ad is 0.1 degrees of latitude, about 11.1 km, north of the map centre, so the
            // 3.9 km circle misses it.
            Assert.DoesNotContain("Coffee up north", phone.WaitFor("No Ads found nearby"));

            phone.TapUntil("map_return", "SearchAdLocationPage");
            phone.Run("camera 51.5 -0.1 10");
            Assert.Contains("circle at 51.5,-0.1 radius 15664.06", phone.WaitFor("circle at 51.5,-0.1 radius 15664.06"));
            phone.Run("tap Search Location");
            // The 15.7 km circle at zoom 10 takes in the ad.
            Assert.Contains("Coffee up north", phone.WaitFor("Coffee up north"));
            // The search centre is kept in the app's currentLat and currentLong fields.
            Assert.Equal(51.5, (double)Constant(phone, "currentLat"));
            Assert.Equal(-0.1, (double)Constant(phone, "currentLong"));
        }

        // Half the altitude of the zoom, in km, up to 75 km; the stored zoom level is the altitude, eased off above 62.5 km.
        [Theory]
        [InlineData(11, 7.832, 15664.06)]
        [InlineData(5, 75, 843444.9)]
        public void The_search_radius_follows_the_zoom_up_to_its_cap(float zoom, double km, double level)
        {
            using var server = new TestServer();
            server.User("ann@example.com");
            using var phone = TestPhone.Start(server.Url);
            phone.LogIn("ann@example.com");

            phone.TapUntil("map_return", "SearchAdLocationPage");
            // camera prints nothing when it succeeds, so an empty reply means the move ran.
            Assert.Equal("", phone.Run("camera 40 -74 " + zoom));
            // The radius is stored in km: 7.832 at zoom 11, and capped at 75 at zoom 5.
            Assert.Equal(km, (double)phone.Setting("AdSearchAdsInRadius"), 2);
            Assert.Equal(level, (double)Constant(phone, "zoomLevel"), 0);
            // The centre's latitude is stored alongside the radius.
            Assert.Equal(40.0, (double)phone.Setting("AdSearchFromLat"));
        }
    }
}
