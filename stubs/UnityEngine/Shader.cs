// Stand-in for UnityEngine.Shader: Find knows the names listed in Resources/Shaders.json; property ids per name.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shadersFound = new Dictionary<string, Shader>();
        static HashSet<string> knownNames;
        static string strKnownNamesFile;

        internal Shader() { }

        // The same shader object for the same name; null for a name the project does not hold.
        public static Shader Find(string strName)
        {
            if (strName == null || !KnownNames().Contains(strName))
                return null;
            Shader shader;
            if (!shadersFound.TryGetValue(strName, out shader) || shader == null)
            {
                shader = new Shader { name = strName };
                shadersFound[strName] = shader;
            }
            return shader;
        }

        /// <summary>
        /// Ids are 1, 2, 3… in the order names are first asked for, and they last as long as the
        /// process because the table is static. Unity also keeps a name's id fixed during a run,
        /// but its numbers are its own.
        /// </summary>
        public static int PropertyToID(string strName)
        {
            int iId;
            if (!propertyIds.TryGetValue(strName, out iId))
            {
                iId = propertyIds.Count + 1;
                propertyIds[strName] = iId;
            }
            return iId;
        }

        internal static string PropertyName(int iId)
        {
            foreach (KeyValuePair<string, int> pair in propertyIds)
                if (pair.Value == iId)
                    return pair.Key;
            return "#" + iId;
        }

        // Shaders.json is {"shaders": ["Hidden/Post FX/Bloom", ...]} or a bare array; read again
        // if the Resources folder changes.
        static HashSet<string> KnownNames()
        {
            string strFile = Path.Combine(Host.ResourcesPath, "Shaders.json");
            if (knownNames != null && strFile == strKnownNamesFile)
                return knownNames;
            knownNames = new HashSet<string>();
            strKnownNamesFile = strFile;
            if (File.Exists(strFile))
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(strFile)))
                {
                    JsonElement list = doc.RootElement;
                    if (list.ValueKind == JsonValueKind.Object && !list.TryGetProperty("shaders", out list))
                        return knownNames;
                    if (list.ValueKind == JsonValueKind.Array)
                        foreach (JsonElement item in list.EnumerateArray())
                            if (item.ValueKind == JsonValueKind.String)
                                knownNames.Add(item.GetString());
                }
            }
            return knownNames;
        }
    }
}
