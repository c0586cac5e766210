using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the player's reward chests and runs the lootbox screen: a chest opens into a random
/// locked Loot character, skin or environment, which the player can claim, keep the previous
/// choice instead, or reroll through a rewarded video.
/// </summary>
public class LootboxCount : Persistent
{
    internal static LootboxCount instance;

    // Prize kinds; each is also the index of its smoke under the chest's child 1.
    private const int iContentsCharacter = 0;
    private const int iContentsSkin = 1;
    private const int iContentsEnvironment = 2;

    [Header("Chests")]
    public int iLootboxPrice;
    public int iCurrentLootboxCount;
    public Text textLootboxCount;

    /// <summary>
    /// Kind of the last prize: 0 character, 1 skin, 2 environment. LootboxAnimEvents plays the
    /// smoke with this index.
    /// </summary>
    internal int iLootboxContents;

    [Header("Audio")]
    public AudioClip sfxLootboxPurchaseSuccess;
    public AudioClip sfxLootboxPurchaseFailure;
    [SerializeField] private AudioPlayer audioPlayer;

    [Header("Lootbox Screen")]
    public GameObject gameobjLootboxScreen;
    public GameObject prefabLootbox;
    public Transform transformLootboxParent;
    public Text textPrizeName;
    public GameObject gameobjOpenLootboxButton;
    public GameObject gameobjClaimPrizeButton;
    public GameObject gameobjUsePreviousButton;
    public GameObject gameobjRerollButton;

    private GameObject gameobjLootbox;

    // Index of the prize waiting to be claimed, -1 when there is none.
    private int iPrizePointer = -1;
    // Index of the prize a reroll gave back, -1 when no reroll is due; the free reopen happens
    // once only and offers something else when it can.
    private int iRerolledPointer = -1;

    private List<int> lstPrizeContents = new List<int>();
    private List<int> lstPrizePointers = new List<int>();

    protected override void Awake()
    {
        base.Awake();

        instance = this;

        // DeathScreenBanner's purchase button reads the price and sounds through this reference.
        DeathScreenBanner.lootboxCountInstance = this;
    }

    public void EnterLootboxScreen()
    {
        gameobjLootboxScreen.SetActive(true);
        textLootboxCount.text = iCurrentLootboxCount.ToString();
        textPrizeName.text = string.Empty;

        gameobjOpenLootboxButton.SetActive(true);
        SetPrizeButtonsActive(false);

        if (iCurrentLootboxCount > 0)
        {
            SpawnLootbox();
        }
    }

    public void ExitLootboxScreen()
    {
        // Leaving with a prize on show keeps it, as claiming would.
        if (iPrizePointer >= 0)
        {
            // Left before the chest popped, an environment prize would wait for the next chest's
            // pop; it is applied now instead (after the pop this does nothing).
            if (iLootboxContents == iContentsEnvironment)
            {
                EnvironmentSelect.instance.ActivateRewardEnvironmentFromLootbox();
            }

            KeepPrize();
        }
        iRerolledPointer = -1;

        if (gameobjLootbox != null)
        {
            Destroy(gameobjLootbox);
        }

        // The chest's animation hides the player while it plays; leaving part way must not leave
        // the home screen without one.
        if (Player_Movement.instance != null)
        {
            Player_Movement.instance.transform.parent.gameObject.SetActive(true);
        }

        SetPrizeButtonsActive(false);
        gameobjLootboxScreen.SetActive(false);
    }

    internal void UpdateLootboxCount(int iChange)
    {
        iCurrentLootboxCount += iChange;
        textLootboxCount.text = iCurrentLootboxCount.ToString();
        Save();
    }

