// The game's scene built in code (there is no scene file): one object per manager, the UI with the
// child order the scripts index, serialized fields wired by reflection, prefabs and assets from Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using UnityStandardAssets.CrossPlatformInput;

public static class Scene
{
    // Objects a test may want to reach without a path walk.
    public static GameObject Root, UI, Home, Scoring, CharacterSelectUI, InGame, DeathScreen, ReviveScreen, Shop,
        PowerUps, LootboxScreen, PauseMenu, Countdown, Settings, Notifications, GDPR, Humans, Zombies, Wheel;
    public static SaveData saveData;

    /// <summary>Builds everything under an inactive root, then activates it so every Awake sees its fields set.
    /// Hierarchy order is wake order: GameSceneManager comes first (its Start loads the save), then what
    /// other Awakes read (save manager, camera, wave spawner, environment loader).</summary>
    public static void Build()
    {
        Root = Make("Scene", null, false);
        Transform root = Root.transform;
        saveData = Resources.Load<SaveData>("SaveData");
        if (saveData == null) Warn("missing Resources/SaveData");

        // ---- Managers the others read while waking ----
        GameObject gameManager = Make("GameManager", root);
        GameSceneManager gameSceneManager = Add<GameSceneManager>(gameManager);
        Add<SaveManager>(gameManager, ("saveData", saveData), ("bUnlockAllItems", false));

        GameObject cameraPivot = Make("CameraPivot", root);
        Animator animCameraPivot = Add<Animator>(cameraPivot);
        GameObject mainCamera = Make("MainCamera", cameraPivot.transform);
        mainCamera.tag = "MainCamera";
        mainCamera.transform.localPosition = new Vector3(0f, 30f, -30f);
        Add<Camera>(mainCamera);
        Animator animMainCamera = Add<Animator>(mainCamera);

        Add<PoolManager>(Make("PoolManager", root));

        // The wave spawner's children are its four sub spawners, child i facing direction i.
        GameObject waveSpawner = Make("WaveSpawner", root);
        Zombies = Make("Zombies", root);
        for (int i = 0; i < 4; i++)
        {
            GameObject sub = Make("SubSpawner" + i, waveSpawner.transform);
            sub.transform.localRotation = Quaternion.Euler(0f, 90f * i, 0f);
            Transform[] points = new Transform[2];
            for (int j = 0; j < 2; j++)
            {
                points[j] = Make("SpawnPoint" + j, sub.transform).transform;
                points[j].localPosition = new Vector3(j == 0 ? -8f : 8f, 0f, 45f);
                Make("SpawnFX", points[j], false);
            }
            Add<WaveSubSpawner>(sub, ("iDirection", i), ("transformSpawnPositions", points));
        }
        Add<WaveSpawner>(waveSpawner,
            ("gameobjZombie", new[] { "Zombies/Zombie_Standard", "Zombies/Zombie_Charger", "Zombies/Zombie_Explosive", "Zombies/Zombie_Heavy", "Zombies/Zombie_Thrower" }),
            ("transformZombieParent", Zombies.transform), ("iZombieSpawnRates", new[] { 59, 71, 81, 91, 99 }),
            ("iZombiesFirstWave", 8), ("iZombiesAddedPerWave", 4), ("fSpawnSpeedUpPerWave", 0.005f), ("fMaxSpawnSpeedUp", 0.06f));

        GameObject environmentLoader = Make("EnvironmentLoader", root);
        // FireWallParent / Pivot / FireWall (inactive; its child 0 the wall), the exit seals beside it.
        GameObject fireWallParent = Make("FireWallParent", root);
        GameObject pivot = Make("Pivot", fireWallParent.transform);
        GameObject fireWall = Make("FireWall", pivot.transform, false);
        fireWall.tag = "FireWall";
        Add<BoxCollider>(fireWall, ("isTrigger", true));
        Add<Renderer>(Make("Wall", fireWall.transform));
        GameObject sealLeft = Make("ExitSealLeft", pivot.transform, false);
        GameObject sealRight = Make("ExitSealRight", pivot.transform, false);
        Add<FireWall>(fireWall, ("iFieldLength", 200), ("fSpeed", 2f), ("fInitialWidth", 40f),
            ("gameobjExitSealLeft", sealLeft), ("gameobjExitSealRight", sealRight));
        GameObject navMesh = Make("NavMesh", root);
        GameObject floorKillBox = Make("FloorKillBox", root);
        floorKillBox.transform.localPosition = new Vector3(0f, -5f, 0f);
        BoxCollider killBox = Add<BoxCollider>(floorKillBox, ("isTrigger", true));
        Add<EnvironmentLoader>(environmentLoader,
            ("prefabLevels", new[] { "Levels/Level_Start", "Levels/Level_Cross", "Levels/Level_TEast", "Levels/Level_TWest", "Levels/Level_StraightX", "Levels/Level_StraightZ" }),
            // Open sides by direction bit (1 +z, 2 +x, 4 -z, 8 -x), as the levels' fog walls show.
            ("iLevelExitMasks", new[] { 11, 15, 7, 13, 10, 5 }), ("fLevelSpacing", 100f), ("fFireWallBackOffset", 50f),
            ("transformFireWallParent", fireWallParent.transform), ("gameobjNavMesh", navMesh), ("colliderFloorKillBox", killBox),
            ("prefabFog", "Effects/Fog"), ("prefabCloudBurst", "Effects/CloudBurst"),
            ("spawnableFish", new[] { "Fish/Fish_Goldfish", "Fish/Fish_Koi" }),
            ("spawnableWeapons", new[] { "Weapons/Pickup_Pistol", "Weapons/Pickup_Shotgun" }));
        GameObject playerTarget = Make("PlayerMovementTarget", root);

        // Characters/Humans is where CharacterSelect finds the player's parent.
        GameObject characters = Make("Characters", root);
        Humans = Make("Humans", characters.transform);
        GameObject lootboxParent = Make("LootboxParent", characters.transform);
        GameObject charStage = Make("CharSelectStage", characters.transform);
        GameObject charRow = Make("Row", charStage.transform);
        GameObject skinStage = Make("SkinSelectStage", characters.transform);
        GameObject skinRow = Make("Row", skinStage.transform);
        // The template each avatar copies for its cosmetics (five anchors); kept out of sight.
        GameObject templates = Make("Templates", characters.transform, false);
        GameObject customisationTarget = Make("CustomisationTarget", templates.transform);
        foreach (string strAnchor in new[] { "Head", "Face", "Hand", "Back", "FX" })
            Make(strAnchor, customisationTarget.transform);

        GameObject weaponManager = Make("WeaponManager", root);
        Add<AudioSource>(weaponManager);
        Add<AudioPlayer>(weaponManager);
        Add<WeaponManager>(weaponManager, ("sfxEnemyHit", "Audio/EnemyHit"));

        GameObject bgMusic = Make("BGMusic", root);
        Add<AudioSource>(bgMusic);
        Add<BGMusic>(bgMusic, ("bgMusicMainMenu", "Audio/Music_MainMenu"), ("bgMusicPaused", "Audio/Music_Paused"), ("bgMusicInGame", "Audio/Music_InGame"));

        // ---- UI (the main canvas; the consent dialogue hides it as the home screen's parent) ----
        UI = Make("UI", root);
        Transform ui = UI.transform;
        Add<Canvas>(UI);

        Home = Make("Home", ui);
        Label("PlayButton", Home.transform, "TAP TO PLAY");
        Label("ShopButton", Home.transform, "SHOP");
        Label("PowerUpsButton", Home.transform, "POWER-UPS");
        RectTransform leaderboardButton = (RectTransform)Make("LeaderboardButton", Home.transform, true, true).transform;
        Add<Text>(leaderboardButton.gameObject, ("text", "LEADERBOARD"));
        GameObject lootboxButton = Label("LootboxButton", Home.transform, "CHESTS").gameObject;
        Add<Animator>(lootboxButton);
        Add<GoToLootboxScreenButton>(lootboxButton);
        Label("SettingsButton", Home.transform, "SETTINGS");
        GameObject rewardedAdContent = Make("RewardedAdContent", Home.transform);
        GameObject offer = Make("Offer", rewardedAdContent.transform, false);
        Label("Text", offer.transform, "WATCH AN AD FOR BONUS COINS");
        Label("Button", offer.transform, "WATCH");
        Add<RewardedAdContent>(rewardedAdContent);

        Scoring = Make("Scoring", ui);
        Text textCoinStash = Label("CoinStash", Scoring.transform, "0");
        GameObject mainMenuScore = Make("MainMenuScore", Scoring.transform);
        Text textHighScore = Label("HighScore", mainMenuScore.transform, "0");
        GameObject inGameScore = Make("InGameScore", Scoring.transform, false);
        Text textScore = Label("Score", inGameScore.transform, "0");
        Text textWave = Label("Wave", inGameScore.transform, "0");

        // Home-screen select buttons and the three carousels' controls.
        CharacterSelectUI = Make("CharacterSelect", ui);
        Transform cs = CharacterSelectUI.transform;
        RectTransform charSelectButton = (RectTransform)Make("CharSelectButton", cs, true, true).transform;
        Add<Text>(charSelectButton.gameObject, ("text", "CHARACTERS"));
        Label("SkinSelectButton", cs, "SKINS");
        RectTransform envSelectButton = (RectTransform)Make("EnvSelectButton", cs, true, true).transform;
        Add<Text>(envSelectButton.gameObject, ("text", "MAPS"));
        Transform charCarousel = Make("CharacterCarousel", cs).transform;
        Text textCharName = Label("Name", charCarousel, "");
        GameObject charSelectBtn = Label("SelectButton", charCarousel, "SELECT", false).gameObject;
        GameObject charLockedBtn = Label("LockedSelectButton", charCarousel, "LOCKED", false).gameObject;
        GameObject charCancelBtn = Label("CancelButton", charCarousel, "CANCEL", false).gameObject;
        Toggle toggleRandomChar = Tog("RandomToggle", charCarousel);
        GameObject charPreventEscape = Make("PreventEscape", charCarousel, false);
        Transform skinCarousel = Make("SkinCarousel", cs).transform;
        Text textSkinName = Label("Name", skinCarousel, "");
        GameObject skinSelectBtn = Label("SelectButton", skinCarousel, "SELECT", false).gameObject;
        GameObject skinCancelBtn = Label("CancelButton", skinCarousel, "CANCEL", false).gameObject;
        Toggle toggleRandomSkin = Tog("RandomToggle", skinCarousel);
        GameObject skinPreventEscape = Make("PreventEscape", skinCarousel, false);
        Transform envCarousel = Make("EnvironmentCarousel", cs).transform;
        GameObject envOptions = Make("Options", envCarousel);
        GameObject envSelectBtn = Label("SelectButton", envCarousel, "SELECT", false).gameObject;
        Toggle toggleRandomEnv = Tog("RandomToggle", envCarousel);

        // In-game HUD: UIManager.Start moves children 0 and 1 on narrow screens.
        InGame = Make("InGame", ui, false);
        Label("PauseButton", InGame.transform, "PAUSE");
        Label("WeaponButton", InGame.transform, "FIRE");

        // Death screen: child 1 restart button, child 2 stats (wave/0, score/0, coins/2), child 3 banners.
        DeathScreen = Make("DeathScreen", ui, false);
        Transform ds = DeathScreen.transform;
        Label("Title", ds, "GAME OVER");
        Label("RestartButton", ds, "RESTART", false);
        Transform stats = Make("Stats", ds).transform;
        Label("Value", Make("Wave", stats).transform, "0");
        Label("Value", Make("Score", stats).transform, "0");
        Transform coins = Make("Coins", stats).transform;
        Label("Label", coins, "COINS");
        Make("Icon", coins);
        Label("Value", coins, "0");
        Make("Banners", ds);

        ReviveScreen = Make("ReviveScreen", ui, false);
        Add<Animator>(ReviveScreen);
        Label("Title", ReviveScreen.transform, "REVIVE?");
        Label("AcceptButton", ReviveScreen.transform, "REVIVE");
        Label("DeclineButton", ReviveScreen.transform, "NO THANKS");

        // Shop: child 2 / child 1 (scroll view, ScrollViewItemScaler) / child 0 the item list.
        Shop = Make("Shop", ui, false);
        Transform shop = Shop.transform;
        Label("Title", shop, "SHOP");
        Label("BackButton", shop, "BACK");
        Transform itemArea = Make("ItemArea", shop).transform;
        Make("Frame", itemArea);
        GameObject scrollView = Make("ScrollView", itemArea);
        GameObject items = Make("Items", scrollView.transform);
        Add<ScrollViewItemScaler>(scrollView, ("fMinimumItemScale", 0.8f), ("fScaleDistance", 800f));
        GameObject itemDetails = Make("ItemDetails", shop, false);
        Text textDetailShadow = Label("DescriptionShadow", itemDetails.transform, "");
        Text textDetail = Label("Description", itemDetails.transform, "");
        Label("RestoreButton", shop, "RESTORE PURCHASES");
        GameObject loadingItems = Label("LoadingItems", shop, "LOADING...", false).gameObject;
        GameObject loadingItemsFailed = Label("LoadingItemsFailed", shop, "THE SHOP IS UNAVAILABLE", false).gameObject;

        PowerUps = Make("PowerUps", ui, false);
        Text textShieldCount = Label("ShieldCount", PowerUps.transform, "0");
        Text textReviveCount = Label("ReviveCount", PowerUps.transform, "0");
        Label("BackButton", PowerUps.transform, "BACK");

        LootboxScreen = Make("LootboxScreen", ui, false);
        Transform ls = LootboxScreen.transform;
        Text textLootboxCount = Label("Count", ls, "0");
        Text textPrizeName = Label("PrizeName", ls, "");
        GameObject openButton = Label("OpenButton", ls, "OPEN").gameObject;
        GameObject claimButton = Label("ClaimButton", ls, "CLAIM", false).gameObject;
        GameObject usePreviousButton = Label("UsePreviousButton", ls, "KEEP PREVIOUS", false).gameObject;
        GameObject rerollButton = Label("RerollButton", ls, "REROLL (AD)", false).gameObject;
        Label("BackButton", ls, "BACK");

        PauseMenu = Make("PauseMenu", ui, false);
        Label("Title", PauseMenu.transform, "PAUSED");
        Label("ResumeButton", PauseMenu.transform, "RESUME");

        Countdown = Make("Countdown", ui);
        foreach (string strCount in new[] { "3", "2", "1" })
            Label(strCount, Countdown.transform, strCount, false);

        GameObject shield = Label("Shield", ui, "SHIELD ACTIVE", false).gameObject;

        // Settings: child 0 is the panel (the consent dialogue hides and reopens it).
        Settings = Make("Settings", ui);
        Transform panel = Make("Panel", Settings.transform, false).transform;
        GameObject signInButton = Label("SignInButton", panel, "SIGN IN").gameObject;
        GameObject signOutButton = Label("SignOutButton", panel, "SIGN OUT", false).gameObject;
        Toggle toggleFish = Tog("FishToggle", panel, true);
        GameObject purchases = Make("Purchases", panel);
        Tog("UnlockAllToggle", purchases.transform);
        Label("RemovePurchasesButton", purchases.transform, "REMOVE PURCHASES");
        Label("ConsentButton", panel, "AD CONSENT");
        Add<HowToEnableGameServices>(Label("HowToEnableGameServices", panel, "GAME SERVICES").gameObject);

        Transform tutorials = Make("Tutorials", ui).transform;
        GameObject Tutorial(string strName, string strText) => Label(strName, tutorials, strText, false).gameObject;

        GameObject joysticks = Make("Joysticks", ui);
        Joystick joystickLeft = Add<Joystick>(Make("JoystickLeft", joysticks.transform));
        Joystick joystickRight = Add<Joystick>(Make("JoystickRight", joysticks.transform));
        Add<JoystickPositionMaker>(joysticks, ("joystickLeft", joystickLeft), ("joystickRight", joystickRight));

        GameObject screenFlash = Make("ScreenFlash", ui);
        Animator animScreenFlash = Add<Animator>(screenFlash);

        // Popups: each one is closed by its own button (click PATH GameObject.SetActive false).
        Notifications = Make("Notifications", ui);
        Transform nt = Notifications.transform;
        GameObject Popup(string strName, string strText) => Label(strName, nt, strText, false).gameObject;
        GameObject blackBackground = Make("BlackBackground", nt, false);
        GameObject noInternet = Popup("NoInternetConnection", "NO INTERNET CONNECTION");
        GameObject noInternetGeneral = Popup("NoInternetConnectionGeneral", "PLEASE CONNECT TO THE INTERNET");
        GameObject popupSetUnlockAll = Make("PopupSetUnlockAll", nt, false);
        Tog("Toggle", Make("Content", Make("Box", popupSetUnlockAll.transform).transform).transform);
        Label("ConfirmButton", popupSetUnlockAll.transform, "OK");
        // The cloud-save popups stay active; their animators pop them up.
        GameObject cloudSaveSuccess = Make("PopupCloudSaveSuccess", nt);
        GameObject cloudSaveFail = Make("PopupCloudSaveFail", nt);
        GameObject clearTouchBlocker = Make("ClearTouchBlocker", ui, false);
        GameObject blockTouchInput = Make("BlockTouchInput", ui);

        // ---- Persistent managers and the rest (UI must exist: they reference it) ----
        GameObject managers = Make("Managers", root);
        GameObject Manager(string strName) => Make(strName, managers.transform);

        Add<UIManager>(UI, ("strUniqueIdentifier", "UIManager"), ("saveData", saveData),
            ("gameobjHomeScreen", Home), ("gameobjInGame", InGame), ("gameobjScoring", Scoring),
            ("gameobjCharacterSelect", CharacterSelectUI), ("gameobjDeathScreen", DeathScreen), ("gameobjShopScreen", Shop),
            ("gameobjPowerUpMenu", PowerUps), ("iPlayerDefaultMovementSpeed", 20),
            ("animMainCameraPivot", animCameraPivot), ("animMainCamera", animMainCamera),
            ("gobjClearTouchBlocker", clearTouchBlocker), ("tformRewardedAdContent", rewardedAdContent.transform),
            ("gObjReviveScreen", ReviveScreen), ("transformPlayerMovementTarget", playerTarget.transform),
            ("gameobjPauseMenu", PauseMenu), ("gameobjBlockTouchInput", blockTouchInput), ("gameobjNotifications", Notifications),
            ("transformCharSelectButton", charSelectButton), ("transformEnvSelectButton", envSelectButton),
            ("transformLeaderboardButton", leaderboardButton), ("gameobjInGameScore", inGameScore), ("gameobjMainMenuScore", mainMenuScore),
            ("fTimeBetweenRateUs", 72f), ("fTimeBetweenChestVideoAd", 6f), ("fTimeBetweenChestReminder", 30f),
            ("iCoinsRequiredForDoubleCoinsAd", 50), ("gameobjBlackBackground", blackBackground),
            ("gameobjNoInternetConnection", noInternet), ("gameobjNoInternetConnectionGeneral", noInternetGeneral));
        Set(gameSceneManager, "textWaveNumber", textWave);
        Set(gameSceneManager, "textPlayerScore", textScore);
        Set(gameSceneManager, "animScreenFlash", animScreenFlash);
        Add<SettingsMenu>(Settings, ("gameobjSignInButton", signInButton), ("gameobjSignOutButton", signOutButton), ("toggleFish", toggleFish));

        Add<GameOverseer>(Manager("GameOverseer"), ("fAgentSpeed", new[] { 3.5f, 7f, 3f, 2.5f, 3f }),
            ("fAgentAngularSpeed", new[] { 120f, 180f, 120f, 90f, 120f }), ("fAgentAcceleration", new[] { 8f, 14f, 8f, 6f, 8f }),
            ("transformCountdown", Countdown.transform));
        Persist<CoinSaver>(Manager("CoinSaver"), ("textCoinStash", textCoinStash));
        Persist<ScoreSaver>(Manager("ScoreSaver"), ("textHighScore", textHighScore));
        Persist<PowerUp_Manager>(Manager("PowerUp_Manager"), ("textShieldCount", textShieldCount), ("textReviveCount", textReviveCount),
            ("gameobjShield", shield), ("fShieldDuration", 5f));
        GameObject lootboxCount = Manager("LootboxCount");
        Add<AudioSource>(lootboxCount);
        AudioPlayer lootboxAudio = Add<AudioPlayer>(lootboxCount);
        Persist<LootboxCount>(lootboxCount, ("iLootboxPrice", 500), ("sfxLootboxPurchaseSuccess", "Audio/LootboxBuy"),
            ("sfxLootboxPurchaseFailure", "Audio/LootboxFail"), ("audioPlayer", lootboxAudio), ("gameobjLootboxScreen", LootboxScreen),
            ("prefabLootbox", "Lootbox"), ("transformLootboxParent", lootboxParent.transform), ("textLootboxCount", textLootboxCount),
            ("textPrizeName", textPrizeName), ("gameobjOpenLootboxButton", openButton), ("gameobjClaimPrizeButton", claimButton),
            ("gameobjUsePreviousButton", usePreviousButton), ("gameobjRerollButton", rerollButton));
        Persist<InAppPurchase>(Manager("InAppPurchase"), ("transformItemListParent", items.transform), ("prefabItemListing", "UI/ItemListing"),
            ("gameobjItemDetails", itemDetails), ("textItemDetails", new[] { textDetailShadow, textDetail }),
            ("gObjSettingsPurchases", purchases), ("gObjPopupSetUnlockAll", popupSetUnlockAll),
            ("gameobjPurchaseProcessing", Popup("PurchaseProcessing", "PROCESSING PURCHASE...")),
            ("gameobjPurchaseSuccess", Popup("PurchaseSuccess", "PURCHASE SUCCESSFUL")),
            ("gameobjPurchaseFailed", Popup("PurchaseFailed", "PURCHASE FAILED")),
            ("gameobjPurchaseDeferred", Popup("PurchaseDeferred", "PURCHASE PENDING")),
            ("gameobjLoadingItems", loadingItems), ("gameobjLoadingItemsFailed", loadingItemsFailed),
            ("lstShopPromoImages", new List<Sprite> { Resources.Load<Sprite>("Sprites/Promo_RemoveAds") }));

        // The three select scripts read their SlideCarousel in Awake; it stays off until a carousel shows.
        GameObject charSelect = Manager("CharacterSelect");
        GameObject skinSelect = Manager("CharacterSkinSelect");
        Add<SlideCarousel>(charSelect).enabled = false;
        Add<SlideCarousel>(skinSelect).enabled = false;
        CharacterSelect characterSelect = Persist<CharacterSelect>(charSelect, ("gObjPreventEscape", charPreventEscape),
            ("toggleRandomiseChar", toggleRandomChar), ("textSelectionName", textCharName), ("transformPlayerParent", Humans.transform),
            ("transformCharSelectParent", charRow.transform), ("gameobjLockedContent", "UI/LockedContent"),
            ("transformUICanvas", charStage.transform), ("gameobjCancelButton", charCancelBtn), ("gameobjSelectButton", charSelectBtn),
            ("gameobjLockedSelectButton", charLockedBtn), ("iQuantityOfItemsDisplayed", 7), ("iItemDestroyThreshold", 3));
        CharacterSkinSelect characterSkinSelect = Persist<CharacterSkinSelect>(skinSelect, ("charSelect", characterSelect),
            ("gObjPreventEscape", skinPreventEscape), ("toggleRandomiseSkin", toggleRandomSkin), ("textSelectionName", textSkinName),
            ("transformSkinSelectParent", skinRow.transform), ("gameobjLockedContent", "UI/LockedContent"),
            ("gameObjectCustomisationTarget", customisationTarget), ("transformUICanvas", skinStage.transform),
            ("gameobjCancelButton", skinCancelBtn), ("gameobjSelectButton", skinSelectBtn),
            ("iQuantityOfItemsDisplayed", 7), ("iItemDestroyThreshold", 3));
        Set(characterSelect, "skinSelect", characterSkinSelect);
        GameObject envSelect = Manager("EnvironmentSelect");
        Add<SlideCarousel>(envSelect).enabled = false;
        Persist<EnvironmentSelect>(envSelect, ("gameobjLockedContent", "UI/LockedContent"), ("toggleRandomiseEnv", toggleRandomEnv),
            ("transformEnvSelectParent", envOptions.transform), ("gameobjOptionPrefab", "UI/EnvironmentOption"),
            ("gameobjSelectButton", envSelectBtn));

        GameObject adManager = Manager("AdManager");
        Add<AudioSource>(adManager);
        Add<AdManager>(adManager, ("audioPlayer", Add<AudioPlayer>(adManager)), ("sfxGetRewardChest", "Audio/RewardChest"),
            ("sfxGetCoins", "Audio/Coins"), ("sfxRerollReward", "Audio/Reroll"), ("iCoinInterstitialReward", 50),
            ("iInterstitialInterval", 2), ("bShowDefaultInterstitials", true), ("fTimeBetweenInterstitials", 1.5f),
            ("gameobjInterstitialFailedToLoad", Popup("InterstitialFailedToLoad", "THE AD FAILED TO LOAD")),
            ("gameobjInterstitialLoading", Popup("InterstitialLoading", "LOADING AD...")),
            ("gameobjFailedToLoad", Popup("VideoFailedToLoad", "THE VIDEO FAILED TO LOAD")),
            ("gameobjVideoExpired", Popup("VideoExpired", "THE VIDEO EXPIRED")),
            ("gameobjLoading", Popup("VideoLoading", "LOADING VIDEO...")),
            ("gameobjManuallyClaimReward", Popup("ManuallyClaimReward", "CLAIM YOUR REWARD")),
            ("gameobjNoReward", Popup("NoReward", "WATCH THE WHOLE VIDEO FOR A REWARD")));
        Persist<GameServicesHandler>(Manager("GameServicesHandler"),
            ("objCloudMorePlayTime", Popup("CloudMorePlayTime", "THE CLOUD SAVE HAS MORE PLAY TIME. LOAD IT?")),
            ("objCloudLessPlayTime", Popup("CloudLessPlayTime", "THE CLOUD SAVE HAS LESS PLAY TIME. LOAD IT?")),
            ("objLeaderboardNotSignedIn", Popup("LeaderboardNotSignedIn", "SIGN IN TO SEE THE LEADERBOARD")),
            ("objSignInSuccessMessage", Popup("SignInSuccess", "SIGNED IN")),
            ("objSignInFailedMessage", Popup("SignInFailed", "SIGN IN FAILED")),
            ("animPopupCloudSaveSuccess", Add<Animator>(cloudSaveSuccess)), ("animPopupCloudSaveFail", Add<Animator>(cloudSaveFail)));
        Add<TutorialManager>(Manager("TutorialManager"),
            ("gameobjTutorialMainMenu", Tutorial("MainMenu", "TAP TO PLAY, SWIPE TO MOVE")),
            ("gameobjTutorialCharSelect", Tutorial("CharSelect", "SWIPE TO BROWSE CHARACTERS")),
            ("gameobjTutorialSkinSelect", Tutorial("SkinSelect", "SWIPE TO BROWSE SKINS")),
            ("gameobjTutorialEnvSelect", Tutorial("EnvSelect", "SWIPE TO BROWSE MAPS")),
            ("gameobjTutorialLootScreen", Tutorial("LootScreen", "OPEN CHESTS TO UNLOCK CONTENT")),
            ("gameobjTutorialPowerups", Tutorial("Powerups", "POWER-UPS ARE TAKEN ALONG ON EACH RUN")),
            ("gameobjTutorialRevive", Tutorial("Revive", "WATCH AN AD TO CARRY ON")),
            ("gameobjTutorialDeathscreen", Tutorial("Deathscreen", "TAP A BANNER FOR A REWARD")));
        Add<LanguageLoader>(Manager("LanguageLoader"));

        // Consent dialogue (outside UI, which it hides): PrepPanel, Dialog (= mainPanel's parent), loading.
        GDPR = Make("GDPR", root);
        GameObject prepPanel = Make("PrepPanel", GDPR.transform, false);
        Label("Text", prepPanel.transform, "WE CARE ABOUT YOUR PRIVACY");
        Label("NextButton", prepPanel.transform, "NEXT");
        Label("NoButton", prepPanel.transform, "NO THANKS");
        GameObject dialog = Make("Dialog", GDPR.transform, false);
        GameObject mainPanel = Make("Main", dialog.transform);
        Text textGDPR = Label("Text", mainPanel.transform, "");
        Label("YesButton", mainPanel.transform, "YES");
        Label("NoButton", mainPanel.transform, "NO");
        Label("PrivacyPolicyButton", mainPanel.transform, "PRIVACY POLICY");
        GameObject yesPanel = Label("Yes", dialog.transform, "THANK YOU", false).gameObject;
        GameObject noPanel = Label("No", dialog.transform, "YOU WILL SEE LESS RELEVANT ADS", false).gameObject;
        GameObject exitButton = Label("ExitButton", dialog.transform, "BACK", false).gameObject;
        Label("CloseButton", dialog.transform, "CLOSE");
        GameObject loadingAppodeal = Label("LoadingAppodeal", GDPR.transform, "LOADING...", false).gameObject;
        Add<Classy_GDPR>(GDPR, ("strGameName", "ZOMBIE PANIC"), ("PrepPanel", prepPanel), ("mainPanel", mainPanel),
            ("yesPanel", yesPanel), ("noPanel", noPanel), ("LoadingAppodeal", loadingAppodeal), ("mainText", textGDPR));
        Add<GDPRExitButton>(dialog, ("gameobjExitButton", exitButton));

        // ---- Small behaviours ----
        Add<FPSDisplay>(Make("FPS", root), ("textColor", new Color(1f, 1f, 1f, 1f)), ("iTextScale", 1));
        Wheel = Make("Wheel", root);
        Add<Rigidbody>(Wheel);
        Add<ExampleWheelController>(Wheel, ("acceleration", 20f), ("motionVectorRenderer", Add<Renderer>(Wheel, ("m_Material", "Materials/MotionVectors"))));

        Root.SetActive(true);
    }

