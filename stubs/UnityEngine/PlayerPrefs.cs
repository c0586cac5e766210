// Stand-in for UnityEngine.PlayerPrefs: typed key/value prefs kept in <persistentDataPath>/PlayerPrefs.txt.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Each key keeps its type, so GetInt on a string key gives the default, as in Unity.
        struct Entry { public char cType; public string strValue; }

        static Dictionary<string, Entry> entries;

        /// <summary>
        /// Unity keeps prefs in platform storage, such as the Windows registry or a macOS plist,
        /// not under persistentDataPath; here they are a tab-separated text file in that folder, so
        /// deleting the data folder clears them.
        /// </summary>
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, Entry> Entries
        {
            get
            {
                if (entries == null)
                    Load();
                return entries;
            }
        }

        public static int GetInt(string strKey, int iDefault = 0)
        {
            Entry entry;
            return Entries.TryGetValue(strKey, out entry) && entry.cType == 'i' ? int.Parse(entry.strValue, CultureInfo.InvariantCulture) : iDefault;
        }

        public static void SetInt(string strKey, int iValue) { Set(strKey, 'i', iValue.ToString(CultureInfo.InvariantCulture)); }

        public static void DeleteKey(string strKey)
        {
            if (Entries.Remove(strKey))
                Save();
        }

        static void Set(string strKey, char cType, string strValue)
        {
            Entries[strKey] = new Entry { cType = cType, strValue = strValue };
            Save();
        }

        // Unity writes on quit; here every change is written at once so a crash loses nothing.
        public static void Save()
        {
            var keys = new List<string>(Entries.Keys);
            keys.Sort(System.StringComparer.Ordinal);
            var strbuild = new StringBuilder();
            foreach (string strKey in keys)
                strbuild.Append(entries[strKey].cType).Append('\t').Append(Escape(strKey)).Append('\t').Append(Escape(entries[strKey].strValue)).Append('\n');
            File.WriteAllText(FilePath, strbuild.ToString());
        }

        // Drops what is in memory; the next call reads the file of the current data folder.
        internal static void Reload() { entries = null; }

        static void Load()
        {
            entries = new Dictionary<string, Entry>();
            if (!File.Exists(FilePath))
                return;
            foreach (string strLine in File.ReadAllLines(FilePath))
            {
                string[] parts = strLine.Split('\t');
                if (parts.Length == 3 && parts[0].Length == 1)
                    entries[Unescape(parts[1])] = new Entry { cType = parts[0][0], strValue = Unescape(parts[2]) };
            }
        }

        static string Escape(string str)
        {
            return str.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string str)
        {
            var strbuild = new StringBuilder();
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] != '\\' || i + 1 == str.Length)
                {
                    strbuild.Append(str[i]);
                    continue;
                }
                char c = str[++i];
                strbuild.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return strbuild.ToString();
        }
    }
}
