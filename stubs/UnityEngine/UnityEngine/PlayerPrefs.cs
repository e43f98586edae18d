// Stand-in for the Unity engine's PlayerPrefs (the engine is not available here).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Saved settings: in memory, written through to the text file at FilePath when one is set
    /// (one line per key: "i" or "s", a tab, the key, a tab, the value; \, tab and line breaks
    /// escaped with a backslash).
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        private static string s_FilePath;

        // Setting it replaces the prefs in memory with the file's (none if there is no file yet);
        // null keeps them in memory only.
        public static string FilePath
        {
            set
            {
                s_FilePath = value;
                if (value == null)
                    return;
                s_Values.Clear();
                if (!File.Exists(value))
                    return;
                foreach (string line in File.ReadAllLines(value))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length != 3)
                        continue;
                    string key = Unescape(parts[1]);
                    string text = Unescape(parts[2]);
                    int i;
                    if (parts[0] == "i" && int.TryParse(text, out i))
                        s_Values[key] = i;
                    else if (parts[0] == "s")
                        s_Values[key] = text;
                }
            }
        }

        public static bool HasKey(string key)
        {
            return s_Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return s_Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return s_Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            s_Values[key] = value;
            Write();
        }

        public static void SetString(string key, string value)
        {
            s_Values[key] = value ?? string.Empty;
            Write();
        }

        internal static void ClearMemory()
        {
            s_Values.Clear();
            s_FilePath = null;
        }

        private static void Write()
        {
            if (s_FilePath == null)
                return;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in s_Values)
            {
                sb.Append(kv.Value is int ? "i" : "s").Append('\t').Append(Escape(kv.Key)).Append('\t')
                    .Append(Escape(kv.Value is int ? ((int)kv.Value).ToString() : (string)kv.Value)).Append('\n');
            }
            File.WriteAllText(s_FilePath, sb.ToString());
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
