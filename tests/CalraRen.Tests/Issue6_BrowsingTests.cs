using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using CalraRen.Device;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue6_BrowsingTests
    {
        const string Near = "{\"Headline\":\"Coffee in town\",\"Description\":\"Meet for a coffee\",\"Category\":\"Day Trip\",\"Host\":true,\"Lat\":51.5,\"Lng\":-0.12,\"Radius\":2000,\"MeetTime\":\"2030-06-01T12:05:00Z\",\"Images\":[{\"Url\":\"http://127.0.0.1:9/a.png\"},{\"Url\":\"http://127.0.0.1:9/b.png\"}]}";
        const string Far = "{\"Headline\":\"Walk in Paris\",\"Description\":\"A long walk\",\"Category\":\"Day Trip\",\"Host\":false,\"Lat\":48.85,\"Lng\":2.35,\"Radius\":2000,\"MeetTime\":\"2030-06-02T10:00:00Z\",\"Images\":[{\"Url\":\"http://127.0.0.1:9/c.png\"}]}";
        const string Later = "{\"Headline\":\"Dinner later\",\"Description\":\"Dinner\",\"Category\":\"Day Trip\",\"Host\":false,\"Lat\":51.51,\"Lng\":-0.13,\"Radius\":2000,\"MeetTime\":\"2030-07-01T19:00:00Z\",\"Images\":[{\"Url\":\"http://127.0.0.1:9/d.png\"}]}";

        static readonly HttpClient http = new HttpClient();

        static JsonObject Call(TestServer server, string query, string body = null)
        {
            var content = new StringContent(body ?? "{}", Encoding.UTF8, "application/json");
            return (JsonObject)JsonNode.Parse(http.PostAsync(server.Url + query, content).Result.Content.ReadAsStringAsync().Result);
        }

        static (string Id, string Secret) User(TestServer server, string email)
        {
            Call(server, "qr=createuser&Email=" + email + "&Passwd=Passw0rd123&dob=1990-01-01");
            var r = Call(server, "qr=loginuser&email=" + email + "&passwd=Passw0rd123");
            return (r["encUserGUID"].ToString(), r["GuidSecret"].ToString());
        }

        static JsonObject Signed(TestServer server, (string Id, string Secret) user, string query, string body = null)
        {
            query += "&ts=" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "&huid=" + user.Id;
            using var h = new HMACSHA256(Encoding.UTF8.GetBytes(user.Secret));
            return Call(server, query + "&hmac=" + Convert.ToHexString(h.ComputeHash(Encoding.UTF8.GetBytes(query))).ToLowerInvariant(), body);
        }

        static string Ad(TestServer server, (string Id, string Secret) owner, string json)
        {
            return Signed(server, owner, "qr=createadvert", json)["encAdvertGUID"].ToString();
        }

        static Phone LogIn(TestServer server, string email)
        {
            var phone = TestPhone.Start(server.Url);
            phone.Run("gps 51.51 -0.12");
            phone.Run("type EmailText " + email);
            phone.Run("type PasswordText Passw0rd123");
            phone.Run("tap Login");
            phone.Run("wait 1500");
            return phone;
        }

        [Fact]
        public void Browsing_lists_the_ads_near_the_phone_and_filters_by_date_and_place()
        {
            using var server = new TestServer();
            var ann = User(server, "ann@example.com");
            User(server, "bob@example.com");
            Ad(server, ann, Near);
            Ad(server, ann, Far);
            Ad(server, ann, Later);
            using var phone = LogIn(server, "bob@example.com");

            var screen = phone.Run("screen");
            Assert.Contains("page AdBrowsing", screen);
            Assert.Contains("Coffee in town", screen);
            Assert.Contains("\"+1\"", screen);
            Assert.Contains("imagelock.png", screen);
            Assert.Contains("Dinner later", screen);
            Assert.DoesNotContain("Walk in Paris", screen);

            phone.Run("tap calendaricon.png");
            phone.Run("pick AdDateCalendar 2030-06-01");
            phone.Run("tap Set Date");
            screen = phone.Run("screen");
            Assert.Contains("Coffee in town", screen);
            Assert.DoesNotContain("Dinner later", screen);
            phone.Run("tap calendaricon.png");
            phone.Run("tap Any Date");
            Assert.Contains("Dinner later", phone.Run("screen"));

            phone.Run("tap map_return");
            Assert.Contains("SearchAdLocationPage", phone.Run("screen"));
            phone.Run("camera 48.85 2.35 10");
            phone.Run("tap Search Location");
            screen = phone.Run("screen");
            Assert.Contains("Walk in Paris", screen);
            Assert.DoesNotContain("Coffee in town", screen);
            phone.Run("tap map_return");
            phone.Run("tap Clear Location");
            Assert.Contains("Coffee in town", phone.Run("screen"));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void An_ad_opens_with_its_details_and_photos_and_can_be_reported_once()
        {
            using var server = new TestServer();
            var ann = User(server, "ann@example.com");
            User(server, "bob@example.com");
            Ad(server, ann, Near);
            using var phone = LogIn(server, "bob@example.com");

            phone.Run("tap Coffee in town");
            var screen = phone.Run("screen");
            Assert.Contains("page AdBrowsing_AdDetails", screen);
            Assert.Contains("#AdHeadlineLabel \"\"Coffee in town\"\"", screen);
            Assert.Contains("Looking To: Host", screen);
            Assert.Contains("Meet Time: 12:05pm", screen);
            Assert.Contains("Body Type", screen);

            phone.Run("tap AddPhoto1");
            phone.Run("swipe BigPhoto left");
            Assert.Contains("#BigPhotoCallToAction", phone.Run("screen"));
            phone.Run("swipe BigPhoto right");

            phone.Run("tap flag.png");
            phone.Run("answer Report");
            phone.Run("tap Report");
            Assert.Contains("Please select a reason for report.", phone.Run("screen"));
            phone.Run("tap CheckBox2");
            phone.Run("tap Report");
            phone.Run("tap flag.png");
            Assert.Contains("You have already Reported this Ad.", phone.Run("screen"));
            Assert.Empty(phone.Errors);
        }
    }
}
