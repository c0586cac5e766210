/*
 * Base class for every zombie enemy, holding health, rewards, spawn sound and the shared data for
 * being picked up and thrown by a thrower. Subclasses run their own Update and trigger handling,
 * then call TakeDamage and one of the three SelfDestruct variants. The static fields are shared by
 * all enemies and must be set before any Update reads the player. A thrower calls MoveToThrower
 * while walking the enemy over, then GetThrownAtTarget. After that, fEventTimer and the throw
 * fields drive the subclass Update, and LateUpdate keeps grounded enemies at a fixed height.
 */
using UnityEngine;
using UnityEngine.AI;

public abstract class EnemyBehaviour : MonoBehaviour
{
    /// <summary>
    /// Seconds between path refreshes toward the player, shared by the walking subclasses.
    /// </summary>
    internal static float fFetchTargetInterval = 1.2f;
    internal bool bIsSelectedForThrow = false;
    public NavMeshAgent agentThisAgent = null;
    public float fRemainingHealth = 0;

    internal  bool bThrowInitialised = false;
    internal float fEventTimer = 0f;
    internal Transform transformThrowTargetPos;
    internal Vector3 vect3ThrowDestPos = Vector3.zero;

    [SerializeField] int iCoinValue;
    [SerializeField] int iPointValue;

    internal static Player_Movement playerMovement = null;
    internal static Transform playerTransform = null;
    [SerializeField] GameObject gameobjDeathFX = null;

    /// <summary>
    /// Gates coins and score only; the kill counter below still rises when this is false.
    /// </summary>
    internal static bool bAllowRewards = false;
    internal static int iZombiesKilledThisGame = 0;

    // Consts
    internal const float fDivisionModifierOnExplosionDeath = 1.5f;      // Exploded enemies means their value gets divided by this value for coins gained
    /// <summary>
    /// Units per second for a thrown enemy's flight, scaled by frame time in the subclasses.
    /// </summary>
    internal const float fSpeedOfThrow = 115f;

    AudioSource audioSource = null;
    public AudioClip[] sfxZombieSpawn;


    private void Awake()
    {
        // Needs an AudioSource on this object and a non-empty clip array; the integer Random.Range
        // excludes its upper bound, so the index is always valid.
        audioSource = GetComponent<AudioSource>();
        audioSource.clip = sfxZombieSpawn[Random.Range(0,sfxZombieSpawn.Length)];
        audioSource.Play();
    }

    private void OnEnable()
    {
        // Every live enemy is removed without reward just before a new wave spawns; OnDisable
        // undoes this so a destroyed enemy is not called. WaveSpawner.instance must exist at
        // enable time.
        WaveSpawner.instance.BeforeSpawnNewWave += this.SelfDestructNoReward;
    } 

    private void OnDisable()
    {
        WaveSpawner.instance.BeforeSpawnNewWave -= this.SelfDestructNoReward;
    }
           

    internal virtual void SelfDestruct()
    {
        if (bAllowRewards)
        {
            // Full kills pay the coin value divided by 1.25; for example, iCoinValue 10 passes 8
            // coins.
            CoinSaver.instance.UpdateCoinStash(iCoinValue / 1.25f);

            GameSceneManager.instance.iPlayerScore += iPointValue;
            GameSceneManager.instance.textPlayerScore.text = GameSceneManager.instance.iPlayerScore.ToString();
        }
      
        ++iZombiesKilledThisGame;

        Instantiate(gameobjDeathFX, transform.position, Quaternion.identity);
        // The script lives on a child, so the whole parent hierarchy, including the shadow and
        // agent, is removed.
        Destroy(transform.parent.gameObject);
    }

    internal virtual void SelfDestructPartialPoints(float fPointsDivideModifier)
    {
        if (bAllowRewards)
        {
            // Coins are divided by the modifier while points stay whole; with value 9 and modifier
            // 1.5 the stash gets 6 coins.
            CoinSaver.instance.UpdateCoinStash(iCoinValue / fPointsDivideModifier / 1f);

            GameSceneManager.instance.iPlayerScore += Mathf.FloorToInt(iPointValue / 1f);
            GameSceneManager.instance.textPlayerScore.text = GameSceneManager.instance.iPlayerScore.ToString();
        }
       
        ++iZombiesKilledThisGame;

        Instantiate(gameobjDeathFX, transform.position, Quaternion.identity);
        Destroy(transform.parent.gameObject);
    }

    internal virtual void SelfDestructNoReward()
    {
        Destroy(transform.parent.gameObject);
    }

    internal virtual bool MoveToThrower(Vector3 vect3ThrowerPos)
    {
        // A disabled agent means the enemy is already thrown or detonating, so the thrower drops
        // it. Off the navmesh it still answers true without moving.
        if (!agentThisAgent.enabled)
        {
            return false;  // cancel fetching operation
        }

        if (agentThisAgent.isOnNavMesh)
        {
            agentThisAgent.SetDestination(vect3ThrowerPos);
        }

        return true;  // continue fetching operation
    }

    internal void LateUpdate()
    {
        // Only while not being held: during flight the timer is negative, so the height is pinned
        // at 0.1 every frame.
        if (fEventTimer <= 0f)
        {
            transform.parent.position = new Vector3(transform.parent.position.x, 0.1f, transform.parent.position.z);
        }
    }

    internal virtual void GetThrownAtTarget(Transform transformTargetPos)
    {
        // Turning the agent off lets Update move the transform freely and makes MoveToThrower
        // refuse further fetches.
        agentThisAgent.enabled = false;
        bIsSelectedForThrow = false;
        bThrowInitialised = true;
        // Seconds the enemy is held at the thrower's hand point before flying.
        fEventTimer = 0.65f;
        transform.parent.Find("Shadow").gameObject.SetActive(false);
        bIsShadowActive = false;
        // The collider becomes solid for the flight; the subclasses' OnTriggerEnter only handle
        // trigger contacts.
        GetComponent<BoxCollider>().isTrigger = false;
        transformThrowTargetPos = transformTargetPos;
    }

    internal bool bIsShadowActive = true;

    internal virtual bool TakeDamage(float fDamageTaken)
    {
        WeaponManager.instance.EnemyHit();

        // Health may go negative; the caller decides what to do when true comes back for zero or
        // below.
        fRemainingHealth -= fDamageTaken;

        if (fRemainingHealth <= 0f)
        {
            return true;
        }

        return false;
    }


    // Collision detection handler
    protected abstract void OnTriggerEnter(Collider other);


}