    // ---- Building helpers ----

    public static GameObject Make(string strName, Transform parent, bool bActive = true, bool bRect = false)
    {
        GameObject go = bRect ? new GameObject(strName, typeof(RectTransform)) : new GameObject(strName);
        if (parent != null)
            go.transform.SetParent(parent, false);
        if (!bActive)
            go.SetActive(false);
        return go;
    }

    public static T Add<T>(GameObject go, params (string, object)[] fields) where T : Component
    {
        T component = go.AddComponent<T>();
        foreach ((string strField, object value) in fields)
            Set(component, strField, value);
        if (component is MonoBehaviour)
            SerializedDefaults(component);
        return component;
    }

    /// <summary>As Unity's serializer leaves them: serialized strings, arrays and lists left unset are empty, not null.</summary>
    static void SerializedDefaults(object target)
    {
        for (Type type = target.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.IsNotSerialized || field.GetValue(target) != null)
                    continue;
                if (field.FieldType == typeof(string))
                    field.SetValue(target, "");
                else if (field.FieldType.IsArray)
                    field.SetValue(target, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(target, Activator.CreateInstance(field.FieldType));
            }
    }

    static T Persist<T>(GameObject go, params (string, object)[] fields) where T : Persistent
    {
        T component = Add<T>(go, ("strUniqueIdentifier", typeof(T).Name), ("saveData", saveData));
        foreach ((string strField, object value) in fields)
            Set(component, strField, value);
        return component;
    }

