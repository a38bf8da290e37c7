// Stand-in for Plugin.Settings: values kept in a file in the user's application-data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// The plugin's own interface also has long, decimal, float and Guid overloads and a Contains
    /// method, which this stub does not have.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);

        int GetValueOrDefault(string key, int defaultValue, string fileName = null);

        double GetValueOrDefault(string key, double defaultValue, string fileName = null);

        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);

        bool AddOrUpdateValue(string key, bool value, string fileName = null);

        bool AddOrUpdateValue(string key, int value, string fileName = null);

        bool AddOrUpdateValue(string key, double value, string fileName = null);

        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);

        void Remove(string key, string fileName = null);

        void Clear(string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> implementation = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => implementation.Value;
    }

    /// <summary>
    /// The plugin keeps values in each platform's own preference store, such as SharedPreferences
    /// on Android. Here, each fileName gets its own XML file, which is read the first time that
    /// fileName is used and then served from the in-memory dictionary, so changes made to that file
    /// outside this process are not seen.
    /// </summary>
    sealed class FileSettings : ISettings
    {
        readonly object gate = new object();
        readonly Dictionary<string, Dictionary<string, string>> files = new Dictionary<string, Dictionary<string, string>>();

        // The app's data folder is fixed for the life of the app, as on a device.
        readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Plugin.Settings");

        string PathOf(string fileName)
        {
            return Path.Combine(folder, (string.IsNullOrEmpty(fileName) ? "Settings" : fileName) + ".xml");
        }

        Dictionary<string, string> Load(string fileName)
        {
            var name = fileName ?? string.Empty;
            if (files.TryGetValue(name, out var values))
            {
                return values;
            }
            values = new Dictionary<string, string>();
            var path = PathOf(fileName);
            if (File.Exists(path))
            {
                foreach (var element in XDocument.Load(path).Root.Elements("value"))
                {
                    values[(string)element.Attribute("key")] = element.Value;
                }
            }
            files[name] = values;
            return values;
        }

        void Save(string fileName, Dictionary<string, string> values)
        {
            var path = PathOf(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var root = new XElement("settings");
            foreach (var pair in values)
            {
                root.Add(new XElement("value", new XAttribute("key", pair.Key), pair.Value));
            }
            var temporary = path + ".tmp";
            new XDocument(root).Save(temporary);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temporary, path);
        }

        T Get<T>(string key, T defaultValue, string fileName, Func<string, T> parse)
        {
            lock (gate)
            {
                if (Load(fileName).TryGetValue(key, out var text))
                {
                    try
                    {
                        return parse(text);
                    }
                    catch (FormatException)
                    {
                    }
                }
                return defaultValue;
            }
        }

        bool Set(string key, string text, string fileName)
        {
            lock (gate)
            {
                var values = Load(fileName);
                if (text == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = text;
                }
                Save(fileName, values);
                return true;
            }
        }

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => t);

        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, fileName, bool.Parse);

        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => int.Parse(t, CultureInfo.InvariantCulture));

        public double GetValueOrDefault(string key, double defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => double.Parse(t, CultureInfo.InvariantCulture));

        public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null) => Get(key, defaultValue, fileName, t => DateTime.Parse(t, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value, fileName);

        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString(), fileName);

        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(CultureInfo.InvariantCulture), fileName);

        public bool AddOrUpdateValue(string key, double value, string fileName = null) => Set(key, value.ToString("R", CultureInfo.InvariantCulture), fileName);

        public bool AddOrUpdateValue(string key, DateTime value, string fileName = null) => Set(key, value.ToString("o", CultureInfo.InvariantCulture), fileName);

        public void Remove(string key, string fileName = null) => Set(key, null, fileName);

        public void Clear(string fileName = null)
        {
            lock (gate)
            {
                var values = Load(fileName);
                values.Clear();
                Save(fileName, values);
            }
        }
    }
}
