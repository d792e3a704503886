// Stand-in for Xamarin.Essentials SecureStorage and Preferences: both kept as JSON in LocalApplicationData/Abfallkalender/essentials.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Values are written as plain text into the shared JSON file, unlike Xamarin.Essentials, which
    /// keeps SecureStorage values in the platform keychain or keystore.
    /// </summary>
    public static class SecureStorage
    {
        /// <summary>The stored value, or null when the key was never set.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(StoreFile.Get("SecureStorage", key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            StoreFile.Set("SecureStorage", key, value);
            return Task.CompletedTask;
        }
    }

    public static class Preferences
    {
        public static bool ContainsKey(string key) => StoreFile.Get("Preferences", key) != null;

        public static string Get(string key, string defaultValue) => StoreFile.Get("Preferences", key) ?? defaultValue;
    }

    /// <summary>One JSON file { section: { key: value } }; its path is read on each call, so XDG_DATA_HOME may change.</summary>
    static class StoreFile
    {
        static readonly object gate = new object();

        static string PathNow()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify), "Abfallkalender");
            return Path.Combine(folder, "essentials.json");
        }

        static Dictionary<string, Dictionary<string, string>> Load(string file) =>
            File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file)) ?? new Dictionary<string, Dictionary<string, string>>()
                : new Dictionary<string, Dictionary<string, string>>();

        public static string Get(string section, string key)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
                return Load(PathNow()).TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : null;
        }

        public static void Set(string section, string key, string value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (gate)
            {
                string file = PathNow();
                var all = Load(file);
                if (!all.TryGetValue(section, out var values)) all[section] = values = new Dictionary<string, string>();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                string temp = file + ".tmp";
                File.WriteAllText(temp, JsonConvert.SerializeObject(all, Formatting.Indented));
                if (File.Exists(file)) File.Replace(temp, file, null); else File.Move(temp, file);
            }
        }
    }
}
