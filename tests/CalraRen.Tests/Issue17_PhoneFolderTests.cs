/*
 * Checks that two phones started one after the other from the same working directory do not share
 * a login. The Documents folder path seen while the first phone runs must differ from the one seen
 * under the second phone, and the second phone must open on MainPage with an empty email. The
 * working directory is a fresh temp folder, so it must still be empty at the end; the finally
 * block restores the old directory.
 */
using System;
using System.IO;
using Xunit;

namespace CalraRen.Tests
{
    public class Issue17_PhoneFolderTests
    {
        [Fact]
        public void Phones_started_one_after_the_other_in_one_directory_keep_their_own_logins_and_leave_nothing_there()
        {
            using var server = new TestServer();
            server.User("ann@example.com");
            var before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "calraren-tests", Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                string pictures;
                using (var phone = TestPhone.Start(server.Url))
                {
                    phone.LogIn("ann@example.com");
                    // Read while the first phone is still running, before its using block ends.
                    pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                }
                using var other = TestPhone.Start(server.Url);
                Assert.NotEqual(pictures, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                Assert.Contains("#EmailText \"\"", other.WaitFor("page MainPage"));
                Assert.Equal("", other.Setting("UserEmail"));
                Assert.Empty(Directory.GetFileSystemEntries(Environment.CurrentDirectory));
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
        }
    }
}
