/*
 * Starts a test phone, checks that its first screen is the login page with empty email and
 * password fields, then taps Login with nothing entered and expects the email prompt toast and no
 * errors.
 */
using Xunit;

namespace CalraRen.Tests
{
    public class StartTests
    {
        [Fact]
        public void The_phone_starts_the_app_on_the_login_page()
        {
            using var phone = TestPhone.Start();

            var screen = phone.Run("screen");
            Assert.Contains("page MainPage", screen);
            Assert.Contains("#EmailText \"\" placeholder \"Email Address\"", screen);
            Assert.Contains("#PasswordText \"\" placeholder \"Password\"", screen);
            Assert.Contains("Button \"Login\"", screen);
            Assert.Contains("Label \"Sign Up\" (tap)", screen);

            phone.Run("tap Login");
            // The toast is awaited rather than read straight after the tap, since it may appear
            // later.
            Assert.Contains("toast \"Please Enter Your Email Address.\"", phone.WaitFor("toast \"Please Enter Your Email Address.\""));
            Assert.Empty(phone.Errors);
        }
    }
}
