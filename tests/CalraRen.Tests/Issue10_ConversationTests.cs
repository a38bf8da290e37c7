/*
 * Drives the app's conversation page end to end against a TestServer. Each test first builds one
 * thread over signed HTTP: an ad by one account and a first reply from another. A TestPhone then
 * logs in, opens the inbox and the thread, and acts on it through script commands. The assertions
 * read both the phone's screen dump and what the server stored for the thread. Thread, Send and
 * Fetch call the server's query-string API directly, while Inbox and Open bring the phone to the
 * list or the open thread and return only once the screen passes TestPhone.Loaded.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue10_ConversationTests
    {
        /// <summary>
        /// One client shared by all tests, used only to download a stored picture by its URL so its
        /// bytes can be compared.
        /// </summary>
        static readonly HttpClient http = new HttpClient();
        /// <summary>
        /// Base64 PNG data that serves as the ad's image and, once decoded into a temp file, as the
        /// photo the phone sends; the picture test compares downloaded bytes against its decoding.
        /// </summary>
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        // Ann's ad with Bob's first reply in its thread.
        static (Account ann, Account bob, string ad) Thread(TestServer server)
        {
            var ann = server.User("ann@example.com");
            var bob = server.User("bob@example.com");
            // createadvert returns the new ad's id under encAdvertGUID, and every later message,
            // block or history call in these tests is keyed on that id.
            var ad = server.Signed(ann, "qr=createadvert", "{\"Headline\":\"Coffee on Sunday\",\"Description\":\"Meet\",\"Category\":\"M4W\",\"Lat\":48.85,\"Lng\":2.35,\"Radius\":10,\"Images\":[{\"ContentType\":\"image/png\",\"ImageData\":\"" + Png + "\"}]}")["encAdvertGUID"].ToString();
            // The tests below use type 1 for text, 2 for a picture, 3 for a place and 4 for an
            // unlock request; this first text is what makes the thread exist, so it lists in both
            // inboxes.
            Send(server, bob, ad, bob, ann, 1, "Hi Ann, I'd like to come");
            return (ann, bob, ad);
        }

        /// <summary>
        /// The pair order is fixed, with bob as encUserGUID (the replier) and ann as encUserGUID2
        /// (the ad owner), while from only picks who signs, so either side can send into the same
        /// thread.
        /// </summary>
        static JsonObject Send(TestServer server, Account from, string ad, Account bob, Account ann, int type, string body) =>
            server.Signed(from, "qr=createmessage", "{\"encAdvertGUID\":\"" + ad + "\",\"encUserGUID\":\"" + bob.Id + "\",\"encUserGUID2\":\"" + ann.Id + "\",\"MessageType\":" + type + ",\"Body\":\"" + body + "\"}");

        /// <summary>
        /// Returns the thread as user shares it with other, as raw JSON text so tests can search it
        /// for fields or parse it into Adverts[0].Users[0].Messages.
        /// </summary>
        static string Fetch(TestServer server, Account user, string ad, Account other) =>
            server.Signed(user, "qr=searchmessage", "{\"encAdvertGUID\":\"" + ad + "\",\"encUserGUID\":\"" + user.Id + "\",\"encUserGUID2\":\"" + other.Id + "\"}").ToJsonString();

        // Logs in and opens the inbox; the replier finds the thread under the switch.
        static TestPhone Inbox(TestServer server, string email, bool replier = false)
        {
            var phone = TestPhone.Start(server.Url);
            phone.LogIn(email);
            // Each wait pairs the page text with TestPhone.Loaded, so the next command only runs
            // once the page reports itself loaded.
            phone.Run("tap LetterIcon");
            phone.WaitFor(screen => screen.Contains("page UserInbox") && TestPhone.Loaded(screen));
            // The owner's list shows the thread at once; the replier's threads appear only after
            // InboxSwitch is tapped.
            if (replier)
            {
                phone.Run("tap InboxSwitch");
            }
            // A thread is listed as "re: " plus the ad headline, so this waits for the one thread
            // that Thread created.
            phone.WaitFor(screen => screen.Contains("re: Coffee on Sunday") && TestPhone.Loaded(screen));
            return phone;
        }

        /// <summary>
        /// Goes one step past Inbox: it taps the thread and waits for its message page to load
        /// before returning.
        /// </summary>
        static TestPhone Open(TestServer server, string email, bool replier = false)
        {
            var phone = Inbox(server, email, replier);
            phone.Run("tap re: Coffee on Sunday");
            phone.WaitFor(screen => screen.Contains("page UserInboxMessage") && TestPhone.Loaded(screen));
            return phone;
        }

        [Fact]
        public void Opening_the_thread_shows_the_ad_and_the_bubbles_and_marks_them_read()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            // A second unread text from bob, so ann starts with two unread messages.
            Send(server, bob, ad, bob, ann, 1, "Are you there?");
            using var phone = Inbox(server, "ann@example.com");
            // The count is read before the tap and again after it; a fall from 2 to 0 shows that
            // opening the page marked both messages read.
            Assert.Equal(2, Convert.ToInt32(phone.Setting("UnReadMessageCount")));
            phone.Run("tap re: Coffee on Sunday");
            var shown = phone.WaitFor("page UserInboxMessage");
            Assert.Contains("page UserInboxMessage", shown);
            // The dump wraps label texts in quotes, which is why the expected headline and bubbles
            // carry escaped quotes.
            Assert.Contains("\"Coffee on Sunday\"", shown);
            Assert.Contains("\"Hi Ann, I'd like to come\"", shown);
            Assert.Contains("\"Are you there?\"", shown);
            Assert.Equal(0, Convert.ToInt32(phone.Setting("UnReadMessageCount")));
        }

        [Fact]
        public void Sending_text_adds_the_bubble_and_an_empty_reply_is_refused()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            using var phone = Open(server, "ann@example.com");
            // An empty entry must raise the refusal alert, and answer OK dismisses it before
            // anything can be typed.
            phone.Run("tap Send");
            Assert.Contains("You can not send an Empty Message", phone.WaitFor("You can not send an Empty Message"));
            phone.Run("answer OK");
            phone.Run("type ReplyText_Entry Hello Bob");
            phone.Run("tap Send");
            Assert.Contains("\"Hello Bob\"", phone.WaitFor("\"Hello Bob\""));
            // The new text must also be stored on the server, read back from bob's side of the
            // thread.
            Assert.Contains("\"Body\":\"Hello Bob\"", Fetch(server, bob, ad, ann));
            phone.Run("back");
            var inbox = phone.WaitFor("page UserInbox");
            Assert.Contains("page UserInbox", inbox);
            // After going back, the inbox row must show the new text as the thread's latest
            // message; the doubled quotes match how the dump renders that preview.
            Assert.Contains("\"\"Hello Bob\"\"", inbox);
        }

        [Fact]
        public void A_picture_is_sent_stored_and_opened_large()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            // A unique temp path per run, so concurrent runs do not write to the same file.
            var file = Path.Combine(Path.GetTempPath(), "issue10-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, Convert.FromBase64String(Png));
            using var phone = Open(server, "ann@example.com");
            // photo hands the phone this file as the next picture, and tap Picture sends it.
            phone.Run("photo " + file);
            phone.Run("tap Picture");
            // An http source on the bubble image means it now points at a server URL.
            phone.WaitFor("#PicMsgImage source http");
            // The thread holds bob's text first and then ann's picture, yet Messages[0] is the
            // picture (type 2), so the newest message comes first.
            var thread = JsonNode.Parse(Fetch(server, bob, ad, ann))["Adverts"][0]["Users"][0]["Messages"][0];
            Assert.Equal(2, (int)thread["MessageType"]);
            // Downloading the stored URL must return exactly the decoded bytes, so the picture is
            // stored unchanged.
            Assert.Equal(Convert.FromBase64String(Png), http.GetByteArrayAsync(thread["Url"].ToString()).Result);
            Assert.Contains("#PicMsgImage source " + thread["Url"], phone.Run("screen"));
            // Tapping the small image opens the large view on the same URL.
            phone.Run("tap PicMsgImage");
            Assert.Contains("#BigPhoto source " + thread["Url"], phone.WaitFor("#BigPhoto source http"));
        }

        [Fact]
        public void A_place_is_sent_with_its_position_and_map()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            using var phone = Open(server, "ann@example.com");
            // gps sets the phone's position, which tap Place sends as the message's place.
            phone.Run("gps 48.86 2.34");
            phone.Run("tap Place");
            phone.WaitFor("#PicMsgImage source http");
            var message = JsonNode.Parse(Fetch(server, bob, ad, ann))["Adverts"][0]["Users"][0]["Messages"][0];
            // Type 3 carries the gps position, compared to 4 decimal places, and its Url is the
            // image shown in the bubble.
            Assert.Equal(3, (int)message["MessageType"]);
            Assert.Equal(48.86, (double)message["Lat"], 4);
            Assert.Equal(2.34, (double)message["Lng"], 4);
            Assert.Contains("#PicMsgImage source " + message["Url"], phone.Run("screen"));
        }

        [Fact]
        public void A_picture_that_is_not_taken_or_not_sent_stops_and_says_so()
        {
            // Not in a using block, because the test disposes the server halfway through to cut
            // the phone off from it.
            var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            var file = Path.Combine(Path.GetTempPath(), "issue10-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, Convert.FromBase64String(Png));
            // Opened as bob, the replier, so the thread is found under the inbox switch.
            using var phone = Open(server, "bob@example.com", true);

            // Ann deletes her ad while Bob's thread is open; the server refuses his picture.
            server.Signed(ann, "qr=deleteadvert&aid=" + ad);
            phone.Run("photo " + file);
            phone.Run("tap Picture");
            // With the ad deleted the server still answers but refuses the picture, and the phone
            // reports that as an alert that must be dismissed.
            Assert.Contains("There was an error sending this picture", phone.WaitFor("There was an error sending this picture"));
            phone.Run("answer OK");

            // With the server gone the next upload cannot connect at all, and this failure must
            // show as a toast rather than an alert.
            server.Dispose();
            phone.Run("photo " + file);
            phone.Run("tap Picture");
            var seen = "";
            // A toast may be gone by a later snapshot, so every screen seen during the wait is
            // appended to seen and the toast is looked for there; the wait also requires the page
            // to be loaded again.
            var shown = phone.WaitFor(screen => (seen += screen).Contains("Failed to send the picture") && TestPhone.Loaded(screen));
            Assert.Contains("toast \"Failed to send the picture. Please check your internet connection.\"", seen);
            Assert.True(TestPhone.Loaded(shown), shown);
            // After the failure the user is still on the thread page.
            Assert.Contains("page UserInboxMessage", shown);
        }

        [Fact]
        public void A_notification_for_a_thread_erased_since_opens_the_ad_without_its_messages()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            // settime below is written to whole seconds, which truncates it; sleeping over a
            // second keeps the cut-off from falling before bob's message in the same second, which
            // would leave it unerased.
            System.Threading.Thread.Sleep(1100);
            // Sets ann's delete-history time for this thread with bob to now, so messages before
            // it are hidden from her.
            server.Signed(ann, "qr=setuserpermdeletehistorydate&aid=" + ad + "&uid=" + bob.Id + "&settime=" + DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss"), "{\"encUserGUID\":\"" + bob.Id + "\"}");
            using var phone = TestPhone.Start(server.Url);
            phone.LogIn("ann@example.com");
            // A message push naming this thread's ad, owner and replier, as the platform would
            // deliver it.
            phone.Run("push {\"PushType\":\"Message\",\"title\":\"You have received a new message\",\"body\":\"Hi\",\"UserAdHeadline\":\"Coffee on Sunday\",\"AdID\":\"" + ad + "\",\"OwnerGuid\":\"" + ann.Id + "\",\"fguid\":\"" + bob.Id + "\",\"ImageURL\":\"\",\"ImageURL2\":\"\",\"RequestUnlockNow\":false,\"Expired\":false,\"UserGUID\":\"" + bob.Id + "\",\"UserGUID2\":\"" + ann.Id + "\",\"IsRSVP\":false,\"WasAReply\":false}");
            phone.Run("tap notification");
            var shown = phone.WaitFor(screen => screen.Contains("\"Coffee on Sunday\"") && TestPhone.Loaded(screen));
            // The extra second lets any late error from loading the erased thread show up in
            // Errors.
            phone.Run("wait 1000");
            Assert.Empty(phone.Errors);
            Assert.Contains("page UserInboxMessage", shown);
            Assert.Contains("\"Coffee on Sunday\"", shown);
            // The ad shows, but bob's erased first message must not.
            Assert.DoesNotContain("Hi Ann, I'd like to come", shown);
        }

        [Fact]
        public void The_replier_asks_for_the_pictures_and_the_owner_unlocks_them()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            using (var phone = Open(server, "bob@example.com", true))
            {
                // The replier sees the ad's pictures locked, and tapping that label sends the
                // unlock request.
                Assert.Contains("\"Pictures Locked\"", phone.WaitFor("\"Pictures Locked\""));
                phone.Run("tap Pictures Locked");
                Assert.Contains("Unlock Request Sent.", phone.WaitFor("Unlock Request Sent."));
                // The thread is reloaded with the request once the server has taken it.
                Assert.Contains("#UnlockRequestMessageLabel \"Picture Unlock Requested\"", phone.WaitFor("#UnlockRequestMessageLabel \"Picture Unlock Requested\""));
            }
            // The server stores the request as message type 4.
            Assert.Contains("\"MessageType\":4", Fetch(server, bob, ad, ann));
            using (var phone = Open(server, "ann@example.com"))
            {
                // The owner is not shown the lock label; she gets the request and taps it to
                // unlock.
                Assert.DoesNotContain("Pictures Locked", phone.Run("screen"));
                phone.Run("tap Picture Unlock Requested");
                Assert.Contains("\"Pictures Unlocked\"", phone.WaitFor("\"Pictures Unlocked\""));
            }
            // getadvert for bob must now report ImagesUnlocked, and ToJsonString gives the JSON
            // literal true.
            Assert.Equal("true", server.Signed(bob, "qr=getadvert&aid=" + ad, "{\"encUserGUID\":\"" + bob.Id + "\"}")["ImagesUnlocked"].ToJsonString());
        }

        [Fact]
        public void A_reply_to_a_blocked_thread_is_refused_and_the_page_leaves()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            using var phone = Open(server, "bob@example.com", true);
            // Ann blocks bob on this ad after his page is already open.
            server.Signed(ann, "qr=setuserblocked&aid=" + ad + "&uid=" + ann.Id + "&uid2=" + bob.Id + "&set=true", "{}");
            phone.Run("type ReplyText_Entry Still there?");
            phone.Run("tap Send");
            // The trailing newline keeps "page UserInbox" from matching "page UserInboxMessage",
            // so this waits for the alert and the return to the inbox together.
            var shown = phone.WaitFor(screen => screen.Contains("You have been Blocked on this Thread.") && screen.Contains("page UserInbox\n"));
            Assert.Contains("You have been Blocked on this Thread.", shown);
            // Removing carriage returns lets the newline check pass whatever line ending the dump
            // uses.
            Assert.Contains("page UserInbox\n", shown.Replace("\r", ""));
            // The refused text must never reach the server.
            Assert.DoesNotContain("Still there?", Fetch(server, ann, ad, bob));
        }

        [Fact]
        public void The_open_page_polls_and_leaves_when_the_thread_is_blocked()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            using var phone = Open(server, "bob@example.com", true);
            server.Signed(ann, "qr=setuserblocked&aid=" + ad + "&uid=" + ann.Id + "&uid2=" + bob.Id + "&set=true", "{}");
            // Bob does nothing after the block, so leaving the page shows that the open page
            // checks the server on its own.
            Assert.Contains("page UserInboxMessage", phone.WaitFor("page UserInboxMessage"));
            var shown = phone.WaitFor("You have been Blocked on this Thread.");
            Assert.Contains("You have been Blocked on this Thread.", shown);
            Assert.Contains("page UserInbox\n", shown.Replace("\r", ""));
        }

        [Fact]
        public void A_message_that_comes_while_the_thread_is_open_shows_and_the_blocker_is_not_shut_out()
        {
            using var server = new TestServer();
            var (ann, bob, ad) = Thread(server);
            using var phone = Open(server, "ann@example.com");
            // Bob's new message arrives and then ann, the page's user, blocks him.
            Send(server, bob, ad, bob, ann, 1, "One more thing");
            server.Signed(ann, "qr=setuserblocked&aid=" + ad + "&uid=" + ann.Id + "&uid2=" + bob.Id + "&set=true", "{}");
            // Waits for whichever text shows first, so a wrongful block notice fails the asserts
            // instead of being waited past.
            var shown = phone.WaitFor(screen => screen.Contains("\"One more thing\"") || screen.Contains("Thread Blocked"));
            Assert.Contains("\"One more thing\"", shown);
            Assert.DoesNotContain("Thread Blocked", shown);
        }
    }
}
