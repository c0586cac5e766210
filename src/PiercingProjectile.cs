using UnityEngine;

/// <summary>
/// A bullet that passes through every zombie in its way, hurting each.
/// </summary>
public class PiercingProjectile : MonoBehaviour
{
    public float fDamage;
}
