// Stand-in for Xam.Plugins.Settings (not served here): CrossSettings.Current, a string map kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool Contains(string key);
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
        void Clear();
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        static readonly Lazy<ISettings> current = new Lazy<ISettings>(() => new FileSettings());
        public static ISettings Current => current.Value;
    }

    class FileSettings : ISettings
    {
        readonly string path = Environment.GetEnvironmentVariable("IXNELIO_SETTINGS") is { Length: > 0 } p ? p : Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "IxneLio", "settings.json");
        readonly Dictionary<string, string> values;

        public FileSettings() =>
            values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public string GetValueOrDefault(string key, string defaultValue) { lock (values) return values.TryGetValue(key, out var v) ? v : defaultValue; }
        /// <summary>
        /// Each write saves the whole map as one JSON file, which is read once at first use; the
        /// plugin keeps each key in the platform's own preferences instead.
        /// </summary>
        public bool AddOrUpdateValue(string key, string value) { lock (values) { values[key] = value; Save(); } return true; }
        public void Clear() { lock (values) { values.Clear(); Save(); } }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }
}
