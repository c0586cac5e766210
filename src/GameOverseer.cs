/*
 * Holds the global pause and resume logic, a three step countdown that runs before play resumes,
 * and the reset of enemy prefab movement values to the ones set in the inspector. ToggleTime(2)
 * starts the countdown, Update advances it once a second and resumes play when it ends, and
 * ToggleTime(0) pauses at once and cancels any running countdown. Both restart methods start a
 * level reset, and only RestartLevel also asks for a cloud save.
 */
using UnityEngine;
using UnityEngine.AI;

public class GameOverseer : MonoBehaviour
{
    #region FIELDS

    internal static GameOverseer instance = null;
    public static bool bIsDebugging;
    internal static bool bCanStartGame;
    [Header("Prefab Default Values")]
    [SerializeField, Tooltip("Ordered as per WaveSpawner prefabs")]
    internal float[] fAgentSpeed, fAgentAngularSpeed, fAgentAcceleration;
    [Header("Countdown Timer")]
    private bool bCountdownActive;
    private float fLastCountdownCheck;
    private int iCountdownRemaining;
    public Transform transformCountdown;

    #endregion FIELDS

    private void Awake()
    {
        instance = this;
        ResetCharacterPrefabs();
    }

    private void Update()
    {
        // Unscaled time keeps advancing while Time.timeScale is 0, so the countdown still runs
        // during a pause.
        if (bCountdownActive && Time.unscaledTime > fLastCountdownCheck)
        {
            if (iCountdownRemaining == 0)
            {
                bCountdownActive = false;
                Time.timeScale = 1f;
                transformCountdown.GetChild(2).gameObject.SetActive(false);

                BGMusic.instance.SetVolume(1f);
                Player_Movement.instance.bGamePaused = false;
                GameServicesHandler.instance.ManualPauseTime(false);
            }
            else
            {
                // Trace: remaining goes from 2 to 1, hiding child 0 and showing child 1. On the
                // next tick it goes from 1 to 0, hiding child 1 and showing child 2. A tick later
                // remaining is 0, so play resumes and child 2 is hidden.
                iCountdownRemaining--;

                //start at 2, minus 2, count down to 1, trigger (3 minus 3) = 0 = go.
                //Switch to corresponding number
                if (1- iCountdownRemaining > -1)
                    transformCountdown.GetChild(1 - iCountdownRemaining).gameObject.SetActive(false);
                transformCountdown.GetChild(2 - iCountdownRemaining).gameObject.SetActive(true);
                fLastCountdownCheck = Time.unscaledTime + 1f;
            }
        }
    }

    internal void ResetCharacterPrefabs()
    {
        EnemyBehaviour.fFetchTargetInterval = 1.2f;
        WaveSpawner.fTimeBetweenSpawnsIncrease = 0f;

        // Restores speed, angular speed and acceleration on each prefab's NavMeshAgent from the
        // array entries with the same index.
        for (int i = 0; i < WaveSpawner.instance.gameobjZombie.Length; i++)
        {
            WaveSpawner.instance.gameobjZombie[i].GetComponent<NavMeshAgent>().speed = fAgentSpeed[i];
            WaveSpawner.instance.gameobjZombie[i].GetComponent<NavMeshAgent>().angularSpeed = fAgentAngularSpeed[i];
            WaveSpawner.instance.gameobjZombie[i].GetComponent<NavMeshAgent>().acceleration = fAgentAcceleration[i];
        }
    }

    public void ToggleTime(int iMode)
    {
        // Mode 2 only starts the countdown and leaves timeScale as it is, so play stays frozen
        // until the countdown ends.
        if (iMode == 2)
        {
            bCountdownActive = true;
            iCountdownRemaining = 2;
            fLastCountdownCheck = Time.unscaledTime + 1f;
            transformCountdown.GetChild(0).gameObject.SetActive(true);

            //lower background music while counting down
            BGMusic.instance.SetVolume(0.6f);
        }

        if (iMode == 1)
        {
            Time.timeScale = 1f;
            Player_Movement.instance.bGamePaused = false;
            GameServicesHandler.instance.ManualPauseTime(false);
        }
        else if (iMode == 0)
        {
            Time.timeScale = 0f;
            bCountdownActive = false;
            for (int i = 0; i < 3; i++)
                transformCountdown.GetChild(i).gameObject.SetActive(false);

            //restore background music
            BGMusic.instance.SetVolume(1f);
            Player_Movement.instance.bGamePaused = true;
            GameServicesHandler.instance.ManualPauseTime(true);
        }
    }

    public void RestartLevel()
    {
        GameSceneManager.instance.InitiateReset();
        GameServicesHandler.instance.TentativeCloudSave();
        UIManager.instance.bGameInProgress = false;
    }

    public void RestartLevelNoCloudSave()
    {
        GameSceneManager.instance.InitiateReset();
        UIManager.instance.bGameInProgress = false;
    }
}
