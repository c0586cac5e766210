// Stand-in for UnityEngine.Collider and BoxCollider: no physics; the Host reports contacts.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider { }
}
