// Stand-in for Xamarin.Essentials: Preferences. Not the real library.
// The values are kept in the file "preferences.json" in the local application data folder
// (Environment.SpecialFolder.LocalApplicationData, which is $XDG_DATA_HOME or ~/.local/share on
// Linux). The file holds one JSON object; each key maps to a string, true/false or a whole number,
// for example {"persistentStorageVersion": "2.0.0", "IsFirstAppStart": false, "ThemeName": 4}.
// A test or run may write the file before the app starts; it is read afresh on every call.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object Gate = new object();

        #region Get and Set

        public static bool ContainsKey(string key)
        {
            lock (Gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public static void Clear()
        {
            lock (Gate)
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
        }

        public static string Get(string key, string defaultValue) => GetValue(key, defaultValue);

        public static bool Get(string key, bool defaultValue) => GetValue(key, defaultValue);

        public static int Get(string key, int defaultValue) => GetValue(key, defaultValue);

        public static long Get(string key, long defaultValue) => GetValue(key, defaultValue);

        /// <summary>
        /// As on a phone, setting a null string removes the key.
        /// </summary>
        public static void Set(string key, string value) => SetValue(key, value == null ? null : JsonValue.Create(value));

        public static void Set(string key, bool value) => SetValue(key, JsonValue.Create(value));

        public static void Set(string key, int value) => SetValue(key, JsonValue.Create(value));

        public static void Set(string key, long value) => SetValue(key, JsonValue.Create(value));

        #endregion

        #region File

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "preferences.json");

        private static T GetValue<T>(string key, T defaultValue)
        {
            lock (Gate)
            {
                // A missing key, like a value stored with another type, gives the default.
                return Load()[key] is JsonValue value && value.TryGetValue(out T result) ? result : defaultValue;
            }
        }

        private static void SetValue(string key, JsonNode value)
        {
            lock (Gate)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        private static JsonObject Load()
        {
            return File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)).AsObject() : new JsonObject();
        }

        #endregion
    }
}
