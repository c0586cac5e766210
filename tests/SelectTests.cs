/*
 * Checks the character, skin and environment carousels and the lootbox screen. Drag commands move
 * between options, locked options hide the select button, and a random toggle turned on then
 * cancelled reverts. Selections and unlocks persist across Launch. UnlockAll flips the unlock-all
 * purchase toggle through the settings panel. Player, Wears and LevelPiece read the current
 * character, its cosmetics and the built environment from the scene. LaunchWithSavedSelection
 * edits a save entry before relaunching, to test the fallback for a missing asset. Runs that pick
 * at random seed Unity's Random first.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SelectTests : SceneTest
{
    /// <summary>
    /// Scene paths of the three carousels and the lootbox screen, shared by the command strings
    /// below.
    /// </summary>
    const string CharUI = "UI/CharacterSelect/CharacterCarousel", SkinUI = "UI/CharacterSelect/SkinCarousel",
        EnvUI = "UI/CharacterSelect/EnvironmentCarousel", LootUI = "UI/LootboxScreen";
    const string OpenChars = "click UI/CharacterSelect/CharSelectButton CharacterSelect.DisplayCharacterOptions true";
    const string SelectChar = "click " + CharUI + "/SelectButton CharacterSelect.SelectCharacterOption";
    /// <summary>
    /// Prefix for event commands sent to the spawned lootbox's Box; the event name is appended.
    /// </summary>
    const string Box = "event LootboxParent/Lootbox(Clone)/Box ";

    /// <summary>
    /// Name of the first child under Characters/Humans, the current character, such as
    /// "Chef(Clone)".
    /// </summary>
    static string Player => Find("Characters/Humans").transform.GetChild(0).name;

    /// <summary>
    /// True when the item exists under the player's CustomisationTarget, such as
    /// "Head/Helmet(Clone)".
    /// </summary>
    static bool Wears(string strItem) => Scene.Find("Humans/[0]/Player/Customisation/CustomisationTarget(Clone)/" + strItem) != null;

    /// <summary>
    /// Name of the first object in the start level's Piece0; its CITY_ or ZOO_ prefix shows which
    /// environment was built.
    /// </summary>
    static string LevelPiece => Find("Level_Start(Clone)/Piece0").transform.GetChild(0).name;

    /// <summary>
    /// Opens the settings panel, sets unlock-all to bOn and closes the panel again; bOn enters the
    /// command as "True" or "False".
    /// </summary>
    static void UnlockAll(bool bOn) => Do("click UI/Settings/Panel GameObject.SetActive true",
        "click UI/Settings/Panel/Purchases/UnlockAllToggle InAppPurchase.ToggleUnlockAllContent " + bOn, "click UI/Settings/Panel GameObject.SetActive false");

    static bool IsOn(string strPath) => Find(strPath).GetComponent<Toggle>().isOn;

    // The skin carousel opens from the character carousel's SKINS button, and goes back to it showing the chosen skin.
    const string SkinsButton = CharUI + "/CancelButton/SkinSelectButton";

    /// <summary>
    /// The skins button both shows the skin options and clears the character options, so both
    /// methods are clicked on it.
    /// </summary>
    static void OpenSkins() => Do(OpenChars, "wait 1", "click " + SkinsButton + " CharacterSkinSelect.DisplayCharacterSkinOptions",
        "click " + SkinsButton + " CharacterSelect.ClearDisplayedOptions", "wait 1");

    /// <summary>
    /// Presses a skin carousel button, then returns to the character carousel with false passed to
    /// DisplayCharacterOptions.
    /// </summary>
    static void BackToChars(string strButtonAndMethod) => Do("click " + SkinUI + "/" + strButtonAndMethod,
        "click " + SkinUI + " CharacterSelect.DisplayCharacterOptions false", "wait 1");

    // The next launch with a saved selection whose name no asset has any more: the first asset is loaded instead.
    void LaunchWithSavedSelection(string strKey, string strIndex, string strName)
    {
        // The entry must already exist, since it is split at once. Index comes first and name
        // second, so "0_000_1" with "2" and "Gone" becomes "2_Gone_1" before the relaunch.
        string strEntry = null;
        Scene.saveData.Load(strKey, ref strEntry);
        string[] arrFields = strEntry.Split('_');
        arrFields[0] = strIndex;
        arrFields[1] = strName;
        Scene.saveData.Save(strKey, string.Join("_", arrFields));
        Scene.saveData.WriteValues();
        Launch();
    }

    [Fact]
    public void CharacterCarouselSwipesSelectsAndRandomisesAmongUnlocked()
    {
        // Index 2 named "Gone" has no asset, so the launch falls back to Runner and "000".
        LaunchWithSavedSelection("CharacterSelect", "2", "Gone");
        Assert.Equal("Runner(Clone)", Player);
        Assert.Equal("000", CharacterSelect.instance.strSelectedCharacter);
        // Dragging from 1200 to 1100 swipes one option on to Granny, who is locked: no select
        // button and a LockedContent on her stage model. Dragging back returns to Runner.
        Do(OpenChars, "wait 1", "drag 1200 1100");
        Assert.Equal("GRANNY, THE UNSTOPPABLE", TextOf(CharUI + "/Name"));
        Assert.False(Shown(CharUI + "/SelectButton"));
        Assert.True(Shown("CharSelectStage/Row/Granny(Clone)/LockedContent(Clone)"));
        Do("drag 1100 1200");
        Assert.Equal("RUNNER, THE SPRINTER", TextOf(CharUI + "/Name"));
        Assert.True(Shown(CharUI + "/SelectButton"));

        // Random turned on and then cancelled reverts to off and keeps Runner, and the cancel
        // button hides afterwards.
        Do("click " + CharUI + "/RandomToggle CharacterSelect.ToggleRandomiseCharacter true",
            "click " + CharUI + "/CancelButton CharacterSelect.ClearDisplayedOptions true",
            "click " + CharUI + "/CancelButton CharacterSelect.InstantiateInitialPlayer", "wait 0.5");
        Assert.False(IsOn(CharUI + "/RandomToggle"));
        Assert.False(Shown(CharUI + "/CancelButton"));
        Assert.Equal("Runner(Clone)", Player);

        // With everything unlocked, the longer drag from 1200 to 1050 reaches Chef; selecting him
        // makes him the player and empties the stage row.
        UnlockAll(true);
        Do(OpenChars, "wait 1", "drag 1200 1050");
        Assert.Equal("CHEF, THE SLICER", TextOf(CharUI + "/Name"));
        Do(SelectChar, "wait 0.5");
        Assert.Equal("Chef(Clone)", Player);
        Assert.Equal(0, Find("CharSelectStage/Row").transform.childCount);

        // Chef survives the relaunch. After locking everything again, turning random on and
        // selecting Runner, the seeded relaunch keeps random on and picks Runner, the only
        // unlocked character.
        Launch();
        Assert.Equal("Chef(Clone)", Player);
        UnlockAll(false);
        Do(OpenChars, "wait 1",
            "click " + CharUI + "/RandomToggle CharacterSelect.ToggleRandomiseCharacter true", "drag 1050 1200", SelectChar, "wait 0.5");
        Random.InitState(0);
        Launch();
        Assert.True(IsOn(CharUI + "/RandomToggle"));
        Assert.Equal("Runner(Clone)", Player);
        NoErrors();
    }

    [Fact]
    public void SkinCarouselSwipesSelectsAndRandomisesAmongUnlocked()
    {
        // Skin index 3 named "Gone" falls back to "000", and the skins button stays hidden while
        // the character carousel is closed.
        LaunchWithSavedSelection("CharacterSkinSelect", "3", "Gone");
        Assert.Equal("000", CharacterSkinSelect.instance.strSelectedSkin);
        Assert.False(Shown(SkinsButton));
        OpenSkins();
        Assert.Equal("CLASSIC", TextOf(SkinUI + "/Name"));
        // One swipe on is Pirate, locked on its stage; swiping back to Classic brings back the
        // select button.
        Do("drag 1200 1100");
        Assert.Equal("PIRATE", TextOf(SkinUI + "/Name"));
        Assert.False(Shown(SkinUI + "/SelectButton"));
        Assert.True(Shown("SkinSelectStage/Row/[1]/LockedContent(Clone)"));
        Do("drag 1100 1200");
        Assert.Equal("CLASSIC", TextOf(SkinUI + "/Name"));
        Assert.True(Shown(SkinUI + "/SelectButton"));
        // Random on, then cancel: the toggle reverts and the skin stage row is emptied.
        Do("click " + SkinUI + "/RandomToggle CharacterSkinSelect.ToggleRandomiseSkin true");
        BackToChars("CancelButton CharacterSkinSelect.ClearDisplayedOptions");
        Assert.False(IsOn(SkinUI + "/RandomToggle"));
        Assert.Equal(0, Find("SkinSelectStage/Row").transform.childCount);

        UnlockAll(true);
        OpenSkins();
        // Once unlocked, the longer drag reaches Astronaut; selecting it returns to the character
        // carousel with the helmet already on the staged Runner.
        Do("drag 1200 1050");
        Assert.Equal("ASTRONAUT", TextOf(SkinUI + "/Name"));
        BackToChars("SelectButton CharacterSkinSelect.SelectCharacterSkinOption");
        Assert.True(Scene.Find("CharSelectStage/Row/Runner(Clone)/Player/Customisation/CustomisationTarget(Clone)/Head/Helmet(Clone)") != null);
        // Selecting the character applies the helmet and jetpack and hides the base cap; a run
        // then starts normally with this skin.
        Do(SelectChar, "wait 0.5");
        Assert.True(Wears("Head/Helmet(Clone)") && Wears("Back/JetPack(Clone)"));
        Assert.False(Shown("Humans/[0]/Player/BaseCosmetics/Head_Cap"));
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 4");
        Assert.Equal("1", TextOf("UI/Scoring/InGameScore/Wave"));

        // The helmet is kept after relaunch. Then, locked again with random on and Classic
        // selected, the seeded relaunch keeps random on and puts the cap back instead of the
        // helmet.
        Launch();
        Assert.True(Wears("Head/Helmet(Clone)"));
        UnlockAll(false);
        OpenSkins();
        Do("click " + SkinUI + "/RandomToggle CharacterSkinSelect.ToggleRandomiseSkin true", "drag 1050 1200");
        Assert.Equal("CLASSIC", TextOf(SkinUI + "/Name"));
        BackToChars("SelectButton CharacterSkinSelect.SelectCharacterSkinOption");
        Do(SelectChar, "wait 0.5");
        Random.InitState(0);
        Launch();
        Assert.True(IsOn(SkinUI + "/RandomToggle"));
        Assert.False(Wears("Head/Helmet(Clone)"));
        Assert.True(Shown("Humans/[0]/Player/BaseCosmetics/Head_Cap"));
        NoErrors();
    }

    [Fact]
    public void EnvironmentCarouselSwipesSelectsRebuildsAndRandomisesAmongUnlocked()
    {
        const string OpenEnvs = "click UI/CharacterSelect/EnvSelectButton EnvironmentSelect.DisplayEnvironmentOptions";
        const string SelectEnv = "click " + EnvUI + "/SelectButton EnvironmentSelect.SelectEnvironmentOption";
        // The Zoo, the second option, shows as locked; dragging to it hides the select button and
        // dragging back shows it.
        Do(OpenEnvs, "wait 0.5");
        Assert.Equal("THE ZOO", TextOf(EnvUI + "/Options/[1]/NamePlate/Text"));
        Assert.True(Shown(EnvUI + "/Options/[1]/LockedContent(Clone)"));
        Do("drag 1200 1000");
        Assert.False(Shown(EnvUI + "/SelectButton"));
        Do("drag 1000 1200");
        Assert.True(Shown(EnvUI + "/SelectButton"));
        // Random on and then cleared reverts the toggle, empties the options and leaves the City
        // level.
        Do("click " + EnvUI + "/RandomToggle EnvironmentSelect.ToggleRandomiseEnvironment true",
            "click " + EnvUI + " EnvironmentSelect.ClearDisplayedOptions");
        Assert.False(IsOn(EnvUI + "/RandomToggle"));
        Assert.Equal(0, Find(EnvUI + "/Options").transform.childCount);
        Assert.StartsWith("CITY_", LevelPiece);

        UnlockAll(true);
        // Once unlocked, the Zoo is selected and the start level is rebuilt from ZOO pieces, and
        // stays so after relaunch.
        Do(OpenEnvs, "wait 0.5", "drag 1200 1000", SelectEnv, "wait 0.5");
        Assert.StartsWith("ZOO_", LevelPiece);
        Launch();
        Assert.StartsWith("ZOO_", LevelPiece);

        // Locked again with random on and City selected. After the seeded relaunch, a run, a death
        // and a restart still rebuild the start level from City pieces.
        UnlockAll(false);
        Do(OpenEnvs, "wait 0.5", "click " + EnvUI + "/RandomToggle EnvironmentSelect.ToggleRandomiseEnvironment true",
            "drag 1000 1200", SelectEnv, "wait 0.5");
        Assert.StartsWith("CITY_", LevelPiece);
        Random.InitState(3);
        Launch();
        Assert.True(IsOn(EnvUI + "/RandomToggle"));
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 6", "touch Zombies/[0]/Zombie Humans/[0]/Player", "wait 8",
            "click UI/DeathScreen/RestartButton GameOverseer.RestartLevel", "click UI/DeathScreen/RestartButton UIManager.EndGame", "wait 1");
        Assert.StartsWith("CITY_", LevelPiece);
        NoErrors();
    }

    [Fact]
    public void LootboxOpensRerollsKeepsPreviousAndClaims()
    {
        // Seed 3 fixes the prizes: Chef, then the Undercover skin on reroll, then the Zoo.
        Random.InitState(3);
        LootboxCount.instance.UpdateLootboxCount(2);
        Do("click UI/Home/LootboxButton UIManager.GoToLootboxScreen", "wait 1");
        Assert.False(Shown("UI/Home"));
        Assert.Equal("2", TextOf(LootUI + "/Count"));
        // The box's entry events play its sound and hide the player while the box is shown.
        Do(Box + "LootboxEntrySound", Box + "HidePlayer");
        Assert.False(Shown("Humans/[0]"));
        Assert.Contains("AUDIO Lootbox(Clone): play Audio/LootboxEnter", Log);

        // Opening spends one box and names Chef. The smoke and pop events then swap the player to
        // Chef and show him again, and the claim, use-previous and reroll buttons appear 2 s
        // later.
        Do("click " + LootUI + "/OpenButton LootboxCount.OpenLootbox false");
        Assert.Equal("1", TextOf(LootUI + "/Count"));
        Assert.Equal("CHEF, THE SLICER", TextOf(LootUI + "/PrizeName"));
        Assert.False(Shown(LootUI + "/OpenButton"));
        Assert.Contains("ANIM Box: trigger trigOpenLootbox", Log);
        Do(Box + "ActivateSmoke", Box + "LootboxPopSound");
        Assert.Contains("PARTICLES CharacterSmoke: play", Log);
        Assert.Equal("Chef(Clone)", Player);
        Assert.True(Shown("Humans/[0]"));
        Assert.False(Shown(LootUI + "/ClaimButton"));
        Do("wait 2");
        Assert.True(Shown(LootUI + "/ClaimButton") && Shown(LootUI + "/UsePreviousButton") && Shown(LootUI + "/RerollButton"));

        // A reroll goes through the GDPR consent panels and a rewarded video. When the reward
        // finishes, Chef is replaced by the Undercover skin, stays locked, and Runner returns.
        Do("click " + LootUI + "/RerollButton LootboxCount.RerollWithVideo");
        Assert.True(Shown("GDPR/PrepPanel"));
        Do("click GDPR/PrepPanel/NextButton Classy_GDPR.LoadNextPanel", "click GDPR/PrepPanel GameObject.SetActive false",
            "click GDPR/Dialog/Main/YesButton Classy_GDPR.onYesClick", "click GDPR/Dialog/CloseButton Classy_GDPR.onCloseClick", "wait 2");
        Assert.Contains("ADS: rewarded video RerollReward finished, reward 1 RerollReward", Log);
        Assert.Equal("UNDERCOVER", TextOf(LootUI + "/PrizeName"));
        Assert.False(CharacterSelect.instance.bUnlockedCharacters[2]);
        Assert.Equal("Runner(Clone)", Player);
        // After the pop the player wears the shades.
        Do(Box + "ActivateSmoke", Box + "LootboxPopSound", "wait 2");
        Assert.Contains("PARTICLES SkinSmoke: play", Log);
        Assert.True(Wears("Face/Shades(Clone)") && Shown("Humans/[0]"));

        // Use previous drops the prize: the shades come off, the prize name clears and Open is
        // offered again.
        Do("click " + LootUI + "/UsePreviousButton LootboxCount.UsePreviousChoice");
        Assert.False(Wears("Face/Shades(Clone)"));
        Assert.Equal("", TextOf(LootUI + "/PrizeName"));
        Assert.True(Shown(LootUI + "/OpenButton"));
        Assert.False(Shown(LootUI + "/ClaimButton"));

        // The second box gives the Zoo; the level switches to ZOO pieces only at the pop, and
        // claiming spends the last box and removes the lootbox.
        Do("click " + LootUI + "/OpenButton LootboxCount.OpenLootbox false");
        Assert.Equal("THE ZOO", TextOf(LootUI + "/PrizeName"));
        Assert.StartsWith("CITY_", LevelPiece);
        Do(Box + "ActivateSmoke", Box + "LootboxPopSound", "wait 2");
        Assert.StartsWith("ZOO_", LevelPiece);
        Do("click " + LootUI + "/ClaimButton LootboxCount.ClaimPrize");
        Assert.Equal("0", TextOf(LootUI + "/Count"));
        Assert.Null(Scene.Find("LootboxParent/Lootbox(Clone)"));
        // Leaving with no box left plays the no-lootbox animation on the home button.
        Do("click " + LootUI + "/BackButton UIManager.LeaveLootboxScreen");
        Assert.True(Shown("UI/Home") && !Shown(LootUI));
        Assert.Contains("ANIM LootboxButton: trigger trigNoLootboxAvailable", Log);

        // After relaunch there are no boxes, the Zoo level is built and Runner wears no shades;
        // the unlock arrays show Chef still locked and both environments unlocked.
        Launch();
        Assert.Equal("0", TextOf(LootUI + "/Count"));
        Assert.StartsWith("ZOO_", LevelPiece);
        Assert.Equal("Runner(Clone)", Player);
        Assert.False(Wears("Face/Shades(Clone)"));
        Assert.Equal(new[] { true, false, false }, CharacterSelect.instance.bUnlockedCharacters);
        Assert.Equal(new[] { true, false, false, true }, CharacterSkinSelect.instance.bUnlockedSkins);
        Assert.Equal(new[] { true, true }, EnvironmentSelect.instance.bUnlockedEnvironments);
        NoErrors();
    }
}
