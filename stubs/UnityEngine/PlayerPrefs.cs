// Stand-in for Unity's engine (UnityEngine): PlayerPrefs, kept in memory and saved to one JSON file set by the host.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string file;
        static Dictionary<string, object> prefs;

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null)
                {
                    prefs = new Dictionary<string, object>();
                    if (file != null && File.Exists(file))
                    {
                        foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)))
                        {
                            string v = kv.Value[1];
                            prefs[kv.Key] = kv.Value[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                                : kv.Value[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                        }
                    }
                }
                return prefs;
            }
        }

        static T Get<T>(string key, T defaultValue) => Prefs.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetFloat(string key, float value) => Prefs[key] = value;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void DeleteAll() => Prefs.Clear();

        public static void Save()
        {
            if (file == null)
            {
                return;
            }
            var data = new Dictionary<string, string[]>();
            foreach (var kv in Prefs)
            {
                string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                data[kv.Key] = new[] { kind, kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture) };
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, JsonSerializer.Serialize(data));
        }

        internal static void SetFile(string path)
        {
            file = path;
            prefs = null;
        }

        internal static void HostReset() => prefs = null;
    }
}
