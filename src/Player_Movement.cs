using UnityEngine;

/// <summary>
/// Sits on child 0 of every avatar prefab. Only the copy that DeclareInstance picks is the player;
/// the carousel copies are marked with DeclareCharSelectOption and never move.
/// </summary>
public class Player_Movement : MonoBehaviour
{
    internal static Player_Movement instance = null;

    public int iMovementSpeed;
    internal Transform transformTarget;
    internal bool bPlayerReachedTarget;
    internal bool bGamePaused;

    public AudioClip sfxCharacterListing;
    public AudioClip sfxOof;

    private bool bIsCharSelectOption;
    private bool bIsDead;
    private bool bIsRunning;

    // Closer than this (horizontally) counts as standing on the target.
    private const float fArrivalDistance = 0.1f;

    internal void DeclareInstance()
    {
        instance = this;
        bIsCharSelectOption = false;

        // The zombies chase whatever is declared here.
        EnemyBehaviour.playerMovement = this;
        EnemyBehaviour.playerTransform = transform;
    }

    internal void DeclareCharSelectOption()
    {
        bIsCharSelectOption = true;
    }

    internal void PlayCharacterListingSound()
    {
        PlayClip(sfxCharacterListing);
    }

    internal void PlayOof()
    {
        PlayClip(sfxOof);
    }

    internal void OnPlayerDeath()
    {
        bIsDead = true;
        SetRunning(false);
        GetComponent<Animator>().SetTrigger("trigDeath");
        GetComponent<BoxCollider>().enabled = false;
        enabled = false;
    }

    internal void LootboxRewardLoad()
    {
        // The prize stands still at its spawn point until the next run is begun.
        transformTarget = null;
        SetRunning(false);
        GetComponent<Animator>().SetTrigger("trigLootboxReward");
    }

    private void OnEnable()
    {
        // UIManager.OnReviveConfirmed turns the dead player back on; it gets up again.
        if (bIsDead)
        {
            bIsDead = false;
            GetComponent<Animator>().SetTrigger("trigRevive");
        }
    }

    private void Update()
    {
        if (bGamePaused || bIsCharSelectOption || transformTarget == null)
        {
            return;
        }

        Transform transformAvatar = transform.parent;

        // Only the ground plane counts, so the 0.5 lift of the carousel or a target placed at a
        // different height cannot keep the player from arriving.
        Vector3 vect3Target = new Vector3(transformTarget.position.x, transformAvatar.position.y, transformTarget.position.z);

        if (Vector3.Distance(transformAvatar.position, vect3Target) > fArrivalDistance)
        {
            if (!bIsRunning)
            {
                transformAvatar.LookAt(vect3Target);
                SetRunning(true);
            }

            transformAvatar.position = Vector3.MoveTowards(transformAvatar.position, vect3Target, iMovementSpeed * Time.deltaTime);
            return;
        }

        if (bIsRunning)
        {
            SetRunning(false);
        }

        // A fresh arrival starts the level's wave. Standing on the target with no wave running
        // means the wave was called off by a revive (OnReviveConfirmed resets it and sends the
        // player back to the level start), so the same wave is fought again.
        if (!bPlayerReachedTarget)
        {
            ReachTarget(false);
        }
        else if (!WaveSpawner.instance.bWaveInProgress)
        {
            ReachTarget(true);
        }
    }

    private void ReachTarget(bool bRepeatWave)
    {
        bPlayerReachedTarget = true;

        // BeginGame doubles the speed for the first run in; every later run uses the default.
        iMovementSpeed = UIManager.instance.iPlayerDefaultMovementSpeed;

        WaveSpawner.instance.SpawnNewWave(bRepeatWave);

        EnvironmentLoader.instance.transformFireWallParent.GetChild(0).GetChild(0).GetComponent<FireWall>().KindleFireWall();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Display copies stand in the carousels and never die; a dead player's collider is off.
        if (!bIsCharSelectOption && other.tag == "FireWall")
        {
            UIManager.instance.TryActivatePlayerDeathReviveScreen("FireWall");
        }
        else if (!bIsCharSelectOption && other.tag == "Explosion")
        {
            // An explosive zombie's blast; the zombie itself has no player-contact branch.
            UIManager.instance.TryActivatePlayerDeathReviveScreen("Zombie_Explosion");
        }
    }

    private void SetRunning(bool bRunning)
    {
        // Only changes are sent, so the animator is not told the same thing every frame.
        if (bIsRunning != bRunning)
        {
            bIsRunning = bRunning;
            GetComponent<Animator>().SetBool("bIsRunning", bRunning);
        }
    }

    private void PlayClip(AudioClip sfxClip)
    {
        // Looked up each time: listing copies call this straight after Instantiate.
        AudioSource audioSource = GetComponent<AudioSource>();
        audioSource.clip = sfxClip;
        audioSource.Play();
    }
}
