using UnityEngine;

/// <summary>
/// The blast of a grenade; zombies it kills pay reduced coins.
/// </summary>
public class GrenadeExplosion : MonoBehaviour
{
    public float fDamage;
}
