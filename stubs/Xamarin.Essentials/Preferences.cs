// Stand-in for Xamarin.Essentials.Preferences: the app's key-value settings, kept in the JSON file
// preferences.json in the device's data folder (Environment.SpecialFolder.LocalApplicationData).
// The file is read on every call, so another process sees what this one wrote.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Gate = new object();

        static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "preferences.json");

        public static bool ContainsKey(string key)
        {
            lock (Gate) return Load().ContainsKey(key);
        }

        public static void Remove(string key)
        {
            lock (Gate)
            {
                var all = Load();
                if (all.Remove(key)) Save(all);
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, t => t.ToObject<string>());
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, t => t.ToObject<bool>());
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, t => t.ToObject<int>());

        // DateTime is kept as its round-trip ("o") text, which keeps its ticks and Kind.
        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue,
            t => DateTime.ParseExact(t.ToObject<string>(), "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));

        // As on a phone, setting a null string removes the key.
        public static void Set(string key, string value) { if (value == null) Remove(key); else Write(key, value); }
        public static void Set(string key, bool value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);
        public static void Set(string key, DateTime value) => Write(key, value.ToString("o", CultureInfo.InvariantCulture));

        static T Read<T>(string key, T defaultValue, Func<JToken, T> convert)
        {
            lock (Gate) return Load().TryGetValue(key, out var token) ? convert(token) : defaultValue;
        }

        static void Write(string key, JToken value)
        {
            lock (Gate)
            {
                var all = Load();
                all[key] = value;
                Save(all);
            }
        }

        static JObject Load()
        {
            var path = FilePath;
            if (!File.Exists(path)) return new JObject();
            using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        static void Save(JObject all)
        {
            var path = FilePath;
            var temp = path + ".tmp";
            File.WriteAllText(temp, all.ToString(Formatting.Indented));
            if (File.Exists(path)) File.Replace(temp, path, null);
            else File.Move(temp, path);
        }
    }
}