    /// <summary>
    /// Opens a chest (none is used for a reroll): a random locked Loot character, skin or
    /// environment is unlocked and awarded, its name shown, and the chest's open animation
    /// started. The animation's events (LootboxAnimEvents) show the prize and the claim buttons.
    /// </summary>
    public void OpenLootbox(bool bIsReroll)
    {
        if (bIsReroll)
        {
            if (iRerolledPointer < 0)
            {
                return;
            }
        }
        else
        {
            // One prize at a time: the last one must be claimed before the next chest opens.
            if (iPrizePointer >= 0)
            {
                return;
            }

            if (iCurrentLootboxCount < 1)
            {
                audioPlayer.PlaySound(sfxLootboxPurchaseFailure);
                return;
            }
        }

        CollectLockedLootContent();

        if (bIsReroll)
        {
            // The prize given back is only drawn again when nothing else is left.
            for (int i = 0; i < lstPrizeContents.Count && lstPrizeContents.Count > 1; i++)
            {
                if (lstPrizeContents[i] == iLootboxContents && lstPrizePointers[i] == iRerolledPointer)
                {
                    lstPrizeContents.RemoveAt(i);
                    lstPrizePointers.RemoveAt(i);
                    break;
                }
            }
            iRerolledPointer = -1;
        }

        // With everything won the chest stays shut and is not used up.
        if (lstPrizeContents.Count == 0)
        {
            textPrizeName.text = "ALL REWARDS UNLOCKED";
            return;
        }

        if (!bIsReroll)
        {
            UpdateLootboxCount(-1);
        }

        int iPick = UnityEngine.Random.Range(0, lstPrizeContents.Count);
        iLootboxContents = lstPrizeContents[iPick];
        iPrizePointer = lstPrizePointers[iPick];

        textPrizeName.text = AwardPrize();

        // The chest used and the prize unlocked are written together, so quitting cannot undo one
        // without the other.
        SaveManager.instance.WriteAll();

        gameobjOpenLootboxButton.SetActive(false);
        SetPrizeButtonsActive(false);

        // A rerolled chest has already opened (or been hidden by its animation), so a fresh one
        // plays the opening again.
        if (bIsReroll && gameobjLootbox != null)
        {
            Destroy(gameobjLootbox);
            gameobjLootbox = null;
        }
        if (gameobjLootbox == null)
        {
            SpawnLootbox();
        }

        gameobjLootbox.transform.GetChild(0).GetComponent<Animator>().SetTrigger("trigOpenLootbox");
    }

    /// <summary>
    /// Paid by the "RerollReward" rewarded video: the prize is locked again and the previous
    /// choice restored. AdManager then calls OpenLootbox(true) for the new prize.
    /// </summary>
    internal void RerollReward()
    {
        if (iPrizePointer < 0)
        {
            return;
        }

        switch (iLootboxContents)
        {
            case iContentsCharacter:
                CharacterSelect.instance.LockContentAndSave(iPrizePointer);
                CharacterSelect.instance.UsePreviousCharacter();
                break;
            case iContentsSkin:
                CharacterSkinSelect.instance.LockContentAndSave(iPrizePointer);
                CharacterSkinSelect.instance.UsePreviousSkin();
                // The player is rebuilt in the previous skin, hidden until the next chest pops.
                RespawnPlayerInSelectedSkin();
                break;
            case iContentsEnvironment:
                EnvironmentSelect.instance.LockContentAndSave(iPrizePointer);
                EnvironmentSelect.instance.UsePreviousEnvironment();
                break;
        }

        textPrizeName.text = string.Empty;
        iRerolledPointer = iPrizePointer;
        iPrizePointer = -1;
    }

    /// <summary>
    /// Called by LootboxAnimEvents once the prize has been on show for a moment.
    /// </summary>
    internal void SetClaimPrizeButtonActive()
    {
        SetPrizeButtonsActive(true);
    }

    public void ClaimPrize()
    {
        KeepPrize();

        if (gameobjLootbox != null)
        {
            Destroy(gameobjLootbox);
            gameobjLootbox = null;
        }
        if (iCurrentLootboxCount > 0)
        {
            SpawnLootbox();
        }
        gameobjOpenLootboxButton.SetActive(true);
    }

    /// <summary>
    /// The prize stays unlocked, but the choice it replaced is selected again.
    /// </summary>
    public void UsePreviousChoice()
    {
        if (iPrizePointer < 0)
        {
            return;
        }

        switch (iLootboxContents)
        {
            case iContentsCharacter:
                CharacterSelect.instance.UsePreviousCharacter();
                break;
            case iContentsSkin:
                CharacterSkinSelect.instance.UsePreviousSkin();
                RespawnPlayerInSelectedSkin();
                Player_Movement.instance.transform.parent.gameObject.SetActive(true);
                break;
            case iContentsEnvironment:
                EnvironmentSelect.instance.UsePreviousEnvironment();
                break;
        }

        ClaimPrize();
    }

    public void RerollWithVideo()
    {
        // Without a connection the video cannot pay for the reroll, unless ads are removed.
        if (UIManager.instance.bRemoveAds || UIManager.instance.CheckForInternetConnection())
        {
            // The button is the caller, so AdManager shows it again if the video is cancelled.
            gameobjRerollButton.SetActive(false);
            AdManager.instance.ShowRewardedVideo("RerollReward", gameobjRerollButton);
        }
    }

