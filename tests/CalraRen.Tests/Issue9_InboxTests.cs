/*
 * Inbox tests for a phone logged in as the owner of "Coffee at noon". Inbox seeds two accounts,
 * each with one ad and a reply on the other's ad. It starts the phone on the inbox and hands back
 * the server and phone for the test to dispose. Ad and Send call the server directly, while
 * OpenInbox and Trash drive the phone. The tests cover the switch between replies to own ads and
 * own replies, refresh, read marks, trash, restore, erase, blocking, offline failures, thumbnails
 * and the empty state.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue9_InboxTests
    {
        /// <summary>
        /// Every ad is open-time with no meet time and one BlankPng image. The returned
        /// encAdvertGUID identifies the ad in messages.
        /// </summary>
        static string Ad(TestServer server, Account owner, string headline) =>
            server.Signed(owner, "qr=createadvert", JsonSerializer.Serialize(new { Headline = headline, Description = "d", Category = "Coffee", Lat = 48.85, Lng = 2.35, Radius = 5, OpenTime = true, Images = new[] { new { ContentType = "image/png", ImageData = Convert.ToBase64String(CalraRen.Server.ServerApp.BlankPng) } } }))["encAdvertGUID"].ToString();

        /// <summary>
        /// Returns the Status field, a space and the body in one string. A refused message with the
        /// body "later" therefore reads "ERR later".
        /// </summary>
        static string Send(TestServer server, string ad, Account from, Account to, string body) =>
            server.Signed(from, "qr=createmessage", JsonSerializer.Serialize(new { encAdvertGUID = ad, encUserGUID = from.Id, encUserGUID2 = to.Id, Body = body }))["Status"].ToString() + " " + body;

        // Ann and Bob have each replied to the other's ad; the phone is Ann's, on her inbox.
        static (TestServer server, Account ann, Account bob, string annAd, string bobAd, TestPhone phone) Inbox()
        {
            // The server is not in a using here, because the caller receives it in the tuple and
            // disposes it. This lets the offline test dispose it early.
            var server = new TestServer();
            var ann = server.User("ann@example.com");
            var bob = server.User("bob@example.com");
            var annAd = Ad(server, ann, "Coffee at noon");
            var bobAd = Ad(server, bob, "Walk in the park");
            // Each account replies on the other's ad, so each side of the inbox switch has one
            // thread.
            Send(server, annAd, bob, ann, "Hi Ann, count me in");
            Send(server, bobAd, ann, bob, "Hi Bob, I like walks");
            var phone = TestPhone.Start(server.Url);
            OpenInbox(phone);
            return (server, ann, bob, annAd, bobAd, phone);
        }

        // The letter icon takes taps once the ads page has finished loading.
        static void OpenInbox(TestPhone phone)
        {
            phone.LogIn("ann@example.com");
            phone.TapUntil("LetterIcon", "page UserInbox");
            // After the tap takes, waits for a thread row or the empty-state text on a loaded
            // page.
            phone.WaitFor(screen => (screen.Contains("re: ") || screen.Contains("When you publish")) && TestPhone.Loaded(screen));
        }

        // Ann's top thread on her own ad goes to the trash.
        static void Trash(TestPhone phone)
        {
            // Split gives one part more than the number of matching rows, so two threads give
            // three parts. The wait below ends once this count drops.
            var rows = phone.Run("screen").Split("\"re: Coffee at noon\"").Length;
            // Swipes InfoIcon and taps the trash button every 250 ms until "Send to Trash?"
            // appears or 30 seconds pass. Confirm is answered either way.
            for (var start = DateTime.UtcNow; !phone.Run("screen").Contains("Send to Trash?") && DateTime.UtcNow - start < TimeSpan.FromSeconds(30); phone.Run("wait 250"))
            {
                phone.Run("swipe InfoIcon left");
                phone.Run("tap inbox_list_trash.png");
            }
            phone.Run("answer Confirm");
            phone.WaitFor(screen => screen.Split("\"re: Coffee at noon\"").Length < rows && TestPhone.Loaded(screen));
        }

        /// <summary>
        /// The default side lists replies to own ads, with unread letter icons. The switch shows
        /// the replies the user sent instead, and neither side shows the other's threads.
        /// </summary>
        [Fact]
        public void The_inbox_lists_replies_to_my_ads_and_the_switch_shows_my_replies()
        {
            var (server, _, _, _, _, phone) = Inbox();
            using (server) using (phone)
            {
                var screen = phone.Run("screen");
                Assert.Contains("page UserInbox", screen);
                Assert.Contains("\"re: Coffee at noon\"", screen);
                Assert.Contains("\"\"Hi Ann, count me in\"\"", screen);
                Assert.Contains("\"New Message Received\"", screen);
                // \r is stripped so the check holds with either line ending. "source letter" must
                // end its line, which sets it apart from sources such as letter_read.
                Assert.Contains("source letter\n", screen.Replace("\r", ""));
                Assert.Contains("#InboxSwitchUnreadOwnerImage source inbox_Unread_1", screen);
                Assert.DoesNotContain("#BigPhoto", screen);
                Assert.DoesNotContain("Walk in the park", screen);

                phone.Run("tap InboxSwitch");
                screen = phone.WaitFor("\"re: Walk in the park\"");
                Assert.Contains("\"re: Walk in the park\"", screen);
                Assert.Contains("\"\"Hi Bob, I like walks\"\"", screen);
                Assert.DoesNotContain("Coffee at noon", screen);
            }
        }

        [Fact]
        public void Refreshing_shows_a_message_that_came_while_the_inbox_was_open()
        {
            var (server, ann, bob, annAd, _, phone) = Inbox();
            using (server) using (phone)
            {
                Send(server, annAd, bob, ann, "Are we still on?");
                // A message sent while the inbox is open does not show until InboxLabel is tapped
                // to reload.
                Assert.DoesNotContain("Are we still on?", phone.Run("screen"));
                phone.Run("tap InboxLabel");
                Assert.Contains("\"\"Are we still on?\"\"", phone.WaitFor("\"\"Are we still on?\"\""));
            }
        }

        [Fact]
        public void Opening_a_row_shows_the_thread_and_marks_it_read()
        {
            var (server, ann, bob, annAd, _, phone) = Inbox();
            using (server) using (phone)
            {
                Send(server, annAd, bob, ann, "Are we still on?");
                phone.Run("tap InboxLabel");
                // After the second message the letter icon must read unread2. Opening the thread
                // turns it to letter_menu and marks the row letter_read.
                Assert.Contains("#LetterIcon source unread2", phone.WaitFor("#LetterIcon source unread2"));
                phone.Run("tap Coffee at noon");
                var screen = phone.WaitFor("page UserInboxMessage");
                Assert.Contains("page UserInboxMessage", screen);
                Assert.Contains("\"Hi Ann, count me in\"", screen);

                phone.Run("back");
                Assert.Contains("#LetterIcon source letter_menu", phone.WaitFor(shown => !shown.Contains("page UserInboxMessage")));
                phone.Run("tap InboxLabel");
                screen = phone.WaitFor("source letter_read");
                Assert.Contains("source letter_read", screen);
                Assert.Contains("#LetterIcon source letter_menu", screen);
            }
        }

        [Fact]
        public void A_trashed_thread_counts_in_the_trash_comes_back_on_restore_and_goes_for_good_on_erase()
        {
            var (server, ann, _, _, _, phone) = Inbox();
            using (server) using (phone)
            {
                Trash(phone);
                var screen = phone.Run("screen");
                Assert.DoesNotContain("re: Coffee at noon", screen);
                // The trash count is the label right after the trashcan_2x image.
                Assert.Contains("trashcan_2x\n    Label \"1\"", screen.Replace("\r", ""));

                // Gives the profile a height and an ethnicity, so the trash's photo view has stats
                // to show.
                server.Signed(ann, "qr=edituser", "{\"MeasureUnit\":\"Metric\",\"Height\":170,\"AttribList\":[{\"Id\":\"Ethnicity\",\"Value\":\"Black\"}]}");
                phone.Run("tap trashcan_2x");
                phone.Run("tap http://127.0.0.1");
                Assert.Contains("#BigPhoto source http://", phone.WaitFor("#BigPhoto source http://"));
                phone.Run("tap BigPicViewStatsButton");
                Assert.Contains(" YO | 170cm | Black | \"", phone.WaitFor("#AdStatsLabel \""));
                phone.Run("back");
                phone.Run("back");
                Assert.Contains("Label \"Restore\"", phone.WaitFor(shown => !shown.Contains("#BigPhoto")));
                phone.Run("tap Coffee at noon");
                phone.Run("tap Restore");
                screen = phone.WaitFor("\"re: Coffee at noon\"");
                Assert.StartsWith("page UserInbox", screen);
                Assert.Contains("\"re: Coffee at noon\"", screen);
                Assert.Contains("trashcan_2x\n    Label \"0\"", screen.Replace("\r", ""));

                Trash(phone);
                phone.Run("tap trashcan_2x");
                // The first Erase tap must leave the Erase button on screen. The thread is then
                // chosen and Erase tapped again.
                phone.Run("tap Erase");
                Assert.Contains("Label \"Erase\"", phone.Run("screen"));
                phone.Run("tap Coffee at noon");
                phone.Run("tap Erase");
                phone.WaitFor("trashcan_2x\n    Label \"0\"");
                phone.Run("tap InboxLabel");
                // TestPhone.Loaded, passed as a method group, is the wait condition.
                screen = phone.WaitFor(TestPhone.Loaded);
                Assert.DoesNotContain("Coffee at noon", screen);
                Assert.Contains("trashcan_2x\n    Label \"0\"", screen.Replace("\r", ""));
            }
        }

        [Fact]
        public void Two_threads_trashed_in_a_row_both_show_in_the_trash()
        {
            var (server, ann, _, annAd, _, phone) = Inbox();
            using (server) using (phone)
            {
                // A third account replies on the same ad, giving two threads under one headline.
                // Each Trash call recounts the rows first, so both threads go.
                Send(server, annAd, server.User("cat@example.com"), ann, "Cat here");
                phone.Run("tap InboxLabel");
                phone.WaitFor("\"\"Cat here\"\"");
                Trash(phone);
                Trash(phone);
                Assert.Contains("trashcan_2x\n    Label \"2\"", phone.Run("screen").Replace("\r", ""));
                phone.Run("tap trashcan_2x");
                var screen = phone.Run("screen");
                Assert.Contains("\"\"Cat here\"\"", screen);
                Assert.Contains("\"\"Hi Ann, count me in\"\"", screen);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A_new_message_brings_a_trashed_or_erased_thread_back_with_only_what_came_after(bool erase)
        {
            var (server, ann, bob, annAd, _, phone) = Inbox();
            using (server) using (phone)
            {
                Trash(phone);
                if (erase)
                {
                    phone.Run("tap trashcan_2x");
                    phone.Run("tap Coffee at noon");
                    phone.Run("tap Erase");
                    phone.WaitFor("trashcan_2x\n    Label \"0\"");
                }
                // Keeps the new message more than a second after the trash or the erase.
                System.Threading.Thread.Sleep(1100);
                Send(server, annAd, bob, ann, "Hello again");
                phone.Run("tap InboxLabel");
                var screen = phone.WaitFor("\"\"Hello again\"\"");
                Assert.Contains("\"\"Hello again\"\"", screen);
                Assert.Contains("trashcan_2x\n    Label \"0\"", screen.Replace("\r", ""));

                phone.Run("tap Coffee at noon");
                screen = phone.WaitFor("\"Hello again\"");
                Assert.Contains("\"Hello again\"", screen);
                Assert.Equal(!erase, screen.Contains("\"Hi Ann, count me in\""));
            }
        }

        [Fact]
        public void Blocking_from_a_row_stops_the_other_users_messages()
        {
            var (server, ann, bob, annAd, _, phone) = Inbox();
            using (server) using (phone)
            {
                phone.Run("swipe re: Coffee at noon left");
                phone.Run("tap inbox_list_block.png");
                Assert.Contains("alert \"Block User?\"", phone.WaitFor("alert \"Block User?\""));
                phone.Run("answer Confirm");
                // The row's buttons close when the list reloads, once the server has taken the block.
                phone.WaitFor(screen => !screen.Contains("inbox_list_block.png") && TestPhone.Loaded(screen));
                // The server refuses the blocked sender's message, but the thread stays in the
                // list and still opens.
                Assert.Equal("ERR later", Send(server, annAd, bob, ann, "later"));
                Assert.Contains("\"re: Coffee at noon\"", phone.WaitFor("\"re: Coffee at noon\""));
                phone.Run("tap Coffee at noon");
                Assert.Contains("\"Hi Ann, count me in\"", phone.WaitFor(screen => screen.Contains("page UserInboxMessage") && TestPhone.Loaded(screen)));
            }
        }

        [Fact]
        public void Without_the_server_marking_read_blocking_and_erasing_give_up_and_say_so()
        {
            // The server sits outside the using because the test disposes it partway.
            var (server, ann, _, annAd, _, phone) = Inbox();
            using (phone)
            {
                Send(server, annAd, server.User("cat@example.com"), ann, "Cat here");
                phone.Run("tap InboxLabel");
                phone.WaitFor("\"\"Cat here\"\"");
                // The second account's thread is trashed while the server still runs, so it is in
                // the trash for the erase at the end.
                Trash(phone);
                server.Dispose();

                // Cat's unread thread cannot be marked read; it stays in the inbox.
                for (var start = DateTime.UtcNow; !phone.Run("screen").Contains("Send to Trash?") && DateTime.UtcNow - start < TimeSpan.FromSeconds(30); phone.Run("wait 250"))
                {
                    phone.Run("swipe InfoIcon left");
                    phone.Run("tap inbox_list_trash.png");
                }
                phone.Run("answer Confirm");
                // A toast can come and go between polls. Every screen WaitFor checks is appended
                // to seen and the toast is looked for there, while screen keeps only the last
                // screen.
                var seen = "";
                var screen = phone.WaitFor(shown => (seen += shown).Contains("Failed to mark your messages as read") && TestPhone.Loaded(shown));
                Assert.Contains("toast \"Failed to mark your messages as read. Please check your internet connection.\"", seen);
                Assert.True(TestPhone.Loaded(screen), screen);
                Assert.Contains("\"\"Cat here\"\"", screen);

                phone.Run("swipe re: Coffee at noon left");
                phone.Run("tap inbox_list_block.png");
                phone.WaitFor("alert \"Block User?\"");
                phone.Run("answer Confirm");
                seen = "";
                screen = phone.WaitFor(shown => (seen += shown).Contains("Failed to block the user") && TestPhone.Loaded(shown));
                Assert.Contains("toast \"Failed to block the user. Please check your internet connection.\"", seen);
                Assert.True(TestPhone.Loaded(screen), screen);

                // Bob's thread in the trash: erasing it fails.
                phone.Run("tap trashcan_2x");
                phone.Run("tap Coffee at noon");
                phone.Run("tap Erase");
                seen = "";
                phone.WaitFor(shown => (seen += shown).Contains("Failed to delete your messages"));
                Assert.Contains("toast \"Failed to delete your messages. Please check your internet connection.\"", seen);
            }
        }

        [Fact]
        public void The_thumbnail_opens_the_big_picture_and_the_info_icon_leads_to_the_report()
        {
            var (server, _, _, _, _, phone) = Inbox();
            using (server) using (phone)
            {
                // The first screen line that is a CachedImage from /pictures/ is the thumbnail.
                // Cutting the prefix and the " (tap)" marker leaves its URL, which is then tapped.
                var thumb = phone.Run("screen").Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("CachedImage source http") && l.Contains("/pictures/"));
                var picture = thumb.Substring("CachedImage source ".Length).Replace(" (tap)", "");
                phone.Run("tap " + picture);
                // The popup must show the very same URL.
                Assert.Contains("popup BigImagePopupPage\n  CachedImage source " + picture, phone.Run("screen").Replace("\r", ""));
                phone.Run("back");

                phone.Run("tap InfoIcon");
                // InfoIcon opens an alert about the replier. Report leads to the reason prompt,
                // and Cancel closes it with no popup left.
                Assert.Contains("This user has replied to your Ad", phone.WaitFor("This user has replied to your Ad"));
                phone.Run("answer Report");
                Assert.Contains("Why are you reporting this User?", phone.WaitFor("Why are you reporting this User?"));
                phone.Run("tap Cancel");
                Assert.DoesNotContain("popup", phone.Run("screen"));
            }
        }

        /// <summary>
        /// With no threads, each side shows its own empty-state text and no "re: " rows. The owned
        /// side is read before the switch and the replied side after it.
        /// </summary>
        [Fact]
        public void An_empty_inbox_shows_the_empty_state_of_the_chosen_side()
        {
            using var server = new TestServer();
            server.User("ann@example.com");
            using var phone = TestPhone.Start(server.Url);
            OpenInbox(phone);
            var owned = phone.Run("screen");
            phone.Run("tap InboxSwitch");
            var replied = phone.WaitFor(screen => screen.Contains("All your confirmed meet dates") && TestPhone.Loaded(screen));
            Assert.Contains("When you publish an ad", owned);
            Assert.DoesNotContain("All your confirmed meet dates", owned);
            Assert.Contains("All your confirmed meet dates", replied);
            Assert.DoesNotContain("When you publish an ad", replied);
            Assert.DoesNotContain("re: ", owned + replied);
        }
    }
}
