// Stand-in for UnityEngine.Component and Behaviour: a part of a GameObject, reaching its siblings through it.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject?.m_transform; } }

        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

        public override string name
        {
            // A component without a GameObject keeps its own name in this stub; in Unity every
            // component sits on a GameObject and reads and writes that GameObject's name.
            get { return m_gameObject is null ? base.name : m_gameObject.name; }
            set { if (m_gameObject is null) base.name = value; else m_gameObject.name = value; }
        }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        internal bool m_bEnabled = true;

        /// <summary>Switching a MonoBehaviour on an active object sends it OnEnable / OnDisable.</summary>
        public bool enabled
        {
            get { return m_bEnabled; }
            set
            {
                if (m_bEnabled == value)
                    return;
                m_bEnabled = value;
                if (this is MonoBehaviour behaviour)
                {
                    if (value)
                        Host.Wake(behaviour);
                    else
                        Host.Disable(behaviour);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_bEnabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
    }
}
