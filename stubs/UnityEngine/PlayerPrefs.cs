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
                            prefs[kv.Key] = kv.Value[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                        }
                    }
                }
                return prefs;
            }
        }

        static T Get<T>(string key, T defaultValue) => Prefs.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static void SetInt(string key, int value) => Prefs[key] = value;

        public static void Save()
        {
            // With no file set, Save writes nothing and values stay only in memory, whereas
            // Unity's Save always writes them to its platform store.
            if (file == null)
            {
                return;
            }
            var data = new Dictionary<string, string[]>();
            foreach (var kv in Prefs)
            {
                data[kv.Key] = kv.Value is int i ? new[] { "i", i.ToString(CultureInfo.InvariantCulture) } : new[] { "s", (string)kv.Value };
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
