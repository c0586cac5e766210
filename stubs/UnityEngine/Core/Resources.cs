// Stand-in for UnityEngine.Resources: loads assets and prefabs from JSON files under Host.ResourcesPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        // Unity's Resources paths ignore case; so does this cache.
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, List<Type>> s_types;
        const BindingFlags kMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class Context
        {
            public string strFile;
            public GameObject root;
            public readonly List<(Component, JsonElement)> components = new List<(Component, JsonElement)>();
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        /// <summary>The asset or prefab at path, or null; art the project lacks comes back as a blank placeholder.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = path.Replace('\\', '/').Trim('/');
            Object loaded = LoadFile(path);
            // A missing art asset comes back as a placeholder here, unlike Unity, where
            // Resources.Load of a path with no asset gives null; missing objects, components and
            // ScriptableObjects still give null.
            if (loaded is null)
                return IsArt(systemTypeInstance) ? Placeholder(path, systemTypeInstance) : null;
            return Adapt(loaded, systemTypeInstance);
        }

        /// <summary>The assets of type T directly in folder, sorted by file name.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = path.Replace('\\', '/').Trim('/');
            List<T> found = new List<T>();
            // Only a folder resolves here, so a path that names a single asset file yields an
            // empty array, unlike Unity, where LoadAll on a file path returns the assets in that
            // file.
            string strDir = Resolve(path, false);
            if (strDir == null)
                return found.ToArray();
            List<string> names = new List<string>();
            foreach (string strFile in Directory.GetFiles(strDir, "*.json"))
                names.Add(Path.GetFileNameWithoutExtension(strFile));
            names.Sort(StringComparer.Ordinal);
            foreach (string strName in names)
                if (Adapt(LoadFile(path.Length == 0 ? strName : path + "/" + strName), typeof(T)) is T match)
                    found.Add(match);
            return found.ToArray();
        }

        internal static void ClearCache() { s_cache.Clear(); }

        static Object Adapt(Object loaded, Type type)
        {
            if (type.IsInstanceOfType(loaded))
                return loaded;
            if (loaded is GameObject go && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return null;
        }

        // Engine art (AudioClip, Sprite, Material...): assets that are neither objects, components nor data.
        static bool IsArt(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && type != typeof(GameObject)
                && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type);
        }

        static Object Placeholder(string path, Type type)
        {
            string strKey = "?" + type.FullName + ":" + path;
            if (!s_cache.TryGetValue(strKey, out Object art))
            {
                art = (Object)Activator.CreateInstance(type, true);
                art.name = path;
                s_cache[strKey] = art;
            }
            return art;
        }

        // The file's path on disk, found without regard to case; null when missing.
        static string Resolve(string path, bool bFile)
        {
            string strFull = Path.Combine(Host.ResourcesPath, path) + (bFile ? ".json" : "");
            if (bFile ? File.Exists(strFull) : Directory.Exists(strFull))
                return strFull;
            string strDir = Host.ResourcesPath;
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length && strDir != null; i++)
            {
                bool bLast = i == parts.Length - 1;
                string strWanted = bLast && bFile ? parts[i] + ".json" : parts[i];
                string[] entries = !Directory.Exists(strDir) ? new string[0]
                    : bLast && bFile ? Directory.GetFiles(strDir) : Directory.GetDirectories(strDir);
                strDir = Array.Find(entries, e => string.Equals(Path.GetFileName(e), strWanted, StringComparison.OrdinalIgnoreCase));
            }
            return strDir;
        }

        static Object LoadFile(string path)
        {
            if (s_cache.TryGetValue(path, out Object cached))
                return cached;
            string strFile = Resolve(path, true);
            if (strFile == null)
                return null;
            string strName = Path.GetFileNameWithoutExtension(strFile);
            Context context = new Context { strFile = "Resources/" + path + ".json" };
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(strFile), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            JsonElement json = document.RootElement;
            try
            {
                if (json.TryGetProperty("type", out JsonElement typeName))
                {
                    Type type = FindType(typeName.GetString(), context);
                    if (!typeof(ScriptableObject).IsAssignableFrom(type))
                        throw new InvalidDataException(context.strFile + ": " + type.Name + " is not a ScriptableObject");
                    ScriptableObject asset = (ScriptableObject)Activator.CreateInstance(type, true);
                    asset.name = strName;
                    s_cache[path] = asset;
                    foreach (JsonProperty property in json.EnumerateObject())
                        if (property.Name != "type" && property.Name != "name")
                            SetMember(asset, property, context);
                    Host.WakeAsset(asset);
                    return asset;
                }
                // Objects and components first, then fields, so "#Child" references can point anywhere in the prefab.
                context.root = Build(json, null, context);
                context.root.name = strName;
                s_cache[path] = context.root;
                foreach ((Component component, JsonElement element) in context.components)
                    foreach (JsonProperty property in element.EnumerateObject())
                        if (property.Name != "type")
                            SetMember(component, property, context);
                return context.root;
            }
            catch
            {
                s_cache.Remove(path);
                throw;
            }
        }

        static GameObject Build(JsonElement json, Transform parent, Context context)
        {
            GameObject go = new GameObject("GameObject", true, false);
            if (json.TryGetProperty("name", out JsonElement name))
                go.name = name.GetString();
            if (parent is not null)
            {
                go.m_transform.m_parent = parent;
                parent.m_children.Add(go.m_transform);
            }
            foreach (JsonProperty property in json.EnumerateObject())
            {
                JsonElement value = property.Value;
                switch (property.Name)
                {
                    case "name":
                        break;
                    case "tag":
                        go.tag = value.GetString();
                        break;
                    case "active":
                        go.m_bActiveSelf = value.GetBoolean();
                        break;
                    case "position":
                        go.m_transform.m_localPosition = (Vector3)Convert(value, typeof(Vector3), context, go.name + ".position");
                        break;
                    case "rotation":
                        go.m_transform.m_localRotation = Quaternion.Euler((Vector3)Convert(value, typeof(Vector3), context, go.name + ".rotation"));
                        break;
                    case "scale":
                        go.m_transform.m_localScale = (Vector3)Convert(value, typeof(Vector3), context, go.name + ".scale");
                        break;
                    case "components":
                        foreach (JsonElement element in value.EnumerateArray())
                        {
                            if (!element.TryGetProperty("type", out JsonElement typeName))
                                throw new InvalidDataException(context.strFile + ": a component of '" + go.name + "' has no \"type\"");
                            Type type = FindType(typeName.GetString(), context);
                            if (!typeof(Component).IsAssignableFrom(type))
                                throw new InvalidDataException(context.strFile + ": " + type.Name + " is not a component");
                            context.components.Add((go.AddComponent(type), element));
                        }
                        break;
                    case "children":
                        foreach (JsonElement element in value.EnumerateArray())
                            Build(element, go.m_transform, context);
                        break;
                    default:
                        throw new InvalidDataException(context.strFile + ": unknown key '" + property.Name + "' on object '" + go.name + "'");
                }
            }
            return go;
        }

        static void SetMember(object target, JsonProperty property, Context context)
        {
            string strWhere = target.GetType().Name + "." + property.Name;
            for (Type level = target.GetType(); level != null; level = level.BaseType)
            {
                FieldInfo field = level.GetField(property.Name, kMembers);
                if (field != null && !field.IsStatic)
                {
                    field.SetValue(target, Convert(property.Value, field.FieldType, context, strWhere));
                    return;
                }
                PropertyInfo member = level.GetProperty(property.Name, kMembers);
                if (member != null && member.CanWrite)
                {
                    member.SetValue(target, Convert(property.Value, member.PropertyType, context, strWhere));
                    return;
                }
            }
            throw new InvalidDataException(context.strFile + ": " + target.GetType().Name + " has no field '" + property.Name + "'");
        }

        static object Convert(JsonElement json, Type type, Context context, string strWhere)
        {
            try
            {
                return ConvertValue(json, type, context, strWhere);
            }
            catch (Exception e) when (!(e is InvalidDataException))
            {
                throw new InvalidDataException(context.strFile + ": " + strWhere + ": cannot read " + json.GetRawText() + " as " + type.Name + " (" + e.Message + ")", e);
            }
        }

        static object ConvertValue(JsonElement json, Type type, Context context, string strWhere)
        {
            if (json.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string))
                return json.GetString();
            if (type == typeof(bool))
                return json.GetBoolean();
            if (type.IsEnum)
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt64());
            if (type.IsPrimitive)
                return System.Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type))
                return Reference(json.GetString(), type, context, strWhere);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                List<object> items = new List<object>();
                foreach (JsonElement element in json.EnumerateArray())
                    items.Add(Convert(element, elementType, context, strWhere + "[" + items.Count + "]"));
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(items[i], i);
                    return array;
                }
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                    list.Add(item);
                return list;
            }
            // [x, y, z] and the like: the struct's constructor taking that many numbers (Vector3, Color, Rect...).
            if (type.IsValueType && json.ValueKind == JsonValueKind.Array)
            {
                int iLength = json.GetArrayLength();
                foreach (ConstructorInfo constructor in type.GetConstructors())
                {
                    ParameterInfo[] parameters = constructor.GetParameters();
                    if (parameters.Length != iLength || !Array.TrueForAll(parameters, p => p.ParameterType.IsPrimitive))
                        continue;
                    object[] args = new object[iLength];
                    for (int i = 0; i < iLength; i++)
                        args[i] = System.Convert.ChangeType(json[i].GetDouble(), parameters[i].ParameterType, CultureInfo.InvariantCulture);
                    return constructor.Invoke(args);
                }
            }
            if (json.ValueKind == JsonValueKind.Object)
            {
                object instance = Activator.CreateInstance(type, true);
                foreach (JsonProperty property in json.EnumerateObject())
                    SetMember(instance, property, context);
                return instance;
            }
            throw new InvalidDataException(context.strFile + ": " + strWhere + ": cannot read " + json.GetRawText() + " as " + type.Name);
        }

        // "#" / "#A/B" inside the prefab being loaded, else a Resources path.
        static Object Reference(string strRef, Type type, Context context, string strWhere)
        {
            Object target;
            if (strRef.StartsWith("#"))
            {
                if (context.root is null)
                    throw new InvalidDataException(context.strFile + ": " + strWhere + ": '" + strRef + "' only works inside a prefab");
                Transform found = strRef.Length == 1 ? context.root.m_transform : context.root.m_transform.Find(strRef.Substring(1));
                if (found is null)
                    throw new InvalidDataException(context.strFile + ": " + strWhere + ": no object '" + strRef + "' in the prefab");
                target = found.m_gameObject;
            }
            else if (IsArt(type))
                target = Load(strRef, type);
            else
            {
                target = LoadFile(strRef.Replace('\\', '/').Trim('/'));
                if (target is null)
                    throw new InvalidDataException(context.strFile + ": " + strWhere + ": no file Resources/" + strRef + ".json");
            }
            Object adapted = Adapt(target, type);
            if (adapted is null)
                throw new InvalidDataException(context.strFile + ": " + strWhere + ": '" + strRef + "' is not a " + type.Name);
            return adapted;
        }

        // Classes named in JSON, by simple or full name, among the UnityEngine.Object types of every loaded assembly.
        static Type FindType(string strName, Context context)
        {
            if (s_types == null || !s_types.ContainsKey(strName))
                IndexTypes();
            if (!s_types.TryGetValue(strName, out List<Type> types))
                throw new InvalidDataException(context.strFile + ": no class named '" + strName + "'");
            if (types.Count > 1)
                throw new InvalidDataException(context.strFile + ": '" + strName + "' is ambiguous; use the full name (" + types[0].FullName + ", " + types[1].FullName + ")");
            return types[0];
        }

        static void IndexTypes()
        {
            string strStubs = typeof(Object).Assembly.GetName().Name;
            // The game's assembly may not be loaded yet when the host loads its first asset: load every
            // assembly beside this one that references the stand-ins.
            foreach (string strDll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    using (PEReader reader = new PEReader(File.OpenRead(strDll)))
                    {
                        if (!reader.HasMetadata)
                            continue;
                        MetadataReader metadata = reader.GetMetadataReader();
                        foreach (AssemblyReferenceHandle handle in metadata.AssemblyReferences)
                            if (metadata.GetString(metadata.GetAssemblyReference(handle).Name) == strStubs)
                                Assembly.Load(AssemblyName.GetAssemblyName(strDll));
                    }
                }
                catch (Exception) { }
            }
            s_types = new Dictionary<string, List<Type>>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != typeof(Object).Assembly && !Array.Exists(assembly.GetReferencedAssemblies(), r => r.Name == strStubs))
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (Type type in types)
                {
                    if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsGenericTypeDefinition)
                        continue;
                    foreach (string strKey in new[] { type.Name, type.FullName })
                    {
                        if (!s_types.TryGetValue(strKey, out List<Type> list))
                            s_types[strKey] = list = new List<Type>();
                        if (!list.Contains(type))
                            list.Add(type);
                    }
                }
            }
        }
    }
}
