// Stands in for Android.Content of Mono.Android: contexts, intents, resources with the phone's display metrics, package enums.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public abstract class Context
    {
        /// <summary>
        /// Every context shares Resources.System, which here also resolves the app's own ids,
        /// unlike Android, where the system resources hold none of them.
        /// </summary>
        public virtual Res.Resources Resources => Res.Resources.System;
    }

    public class ContextWrapper : Context
    {
    }

    public class Intent
    {
        public Intent()
        {
        }

        public Intent(Bundle extras)
        {
            Extras = extras;
        }

        public Bundle Extras { get; set; }
    }
}

namespace Android.Content.Res
{
    using System.IO;
    using System.Reflection;

    public class Resources
    {
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// Fixed display metrics, not read from a device.
        /// </summary>
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        // The app's ids are the constants of its generated Resource class, e.g. Resource.Drawable.icon.
        public string GetResourceEntryName(int resid)
        {
            return FindEntry(resid)?.Name ?? throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));
        }

        public string GetResourceTypeName(int resid)
        {
            return FindEntry(resid)?.DeclaringType.Name.ToLowerInvariant() ?? throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));
        }

        public Stream OpenRawResource(int id)
        {
            // Raw resources are read from a Resources folder beside the running program, taking
            // the first file whose name matches the entry.
            var folder = global::System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", GetResourceTypeName(id));
            var name = GetResourceEntryName(id);
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, name + ".*"))
                {
                    return File.OpenRead(file);
                }
            }
            throw new NotFoundException("File res/" + GetResourceTypeName(id) + "/" + name + " from drawable resource ID #0x" + id.ToString("x"));
        }

        static FieldInfo FindEntry(int resid)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                foreach (var type in assembly.GetExportedTypes())
                {
                    if (type.DeclaringType != null && type.DeclaringType.Name == "Resource")
                    {
                        foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                        {
                            if (field.FieldType == typeof(int) && (int)field.GetValue(null) == resid)
                            {
                                return field;
                            }
                        }
                    }
                }
            }
            return null;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; } = 2.625f;

        public int WidthPixels { get; set; } = 1080;

        public int HeightPixels { get; set; } = 2160;
    }
}

namespace Android.OS
{
    /// <summary>
    /// This bundle holds strings only, while Android's Bundle stores many value types.
    /// </summary>
    public class Bundle
    {
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public IEnumerable<string> KeySet() => strings.Keys;

        public void PutString(string key, string value)
        {
            strings[key] = value;
        }

        public string GetString(string key)
        {
            return strings.TryGetValue(key, out var value) ? value : null;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always Android 10, SDK 29.
            /// </summary>
            public static string Release => "10";

            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>
        /// This does nothing here; in Mono.Android it updates the resource ids of referenced
        /// libraries.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
