// Stand-in for Unity's UnityEngine.PlayerPrefs: real, kept in a file "PlayerPrefs.txt" under Application.DataRoot.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static Dictionary<string, object> s_Values;
        static string s_LoadedFrom;

        static string FilePath => Path.Combine(Application.DataRoot, "PlayerPrefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values != null && s_LoadedFrom == path) return s_Values;
                s_Values = new Dictionary<string, object>();
                s_LoadedFrom = path;
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        string key = Unescape(parts[1]), value = Unescape(parts[2]);
                        switch (parts[0])
                        {
                            case "i": if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) s_Values[key] = i; break;
                            case "f": if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) s_Values[key] = f; break;
                            case "s": s_Values[key] = value; break;
                        }
                    }
                }
                return s_Values;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each set, and each DeleteKey that removes a key, rewrites the whole file at once, while
        /// Unity keeps changes in memory until Save or a normal quit.
        /// </summary>
        static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; Save(); } }
        static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }

        public static void Save()
        {
            lock (s_Lock)
            {
                var sb = new StringBuilder();
                foreach (var kv in Values)
                {
                    string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string value = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                    sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
                }
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
            }
        }
    }
}
