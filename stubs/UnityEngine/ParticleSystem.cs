// Stand-in for UnityEngine.ParticleSystem: no particles; logs Play and keeps the trigger module's colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        readonly List<Component> triggerColliders = new List<Component>();

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            if (gameObject.activeInHierarchy)
                Host.Log("PARTICLES " + gameObject.name + ": play");
        }

        public TriggerModule trigger { get { return new TriggerModule(this); } }

        // A view onto the system, like Unity's module structs: changes go to the system itself.
        public struct TriggerModule
        {
            readonly ParticleSystem system;

            internal TriggerModule(ParticleSystem system) { this.system = system; }

            public void SetCollider(int iIndex, Component collider)
            {
                List<Component> colliders = system.triggerColliders;
                while (colliders.Count <= iIndex)
                    colliders.Add(null);
                colliders[iIndex] = collider;
            }

            public Component GetCollider(int iIndex)
            {
                return iIndex < system.triggerColliders.Count ? system.triggerColliders[iIndex] : null;
            }
        }
    }
}
