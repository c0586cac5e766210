using UnityEngine;

public class Rain_KillParticles : MonoBehaviour
{
    private void Start()
    {
        //Load and apply collider to the particle system's collider module.
        GetComponent<ParticleSystem>().trigger.SetCollider(0, EnvironmentLoader.instance.colliderFloorKillBox);
    }
}
