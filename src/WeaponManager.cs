using UnityEngine;
using PathologicalGames;

/// <summary>
/// Keeps track of the weapon the player holds and gives the hit feedback. Needs an AudioPlayer
/// (and its AudioSource) on the same object.
/// </summary>
public class WeaponManager : MonoBehaviour
{
    internal static WeaponManager instance = null;

    public PoolManager poolManager;

    public AudioClip sfxEnemyHit;

    // The weapon in the player's hands; null when unarmed.
    internal GameObject gameobjCurrentWeapon;

    private AudioPlayer audioPlayer;

    private void Awake()
    {
        instance = this;
        audioPlayer = GetComponent<AudioPlayer>();
    }

    /// <summary>
    /// A run starts unarmed and a dead player drops what it held.
    /// </summary>
    internal void ClearWeapon()
    {
        if (gameobjCurrentWeapon != null)
        {
            gameobjCurrentWeapon.SetActive(false);
        }

        gameobjCurrentWeapon = null;
    }

    /// <summary>
    /// The revive screen does not clear the weapon, so the revived player takes it up again.
    /// </summary>
    internal void RenewCurrentWeapon()
    {
        if (gameobjCurrentWeapon != null)
        {
            gameobjCurrentWeapon.SetActive(true);
        }
    }

    internal void EnemyHit()
    {
        audioPlayer.PlaySound(sfxEnemyHit);
    }
}
