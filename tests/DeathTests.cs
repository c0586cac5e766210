/*
 * Tests how a run ends: shield, revive, fire wall, the death screen and its banners, restarting,
 * and pausing when focus is lost. Each test drives the scene with script lines passed to Do:
 * clicks that name a target path and a handler, touches between two objects, hits, waits, and
 * network, sign-in or focus switches. It then checks which objects are shown, their texts, game
 * fields and the log lines in Host.LogLines. The constants and helpers hold the sequences the
 * tests share. Begin starts a run and is always followed by "wait 4", and Restart goes from the
 * death screen back to the home screen. Tests that fix Random.InitState do so because the banners
 * and zombies they assert on vary with the seed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DeathTests : SceneTest
{
    const string Begin = "click UI/Home/PlayButton UIManager.BeginGame";
    const string ZombieCatches = "touch Zombies/[0]/Zombie Humans/[0]/Player";
    const string FireCatches = "touch Humans/[0]/Player FireWallParent/Pivot/FireWall";

    /// <summary>
    /// Lists the death-screen banners in child order, comma-separated, with "Banner_" and "(Clone)"
    /// stripped and "?" added when the banner's first child is inactive.
    /// "NewHighscore?,RewardedAdLootbox" therefore means both banners exist but only the second has
    /// its content revealed.
    /// </summary>
    static string Banners => string.Join(",", Enumerable.Range(0, Find("UI/DeathScreen/Banners").transform.childCount)
        .Select(i => Find("UI/DeathScreen/Banners").transform.GetChild(i)).Select(t => t.name.Replace("Banner_", "").Replace("(Clone)", "")
            + (t.GetChild(0).gameObject.activeSelf ? "" : "?")));

    /// <summary>
    /// Counts exact matches rather than just finding one, so a test can tell a second death trigger
    /// from the first.
    /// </summary>
    static int Count(string strLine) => Host.LogLines.Count(s => s == strLine);

    /// <summary>
    /// Opens settings, walks the consent dialogue answering yes, then closes every panel it opened.
    /// Tests that click ad buttons or expect ad log lines call this before Begin.
    /// </summary>
    static void AnswerConsent() => Do("click UI/Settings/Panel GameObject.SetActive true", "click UI/Settings/Panel/ConsentButton Classy_GDPR.PrepareConsentDialogue",
        "click GDPR/PrepPanel/NextButton Classy_GDPR.LoadNextPanel", "click GDPR/PrepPanel GameObject.SetActive false",
        "click GDPR/Dialog/Main/YesButton Classy_GDPR.onYesClick", "click GDPR/Dialog/CloseButton Classy_GDPR.onCloseClick",
        "click UI/Settings/Panel GameObject.SetActive false", "click UI/Notifications/BlackBackground GameObject.SetActive false");

    /// <summary>
    /// The 1.5 s wait covers the death screen's reveal: the restart button is only shown 1 s after
    /// death (0.5 + 0.25 + 0.25 in the stats test). The restart button is clicked with two
    /// handlers, RestartLevel and then EndGame, and the home screen is checked after the final 1 s
    /// wait.
    /// </summary>
    static void Restart() => Do("wait 1.5", "click UI/DeathScreen/RestartButton GameOverseer.RestartLevel",
        "click UI/DeathScreen/RestartButton UIManager.EndGame", "wait 1");

    /// <summary>
    /// Values stored with saveData.Save are written out before Launch. The tests that use this
    /// expect the new launch to show them, for example ShieldCount 1 after storing PowerUp_Manager.
    /// </summary>
    void Relaunch()
    {
        Scene.saveData.WriteValues();
        Launch();
    }

    /// <summary>
    /// The first zombie's position; tests compare it before and after a wait to tell whether game
    /// time is moving.
    /// </summary>
    static Vector3 FirstZombie => Scene.Zombies.transform.GetChild(0).position;

    /// <summary>
    /// Hits the first zombie for 1000 until the Zombies parent has no children, so it returns only
    /// once every zombie object has been removed.
    /// </summary>
    static void KillWave()
    {
        while (Scene.Zombies.transform.childCount > 0)
            Do("hit Zombies/[0]/Zombie Bullet 1000");
    }

    [Fact]
    public void ZombieTouchSpendsTheShieldThenTheReviveThenTheFireWallEndsTheRun()
    {
        // With the saved power-up value the home screen counts one shield. Four seconds into the
        // run both counters read 0, and the next touches use up what the run took.
        Scene.saveData.Save("PowerUp_Manager", "1_1");
        Relaunch();
        Assert.Equal("1", TextOf("UI/PowerUps/ShieldCount"));
        Do(Begin, "wait 4");
        Assert.Equal("0", TextOf("UI/PowerUps/ShieldCount"));
        Assert.Equal("0", TextOf("UI/PowerUps/ReviveCount"));

        // The first touch is absorbed by the shield, which is still shown. A second touch while it
        // is up, followed by 5 s, leaves it hidden.
        Do(ZombieCatches);
        Assert.True(Shown("UI/Shield"));
        Do(ZombieCatches, "wait 5");
        Assert.False(Shown("UI/Shield"));
        // The third touch flashes the screen and puts the player back near the start (z from 0 to
        // 1) without a death trigger, which is the revive the test name refers to.
        Do(ZombieCatches);
        Assert.Contains("ANIM ScreenFlash: trigger trigFlash", Log);
        Assert.InRange(Find("Humans/[0]").transform.position.z, 0f, 1f);
        Assert.DoesNotContain("ANIM Player: trigger trigDeath", Log);

        // The fire wall then ends the run with no revive offer, and the killed-by banner, revealed
        // after 1.5 s, names the fire wall.
        Do("wait 3", FireCatches);
        Assert.Contains("ANIM Player: trigger trigDeath", Log);
        Assert.False(Shown("UI/ReviveScreen"));
        Assert.True(Shown("UI/DeathScreen"));
        Do("wait 1.5");
        Assert.Equal("CAUGHT BY FIRE WALL", TextOf("Banner_KilledBy(Clone)/Content/Text"));
        NoErrors();
    }

    [Fact]
    public void AcceptedReviveShowsTheInterstitialAndRevivesAtTheLevelStartOncePerRun_LevelSetTo5ToBeOffered()
    {
        AnswerConsent();
        Do(Begin, "wait 4");
        // Set after Begin and the wait, because the test name says the revive is offered only with
        // the next level at 5.
        EnvironmentLoader.instance.iNextLevelToLoad = 5;
        Do(ZombieCatches);
        Assert.True(Shown("UI/ReviveScreen"));
        Assert.False(Shown("UI/DeathScreen"));
        Assert.True(Shown("UI/Tutorials/Revive"));

        // Accepting logs the Revive interstitial, hides the offer and puts the player back near
        // the start with a revive trigger.
        Do("click UI/ReviveScreen/AcceptButton UIManager.AcceptRevive");
        Assert.Contains("ADS: show interstitial Revive", Log);
        Assert.False(Shown("UI/ReviveScreen"));
        Assert.InRange(Find("Humans/[0]").transform.position.z, 0f, 1f);
        Assert.Contains("ANIM Player: trigger trigRevive", Log);

        // Count rather than Contains: the catch 2 s after reviving must log exactly one death
        // trigger, and the next catch a second later a second one. That later catch must end on
        // the death screen without a revive offer.
        Do("wait 2", ZombieCatches);
        Assert.Equal(1, Count("ANIM Player: trigger trigDeath"));
        Do("wait 1", ZombieCatches);
        Assert.Equal(2, Count("ANIM Player: trigger trigDeath"));
        Assert.False(Shown("UI/ReviveScreen"));
        Assert.True(Shown("UI/DeathScreen"));
        NoErrors();
    }

    [Fact]
    public void NoReviveOfflineDeclineShowsTheDeathScreenRemoveAdsRevivesWithoutAnAd_LevelSetTo5ToBeOffered()
    {
        // With the network off before the catch, no revive is offered and the death screen follows
        // at once.
        Do(Begin, "wait 4", "net off");
        EnvironmentLoader.instance.iNextLevelToLoad = 5;
        Do(FireCatches);
        Assert.False(Shown("UI/ReviveScreen"));
        Assert.True(Shown("UI/DeathScreen"));

        Restart();
        // The network is back on and the level is set again, so the revive screen appears.
        // Declining it must lead to the death screen.
        Do("net on", Begin, "wait 4");
        EnvironmentLoader.instance.iNextLevelToLoad = 5;
        Do(FireCatches);
        Assert.True(Shown("UI/ReviveScreen"));
        Do("click UI/ReviveScreen/DeclineButton UIManager.DeclineRevive");
        Assert.False(Shown("UI/ReviveScreen"));
        Assert.True(Shown("UI/DeathScreen"));

        Restart();
        // After buying remove-ads, accepting the revive skips the death screen. The DoesNotContain
        // scans the whole test's log, so no earlier step may show an ad either.
        BuyRemoveAds();
        Do(Begin, "wait 4");
        EnvironmentLoader.instance.iNextLevelToLoad = 5;
        Do(FireCatches, "click UI/ReviveScreen/AcceptButton UIManager.AcceptRevive");
        Assert.False(Shown("UI/ReviveScreen"));
        Assert.False(Shown("UI/DeathScreen"));
        Assert.Contains("ANIM Player: trigger trigRevive", Log);
        Assert.DoesNotContain(Host.LogLines, s => s.StartsWith("ADS: show"));
        NoErrors();
    }

    [Fact]
    public void DeathScreenShowsTheStatsReportsTheScoreAndRevealsTheBannersOneByOneThenTheRestartButton()
    {
        // Seed 3 fixes which banners this death screen draws and which zombie is hit.
        Random.InitState(3);
        // Signing in first makes the score report line appear. One zombie is killed and the next
        // catches the player, giving wave 1 and ZombiesKilled=1.
        Do("signin on", "click UI/Settings/Panel GameObject.SetActive true", "click UI/Settings/Panel/SignInButton GameServicesHandler.AndroidSignIn",
            "click UI/Settings/Panel GameObject.SetActive false", Begin, "wait 4", "hit Zombies/[0]/Zombie Bullet 1000", ZombieCatches);
        // Score and coins are read from the game's fields right after death, so the texts, log
        // lines and banners can be compared with them.
        string strScore = GameSceneManager.instance.iPlayerScore.ToString(), strCoins = CoinSaver.instance.fCoinsEarnedInRound.ToString();
        Assert.True(Shown("UI/DeathScreen"));
        Assert.False(Shown("UI/Scoring"));
        Assert.Equal("1", TextOf("UI/DeathScreen/Stats/Wave/Value"));
        Assert.Equal(strScore, TextOf("UI/DeathScreen/Stats/Score/Value"));
        Assert.Equal(strCoins, TextOf("UI/DeathScreen/Stats/Coins/Value"));
        Assert.Contains("GAME SERVICES: report score " + strScore + " to High Scores", Log);
        Assert.Contains("ANALYTICS game_end {CoinsEarned=" + strCoins + ", ZombiesKilled=1, CauseOfDeath=Zombie_", Log);
        // All three banners exist at death but none is revealed yet, and the restart button is
        // hidden.
        Assert.Equal("NewHighscore?,RewardedAdLootbox?,CoinsUntilReward?", Banners);
        Assert.False(Shown("UI/DeathScreen/RestartButton"));

        // The first banner is revealed after 0.5 s and each next one 0.25 s later. The restart
        // button appears together with the last.
        Do("wait 0.5");
        Assert.Equal("NewHighscore,RewardedAdLootbox?,CoinsUntilReward?", Banners);
        Do("wait 0.25");
        Assert.Equal("NewHighscore,RewardedAdLootbox,CoinsUntilReward?", Banners);
        Assert.False(Shown("UI/DeathScreen/RestartButton"));
        Do("wait 0.25");
        Assert.Equal("NewHighscore,RewardedAdLootbox,CoinsUntilReward", Banners);
        Assert.True(Shown("UI/DeathScreen/RestartButton"));
        Assert.Equal("NEW HIGH SCORE: " + strScore + "!", TextOf("Banner_NewHighscore(Clone)/Content/Text"));
        // The countdown is 500 minus the round's coins: earning 37 must read "463 COINS UNTIL NEXT
        // REWARD CHEST". int.Parse expects the float coin field to print as a whole number.
        Assert.Equal(500 - int.Parse(strCoins) + " COINS UNTIL NEXT REWARD CHEST", TextOf("Banner_CoinsUntilReward(Clone)/Content/Text"));
        NoErrors();

        // After a fresh launch, the high score and the coin stash must still hold this run's
        // values.
        Launch();
        Assert.Equal(strScore, TextOf("UI/Scoring/MainMenuScore/HighScore"));
        Assert.Equal(strCoins, TextOf("UI/Scoring/CoinStash"));
    }

    [Fact]
    public void BannersBuyALootboxWithEnoughCoinsAndPlayVideosForAChestAndDoubleCoinsThenTheGiftReminder()
    {
        AnswerConsent();
        // 600 saved coins are enough for the reward-chest purchase that this banner offers; seed 2
        // fixes the banner set.
        Scene.saveData.Save("CoinSaver", 600);
        Relaunch();
        Random.InitState(2);
        Do(Begin, "wait 4", FireCatches, "wait 1.5");
        Assert.Equal("RewardedAdLootbox,CoinsUntilReward,KilledBy", Banners);
        Assert.Equal("GET A REWARD CHEST", TextOf("Banner_CoinsUntilReward(Clone)/Content/Text"));
        const string Buy = "click Banner_CoinsUntilReward(Clone)/Content/PixelButton DeathScreenBanner.BuyLootbox";
        // The first buy takes the stash from 600 to 100 and adds one chest, so a chest costs 500.
        // The second buy with 100 left must change nothing and play the fail sound.
        Do(Buy);
        Assert.Equal("100", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal("1", TextOf("UI/LootboxScreen/Count"));
        Assert.Contains("AUDIO Banner_CoinsUntilReward(Clone): play Audio/LootboxBuy", Log);
        Assert.Contains("ANIM Banner_CoinsUntilReward(Clone): trigger trigAddLootbox", Log);
        Do(Buy);
        Assert.Equal("100", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal("1", TextOf("UI/LootboxScreen/Count"));
        Assert.Contains("AUDIO Banner_CoinsUntilReward(Clone): play Audio/LootboxFail", Log);

        // The FreeGift video rewards one chest, raising the count to 2, and its banner is hidden
        // afterwards.
        Do("click Banner_RewardedAdLootbox(Clone)/Content/PixelButton DeathScreenBanner.ShowRewardedVideo FreeGift");
        Assert.Contains("ADS: rewarded video FreeGift finished, reward 1 RewardChest", Log);
        Assert.Equal("2", TextOf("UI/LootboxScreen/Count"));
        Assert.False(Shown("Banner_RewardedAdLootbox(Clone)"));

        Restart();
        Do(Begin, "wait 4");
        // The second run clears a wave, waits 8 s and kills four more zombies before the fire
        // wall. This must score a new high score and draw the double-coins and next-gift banners.
        KillWave();
        Do("wait 8");
        for (int i = 0; i < 4; i++)
            Do("hit Zombies/[0]/Zombie Bullet 1000");
        Do(FireCatches, "wait 1.5");
        Assert.Equal("NewHighscore,RewardedAdDoubleCoins,NextGiftIn", Banners);
        string strGift = TextOf("Banner_NextGiftIn(Clone)/Content/Text");
        // The gift countdown must read just under 06:00:00. A real one-second sleep plus a
        // scripted one-second wait must then change its text.
        Assert.StartsWith("NEXT GIFT READY IN 05:59:5", strGift);
        System.Threading.Thread.Sleep(1000);
        Do("wait 1");
        Assert.NotEqual(strGift, TextOf("Banner_NextGiftIn(Clone)/Content/Text"));
        // The reminder is scheduled with the same countdown and message, and the banner's content
        // is hidden once it is set.
        Do("click Banner_NextGiftIn(Clone)/Content/PixelButton DeathScreenBanner.SetNextGiftNotification");
        Assert.Contains(Host.LogLines, s => s.StartsWith("NOTIFICATION in 05:59:5") && s.EndsWith(" - Your free gift is waiting for you!"));
        Assert.False(Shown("Banner_NextGiftIn(Clone)/Content"));

        // Captured before the video. With 20 earned and 120 in the stash, the stash must become
        // 140 and the earned figure 40.
        int iEarned = int.Parse(TextOf("UI/DeathScreen/Stats/Coins/Value")), iStash = int.Parse(TextOf("UI/Scoring/CoinStash"));
        Do("click Banner_RewardedAdDoubleCoins(Clone)/Content/PixelButton DeathScreenBanner.ShowRewardedVideo DoubleCoins", "wait 1");
        Assert.Contains("ADS: rewarded video DoubleCoins finished, reward 2 DoubleCoins", Log);
        Assert.Equal(iStash + iEarned + "", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal(2 * iEarned + "", TextOf("UI/DeathScreen/Stats/Coins/Value"));

        // After a fresh launch, the doubled stash and both chests must remain.
        Launch();
        Assert.Equal(iStash + iEarned + "", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal("2", TextOf("UI/LootboxScreen/Count"));
    }

    [Fact]
    public void OfflineTheBannerVideoAsksForAConnectionAndKeepsTheBanner()
    {
        AnswerConsent();
        // The network is switched off only after the banners are revealed, so the banner exists
        // when its video button is clicked.
        Do(Begin, "wait 4", FireCatches, "wait 1.5", "net off",
            "click Banner_RewardedAdLootbox(Clone)/Content/PixelButton DeathScreenBanner.ShowRewardedVideo FreeGift");
        // Offline, the click brings up the no-connection notice and keeps the button. It must show
        // no ad, log no banner-click analytics and grant no chest.
        Assert.True(Shown("UI/Notifications/NoInternetConnectionGeneral"));
        Assert.True(Shown("Banner_RewardedAdLootbox(Clone)/Content/PixelButton"));
        Assert.DoesNotContain(Host.LogLines, s => s.StartsWith("ADS: show") || s.StartsWith("ANALYTICS death_banner_click"));
        Assert.Equal("0", TextOf("UI/LootboxScreen/Count"));
        NoErrors();
    }

    [Fact]
    public void EndGameAfterRestartLevelGoesHomeWithTheStartingLevelAndANewPlayerAndARunCanBegin()
    {
        // Seed 1 with a cleared wave, an 8 s wait and the fire wall leaves the next level at 2.
        // This shows that restarting really resets it to 1.
        Random.InitState(1);
        Do(Begin, "wait 4");
        KillWave();
        Do("wait 8", FireCatches);
        Assert.Equal(2, EnvironmentLoader.instance.iNextLevelToLoad);
        Player_Movement oldPlayer = Player_Movement.instance;
        // Restart must bring the home UI back, clear the banners and keep only Level_Start under
        // EnvironmentLoader. It must also zero the in-game score and wave and put a new player at
        // the origin.
        Restart();
        Assert.True(Shown("UI/Home"));
        Assert.True(Shown("UI/Scoring/MainMenuScore"));
        Assert.False(Shown("UI/Scoring/InGameScore"));
        Assert.False(Shown("UI/DeathScreen"));
        Assert.Equal(0, Find("UI/DeathScreen/Banners").transform.childCount);
        Assert.Equal(1, EnvironmentLoader.instance.iNextLevelToLoad);
        Assert.Equal("Level_Start(Clone)", Find("EnvironmentLoader").transform.GetChild(0).name);
        Assert.Equal(1, Find("EnvironmentLoader").transform.childCount);
        Assert.Equal("0", TextOf("UI/Scoring/InGameScore/Score"));
        Assert.Equal("0", TextOf("UI/Scoring/InGameScore/Wave"));
        Assert.NotSame(oldPlayer, Player_Movement.instance);
        // The old player instance must compare equal to null after the restart, besides not being
        // the current instance.
        Assert.True(oldPlayer == null);
        Assert.Equal(Vector3.zero, Find("Humans/[0]").transform.position);
        Assert.Contains("ANIM CameraPivot: bInGame = false", Log);
        Assert.False(Shown("UI/BlockTouchInput"));

        // A second Begin must log a second game_start, show wave 1, carry the player to z 15 after
        // 4 s and spawn zombies.
        Do(Begin, "wait 4");
        Assert.Equal(2, Host.LogLines.Count(s => s.StartsWith("ANALYTICS game_start")));
        Assert.False(Shown("UI/Home"));
        Assert.Equal("1", TextOf("UI/Scoring/InGameScore/Wave"));
        Assert.Equal(new Vector3(0f, 0f, 15f), Find("Humans/[0]").transform.position);
        Assert.True(Scene.Zombies.transform.childCount > 0);
        NoErrors();
    }

    [Fact]
    public void FocusLostMidRunPausesAndTheCountdownResumesOnUnscaledTime()
    {
        Random.InitState(1);
        // Losing and regaining focus before a run starts must not open the pause menu.
        Do("focus off", "focus on");
        Assert.False(Shown("UI/PauseMenu"));
        // Mid-run, losing focus pauses: the time scale is 0 and the first zombie must not move
        // during a 1 s wait.
        Do(Begin, "wait 4", "focus off");
        Assert.True(Shown("UI/PauseMenu"));
        Assert.Equal(0f, Time.timeScale);
        Vector3 vect3Zombie = FirstZombie;
        Do("wait 1");
        Assert.Equal(vect3Zombie, FirstZombie);

        // Resuming with argument 2 lowers the music to 0.6 and shows a 3-2-1 countdown, one digit
        // per second. The zombie stays put throughout, so the countdown must advance while the
        // time scale is still not 1.
        Do("focus on", "click UI/PauseMenu/ResumeButton GameOverseer.ToggleTime 2", "click UI/PauseMenu GameObject.SetActive false");
        Assert.Contains("AUDIO BGMusic: volume 0.6", Log);
        Assert.True(Shown("UI/Countdown/3"));
        Do("wait 1");
        Assert.False(Shown("UI/Countdown/3"));
        Assert.True(Shown("UI/Countdown/2"));
        Do("wait 1");
        Assert.False(Shown("UI/Countdown/2"));
        Assert.True(Shown("UI/Countdown/1"));
        Assert.Equal(vect3Zombie, FirstZombie);
        Do("wait 1");
        Assert.False(Shown("UI/Countdown/1"));
        // After the third second the time scale is 1, the latest music volume line is 1, and the
        // zombie moves within 0.5 s.
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("AUDIO BGMusic: volume 1", Host.LogLines.Last(s => s.StartsWith("AUDIO BGMusic: volume")));
        Do("wait 0.5");
        Assert.NotEqual(vect3Zombie, FirstZombie);

        // Resuming with argument 1 restores the time scale at once, with no countdown, and zombies
        // move within 0.5 s.
        Do("focus off", "focus on", "click UI/PauseMenu/ResumeButton GameOverseer.ToggleTime 1", "click UI/PauseMenu GameObject.SetActive false");
        Assert.Equal(1f, Time.timeScale);
        vect3Zombie = FirstZombie;
        Do("wait 0.5");
        Assert.NotEqual(vect3Zombie, FirstZombie);
        NoErrors();
    }
}