    private void CollectLockedLootContent()
    {
        lstPrizeContents.Clear();
        lstPrizePointers.Clear();

        CharacterSelect charSelect = CharacterSelect.instance;
        for (int i = 0; i < charSelect.objAvailableCharacters.Length; i++)
        {
            if (!charSelect.bUnlockedCharacters[i] && charSelect.objAvailableCharacters[i].contentSource == Character.ContentSourceOptions.Loot)
            {
                lstPrizeContents.Add(iContentsCharacter);
                lstPrizePointers.Add(i);
            }
        }

        CharacterSkinSelect skinSelect = CharacterSkinSelect.instance;
        for (int i = 0; i < skinSelect.objAvailableSkins.Length; i++)
        {
            if (!skinSelect.bUnlockedSkins[i] && skinSelect.objAvailableSkins[i].contentSource == CharacterSkin.ContentSourceOptions.Loot)
            {
                lstPrizeContents.Add(iContentsSkin);
                lstPrizePointers.Add(i);
            }
        }

        EnvironmentSelect envSelect = EnvironmentSelect.instance;
        for (int i = 0; i < envSelect.lstEnvironments.Length; i++)
        {
            if (!envSelect.bUnlockedEnvironments[i] && envSelect.lstEnvironments[i].contentSource == ZREnvironment.ContentSourceOptions.Loot)
            {
                lstPrizeContents.Add(iContentsEnvironment);
                lstPrizePointers.Add(i);
            }
        }
    }

    /// <summary>
    /// Unlocks the chosen prize, makes it the current choice and returns its name.
    /// </summary>
    private string AwardPrize()
    {
        string strPrizeName = string.Empty;

        switch (iLootboxContents)
        {
            case iContentsCharacter:
                strPrizeName = CharacterSelect.instance.UnlockContentAndSave(iPrizePointer);
                CharacterSelect.instance.iSelectedCharacterPointer = iPrizePointer;
                // Spawns the prize hidden; the chest's pop shows it.
                CharacterSelect.instance.AwardCharacterFromLootbox();
                break;
            case iContentsSkin:
                strPrizeName = CharacterSkinSelect.instance.UnlockContentAndSave(iPrizePointer);
                CharacterSkinSelect.instance.ChangeCharacterSkinOption(iPrizePointer);
                // The player on show is rebuilt wearing the prize, hidden until the pop.
                RespawnPlayerInSelectedSkin();
                break;
            case iContentsEnvironment:
                strPrizeName = EnvironmentSelect.instance.UnlockContentAndSave(iPrizePointer);
                EnvironmentSelect.instance.iSelectedEnvironmentPointer = iPrizePointer;
                // The level is rebuilt when the chest pops (LootboxAnimEvents.LootboxPop).
                EnvironmentSelect.instance.AwardEnvironmentFromLootbox();
                break;
        }

        return strPrizeName;
    }

    /// <summary>
    /// A new player of the selected character picks up the selected skin; it spawns hidden, as a
    /// lootbox prize does.
    /// </summary>
    private void RespawnPlayerInSelectedSkin()
    {
        // The carousel may have left the pointer elsewhere; the award spawns from the pointer.
        CharacterSelect.instance.iSelectedCharacterPointer = CharacterSelect.instance.iSelectedCharacter;
        CharacterSelect.instance.AwardCharacterFromLootbox();
    }

    private void KeepPrize()
    {
        iPrizePointer = -1;
        SetPrizeButtonsActive(false);
        textPrizeName.text = string.Empty;

        // The award changed the selection without saving it.
        SaveManager.SaveAll();
        SaveManager.instance.WriteAll();
    }

    private void SpawnLootbox()
    {
        gameobjLootbox = Instantiate(prefabLootbox, transformLootboxParent);
    }

    private void SetPrizeButtonsActive(bool bActive)
    {
        gameobjClaimPrizeButton.SetActive(bActive);
        gameobjUsePreviousButton.SetActive(bActive);
        gameobjRerollButton.SetActive(bActive);
    }

    #region Save Methods
    protected override string SetKey()
    {
        return strUniqueIdentifier;
    }

    protected override void Save()
    {
        saveData.Save(strKey, iCurrentLootboxCount);
    }

    protected override void Load()
    {
        int iLoadedCount = 0;

        // Without saved data the player starts with no chests.
        if (saveData.Load(strKey, ref iLoadedCount))
        {
            iCurrentLootboxCount = iLoadedCount;
        }
        else
        {
            iCurrentLootboxCount = 0;
            Save();
        }

        textLootboxCount.text = iCurrentLootboxCount.ToString();
    }
    #endregion
}
