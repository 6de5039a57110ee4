// Stand-in of the Unity engine: UnityEngine.PlayerPrefs, kept in prefs.json in Application.persistentDataPath.
// Changes are written by Save() (and when the player quits), as in Unity.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store s_Store;

        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        static Store Prefs
        {
            get
            {
                if (s_Store == null)
                    s_Store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : new Store();
                return s_Store;
            }
        }

        public static bool HasKey(string key) => Prefs.ints.ContainsKey(key) || Prefs.strings.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Prefs.ints.Remove(key);
            Prefs.strings.Remove(key);
        }

        public static int GetInt(string key) => Prefs.ints.TryGetValue(key, out int value) ? value : 0;

        public static void SetInt(string key, int value)
        {
            Prefs.strings.Remove(key);
            Prefs.ints[key] = value;
        }

        public static string GetString(string key, string defaultValue) => Prefs.strings.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value)
        {
            Prefs.ints.Remove(key);
            Prefs.strings[key] = value;
        }

        public static void Save()
        {
            if (s_Store != null)
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
        }
    }
}
