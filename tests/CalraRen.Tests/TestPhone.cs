using System;
using System.IO;
using CalraRen.Device;
using Plugin.Settings;

namespace CalraRen.Tests
{
    // A fresh phone for each test: its own application-data folders and empty settings, pointed at the given server.
    static class TestPhone
    {
        public static Phone Start(string serverUrl = "http://127.0.0.1:9/appserver?")
        {
            var home = Path.Combine(Path.GetTempPath(), "calraren-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            Environment.SetEnvironmentVariable("CALRAREN_SERVER", serverUrl);
            CrossSettings.Current.Clear();
            var phone = new Phone();
            phone.Start();
            return phone;
        }
    }
}
