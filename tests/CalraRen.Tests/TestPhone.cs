using System;
using System.IO;
using System.Reflection;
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
            ResetAppStatics();
            var phone = new Phone();
            phone.Start();
            return phone;
        }

        // A phone starts its app in a new process; in one test process the app's static fields are set back as a new process has them.
        static void ResetAppStatics()
        {
            foreach (var name in new[] { "CalraRen", "CalraRen.Droid" })
            {
                foreach (var type in Assembly.Load(name).GetTypes())
                {
                    if (type.IsGenericTypeDefinition)
                    {
                        continue;
                    }
                    foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsLiteral && !field.IsInitOnly)
                        {
                            field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                        }
                    }
                    type.TypeInitializer?.Invoke(null, null);
                    if (type.Name == "App") Console.Error.WriteLine("DBG App init " + (type.TypeInitializer != null) + " " + (type.GetField("BannerList").GetValue(null) != null));
                }
            }
        }
    }
}
