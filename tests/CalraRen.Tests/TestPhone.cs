using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace CalraRen.Tests
{
    // A fresh phone for each test, as if the app started in a new process: the phone, the app and the stand-ins are
    // loaded anew beside the test, with their own application-data folders, pointed at the given server.
    sealed class TestPhone : IDisposable
    {
        readonly object phone;

        TestPhone(object phone)
        {
            this.phone = phone;
        }

        public static TestPhone Start(string serverUrl = "http://127.0.0.1:9/appserver?")
        {
            var home = Path.Combine(Path.GetTempPath(), "calraren-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            Environment.SetEnvironmentVariable("CALRAREN_SERVER", serverUrl);
            return Restart();
        }

        // The phone started again with the data the last one left, as after switching it off and on.
        public static TestPhone Restart()
        {
            var device = new AppProcess().LoadFromAssemblyName(new AssemblyName("Device"));
            var testPhone = new TestPhone(Activator.CreateInstance(device.GetType("CalraRen.Device.Phone"), "CalraRen.Droid"));
            testPhone.Call("Start");
            return testPhone;
        }

        public string Run(string command) => (string)Call("Run", command);

        // Waits until the screen shows the text, as a person looks again, and returns that screen.
        public string WaitFor(string text) => WaitFor(screen => screen.Contains(text));

        public string WaitFor(Func<string, bool> shows)
        {
            var screen = Run("screen");
            for (var start = DateTime.UtcNow; !shows(screen) && DateTime.UtcNow - start < Patience; screen = Run("screen"))
            {
                Run("wait 250");
            }
            return screen;
        }

        // Taps again until the screen shows the text, as a person does when a page ignores taps while it loads.
        public string TapUntil(string target, string text)
        {
            var screen = Run("screen");
            for (var start = DateTime.UtcNow; !screen.Contains(text) && DateTime.UtcNow - start < Patience; screen = Run("screen"))
            {
                Run("tap " + target);
                Run("wait 250");
            }
            return screen;
        }

        static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);

        // Whether no spinner is at work on the screen.
        public static bool Loaded(string screen) => !screen.Contains(" running");

        // Logs in from the login page and waits until the ads page that login opens has loaded.
        public void LogIn(string email, string passwd = "secret123")
        {
            Run("type EmailText " + email);
            Run("type PasswordText " + passwd);
            Run("tap Login");
            WaitFor(screen => screen.Contains("page AdBrowsing") && Loaded(screen));
        }

        // Errors the app threw on its main thread.
        public IReadOnlyList<string> Errors => (IReadOnlyList<string>)phone.GetType().GetProperty("Errors").GetValue(phone);

        // A value the app keeps in its settings, read or written as the app's own Settings class does.
        public object Setting(string name) => SettingProperty(name).GetValue(null);

        public void SetSetting(string name, object value) => SettingProperty(name).SetValue(null, value);

        PropertyInfo SettingProperty(string name) => AppType("CalraRen", "CalraRen.Settings").GetProperty(name);

        // A type as the phone's app sees it, for what the screen does not show.
        public Type AppType(string assembly, string type) => AssemblyLoadContext.GetLoadContext(phone.GetType().Assembly).LoadFromAssemblyName(new AssemblyName(assembly)).GetType(type);

        public void Dispose() => ((IDisposable)phone).Dispose();

        object Call(string method, params object[] args)
        {
            try
            {
                return phone.GetType().GetMethod(method).Invoke(phone, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        sealed class AppProcess : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
