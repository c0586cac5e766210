// Stand-in for UnityEngine.AI.NavMeshAgent: no navmesh; each frame walks straight to the destination at speed.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour, IHostStepped
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float acceleration = 8f;

        Vector3 vect3Destination;
        Vector3 vect3Velocity;

        public bool hasPath { get; private set; }

        // The whole world counts as navmesh, so an enabled agent on an active object is on it.
        public bool isOnNavMesh { get { return enabled && gameObject.activeInHierarchy; } }

        // This frame's motion per second; zero when stopped, arrived or off.
        public Vector3 velocity { get { return isOnNavMesh ? vect3Velocity : Vector3.zero; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            vect3Destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            vect3Velocity = Vector3.zero;
        }

        void IHostStepped.HostStep(float fDeltaTime)
        {
            if (fDeltaTime <= 0f)
                return;
            if (!hasPath)
            {
                vect3Velocity = Vector3.zero;
                return;
            }
            Vector3 vect3From = transform.position;
            Vector3 vect3To = Vector3.MoveTowards(vect3From, vect3Destination, speed * fDeltaTime);
            transform.position = vect3To;
            Vector3 vect3Flat = new Vector3(vect3To.x - vect3From.x, 0f, vect3To.z - vect3From.z);
            if (vect3Flat.sqrMagnitude > 0.000001f)
                transform.rotation = Quaternion.LookRotation(vect3Flat);
            if (vect3To == vect3Destination)
                ResetPath();
            else
                vect3Velocity = (vect3To - vect3From) / fDeltaTime;
        }
    }
}
