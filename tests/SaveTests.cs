/*
 * Checks what the save file carries between launches: progress and choices, a delayed or default
 * wipe, an unreadable file, and the play-time comparison with a cloud copy. ReadSaveFile opens the
 * save through the game's own SaveData, Entry takes one value by key, and the tests compare those
 * values or the UI after Launch. The cloud copy is a file in a "cloud" folder named after the save
 * file. PutCloudCopy makes one by pointing Host's data path at a second folder and rewriting a
 * copy of the save there, then pointing it back to the game's own folder.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveTests : SceneTest
{
    /// <summary>
    /// Finds the save by its suffix in strDataDir and takes the first match; before any save exists
    /// the array is empty and indexing it throws.
    /// </summary>
    string SavePath => Directory.GetFiles(strDataDir, "*SaveData.txt")[0];

    // The saved game GameServicesHandler opens bears the save file's name without its extension.
    string CloudPath => Path.Combine(strDataDir, "cloud", Path.GetFileNameWithoutExtension(SavePath));

    /// <summary>
    /// Reads a Toggle's isOn value, not its visibility.
    /// </summary>
    static bool IsOn(string strPath) => Find(strPath).GetComponent<Toggle>().isOn;

    /// <summary>
    /// SaveData reads from Host's current data path, which PutCloudCopy redirects before calling
    /// this.
    /// </summary>
    SaveData ReadSaveFile()
    {
        SaveData saveData = new SaveData();
        saveData.ReadValues();
        return saveData;
    }

    /// <summary>
    /// A missing key leaves the value null, which the wipe assertions check for.
    /// </summary>
    static string Entry(SaveData saveData, string strKey)
    {
        string strValue = null;
        saveData.Load(strKey, ref strValue);
        return strValue;
    }

    /// <summary>A second device's save, made by the game's own SaveData from this device's save with another
    /// play time and stash, put on the cloud stand-in as the game uploads it (the file's text as UTF-16).</summary>
    void PutCloudCopy(string strPlayTime, int iCoins)
    {
        // The copy keeps the save's file name so SaveData finds it once the data path points at
        // device2.
        string strDevice2 = Path.Combine(strDataDir, "device2");
        Directory.CreateDirectory(strDevice2);
        string strSave2 = Path.Combine(strDevice2, Path.GetFileName(SavePath));
        File.Copy(SavePath, strSave2, true);
        Host.SetDataPath(strDevice2);
        SaveData saveData = ReadSaveFile();
        // Play time is stored as TimeSpan text under "GameServicesHandler" and the stash under
        // "CoinSaver"; only these two differ from the local save.
        saveData.Save("GameServicesHandler", strPlayTime);
        saveData.Save("CoinSaver", iCoins);
        saveData.WriteValues();
        // The rewritten file is read back as UTF-16 text before the data path is restored to
        // strDataDir.
        string strText = File.ReadAllText(strSave2, Encoding.Unicode);
        Host.SetDataPath(strDataDir);
        // File.WriteAllBytes does not create folders, so the cloud folder is made first.
        Directory.CreateDirectory(Path.GetDirectoryName(CloudPath));
        File.WriteAllBytes(CloudPath, Encoding.Unicode.GetBytes(strText));
    }

    /// <summary>
    /// UnlockAll passes true to the purchase toggle that unlocks all content; OpenChars shows the
    /// character carousel.
    /// </summary>
    const string CoinStash = "UI/Scoring/CoinStash", SignInButton = "UI/Settings/Panel/SignInButton",
        UnlockAll = "click UI/Settings/Panel/Purchases/UnlockAllToggle InAppPurchase.ToggleUnlockAllContent true",
        OpenChars = "click UI/CharacterSelect/CharSelectButton CharacterSelect.DisplayCharacterOptions true";

    /// <summary>
    /// The current character's object name, such as "Runner(Clone)".
    /// </summary>
    static string Player => Find("Characters/Humans/[0]").name;

    /// <summary>
    /// The signin command's answer decides the outcome: "on" signs in, while "off" ends in the
    /// SignInFailed notice. The settings panel is opened first, and the sign-in button runs the
    /// status notice before AndroidSignIn.
    /// </summary>
    static void SignIn(string strAnswer = "on")
    {
        Do("signin " + strAnswer, "click UI/Settings/Panel GameObject.SetActive true",
            "click UI/Settings/Panel/SignInButton GameServicesHandler.NotifyPlayerOfSignInStatus",
            "click UI/Settings/Panel/SignInButton GameServicesHandler.AndroidSignIn");
    }

    [Fact]
    public void ProgressAndChoicesComeBackOnTheNextLaunch()
    {
        // Seed 3 fixes the run's zombies for the scripted kills and death. The sequence then
        // watches a rewarded ad through the GDPR consent panels, ends the run, unlocks everything,
        // and picks Granny with a random skin and a random environment.
        UnityEngine.Random.InitState(3);
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 6",
            "hit Zombies/[0]/Zombie Bullet 500", "hit Zombies/[1]/Zombie Bullet 500",
            "touch Zombies/[2]/Zombie Humans/[0]/Player", "wait 4",
            "click UI/DeathScreen/Banners/Banner_RewardedAdLootbox(Clone)/Content/PixelButton DeathScreenBanner.ShowRewardedVideo FreeGift",
            "click GDPR/PrepPanel/NextButton Classy_GDPR.LoadNextPanel", "click GDPR/PrepPanel GameObject.SetActive false",
            "click GDPR/Dialog/Main/YesButton Classy_GDPR.onYesClick", "click GDPR/Dialog/CloseButton Classy_GDPR.onCloseClick", "wait 2",
            "click UI/DeathScreen/RestartButton GameOverseer.RestartLevel", "click UI/DeathScreen/RestartButton UIManager.EndGame", "wait 1",
            UnlockAll, OpenChars, "wait 1", "drag 1200 1100",
            "click CharacterCarousel/CancelButton/SkinSelectButton CharacterSkinSelect.DisplayCharacterSkinOptions",
            "click CharacterCarousel/CancelButton/SkinSelectButton CharacterSelect.ClearDisplayedOptions",
            "click UI/CharacterSelect/SkinCarousel/RandomToggle CharacterSkinSelect.ToggleRandomiseSkin true",
            "click UI/CharacterSelect/SkinCarousel/SelectButton CharacterSkinSelect.SelectCharacterSkinOption",
            "click UI/CharacterSelect/SkinCarousel CharacterSelect.DisplayCharacterOptions false", "wait 1",
            "click UI/CharacterSelect/CharacterCarousel/SelectButton CharacterSelect.SelectCharacterOption", "wait 1",
            "click UI/CharacterSelect/EnvSelectButton EnvironmentSelect.DisplayEnvironmentOptions",
            "click UI/CharacterSelect/EnvironmentCarousel/RandomToggle EnvironmentSelect.ToggleRandomiseEnvironment true",
            "click UI/CharacterSelect/EnvironmentCarousel/SelectButton EnvironmentSelect.SelectEnvironmentOption", "wait 1");
        // With ads removed as well, the stash, the high score and one lootbox are recorded to
        // compare after the relaunch.
        BuyRemoveAds();
        string strStash = TextOf(CoinStash), strHighScore = TextOf("UI/Scoring/MainMenuScore/HighScore");
        Assert.Equal("Granny(Clone)", Player);
        Assert.NotEqual("0", strStash);
        Assert.Equal("1", TextOf("UI/LootboxScreen/Count"));
        // Play time saved before the relaunch; the restored timespanPreviousPlayedTime must equal
        // it exactly.
        string strPlayTime = Entry(ReadSaveFile(), "GameServicesHandler");

        Launch();

        Assert.Equal(strStash, TextOf(CoinStash));
        Assert.Equal(strHighScore, TextOf("UI/Scoring/MainMenuScore/HighScore"));
        Assert.Equal("1", TextOf("UI/LootboxScreen/Count"));
        Assert.Equal("UNLIMITED", TextOf("UI/PowerUps/ShieldCount"));
        Assert.True(IsOn("UI/Settings/Panel/Purchases/UnlockAllToggle"));
        Assert.Equal("Granny(Clone)", Player);
        Assert.True(IsOn("UI/CharacterSelect/SkinCarousel/RandomToggle"));
        Assert.True(IsOn("UI/CharacterSelect/EnvironmentCarousel/RandomToggle"));
        Assert.Equal(TimeSpan.Parse(strPlayTime), GameServicesHandler.instance.timespanPreviousPlayedTime);
        Assert.True(GameServicesHandler.instance.timespanPreviousPlayedTime > TimeSpan.Zero);
        // The next chest video ad time is restored and is still more than five hours ahead.
        Assert.True(UIManager.instance.nextChestVideoAd > DateTime.Now.AddHours(5));
        NoErrors();
    }

    [Fact]
    public void DelayedWipeRewrittenDefaultsAndAnUnreadableSaveMakeTheNextLaunchAFirstRun()
    {
        // The wipe is requested with a 2 s delay, right after choosing a character with everything
        // unlocked.
        Do(UnlockAll, OpenChars, "wait 1", "drag 1200 1100",
            "click UI/CharacterSelect/CharacterCarousel/SelectButton CharacterSelect.SelectCharacterOption",
            "click GameManager SaveManager.DelayedWipeData 2", "wait 1.5");
        // At 1.5 s the entry is still saved and at 2.5 s it is gone, so the wipe waits its full
        // delay.
        Assert.NotNull(Entry(ReadSaveFile(), "CharacterSelect"));
        Do("wait 1");
        Assert.Null(Entry(ReadSaveFile(), "CharacterSelect"));
        Launch();
        // The next launch is a first run: Runner, unlock-all off, and a fresh CharacterSelect
        // entry whose '_' fields start with index 0 and name "000".
        Assert.Equal("Runner(Clone)", Player);
        Assert.False(IsOn("UI/Settings/Panel/Purchases/UnlockAllToggle"));
        Assert.StartsWith("0_000_1", Entry(ReadSaveFile(), "CharacterSelect"));

        // A wipe followed by another script's write, and a save that cannot be read, hold no select entries either.
        Do("click GameManager SaveManager.DelayedWipeData 0", "wait 0.1",
            "click UI/Home/PowerUpsButton UIManager.ShowPowerUpMenu", "click UI/PowerUps/BackButton UIManager.HidePowerUpMenu");
        // After the immediate wipe, the power-up menu's save writes only its own entry, and the
        // character entry stays absent.
        Assert.Null(Entry(ReadSaveFile(), "CharacterSelect"));
        Assert.NotNull(Entry(ReadSaveFile(), "PowerUp_Manager"));
        Launch();
        Assert.StartsWith("0_000_1", Entry(ReadSaveFile(), "CharacterSelect"));
        // A save whose text cannot be read is logged and replaced by a first-run save.
        File.WriteAllText(SavePath, "not base64!", Encoding.Unicode);
        Launch();
        Assert.Contains("SAVE :: unreadable save file, starting empty", Log);
        Assert.StartsWith("0_000_1", Entry(ReadSaveFile(), "CharacterSelect"));

        // ReWriteDefaultSaveData resets the chosen character even after a fresh selection with
        // everything unlocked, so the launch brings back Runner.
        Do(UnlockAll, OpenChars, "wait 1", "drag 1200 1100",
            "click UI/CharacterSelect/CharacterCarousel/SelectButton CharacterSelect.SelectCharacterOption",
            "click GameManager SaveManager.ReWriteDefaultSaveData");
        Launch();
        Assert.Equal("Runner(Clone)", Player);
        Assert.StartsWith("0_000_1", Entry(ReadSaveFile(), "CharacterSelect"));
        NoErrors();
    }

    [Fact]
    public void CloudSaveWithMorePlayTimeIsLoadedAndOneWithLessIsOverwritten()
    {
        // A cloud copy with one hour of play time and 777 coins, more than the fresh local save.
        PutCloudCopy("01:00:00", 777);
        // A failed sign-in leaves the button in place; its notice is dismissed before the
        // successful attempt.
        SignIn("off");
        Assert.True(Shown("UI/Notifications/SignInFailed"));
        Assert.True(Shown(SignInButton));
        Do("click UI/Notifications/SignInFailed GameObject.SetActive false");
        SignIn();
        Assert.True(Shown("UI/Notifications/SignInSuccess"));
        Assert.False(Shown(SignInButton));
        Assert.True(Shown("UI/Settings/Panel/SignOutButton"));
        // More play time in the cloud opens CloudMorePlayTime and pauses the game at time scale 0;
        // the local stash stays untouched until the player accepts.
        Assert.True(Shown("UI/Notifications/CloudMorePlayTime"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("0", TextOf(CoinStash));
        // Accepting writes the cloud data locally and reloads: the stash becomes 777, time resumes
        // and Runner is still the character.
        Do("click UI/Notifications/CloudMorePlayTime GameServicesHandler.WriteDataFromCloudAndReload", "wait 1");
        Assert.Equal("777", TextOf(CoinStash));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("Runner", TextOf("UI/CharacterSelect/CharacterCarousel/Name"));

        // The next launch signs in by itself and compares at once, with no sign-in message.
        PutCloudCopy("00:10:00", 5);
        // The local save now holds at least an hour, so the 10-minute cloud copy is the lesser
        // one.
        Launch(true);
        Assert.Equal("777", TextOf(CoinStash));
        Assert.True(GameServicesHandler.instance.timespanPreviousPlayedTime >= TimeSpan.FromHours(1));
        Assert.False(Find(SignInButton).activeSelf);
        Assert.False(Shown("UI/Notifications/SignInSuccess"));
        // Less cloud play time opens CloudLessPlayTime instead, and the sign-in button stays
        // hidden.
        Assert.True(Shown("UI/Notifications/CloudLessPlayTime"));
        // Ignoring the cloud save uploads the local one: the cloud file gets the same text, and a
        // .meta file beside it holds the play time.
        Do("click UI/Notifications/CloudLessPlayTime GameServicesHandler.IgnoreCloudSave");
        Assert.Equal(File.ReadAllText(SavePath, Encoding.Unicode), Encoding.Unicode.GetString(File.ReadAllBytes(CloudPath)));
        Assert.True(TimeSpan.Parse(File.ReadAllText(CloudPath + ".meta")) >= TimeSpan.FromHours(1));
        Assert.Equal("777", TextOf(CoinStash));
        // Signing out from the settings panel brings the sign-in button back.
        Do("click UI/Settings/Panel GameObject.SetActive true", "click UI/Settings/Panel/SignOutButton GameServicesHandler.AndroidSignOut");
        Assert.True(Shown(SignInButton));
        NoErrors();
    }

    [Fact]
    public void CorruptCloudCopyOpensNoDialogueAndIsReplacedByTheLocalSave()
    {
        // A cloud file whose text cannot be read, written before sign-in.
        Directory.CreateDirectory(Path.GetDirectoryName(CloudPath));
        File.WriteAllBytes(CloudPath, Encoding.Unicode.GetBytes("not base64!"));
        // Nothing readable is in the cloud, so neither play-time notice opens.
        SignIn();
        Assert.False(Shown("UI/Notifications/CloudMorePlayTime"));
        Assert.False(Shown("UI/Notifications/CloudLessPlayTime"));
        // After the lootbox screen is entered and left, the cloud file matches the local save.
        Do("click UI/Home/LootboxButton UIManager.GoToLootboxScreen", "click UI/LootboxScreen/BackButton UIManager.LeaveLootboxScreen");
        Assert.Equal(File.ReadAllText(SavePath, Encoding.Unicode), Encoding.Unicode.GetString(File.ReadAllBytes(CloudPath)));
        NoErrors();
    }

    [Fact]
    public void PlayTimeSavedAtDeathCountsTheRunOnce()
    {
        // The sleep makes at least one second of real time pass between the start of the run and
        // the death.
        Stopwatch stopwatch = Stopwatch.StartNew();
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 6");
        Thread.Sleep(1000);
        Do("touch Humans/[0]/Player FireWallParent/Pivot/FireWall");
        TimeSpan timespanRun = stopwatch.Elapsed;
        TimeSpan timespanSaved = TimeSpan.Parse(Entry(ReadSaveFile(), "GameServicesHandler"));
        // Saved play time must be at least 1 s and at most 1.5 times the measured run. For a 1.4 s
        // run the limit is 2.1 s, so counting the run twice, at 2.8 s, would fail.
        Assert.InRange(timespanSaved, TimeSpan.FromSeconds(1), timespanRun * 1.5);
        NoErrors();
    }
}