    static Text Label(string strName, Transform parent, string strText, bool bActive = true)
    {
        return Add<Text>(Make(strName, parent, bActive), ("text", strText));
    }

    static Toggle Tog(string strName, Transform parent, bool bOn = false)
    {
        return Add<Toggle>(Make(strName, parent), ("isOn", bOn));
    }

    /// <summary>Sets a field (private ones and base types' too) or property; a string given for an asset
    /// or prefab field is its Resources path, string arrays fill arrays of them.</summary>
    public static void Set(object target, string strField, object value)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            FieldInfo field = type.GetField(strField, flags);
            if (field != null)
            {
                field.SetValue(target, Convert(value, field.FieldType, strField));
                return;
            }
            PropertyInfo property = type.GetProperty(strField, flags);
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, Convert(value, property.PropertyType, strField));
                return;
            }
        }
        Warn("no field " + target.GetType().Name + "." + strField);
    }

    static object Convert(object value, Type type, string strField)
    {
        if (value is string strPath && type != typeof(string) && typeof(UnityEngine.Object).IsAssignableFrom(type))
            return Load(strPath, type);
        if (value is string[] paths && type.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType()))
        {
            Array array = Array.CreateInstance(type.GetElementType(), paths.Length);
            for (int i = 0; i < paths.Length; i++)
                array.SetValue(Load(paths[i], type.GetElementType()), i);
            return array;
        }
        if (value != null && !type.IsInstanceOfType(value) && value is IConvertible)
            return System.Convert.ChangeType(value, type);
        return value;
    }

    static object Load(string strPath, Type type)
    {
        MethodInfo load = null;
        foreach (MethodInfo method in typeof(Resources).GetMethods(BindingFlags.Public | BindingFlags.Static))
            if (method.Name == "Load" && method.IsGenericMethodDefinition && method.GetParameters().Length == 1)
                load = method;
        object asset = load.MakeGenericMethod(type).Invoke(null, new object[] { strPath });
        if (!(asset is UnityEngine.Object obj) || obj == null)
            Warn("missing Resources/" + strPath + " (" + type.Name + ")");
        return asset;
    }

    static void Warn(string strWhat) { Console.WriteLine("SCENE: " + strWhat); }

    // ---- Finding (also inactive objects, which GameObject.Find skips) ----

    /// <summary>An object by scene path "A/B/C": the path's end must match, as GameObject.Find does, so the
    /// leading "Scene/" may be left out; a leading '/' starts at a root; "[N]" matches the Nth child.
    /// Active objects win over inactive ones.</summary>
    public static GameObject Find(string strPath)
    {
        bool bFromRoot = strPath.StartsWith("/");
        string[] parts = strPath.Trim('/').Split('/');
        GameObject inactiveMatch = null;
        foreach (GameObject candidate in Host.SceneObjects())
        {
            Transform t = candidate.transform;
            int i = parts.Length - 1;
            for (; i >= 0 && t != null; i--, t = t.parent)
                if (!Matches(t, parts[i]))
                    break;
            if (i >= 0 || (bFromRoot && t != null))
                continue;
            if (candidate.activeInHierarchy)
                return candidate;
            inactiveMatch ??= candidate;
        }
        return inactiveMatch;
    }

    static bool Matches(Transform t, string strPart)
    {
        if (strPart.Length > 2 && strPart[0] == '[' && strPart[strPart.Length - 1] == ']' && int.TryParse(strPart[1..^1], out int iIndex))
            return t.GetSiblingIndex() == iIndex;
        return t.gameObject.name == strPart;
    }

    /// <summary>"Scene/UI/Home" for an object.</summary>
    public static string PathOf(GameObject go)
    {
        string strPath = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
            strPath = t.gameObject.name + "/" + strPath;
        return strPath;
    }
}
