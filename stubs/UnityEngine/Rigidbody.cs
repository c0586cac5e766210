// Stand-in for UnityEngine.Rigidbody: spin only (torque changes angularVelocity; each frame turns the transform).
namespace UnityEngine
{
    public class Rigidbody : Component, IHostStepped
    {
        // World-space radians per second.
        public Vector3 angularVelocity;
        public float maxAngularVelocity = 7f;

        // Torque in the body's own axes. Mass and inertia are taken as 1, so Force acts like Acceleration.
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 vect3World = transform.rotation * torque;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
                vect3World *= Time.deltaTime;
            angularVelocity = Vector3.ClampMagnitude(angularVelocity + vect3World, maxAngularVelocity);
        }

        void IHostStepped.HostStep(float fDeltaTime)
        {
            float fSpeed = angularVelocity.magnitude;
            if (fSpeed > 0f)
                transform.rotation = Quaternion.AngleAxis(fSpeed * fDeltaTime * Mathf.Rad2Deg, angularVelocity / fSpeed) * transform.rotation;
        }
    }
}
