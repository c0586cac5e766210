/*
 * Scene tests that drive the game through text commands passed to Do, such as click a path and
 * method, wait seconds, touch, drag, net and ad, and then check which UI paths are shown, their
 * texts, the host log and PlayerPrefs. They cover the shop catalogue and declined purchases, the
 * unlock-all toggle, power-up counts under remove-ads, the consent dialogue placed in front of a
 * rewarded video, video retry and cancel, the bonus-coins interstitial and the interstitial
 * spacing. Die and TapGift reach the death-screen banner that offers a rewarded loot box, and
 * ConsentYes steps through the consent panels to a yes. Launch is called between steps to start
 * the scene again, so the test can check what was saved.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopAdsTests : SceneTest
{
    /// <summary>
    /// Prefix for shop rows; callers append an index such as "[0]" and a child path.
    /// </summary>
    const string strItems = "UI/Shop/ItemArea/ScrollView/Items/";
    const string strGift = "UI/DeathScreen/Banners/Banner_RewardedAdLootbox(Clone)/Content/PixelButton";
    const string strOffer = "UI/Home/RewardedAdContent/Offer";

    /// <summary>
    /// Seeding Random with 1 keeps the run repeatable. The game starts, the first zombie touches
    /// the first player after five seconds, and three more seconds let the death screen and its
    /// banners appear.
    /// </summary>
    static void Die()
    {
        UnityEngine.Random.InitState(1);
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 5", "touch Zombies/[0]/Zombie Humans/[0]/Player", "wait 3");
    }

    /// <summary>
    /// Sends the FreeGift placement, the same one the log lines "ADS: show rewarded video FreeGift"
    /// name.
    /// </summary>
    static void TapGift() => Do("click " + strGift + " DeathScreenBanner.ShowRewardedVideo FreeGift");

    /// <summary>
    /// Only works once GDPR/PrepPanel is showing: it moves to the next panel, hides the prep panel
    /// and answers yes on the main dialogue.
    /// </summary>
    static void ConsentYes() => Do("click GDPR/PrepPanel/NextButton Classy_GDPR.LoadNextPanel", "click GDPR/PrepPanel GameObject.SetActive false",
        "click GDPR/Dialog/Main/YesButton Classy_GDPR.onYesClick");

    /// <summary>
    /// Counts exact whole-line matches, so a Count of 1 shows that something happened once, not
    /// merely that it appears in some line.
    /// </summary>
    static int Count(string strLine) => Host.LogLines.FindAll(s => s == strLine).Count;

    [Fact]
    public void ShopListsTheCatalogDescribesItAndDeclinesUnpaidPurchases()
    {
        Do("click UI/Home/ShopButton UIManager.GoToShopScreen", "wait 1");
        Assert.True(Shown("UI/Shop"));
        Assert.False(Shown("UI/Home"));
        // Catalogue order is fixed: row 0 is remove-ads at $2.99, row 1 the tip jar at $0.99.
        Assert.Equal("REMOVE ADS", TextOf(strItems + "[0]/Name"));
        Assert.Equal("$2.99", TextOf(strItems + "[0]/Price/Text"));
        Assert.Equal("TIP JAR", TextOf(strItems + "[1]/Name"));
        Assert.Equal("$0.99", TextOf(strItems + "[1]/Price/Text"));

        Do("click " + strItems + "[1] ItemShop_Item.ShowDescription");
        Assert.True(Shown("UI/Shop/ItemDetails"));
        Assert.Equal("BUY THE DEVELOPERS A COFFEE.", TextOf("UI/Shop/ItemDetails/Description"));
        // The shadow text must match the description text, because both are set from the same
        // item.
        Assert.Equal("BUY THE DEVELOPERS A COFFEE.", TextOf("UI/Shop/ItemDetails/DescriptionShadow"));

        // The details panel is closed first so the purchase click reaches row 0 directly.
        Do("click UI/Shop/ItemDetails GameObject.SetActive false", "click " + strItems + "[0] ItemShop_Item.InitiatePurchase");
        // An unpaid purchase is declined: the failed notice shows, the processing notice does not,
        // and the row keeps its price instead of showing Owned.
        Assert.Contains("IAP: purchase of Remove Ads declined (unpaid)", Log);
        Assert.True(Shown("UI/Notifications/PurchaseFailed"));
        Assert.False(Shown("UI/Notifications/PurchaseProcessing"));
        Assert.True(Shown(strItems + "[0]/Price"));
        Assert.False(Shown(strItems + "[0]/Owned"));

        // No click grants what only a paid purchase grants, and a click reaches public methods only.
        const string IAP = "click Managers/InAppPurchase InAppPurchase.";
        Do(IAP + "MockRemoveAdsPurchase", IAP + "RemoveAdsPurchase", IAP + "UnlimitedPowerUpsPurchase",
            "click Managers/GameServicesHandler GameServicesHandler.OnUserLoginSucceeded");
        // RemoveAll both counts the expected error lines, exactly one per click for four, and
        // takes them out of Host.LogLines before the closing NoErrors.
        Assert.Equal(4, Host.LogLines.RemoveAll(s => s.StartsWith("ERROR: click: ")));
        // Neither the remove-ads flag nor unlimited power-ups may be set after those clicks.
        Assert.False(UIManager.instance.bRemoveAds || InAppPurchase.instance.bUnlimitedPowerUps);

        Do("click UI/Notifications/PurchaseFailed GameObject.SetActive false", "click UI/Shop/RestoreButton InAppPurchase.RestorePurchasesIOS",
            "click UI/Shop/BackButton UIManager.LeaveShopScreen");
        // With nothing bought, restore logs that there is nothing to restore.
        Assert.Contains("IAP: restore purchases, nothing to restore", Log);
        Assert.True(Shown("UI/Home"));

        // With the network off the shop does not open; the no-internet notice shows and Home
        // stays.
        Do("net off", "click UI/Home/ShopButton UIManager.GoToShopScreen");
        Assert.True(Shown("UI/Notifications/NoInternetConnection"));
        Assert.False(Shown("UI/Shop"));
        NoErrors();
    }

    [Fact]
    public void UnlockEverythingToggleUnlocksTheCarousels()
    {
        // Unlock-all is switched on in settings before the character carousel opens; the drag
        // moves the carousel to Granny.
        Do("click UI/Settings/Panel GameObject.SetActive true",
            "click UI/Settings/Panel/Purchases/UnlockAllToggle InAppPurchase.ToggleUnlockAllContent true",
            "click UI/Settings/Panel GameObject.SetActive false",
            "click UI/CharacterSelect/CharSelectButton CharacterSelect.DisplayCharacterOptions true", "wait 1", "drag 1200 1100", "wait 1");
        Assert.Equal("GRANNY, THE UNSTOPPABLE", TextOf("UI/CharacterSelect/CharacterCarousel/Name"));
        Assert.True(Shown("UI/CharacterSelect/CharacterCarousel/SelectButton"));
        // Null from Scene.Find means no lock overlay was cloned onto Granny or Chef.
        Assert.Null(Scene.Find("CharSelectStage/Row/Granny(Clone)/LockedContent(Clone)"));
        Assert.Null(Scene.Find("CharSelectStage/Row/Chef(Clone)/LockedContent(Clone)"));
        NoErrors();
    }

    [Fact]
    public void PowerUpMenuShowsTheSavedCountsOrUnlimitedWithRemoveAds()
    {
        // "2_1" reads as shield count 2 and revive count 1, as the menu then shows. WriteValues
        // comes before Launch so that the new scene loads it.
        Scene.saveData.Save("PowerUp_Manager", "2_1");
        Scene.saveData.WriteValues();
        Launch();
        Do("click UI/Home/PowerUpsButton UIManager.ShowPowerUpMenu");
        Assert.True(Shown("UI/PowerUps"));
        Assert.False(Shown("UI/Home"));
        // The power-ups tutorial opens with the menu on the first visit.
        Assert.True(Shown("UI/Tutorials/Powerups"));
        Assert.Equal("2", TextOf("UI/PowerUps/ShieldCount"));
        Assert.Equal("1", TextOf("UI/PowerUps/ReviveCount"));
        Do("click UI/PowerUps/BackButton UIManager.HidePowerUpMenu");
        Assert.False(Shown("UI/PowerUps"));
        Assert.True(Shown("UI/Home"));

        BuyRemoveAds();
        Assert.Contains("Purchased :: Remove Ads, player should receive it now.", Log);
        Launch();
        Do("click UI/Home/PowerUpsButton UIManager.ShowPowerUpMenu");
        // With remove-ads both counts read UNLIMITED instead of the saved numbers.
        Assert.Equal("UNLIMITED", TextOf("UI/PowerUps/ShieldCount"));
        Assert.Equal("UNLIMITED", TextOf("UI/PowerUps/ReviveCount"));
        Do("click UI/PowerUps/BackButton UIManager.HidePowerUpMenu", "click UI/Home/PlayButton UIManager.BeginGame");
        // After a game has started with remove-ads, the saved counts are still "2_1", so unlimited
        // play does not overwrite them.
        string strSaved = null;
        Scene.saveData.Load("PowerUp_Manager", ref strSaved);
        Assert.Equal("2_1", strSaved);

        Launch();
        Do("click UI/Settings/Panel GameObject.SetActive true",
            "click UI/Settings/Panel/Purchases/RemovePurchasesButton InAppPurchase.RemoveAllPurchasesAndSave");
        // Removing all purchases brings the shield text back to the saved 2 without a relaunch.
        Assert.Equal("2", TextOf("UI/PowerUps/ShieldCount"));
        Launch();
        // After a relaunch the revive count is the saved 1 and bRemoveAds stays off.
        Assert.Equal("1", TextOf("UI/PowerUps/ReviveCount"));
        Assert.False(Find("UI").GetComponent<UIManager>().bRemoveAds);
        NoErrors();
    }

    [Fact]
    public void ConsentDialogueResumesThePendingVideoAndCanBeReset()
    {
        // The consent prep panel replaces the banner when the gift is tapped before any consent
        // exists.
        Die();
        TapGift();
        Assert.True(Shown("GDPR/PrepPanel"));
        Assert.False(Shown(strGift));
        Do("click GDPR/PrepPanel/NextButton Classy_GDPR.LoadNextPanel", "click GDPR/PrepPanel GameObject.SetActive false");
        Assert.True(Shown("GDPR/Dialog/Main"));
        Assert.True(Shown("GDPR/Dialog/ExitButton"));
        // The whole UI root is hidden while the dialogue is up.
        Assert.False(Shown("UI"));

        Do("click GDPR/Dialog/Main/PrivacyPolicyButton Classy_GDPR.onPLClick", "click GDPR/Dialog/Main/YesButton Classy_GDPR.onYesClick");
        Assert.Contains("OPEN URL https://studio.example/app-privacy-policy/", Log);
        Assert.Contains("ADS: initialize (consent True)", Log);
        Assert.True(Shown("GDPR/Dialog/Yes"));
        // A yes is stored as result_gdpr_sdk = 1 and ads start with consent True.
        Assert.Equal(1, PlayerPrefs.GetInt("result_gdpr_sdk", 0));

        // Closing the dialogue returns to the death screen with a loading overlay. After 1.5
        // seconds the pending FreeGift video plays exactly once and pays one loot box.
        Do("click GDPR/Dialog/CloseButton Classy_GDPR.onCloseClick");
        Assert.True(Shown("UI/DeathScreen"));
        Assert.False(Shown("GDPR/Dialog"));
        Assert.True(Shown("GDPR/LoadingAppodeal"));
        Assert.Contains("ANALYTICS GDPR_PrivacyPolicy {GDPR_PLViewed=True}", Log);
        Do("wait 1.5");
        Assert.False(Shown("GDPR/LoadingAppodeal"));
        Assert.Equal(1, Count("ADS: show rewarded video FreeGift"));
        Assert.Contains("AUDIO AdManager: play Audio/RewardChest", Log);
        Assert.Equal("1", TextOf("UI/LootboxScreen/Count"));

        Launch();
        // On a relaunch ads start from the stored consent without asking again.
        Assert.Contains("ADS: initialize (consent True)", Log);
        // ResetGDPR and then PrepareConsentDialogue, in that order, bring the prep panel back and
        // hide settings.
        Do("click UI/Settings/Panel GameObject.SetActive true", "click UI/Settings/Panel/ConsentButton AdManager.ResetGDPR",
            "click UI/Settings/Panel/ConsentButton Classy_GDPR.PrepareConsentDialogue");
        Assert.True(Shown("GDPR/PrepPanel"));
        Assert.False(Shown("UI/Settings/Panel"));
        Launch();
        // Once consent has been reset, a relaunch does not start ads.
        Assert.DoesNotContain("ADS: initialize", Log);
        NoErrors();
    }

    [Fact]
    public void VideoSkippedUnder15SecondsGivesNothingAndBringsTheBannerBack()
    {
        // Consent is given from settings first, and 1.5 seconds let the loading overlay finish, so
        // the gift tap later goes straight to the video.
        Do("click UI/Settings/Panel/ConsentButton Classy_GDPR.PrepareConsentDialogue");
        ConsentYes();
        Do("click GDPR/Dialog/CloseButton Classy_GDPR.onCloseClick", "wait 1.5");
        Die();
        // "ad skip" makes the next video end early, which gives no reward: a NoReward notice, a
        // loot box count of 0 and the banner back.
        Do("ad skip");
        TapGift();
        Assert.Contains("ADS: rewarded video FreeGift skipped", Log);
        Assert.True(Shown("UI/Notifications/NoReward"));
        Assert.Equal("0", TextOf("UI/LootboxScreen/Count"));
        Assert.True(Shown(strGift));
    }

    [Fact]
    public void VideoRetriesWhileLoadingAndCancelStopsTheRetry()
    {
        Die();
        TapGift();
        ConsentYes();
        // Leaving by ExitButton instead of CloseButton returns the banner without playing the
        // pending video.
        Do("click GDPR/Dialog/ExitButton GDPRExitButton.ExitGDPRScreen");
        Assert.True(Shown(strGift));

        // With no video ready, the tap shows VideoLoading in place of the banner while it retries.
        TapGift();
        Assert.True(Shown("UI/Notifications/VideoLoading"));
        Assert.False(Shown(strGift));
        // Cancelling the retry invokes and hiding both overlays brings the banner back.
        Do("click UI/Notifications/VideoLoading AdManager.CancelRetryPlacementInvokes", "click UI/Notifications/VideoLoading GameObject.SetActive false",
            "click UI/Notifications/BlackBackground GameObject.SetActive false");
        Assert.True(Shown(strGift));

        // On a fresh tap and two seconds of waiting the video plays once; the cancelled retry adds
        // no second show.
        TapGift();
        Do("wait 2");
        Assert.False(Shown("UI/Notifications/VideoLoading"));
        Assert.Equal(1, Count("ADS: show rewarded video FreeGift"));
        Assert.Equal("1", TextOf("UI/LootboxScreen/Count"));
        NoErrors();
    }

    [Fact]
    public void BonusCoinsOfferPaysThroughAnInterstitialAfterAnEarlyNo()
    {
        // Three runs started make the bonus-coins offer appear on Home after Launch.
        PlayerPrefs.SetInt("total_runs_started", 3);
        Launch();
        Assert.True(Shown(strOffer));
        Do("click " + strOffer + "/Button RewardedAdContent.ShowBonusCoinsAd");
        Assert.True(Shown("GDPR/PrepPanel"));
        // An early no stores result_gdpr = 1 and starts ads with consent False.
        Do("click GDPR/PrepPanel/NoButton Classy_GDPR.OnEarlyNoClick", "click GDPR/PrepPanel GameObject.SetActive false");
        Assert.True(Shown("GDPR/Dialog/No"));
        Assert.False(Shown("GDPR/Dialog/Main"));
        Assert.Contains("ADS: initialize (consent False)", Log);
        Assert.Equal(1, PlayerPrefs.GetInt("result_gdpr", 0));

        // After closing, the pending reward attempt is cancelled and its overlays are hidden, so
        // no rewarded video follows.
        Do("click GDPR/Dialog/CloseButton Classy_GDPR.onCloseClick", "click GDPR/LoadingAppodeal AdManager.CancelAttemptShowReward",
            "click GDPR/LoadingAppodeal GameObject.SetActive false", "click UI/Notifications/BlackBackground GameObject.SetActive false");
        // Without consent the offer goes through an interstitial, and while none is ready
        // InterstitialLoading replaces the offer.
        Do("click " + strOffer + "/Button RewardedAdContent.ShowBonusCoinsAd");
        Assert.True(Shown("UI/Notifications/InterstitialLoading"));
        Assert.False(Shown(strOffer));
        // The extra 1.5 seconds show that, once cancelled, no interstitial arrives later and no
        // coins are paid.
        Do("click UI/Notifications/InterstitialLoading AdManager.CancelRetryInterstitialPlacementInvokes",
            "click UI/Notifications/InterstitialLoading GameObject.SetActive false", "click UI/Notifications/BlackBackground GameObject.SetActive false",
            "wait 1.5");
        Assert.True(Shown(strOffer));
        Assert.DoesNotContain("ADS: show interstitial", Log);
        Assert.Equal("0", TextOf("UI/Scoring/CoinStash"));

        // The third tap shows the interstitial once and pays 50 coins. The offer then hides,
        // runs_until_bonus_coins becomes 6, and both hold after a relaunch.
        Do("click " + strOffer + "/Button RewardedAdContent.ShowBonusCoinsAd");
        Assert.Equal(1, Count("ADS: show interstitial BonusCoins"));
        Assert.Equal("50", TextOf("UI/Scoring/CoinStash"));
        Assert.False(Shown(strOffer));
        Assert.Equal(6, PlayerPrefs.GetInt("runs_until_bonus_coins", 0));
        Launch();
        Assert.Equal("50", TextOf("UI/Scoring/CoinStash"));
        Assert.False(Shown(strOffer));
        NoErrors();
    }

    [Fact]
    public void InterstitialsSkipTheIntervalCallsAndKeepTheTimeGap()
    {
        // Consent is set before Launch so ads are ready after the 1.5-second wait.
        PlayerPrefs.SetInt("result_gdpr", 1);
        Launch();
        AdManager adManager = Find("Managers/AdManager").GetComponent<AdManager>();
        const string strCall = "click Managers/AdManager AdManager.ShowInterstitial \"\"";
        Do("wait 1.5", strCall, strCall, strCall);
        // None of the first three calls shows an ad.
        Assert.Equal(0, Count("ADS: show interstitial default"));

        // The gap is wall-clock minutes after the last ad; these stand for the time passing.
        Scene.Set(adManager, "timeOfNextInterstitial", DateTime.Now);
        // With the gap over, the next call shows one interstitial.
        Do(strCall);
        Assert.Equal(1, Count("ADS: show interstitial default"));
        Scene.Set(adManager, "timeOfNextInterstitial", DateTime.Now);
        // Even with the gap over again, the two calls after a shown ad are skipped, and the third
        // shows the second ad.
        Do(strCall, strCall);
        Assert.Equal(1, Count("ADS: show interstitial default"));
        Do(strCall);
        Assert.Equal(2, Count("ADS: show interstitial default"));
        NoErrors();
    }
}
