// Stand-in for Unity's Instantiate: clones a hierarchy, copying serialized fields and remapping inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool bPlace, Vector3 position, Quaternion rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            if (original is ScriptableObject asset)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                CopyFields(asset, copy, map);
                copy.name = asset.name + "(Clone)";
                Host.WakeAsset(copy);
                return copy;
            }
            GameObject source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source is null)
                throw new NotSupportedException("Instantiate of " + original.GetType().Name + " is not supported");

            GameObject clone = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields(pair.Key, pair.Value, map);
            clone.name = source.name + "(Clone)";

            Transform placed = clone.m_transform;
            placed.AttachTo(parent);
            if (bPlace)
            {
                placed.position = position;
                placed.rotation = rotation;
            }
            else if (parent is null)
            {
                placed.position = source.m_transform.position;
                placed.rotation = source.m_transform.rotation;
            }
            // A clone of a prefab (or into an active parent) wakes now; its Start comes with the next frame.
            Host.RefreshActive(clone);
            return original is GameObject ? clone : map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            Transform from = source.m_transform;
            GameObject go = new GameObject(source.name, false, from is RectTransform);
            go.m_bActiveSelf = source.m_bActiveSelf;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            Transform to = go.m_transform;
            to.m_localPosition = from.m_localPosition;
            to.m_localRotation = from.m_localRotation;
            to.m_localScale = from.m_localScale;
            map[source] = go;
            map[from] = to;
            foreach (Component component in source.m_components)
            {
                if (component is Transform)
                    continue;
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                if (component is Behaviour behaviour)
                    ((Behaviour)copy).m_bEnabled = behaviour.m_bEnabled;
                go.Attach(copy);
                map[component] = copy;
            }
            foreach (Transform child in from.m_children)
            {
                Transform childCopy = CloneTree(child.m_gameObject, map).m_transform;
                childCopy.m_parent = to;
                to.m_children.Add(childCopy);
            }
            return go;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in SerializedFields(source.GetType()))
                if (TryCopy(field.GetValue(source), map, out object value))
                    field.SetValue(target, value);
        }

        // As Unity's serializer leaves them: serialized strings, arrays and lists left unset are empty, not null.
        internal static void FillSerializedDefaults(object target)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                if (field.GetValue(target) != null)
                    continue;
                // A null field of a [Serializable] class type stays null here, while Unity's
                // serializer gives such a field a new instance.
                if (field.FieldType == typeof(string))
                    field.SetValue(target, "");
                else if (field.FieldType.IsArray)
                    field.SetValue(target, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(target, Activator.CreateInstance(field.FieldType));
            }
        }

        // What Unity would serialize: public or [SerializeField] instance fields, never the core's bookkeeping.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] cached))
                return cached;
            List<FieldInfo> fields = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type level = type; level != null && level != typeof(MonoBehaviour) && level != typeof(Behaviour)
                 && level != typeof(Component) && level != typeof(ScriptableObject) && level != typeof(Object) && level != typeof(object);
                 level = level.BaseType)
            {
                foreach (FieldInfo field in level.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                        fields.Add(field);
                }
            }
            return s_fields[type] = fields.ToArray();
        }

        // Copies one serialized value: references into the cloned hierarchy point to the clones,
        // arrays, lists and [Serializable] classes are copied; values Unity cannot serialize are skipped.
        static bool TryCopy(object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            // A struct is copied as one value, so a serialized struct that holds a reference into
            // the cloned hierarchy still points at the original, whereas Unity remaps such
            // references inside structs too.
            if (value == null || value is string || value.GetType().IsValueType)
                return true;
            if (value is Object obj)
            {
                if (map.TryGetValue(obj, out Object mapped))
                    copy = mapped;
                return true;
            }
            if (value is Delegate)
                return false;
            Type type = value.GetType();
            if (value is Array array)
            {
                Array newArray = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (!TryCopy(array.GetValue(i), map, out object element))
                        return false;
                    newArray.SetValue(element, i);
                }
                copy = newArray;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList newList = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    if (!TryCopy(item, map, out object element))
                        return false;
                    newList.Add(element);
                }
                copy = newList;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return true;
            }
            return false;
        }
    }
}
