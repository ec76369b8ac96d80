// Stand-in for the Plugin.Settings (Xam.Plugins.Settings) package (not served here): app settings
// kept in a JSON file under LocalApplicationData/BrabeBex/, so they survive an app restart.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// The plugin keeps values in the platform preference store. Here every value is a string in
    /// one JSON file, parsed with invariant culture on each read and rewritten whole through a
    /// temporary file on each change.
    /// </summary>
    public static class CrossSettings
    {
        static ISettings current;

        /// <summary>The device settings; setting null makes the next use re-read the file (an app restart).</summary>
        public static ISettings Current
        {
            get => current ??= new FileSettings(FileSettings.DefaultPath);
            set => current = value;
        }
    }

    /// <summary>Settings stored as one JSON object of strings, read once and written on every change.</summary>
    public class FileSettings : ISettings
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        readonly string path;
        readonly Dictionary<string, string> values;

        public static string DefaultPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "BrabeBex", "settings.json");

        public FileSettings(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue, s => s);
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, Invariant));
        public long GetValueOrDefault(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, Invariant));
        public double GetValueOrDefault(string key, double defaultValue) => Get(key, defaultValue, s => double.Parse(s, Invariant));
        public decimal GetValueOrDefault(string key, decimal defaultValue) => Get(key, defaultValue, s => decimal.Parse(s, Invariant));
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) =>
            Get(key, defaultValue, s => DateTime.Parse(s, Invariant, DateTimeStyles.RoundtripKind));
        public Guid GetValueOrDefault(string key, Guid defaultValue) => Get(key, defaultValue, Guid.Parse);

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString());
        public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString(Invariant));
        public bool AddOrUpdateValue(string key, long value) => Set(key, value.ToString(Invariant));
        public bool AddOrUpdateValue(string key, double value) => Set(key, value.ToString("R", Invariant));
        public bool AddOrUpdateValue(string key, decimal value) => Set(key, value.ToString(Invariant));
        public bool AddOrUpdateValue(string key, DateTime value) => Set(key, value.ToString("O", Invariant));
        public bool AddOrUpdateValue(string key, Guid value) => Set(key, value.ToString());

        public bool Contains(string key)
        {
            lock (values)
                return values.ContainsKey(key);
        }

        public void Remove(string key)
        {
            lock (values)
                if (values.Remove(key))
                    Save();
        }

        public void Clear()
        {
            lock (values)
            {
                values.Clear();
                Save();
            }
        }

        T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (values)
                return values.TryGetValue(key, out var text) && text != null ? parse(text) : defaultValue;
        }

        /// <summary>Stores the value; returns whether it changed. A null value removes the key.</summary>
        bool Set(string key, string value)
        {
            lock (values)
            {
                if (value == null)
                {
                    if (!values.Remove(key))
                        return false;
                }
                else if (values.TryGetValue(key, out var old) && old == value)
                    return false;
                else
                    values[key] = value;
                Save();
                return true;
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(values, Formatting.Indented));
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        double GetValueOrDefault(string key, double defaultValue);
        decimal GetValueOrDefault(string key, decimal defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        Guid GetValueOrDefault(string key, Guid defaultValue);

        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, double value);
        bool AddOrUpdateValue(string key, decimal value);
        bool AddOrUpdateValue(string key, DateTime value);
        bool AddOrUpdateValue(string key, Guid value);

        bool Contains(string key);
        void Remove(string key);
        void Clear();
    }
}
