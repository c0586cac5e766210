using System;
using UnityEngine;
using PathologicalGames;

/// <summary>
/// Runs one wave per level through its four WaveSubSpawner children (one per direction) and hands
/// over to the EnvironmentLoader once the wave is spawned and every zombie is gone.
/// </summary>
public class WaveSpawner : MonoBehaviour
{
    internal static WaveSpawner instance = null;

    [Tooltip("0 standard, 1 charger, 2 explosive, 3 heavy, 4 thrower")]
    public GameObject[] gameobjZombie;
    public Transform transformZombieParent;
    [Tooltip("Ascending cumulative thresholds out of 100, one per zombie")]
    public int[] iZombieSpawnRates;

    public PoolManager poolManager;

    private const int iZombiesFirstWave = 8;
    private const int iZombiesAddedPerWave = 4;
    private const float fSpawnSpeedUpPerWave = 0.005f;
    // Must stay below 0.1, the sub spawners' base repeat interval.
    private const float fMaxSpawnSpeedUp = 0.06f;

    // Read by the sub spawners when they start spawning: later waves come faster.
    internal static float fTimeBetweenSpawnsIncrease = 0f;
    // Totals over all four sub spawners for the current wave.
    internal static int iSpawnedEnemies;
    internal static int iZombiestoSpawn;

    // Every live zombie listens, so the leftovers of a wave go without reward when the next begins.
    internal event Action BeforeSpawnNewWave;

    // True from the start of a wave until it is cleared or called off.
    internal bool bWaveInProgress;
    // Set once the whole wave has been spawned; from then on an empty zombie parent clears the level.
    private bool bAwaitingClearedLevel;

    private WaveSubSpawner[] subSpawners;

    private void Awake()
    {
        instance = this;

        subSpawners = new WaveSubSpawner[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            subSpawners[i] = transform.GetChild(i).GetComponent<WaveSubSpawner>();
        }
    }

    private void Update()
    {
        // The zombies' Destroy is deferred to the end of the frame, so the last kill shows up
        // here one frame later.
        if (bAwaitingClearedLevel && transformZombieParent.childCount == 0 && !GameSceneManager.instance.bPlayerDied)
        {
            bAwaitingClearedLevel = false;
            bWaveInProgress = false;

            EnvironmentLoader.instance.LoadNextLevel();
        }
    }

    /// <summary>
    /// Started by the player reaching the level's target. A repeated wave (after a revive) keeps
    /// its number, so a revive does not make the run harder.
    /// </summary>
    internal void SpawnNewWave(bool bRepeatWave)
    {
        if (BeforeSpawnNewWave != null)
        {
            BeforeSpawnNewWave();
        }

        // The sub spawners' points are laid out around this object, so it goes where the player
        // stands for the wave.
        transform.position = UIManager.instance.transformPlayerMovementTarget.position;

        // The label is the wave count: FireWall parses it for its speed and a reset writes "0".
        int iWave = int.Parse(GameSceneManager.instance.textWaveNumber.text);
        if (!bRepeatWave || iWave == 0)
        {
            iWave++;
        }
        GameSceneManager.instance.textWaveNumber.text = iWave.ToString();

        iZombiestoSpawn = iZombiesFirstWave + (iWave - 1) * iZombiesAddedPerWave;
        iSpawnedEnemies = 0;

        // Capped below 0.1 so the sub spawners' repeat interval (0.1 - this) stays positive.
        fTimeBetweenSpawnsIncrease = Mathf.Min((iWave - 1) * fSpawnSpeedUpPerWave, fMaxSpawnSpeedUp);

        bWaveInProgress = true;
        bAwaitingClearedLevel = false;

        // Even shares; the remainder goes to the first sub spawners so the shares add up.
        int iShare = iZombiestoSpawn / subSpawners.Length;
        int iRemainder = iZombiestoSpawn % subSpawners.Length;
        for (int i = 0; i < subSpawners.Length; i++)
        {
            subSpawners[i].CommenceZombieSpawning(iShare + (i < iRemainder ? 1 : 0));
        }
    }

    /// <summary>
    /// Called by the sub spawners once the wave total is spawned, possibly more than once.
    /// </summary>
    internal void CheckForAfterWaveSpawned()
    {
        if (bWaveInProgress)
        {
            bAwaitingClearedLevel = true;
        }
    }

    /// <summary>
    /// Also stops waiting for the level to clear: a wave called off by a death must not load the
    /// next level when its zombies are collected.
    /// </summary>
    internal void WaveReset()
    {
        bWaveInProgress = false;
        bAwaitingClearedLevel = false;

        for (int i = 0; i < subSpawners.Length; i++)
        {
            subSpawners[i].CancelInvoke();
            subSpawners[i].ClearSpawners();
        }
    }

    internal void CollectStragglerZombies()
    {
        // Straight to Destroy rather than SelfDestruct, so nothing is paid for them.
        for (int i = 0; i < transformZombieParent.childCount; i++)
        {
            Destroy(transformZombieParent.GetChild(i).gameObject);
        }
    }

    internal void SetZombieSpawnFX()
    {
        for (int i = 0; i < subSpawners.Length; i++)
        {
            subSpawners[i].LoadZombieSpawnFX();
        }
    }
}
