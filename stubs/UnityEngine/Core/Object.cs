// Stand-in for UnityEngine.Object: names, "destroyed means null", Instantiate and deferred Destroy.
namespace UnityEngine
{
    /// <summary>
    /// Equals here is plain reference identity, so a destroyed object's Equals(null) gives false,
    /// unlike Unity, where Equals follows the same destroyed-counts-as-null rule as == and gives
    /// true.
    /// </summary>
    public class Object
    {
        static int s_iNextId;

        string m_strName = "";
        readonly int m_iId = ++s_iNextId;

        // Set when the destroy really happens (end of frame for Destroy); from then on the object == null.
        internal bool m_bDestroyed;
        // Guards against a second destroy from inside OnDisable/OnDestroy.
        internal bool m_bDestroying;

        public virtual string name { get { return m_strName; } set { m_strName = value; } }

        public HideFlags hideFlags { get; set; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return m_iId; }

        static bool IsNull(Object obj) { return (object)obj == null || obj.m_bDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool bNullA = IsNull(a), bNullB = IsNull(b);
            if (bNullA || bNullB)
                return bNullA && bNullB;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object obj) { return !IsNull(obj); }

        // ---- Instantiate ----

        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, default, default); }

        public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, default, default); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Instantiate(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // ---- Destroy ----

        /// <summary>Destroys at the end of the frame: until then the object still counts as alive.</summary>
        public static void Destroy(Object obj) { Host.QueueDestroy(obj); }

        public static void DestroyImmediate(Object obj) { Host.DestroyNow(obj); }
    }
}
