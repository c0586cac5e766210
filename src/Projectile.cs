using UnityEngine;

/// <summary>
/// A bullet; it is spent on the first zombie it hits (the zombie deactivates it).
/// </summary>
public class Projectile : MonoBehaviour
{
    public float fDamage;
}
