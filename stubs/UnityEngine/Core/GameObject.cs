// Stand-in for UnityEngine.GameObject: a named, tagged, activatable holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_bActiveSelf = true;
        // Prefabs loaded from Resources live outside the scene: never active in hierarchy, no lifecycle calls.
        internal bool m_bPrefab;

        public GameObject(string name) : this(name, false, false) { Host.AddRoot(this); }

        public GameObject(string name, params Type[] components)
            : this(name, false, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            Host.AddRoot(this);
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type))
                    AddComponent(type);
        }

        // Not registered in the scene: the caller (Resources, Instantiate) places it.
        internal GameObject(string strName, bool bPrefab, bool bRectTransform)
        {
            name = strName;
            m_bPrefab = bPrefab;
            m_transform = bRectTransform ? new RectTransform() : new Transform();
            Attach(m_transform);
        }

        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the Tag
        /// Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Transform transform { get { return m_transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_bActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_bDestroyed || !m_bActiveSelf)
                    return false;
                Transform parent = m_transform.m_parent;
                return parent is null ? !m_bPrefab : parent.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_bActiveSelf == value || m_bDestroyed)
                return;
            m_bActiveSelf = value;
            Host.RefreshActive(this);
        }

        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && !(m_transform is RectTransform))
                m_transform.ReplaceWithRectTransform();
            if (typeof(Transform).IsAssignableFrom(componentType))
                return m_transform;
            Component component = (Component)Activator.CreateInstance(componentType, true);
            Cloner.FillSerializedDefaults(component);
            Attach(component);
            if (component is MonoBehaviour behaviour)
                Host.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
                if (component is T found)
                    return found;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_components)
                if (type.IsInstanceOfType(component))
                    return component;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in m_components)
                if (component is T match)
                    found.Add(match);
            return found.ToArray();
        }

        /// <summary>Depth first from this object; only objects active in the hierarchy count unless asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return default(T);
            T found = GetComponent<T>();
            if (found != null)
                return found;
            foreach (Transform child in m_transform.m_children)
            {
                found = child.m_gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { Host.SendMessage(this, methodName); }

        // ---- Finding ----

        /// <summary>An active object by name, or by path "A/B" (a leading '/' means A is a root).</summary>
        public static GameObject Find(string name)
        {
            bool bFromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject candidate in Host.SceneObjects())
            {
                if (candidate.name != parts[parts.Length - 1] || !candidate.activeInHierarchy)
                    continue;
                Transform ancestor = candidate.m_transform;
                int i = parts.Length - 2;
                for (; i >= 0; i--)
                {
                    ancestor = ancestor.m_parent;
                    if (ancestor is null || ancestor.m_gameObject.name != parts[i])
                        break;
                }
                if (i < 0 && (!bFromRoot || ancestor.m_parent is null))
                    return candidate;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject candidate in Host.SceneObjects())
                if (candidate.tag == tag && candidate.activeInHierarchy)
                    found.Add(candidate);
            return found.ToArray();
        }
    }
}
