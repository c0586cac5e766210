using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Owns the run's score and wave labels, the start-up load and the reset between runs.
/// </summary>
public class GameSceneManager : MonoBehaviour
{
    internal static GameSceneManager instance;

    public Text textWaveNumber;
    public Text textPlayerScore;

    internal int iPlayerScore;

    internal bool bPlayerDied;

    /// <summary>
    /// Set when a cloud save was chosen; the next reset writes it to disk and reloads instead.
    /// </summary>
    internal bool bWritingFromCloud;

    internal event Action AfterResetLevel;

    /// <summary>
    /// Set by Start when the save held no select entries and the Default content was unlocked.
    /// </summary>
    internal bool bFirstRun;

    [SerializeField]
    private Animator animScreenFlash;

    // EndGame's touch blocker stays up until the new player spawns, so no run begins without one.
    private const float fPlayerRespawnDelay = 0.5f;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Must be the first Start in the scene: the other Starts (the player spawn among them) use
    /// what the load sets.
    /// </summary>
    private void Start()
    {
        SaveManager.instance.ReadAll();

        // Decided from what was read, not from the file's size: an unreadable file, or a wipe
        // followed by another script's write, holds no select entries either.
        bFirstRun = !HasEntry(CharacterSelect.instance) && !HasEntry(CharacterSkinSelect.instance) && !HasEntry(EnvironmentSelect.instance);

        SaveManager.LoadAll();

        // Nothing is unlocked by the loads alone, so a new (or wiped) save unlocks the Default
        // content and is written at once.
        if (bFirstRun)
        {
            CharacterSelect.instance.LoadDefaults(true);
            CharacterSkinSelect.instance.LoadDefaults(true);
            EnvironmentSelect.instance.LoadDefaults(true);

            SaveManager.SaveAll();
            SaveManager.instance.WriteAll();
        }
    }

    private bool HasEntry(Persistent persistent)
    {
        string strEntry = null;
        return SaveManager.instance.saveData.Load(persistent.strUniqueIdentifier, ref strEntry);
    }

    /// <summary>
    /// The stash is floored first: CoinSaver saves on PlayerHasDied and can only parse a whole
    /// number.
    /// </summary>
    internal void OnPlayerDeath(string strCauseOfDeath)
    {
        CoinSaver.instance.FloorCurrentCoinStash();
        UIManager.instance.OnPlayerDeath(strCauseOfDeath);
    }

    internal void InitiateScreenFlash()
    {
        animScreenFlash.SetTrigger("trigFlash");
    }

    internal void InitiateReset()
    {
        // FinishWritingDataFromCloudAndReload restarts the level again once the file is written,
        // so this pass only hands over.
        if (bWritingFromCloud)
        {
            bWritingFromCloud = false;
            GameServicesHandler.instance.FinishWritingDataFromCloudAndReload();
            return;
        }

        WaveSpawner.instance.WaveReset();
        WaveSpawner.instance.CollectStragglerZombies();

        iPlayerScore = 0;
        textPlayerScore.text = "0";
        textWaveNumber.text = "0";

        bPlayerDied = false;

        // After a cloud load the selected environment may differ from the one built last.
        ZREnvironment environment = EnvironmentLoader.currentEnvironment;
        if (EnvironmentLoader.instance.bResetData)
        {
            environment = EnvironmentSelect.instance.selectedEnvironment;
            EnvironmentLoader.instance.bResetData = false;
        }
        // The map randomiser has no other caller; like the character one at each respawn, it picks
        // afresh for every new run.
        if (EnvironmentSelect.instance.bRandomiseEnv)
        {
            EnvironmentSelect.instance.SelectAndApplyRandomEnvironment();
            environment = EnvironmentSelect.instance.selectedEnvironment;
        }
        EnvironmentLoader.instance.UpdateEnvironment(environment);

        // BeginGame empties the character list, so it is reloaded before the player respawns.
        CharacterSelect.instance.LoadAvailableCharacters();
        CharacterSelect.instance.DelayedInstantiateInitialPlayer(fPlayerRespawnDelay);

        Time.timeScale = 1f;

        if (AfterResetLevel != null)
        {
            AfterResetLevel();
        }
    }
}
