using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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

        static Dictionary<FieldInfo, object> fresh;

        // A phone starts its app in a new process; in one test process the app's static fields are set back as a new process has them
        // (the runtime runs a type initializer once only, so the first values are kept and new objects made from them).
        static void ResetAppStatics()
        {
            if (fresh == null)
            {
                fresh = new Dictionary<FieldInfo, object>();
                foreach (var name in new[] { "CalraRen", "CalraRen.Droid" })
                {
                    foreach (var type in Assembly.Load(name).GetTypes().Where(t => !t.IsGenericTypeDefinition))
                    {
                        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                        foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral && !f.IsInitOnly))
                        {
                            fresh[field] = field.GetValue(null);
                        }
                    }
                }
            }
            foreach (var pair in fresh)
            {
                var value = pair.Value;
                if (value != null && !(value is string) && !value.GetType().IsValueType && value.GetType().GetConstructor(Type.EmptyTypes) != null && !(value is Delegate))
                {
                    value = Activator.CreateInstance(value.GetType());
                }
                pair.Key.SetValue(null, value);
            }
        }
    }
}
