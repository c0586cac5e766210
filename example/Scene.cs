// The game's scene built in code (there is no scene file): one object per manager, the UI with the
// child order the scripts index, serialized fields wired by reflection, prefabs and assets from Resources.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;
using UnityStandardAssets.CrossPlatformInput;

public static class Scene
{
    // Objects the host and the tests want without a path walk.
    public static GameObject Root, Humans, Zombies, Wheel;
    /// <summary>
    /// Loaded once in Build and handed to SaveManager, UIManager and every Persist component, so
    /// they all share one asset. It is null, with a warning, when the resource is missing.
    /// </summary>
    public static SaveData saveData;

    /// <summary>Builds everything under an inactive root, then activates it, so every Awake sees its fields.
    /// Hierarchy order is wake (and first Start) order: GameSceneManager first (its Start loads the save),
    /// then what other Awakes read (save manager, camera, wave spawner, environment loader).</summary>
    public static void Build()
    {
        // Root starts inactive, so no component wakes while fields are still being set. Everything
        // below is wired before the single SetActive at the end.
        Root = Make("Scene", null, false);
        saveData = Resources.Load<SaveData>("SaveData");
        if (saveData == null) Warn("missing Resources/SaveData");

        GameObject gameManager = Make("GameManager", Root);
        // As Root's first child, GameManager is the first to wake and start.
        GameSceneManager gameSceneManager = Add<GameSceneManager>(gameManager);
        Add<SaveManager>(gameManager, ("saveData", saveData));

        GameObject cameraPivot = Make("CameraPivot", Root);
        GameObject mainCamera = Make("MainCamera", cameraPivot);
        mainCamera.tag = "MainCamera";
        // The camera is offset from CameraPivot in the pivot's local space, so animating the pivot
        // moves it.
        mainCamera.transform.localPosition = new Vector3(0f, 30f, -30f);
        Add<Camera>(mainCamera);

        Add<PoolManager>(Make("PoolManager", Root));

        // Four sub spawners, child i facing direction i, two spawn points each with an inactive FX marker.
        GameObject waveSpawner = Make("WaveSpawner", Root);
        Zombies = Make("Zombies", Root);
        for (int i = 0; i < 4; i++)
        {
            GameObject sub = Make("SubSpawner" + i, waveSpawner);
            // Sub spawner i turns 90·i degrees around y, e.g. child 2 faces 180°.
            sub.transform.localRotation = Quaternion.Euler(0f, 90f * i, 0f);
            Transform[] points = new Transform[2];
            for (int j = 0; j < 2; j++)
            {
                points[j] = Make("SpawnPoint" + j, sub).transform;
                // Both points sit at z 45 on either side, at x −8 and x 8, in the sub spawner's
                // local space, so they turn with it.
                points[j].localPosition = new Vector3(j == 0 ? -8f : 8f, 0f, 45f);
                Make("SpawnFX", points[j].gameObject, false);
            }
            // iDirection equals the child index, so direction i is always SubSpawner i.
            Add<WaveSubSpawner>(sub, ("iDirection", i), ("transformSpawnPositions", points));
        }
        // The prefab paths load through Convert element by element. The spawn-rate array is
        // index-paired with the five prefab paths, one entry each.
        Add<WaveSpawner>(waveSpawner, ("gameobjZombie", new[] { "Zombies/Zombie_Standard", "Zombies/Zombie_Charger",
            "Zombies/Zombie_Explosive", "Zombies/Zombie_Heavy", "Zombies/Zombie_Thrower" }),
            ("transformZombieParent", Zombies), ("iZombieSpawnRates", new[] { 59, 71, 81, 91, 99 }));

        // FireWallParent/Pivot/FireWall (inactive, its child 0 the wall), the exit seals beside it.
        GameObject environmentLoader = Make("EnvironmentLoader", Root);
        GameObject fireWallParent = Make("FireWallParent", Root);
        GameObject pivot = Make("Pivot", fireWallParent);
        // FireWall is inactive and tagged, and it carries a trigger BoxCollider. Its first child,
        // Wall, holds the Renderer.
        GameObject fireWall = Make("FireWall", pivot, false);
        fireWall.tag = "FireWall";
        Add<BoxCollider>(fireWall, ("isTrigger", true));
        Add<Renderer>(Make("Wall", fireWall));
        // The exit seals are created inline as inactive children of Pivot, siblings of FireWall,
        // and wired straight into the FireWall script.
        Add<FireWall>(fireWall, ("iFieldLength", 200), ("fSpeed", 2f), ("fInitialWidth", 40f),
            ("gameobjExitSealLeft", Make("ExitSealLeft", pivot, false)), ("gameobjExitSealRight", Make("ExitSealRight", pivot, false)));
        GameObject floorKillBox = Make("FloorKillBox", Root);
        Add<BoxCollider>(floorKillBox, ("isTrigger", true));
        // Levels and exit masks pair by index. For example, Level_Start's 11 is 1+2+8, so +z, +x
        // and −x are open and −z is closed; Level_StraightZ's 5 is 1+4, so only +z and −z are
        // open.
        Add<EnvironmentLoader>(environmentLoader, ("prefabLevels", new[] { "Levels/Level_Start", "Levels/Level_Cross",
            "Levels/Level_TEast", "Levels/Level_TWest", "Levels/Level_StraightX", "Levels/Level_StraightZ" }),
            // Open sides by direction bit (1 +z, 2 +x, 4 -z, 8 -x), as each level's fog walls show.
            ("iLevelExitMasks", new[] { 11, 15, 7, 13, 10, 5 }), ("transformFireWallParent", fireWallParent),
            ("gameobjNavMesh", Make("NavMesh", Root)), ("colliderFloorKillBox", floorKillBox),
            ("prefabFog", "Effects/Fog"), ("prefabCloudBurst", "Effects/CloudBurst"),
            ("spawnableFish", new[] { "Fish/Fish_Goldfish", "Fish/Fish_Koi" }),
            ("spawnableWeapons", new[] { "Weapons/Pickup_Pistol", "Weapons/Pickup_Shotgun" }));
        GameObject playerTarget = Make("PlayerMovementTarget", Root);
        // Rain over the level: Rain_KillParticles hands its particles' trigger the floor kill box.
        GameObject rain = Make("Rain", Root);
        // The ParticleSystem is added before Rain_KillParticles, so it is already on the object
        // when that script wakes.
        Add<ParticleSystem>(rain);
        Add<Rain_KillParticles>(rain);

        // Characters/Humans is where CharacterSelect finds the player's parent; the stages hold the carousels.
        GameObject characters = Make("Characters", Root);
        Humans = Make("Humans", characters);
        GameObject lootboxParent = Make("LootboxParent", characters);
        GameObject charStage = Make("CharSelectStage", characters), charRow = Make("Row", charStage);
        GameObject skinStage = Make("SkinSelectStage", characters), skinRow = Make("Row", skinStage);
        // The template each avatar copies for its cosmetics (five anchors), kept out of sight.
        GameObject customisationTarget = Make("CustomisationTarget", Make("Templates", characters, false));
        foreach (string strAnchor in new[] { "Head", "Face", "Hand", "Back", "FX" })
            Make(strAnchor, customisationTarget);

        GameObject weaponManager = Make("WeaponManager", Root);
        // AudioSource and AudioPlayer are added before WeaponManager, so they are in place when it
        // wakes.
        Add<AudioSource>(weaponManager);
        Add<AudioPlayer>(weaponManager);
        Add<WeaponManager>(weaponManager, ("sfxEnemyHit", "Audio/EnemyHit"));

        GameObject bgMusic = Make("BGMusic", Root);
        Add<AudioSource>(bgMusic);
        Add<BGMusic>(bgMusic, ("bgMusicMainMenu", "Audio/Music_MainMenu"), ("bgMusicPaused", "Audio/Music_Paused"),
            ("bgMusicInGame", "Audio/Music_InGame"));

        // ---- UI: the main canvas (the consent dialogue hides it as the home screen's parent) ----
        GameObject ui = Make("UI", Root);
        Add<Canvas>(ui);

        GameObject home = Make("Home", ui);
        Label("PlayButton", home, "TAP TO PLAY");
        Label("ShopButton", home, "SHOP");
        Label("PowerUpsButton", home, "POWER-UPS");
        // The leaderboard button gets a RectTransform because UIManager receives it as
        // transformLeaderboardButton. The same holds for the CHARACTERS and MAPS buttons below.
        GameObject leaderboardButton = Label("LeaderboardButton", home, "LEADERBOARD", true, true);
        GameObject lootboxButton = Label("LootboxButton", home, "CHESTS");
        // The chest button's Animator is added before its script.
        Add<Animator>(lootboxButton);
        Add<GoToLootboxScreenButton>(lootboxButton);
        Label("SettingsButton", home, "SETTINGS");
        GameObject rewardedAdContent = Make("RewardedAdContent", home);
        // The ad offer starts hidden under RewardedAdContent.
        GameObject offer = Make("Offer", rewardedAdContent, false);
        Label("Text", offer, "WATCH AN AD FOR BONUS COINS");
        Label("Button", offer, "WATCH");
        Add<RewardedAdContent>(rewardedAdContent);

        GameObject scoring = Make("Scoring", ui);
        GameObject coinStash = Label("CoinStash", scoring, "0");
        GameObject mainMenuScore = Make("MainMenuScore", scoring), highScore = Label("HighScore", mainMenuScore, "0");
        GameObject inGameScore = Make("InGameScore", scoring, false);
        // The in-game score and wave texts are set into GameSceneManager after it was added. This
        // still comes before activation, so its Awake sees them.
        Set(gameSceneManager, "textPlayerScore", Label("Score", inGameScore, "0"));
        Set(gameSceneManager, "textWaveNumber", Label("Wave", inGameScore, "0"));

        // Home-screen select buttons and the three carousels' controls.
        GameObject charSelectUI = Make("CharacterSelect", ui);
        GameObject charSelectButton = Label("CharSelectButton", charSelectUI, "CHARACTERS", true, true);
        GameObject envSelectButton = Label("EnvSelectButton", charSelectUI, "MAPS", true, true);
        GameObject charCarousel = Make("CharacterCarousel", charSelectUI);
        GameObject skinCarousel = Make("SkinCarousel", charSelectUI);
        GameObject envCarousel = Make("EnvironmentCarousel", charSelectUI);
        // Both carousels get Name, SelectButton, CancelButton, RandomToggle and PreventEscape
        // under the same names. The manager wiring below finds them per carousel with Child.
        foreach (GameObject carousel in new[] { charCarousel, skinCarousel })
        {
            Label("Name", carousel, "");
            Label("SelectButton", carousel, "SELECT", false);
            if (carousel == charCarousel) Label("LockedSelectButton", carousel, "LOCKED", false);
            GameObject cancelButton = Label("CancelButton", carousel, "CANCEL", false);
            // The scripts show and hide only a carousel's buttons, so SKINS sits with the character carousel's:
            // the skin carousel is reached from it and left back into it, which puts a player back.
            if (carousel == charCarousel) Label("SkinSelectButton", cancelButton, "SKINS");
            Tog("RandomToggle", carousel);
            Make("PreventEscape", carousel, false);
        }
        // Options is the parent the environment selector fills with options.
        Make("Options", envCarousel);
        Label("SelectButton", envCarousel, "SELECT", false);
        Tog("RandomToggle", envCarousel);

        // In-game HUD: UIManager.Start moves children 0 and 1 on narrow screens.
        GameObject inGame = Make("InGame", ui, false);
        Label("PauseButton", inGame, "PAUSE");
        Label("FireButton", inGame, "FIRE");

        // Death screen: child 1 restart button, child 2 stats (wave/0, score/0, coins/2), child 3 banners.
        GameObject deathScreen = Make("DeathScreen", ui, false);
        Label("Title", deathScreen, "GAME OVER");
        Label("RestartButton", deathScreen, "RESTART", false);
        GameObject stats = Make("Stats", deathScreen);
        Label("Value", Make("Wave", stats), "0");
        Label("Value", Make("Score", stats), "0");
        GameObject coins = Make("Coins", stats);
        Label("Label", coins, "COINS");
        Make("Icon", coins);
        Label("Value", coins, "0");
        Make("Banners", deathScreen);

        GameObject reviveScreen = Make("ReviveScreen", ui, false);
        Add<Animator>(reviveScreen);
        Label("Title", reviveScreen, "REVIVE?");
        Label("AcceptButton", reviveScreen, "REVIVE");
        Label("DeclineButton", reviveScreen, "NO THANKS");

        // Shop: child 2 / child 1 (scroll view, ScrollViewItemScaler) / child 0 the item list.
        GameObject shop = Make("Shop", ui, false);
        Label("Title", shop, "SHOP");
        Label("BackButton", shop, "BACK");
        GameObject itemArea = Make("ItemArea", shop);
        Make("Frame", itemArea);
        GameObject scrollView = Make("ScrollView", itemArea), items = Make("Items", scrollView);
        Add<ScrollViewItemScaler>(scrollView);
        GameObject itemDetails = Make("ItemDetails", shop, false);
        // The order is shadow first, then description, and the array is passed in that order as
        // textItemDetails.
        GameObject[] detailTexts = { Label("DescriptionShadow", itemDetails, ""), Label("Description", itemDetails, "") };
        Label("RestoreButton", shop, "RESTORE PURCHASES");
        GameObject loadingItems = Label("LoadingItems", shop, "LOADING...", false);
        GameObject loadingItemsFailed = Label("LoadingItemsFailed", shop, "THE SHOP IS UNAVAILABLE", false);

        GameObject powerUps = Make("PowerUps", ui, false);
        GameObject shieldCount = Label("ShieldCount", powerUps, "0"), reviveCount = Label("ReviveCount", powerUps, "0");
        Label("BackButton", powerUps, "BACK");

        GameObject lootboxScreen = Make("LootboxScreen", ui, false);
        GameObject lootboxCountLabel = Label("Count", lootboxScreen, "0"), prizeName = Label("PrizeName", lootboxScreen, "");
        GameObject openButton = Label("OpenButton", lootboxScreen, "OPEN");
        GameObject claimButton = Label("ClaimButton", lootboxScreen, "CLAIM", false);
        GameObject usePreviousButton = Label("UsePreviousButton", lootboxScreen, "KEEP PREVIOUS", false);
        GameObject rerollButton = Label("RerollButton", lootboxScreen, "REROLL (AD)", false);
        Label("BackButton", lootboxScreen, "BACK");

        GameObject pauseMenu = Make("PauseMenu", ui, false);
        Label("Title", pauseMenu, "PAUSED");
        Label("ResumeButton", pauseMenu, "RESUME");

        GameObject countdown = Make("Countdown", ui);
        // The countdown labels are inactive children created in the order 3, 2, 1.
        foreach (string strCount in new[] { "3", "2", "1" })
            Label(strCount, countdown, strCount, false);
        GameObject shield = Label("Shield", ui, "SHIELD ACTIVE", false);

        // Settings: child 0 is the panel (the consent dialogue hides and reopens it).
        GameObject settings = Make("Settings", ui);
        // Panel is Settings' only and first child and starts hidden.
        GameObject panel = Make("Panel", settings, false);
        // Sign-in starts visible and sign-out hidden; the fish toggle starts on.
        Add<SettingsMenu>(settings, ("gameobjSignInButton", Label("SignInButton", panel, "SIGN IN")),
            ("gameobjSignOutButton", Label("SignOutButton", panel, "SIGN OUT", false)), ("toggleFish", Tog("FishToggle", panel, true)));
        GameObject purchases = Make("Purchases", panel);
        Tog("UnlockAllToggle", purchases);
        Label("RemovePurchasesButton", purchases, "REMOVE PURCHASES");
        Label("ConsentButton", panel, "AD CONSENT");
        Add<HowToEnableGameServices>(Label("HowToEnableGameServices", panel, "GAME SERVICES"));

        GameObject tutorials = Make("Tutorials", ui);
        GameObject joysticks = Make("Joysticks", ui);
        // Add returns each Joystick, which is wired directly into JoystickPositionMaker.
        Add<JoystickPositionMaker>(joysticks, ("joystickLeft", Add<Joystick>(Make("JoystickLeft", joysticks))),
            ("joystickRight", Add<Joystick>(Make("JoystickRight", joysticks))));
        Set(gameSceneManager, "animScreenFlash", Add<Animator>(Make("ScreenFlash", ui)));

        // Popups, each closed by its own button (click PATH GameObject.SetActive false).
        GameObject notifications = Make("Notifications", ui);
        // Each popup is an inactive label appended under Notifications. Popups made later in the
        // manager wiring land after the cloud-save popups.
        GameObject Popup(string strName, string strText) => Label(strName, notifications, strText, false);
        GameObject blackBackground = Make("BlackBackground", notifications, false);
        GameObject noInternet = Popup("NoInternetConnection", "NO INTERNET CONNECTION");
        GameObject noInternetGeneral = Popup("NoInternetConnectionGeneral", "PLEASE CONNECT TO THE INTERNET");
        GameObject popupSetUnlockAll = Make("PopupSetUnlockAll", notifications, false);
        Tog("Toggle", Make("Content", Make("Box", popupSetUnlockAll)));
        Label("ConfirmButton", popupSetUnlockAll, "OK");
        // The cloud-save popups stay active; their animators pop them up.
        GameObject cloudSaveSuccess = Make("PopupCloudSaveSuccess", notifications), cloudSaveFail = Make("PopupCloudSaveFail", notifications);

        // UIManager gets its identifier and saveData directly, not through Persist. The camera
        // pivot and camera animators are created inline, the touch blocker starts hidden and
        // BlockTouchInput starts active.
        Add<UIManager>(ui, ("strUniqueIdentifier", "UIManager"), ("saveData", saveData),
            ("gameobjHomeScreen", home), ("gameobjInGame", inGame), ("gameobjScoring", scoring),
            ("gameobjCharacterSelect", charSelectUI), ("gameobjDeathScreen", deathScreen), ("gameobjShopScreen", shop),
            ("gameobjPowerUpMenu", powerUps), ("iPlayerDefaultMovementSpeed", 20),
            ("animMainCameraPivot", Add<Animator>(cameraPivot)), ("animMainCamera", Add<Animator>(mainCamera)),
            ("gobjClearTouchBlocker", Make("ClearTouchBlocker", ui, false)), ("tformRewardedAdContent", rewardedAdContent),
            ("gObjReviveScreen", reviveScreen), ("transformPlayerMovementTarget", playerTarget),
            ("gameobjPauseMenu", pauseMenu), ("gameobjBlockTouchInput", Make("BlockTouchInput", ui)), ("gameobjNotifications", notifications),
            ("transformCharSelectButton", charSelectButton), ("transformEnvSelectButton", envSelectButton),
            ("transformLeaderboardButton", leaderboardButton), ("gameobjInGameScore", inGameScore), ("gameobjMainMenuScore", mainMenuScore),
            ("fTimeBetweenRateUs", 72f), ("fTimeBetweenChestVideoAd", 6f), ("fTimeBetweenChestReminder", 30f),
            ("iCoinsRequiredForDoubleCoinsAd", 50), ("gameobjBlackBackground", blackBackground),
            ("gameobjNoInternetConnection", noInternet), ("gameobjNoInternetConnectionGeneral", noInternetGeneral));

        // ---- Managers (always active, after the UI they reference) ----
        GameObject managers = Make("Managers", Root);
        // The given component types are added before anything the caller adds afterwards, so e.g.
        // SlideCarousel and AudioPlayer already exist when the script that uses them is added.
        GameObject Manager(string strName, params Type[] types)
        {
            GameObject go = Make(strName, managers);
            foreach (Type type in types)
                go.AddComponent(type);
            return go;
        }
        // GameOverseer's three agent arrays are parallel, five entries each.
        Add<GameOverseer>(Manager("GameOverseer"), ("fAgentSpeed", new[] { 3.5f, 7f, 3f, 2.5f, 3f }),
            ("fAgentAngularSpeed", new[] { 120f, 180f, 120f, 90f, 120f }), ("fAgentAcceleration", new[] { 8f, 14f, 8f, 6f, 8f }),
            ("transformCountdown", countdown));
        // Persist sets the identifier to the type name, here "CoinSaver".
        Persist<CoinSaver>(Manager("CoinSaver"), ("textCoinStash", coinStash));
        Persist<ScoreSaver>(Manager("ScoreSaver"), ("textHighScore", highScore));
        Persist<PowerUp_Manager>(Manager("PowerUp_Manager"), ("textShieldCount", shieldCount), ("textReviveCount", reviveCount),
            ("gameobjShield", shield));
        GameObject lootboxCount = Manager("LootboxCount", typeof(AudioSource), typeof(AudioPlayer));
        // audioPlayer gets the LootboxCount object itself, and Convert picks the component of the
        // field's type from it. "Lootbox" is a Resources path.
        Persist<LootboxCount>(lootboxCount, ("iLootboxPrice", 500), ("sfxLootboxPurchaseSuccess", "Audio/LootboxBuy"),
            ("sfxLootboxPurchaseFailure", "Audio/LootboxFail"), ("audioPlayer", lootboxCount), ("gameobjLootboxScreen", lootboxScreen),
            ("prefabLootbox", "Lootbox"), ("transformLootboxParent", lootboxParent), ("textLootboxCount", lootboxCountLabel),
            ("textPrizeName", prizeName), ("gameobjOpenLootboxButton", openButton), ("gameobjClaimPrizeButton", claimButton),
            ("gameobjUsePreviousButton", usePreviousButton), ("gameobjRerollButton", rerollButton));
        // The purchase popups are created inline under Notifications. The promo sprite list is
        // passed as-is, so a missing sprite leaves a null entry without a SCENE warning.
        Persist<InAppPurchase>(Manager("InAppPurchase"), ("transformItemListParent", items), ("prefabItemListing", "UI/ItemListing"),
            ("gameobjItemDetails", itemDetails), ("textItemDetails", detailTexts),
            ("gObjSettingsPurchases", purchases), ("gObjPopupSetUnlockAll", popupSetUnlockAll),
            ("gameobjPurchaseProcessing", Popup("PurchaseProcessing", "PROCESSING PURCHASE...")),
            ("gameobjPurchaseSuccess", Popup("PurchaseSuccess", "PURCHASE SUCCESSFUL")),
            ("gameobjPurchaseFailed", Popup("PurchaseFailed", "PURCHASE FAILED")),
            ("gameobjPurchaseDeferred", Popup("PurchaseDeferred", "PURCHASE PENDING")),
            ("gameobjLoadingItems", loadingItems), ("gameobjLoadingItemsFailed", loadingItemsFailed),
            ("lstShopPromoImages", new List<Sprite> { Resources.Load<Sprite>("Sprites/Promo_RemoveAds") }));

        // The select scripts read their SlideCarousel in Awake; it stays off until their carousel shows.
        GameObject charSelect = Manager("CharacterSelect", typeof(SlideCarousel));
        GameObject skinSelect = Manager("CharacterSkinSelect", typeof(SlideCarousel));
        GameObject envSelect = Manager("EnvironmentSelect", typeof(SlideCarousel));
        foreach (GameObject go in new[] { charSelect, skinSelect, envSelect })
            go.GetComponent<SlideCarousel>().enabled = false;
        // A missing child name makes `.gameObject` throw, which stops Build.
        GameObject Child(GameObject parent, string strName) => parent.transform.Find(strName).gameObject;
        CharacterSelect characterSelect = Persist<CharacterSelect>(charSelect, ("gObjPreventEscape", Child(charCarousel, "PreventEscape")),
            ("toggleRandomiseChar", Child(charCarousel, "RandomToggle")), ("textSelectionName", Child(charCarousel, "Name")),
            ("transformPlayerParent", Humans), ("transformCharSelectParent", charRow), ("gameobjLockedContent", "UI/LockedContent"),
            ("transformUICanvas", charStage), ("gameobjCancelButton", Child(charCarousel, "CancelButton")),
            ("gameobjSelectButton", Child(charCarousel, "SelectButton")), ("gameobjLockedSelectButton", Child(charCarousel, "LockedSelectButton")),
            ("iQuantityOfItemsDisplayed", 7), ("iItemDestroyThreshold", 3));
        // The skin select is created with a reference back to the character select and then stored
        // into characterSelect.skinSelect, so both links exist before either wakes.
        Set(characterSelect, "skinSelect", Persist<CharacterSkinSelect>(skinSelect, ("charSelect", characterSelect),
            ("gObjPreventEscape", Child(skinCarousel, "PreventEscape")), ("toggleRandomiseSkin", Child(skinCarousel, "RandomToggle")),
            ("textSelectionName", Child(skinCarousel, "Name")), ("transformSkinSelectParent", skinRow),
            ("gameobjLockedContent", "UI/LockedContent"), ("gameObjectCustomisationTarget", customisationTarget),
            ("transformUICanvas", skinStage), ("gameobjCancelButton", Child(skinCarousel, "CancelButton")),
            ("gameobjSelectButton", Child(skinCarousel, "SelectButton")), ("iQuantityOfItemsDisplayed", 7), ("iItemDestroyThreshold", 3)));
        Persist<EnvironmentSelect>(envSelect, ("gameobjLockedContent", "UI/LockedContent"),
            ("toggleRandomiseEnv", Child(envCarousel, "RandomToggle")), ("transformEnvSelectParent", Child(envCarousel, "Options")),
            ("gameobjOptionPrefab", "UI/EnvironmentOption"), ("gameobjSelectButton", Child(envCarousel, "SelectButton")));

        // The AdManager's audioPlayer field resolves from its own object, and its popups are
        // created inline under Notifications.
        GameObject adManager = Manager("AdManager", typeof(AudioSource), typeof(AudioPlayer));
        Add<AdManager>(adManager, ("audioPlayer", adManager), ("sfxGetRewardChest", "Audio/RewardChest"),
            ("sfxGetCoins", "Audio/Coins"), ("sfxRerollReward", "Audio/Reroll"), ("iInterstitialInterval", 2),
            ("gameobjInterstitialFailedToLoad", Popup("InterstitialFailedToLoad", "THE AD FAILED TO LOAD")),
            ("gameobjInterstitialLoading", Popup("InterstitialLoading", "LOADING AD...")),
            ("gameobjFailedToLoad", Popup("VideoFailedToLoad", "THE VIDEO FAILED TO LOAD")),
            ("gameobjVideoExpired", Popup("VideoExpired", "THE VIDEO EXPIRED")),
            ("gameobjLoading", Popup("VideoLoading", "LOADING VIDEO...")),
            ("gameobjManuallyClaimReward", Popup("ManuallyClaimReward", "CLAIM YOUR REWARD")),
            ("gameobjNoReward", Popup("NoReward", "WATCH THE WHOLE VIDEO FOR A REWARD")));
        // The cloud-save animators go on the two always-active cloud-save popups.
        Persist<GameServicesHandler>(Manager("GameServicesHandler"),
            ("objCloudMorePlayTime", Popup("CloudMorePlayTime", "THE CLOUD SAVE HAS MORE PLAY TIME. LOAD IT?")),
            ("objCloudLessPlayTime", Popup("CloudLessPlayTime", "THE CLOUD SAVE HAS LESS PLAY TIME. LOAD IT?")),
            ("objLeaderboardNotSignedIn", Popup("LeaderboardNotSignedIn", "SIGN IN TO SEE THE LEADERBOARD")),
            ("objSignInSuccessMessage", Popup("SignInSuccess", "SIGNED IN")), ("objSignInFailedMessage", Popup("SignInFailed", "SIGN IN FAILED")),
            ("animPopupCloudSaveSuccess", Add<Animator>(cloudSaveSuccess)), ("animPopupCloudSaveFail", Add<Animator>(cloudSaveFail)));
        TutorialManager tutorialManager = Add<TutorialManager>(Manager("TutorialManager"));
        // The field name is "gameobjTutorial" plus the name, e.g. "gameobjTutorialMainMenu". Each
        // tutorial is a hidden label under Tutorials, and a missing field only warns.
        foreach ((string strName, string strText) in new[] { ("MainMenu", "TAP TO PLAY, SWIPE TO MOVE"),
            ("CharSelect", "SWIPE TO BROWSE CHARACTERS"), ("SkinSelect", "SWIPE TO BROWSE SKINS"), ("EnvSelect", "SWIPE TO BROWSE MAPS"),
            ("LootScreen", "OPEN CHESTS TO UNLOCK CONTENT"), ("Powerups", "POWER-UPS COME ALONG ON EACH RUN"),
            ("Revive", "WATCH AN AD TO CARRY ON"), ("Deathscreen", "TAP A BANNER FOR A REWARD") })
            Set(tutorialManager, "gameobjTutorial" + strName, Label(strName, tutorials, strText, false));
        Manager("LanguageLoader", typeof(LanguageLoader));

        // Consent dialogue, outside the UI it hides: PrepPanel, Dialog (mainPanel's parent), loading.
        GameObject gdpr = Make("GDPR", Root);
        GameObject prepPanel = Make("PrepPanel", gdpr, false);
        Label("Text", prepPanel, "WE CARE ABOUT YOUR PRIVACY");
        Label("NextButton", prepPanel, "NEXT");
        Label("NoButton", prepPanel, "NO THANKS");
        // Dialog starts hidden, with Main as its child and Main's text inside.
        GameObject dialog = Make("Dialog", gdpr, false), mainPanel = Make("Main", dialog), mainText = Label("Text", mainPanel, "");
        Label("YesButton", mainPanel, "YES");
        Label("NoButton", mainPanel, "NO");
        Label("PrivacyPolicyButton", mainPanel, "PRIVACY POLICY");
        // The fields are set under the names given here, "PrepPanel" included, and the loading
        // label starts hidden.
        Add<Classy_GDPR>(gdpr, ("strGameName", "THIS GAME"), ("PrepPanel", prepPanel), ("mainPanel", mainPanel),
            ("yesPanel", Label("Yes", dialog, "THANK YOU", false)), ("noPanel", Label("No", dialog, "YOU WILL SEE LESS RELEVANT ADS", false)),
            ("LoadingAppodeal", Label("LoadingAppodeal", gdpr, "LOADING...", false)), ("mainText", mainText));
        // The exit button starts hidden.
        Add<GDPRExitButton>(dialog, ("gameobjExitButton", Label("ExitButton", dialog, "BACK", false)));
        Label("CloseButton", dialog, "CLOSE");

        Add<FPSDisplay>(Make("FPS", Root), ("textColor", new Color(1f, 1f, 1f, 1f)));
        Wheel = Make("Wheel", Root);
        Add<Rigidbody>(Wheel);
        // The Renderer gets its material from Resources and is itself wired into the controller;
        // the Rigidbody is added before the controller.
        Add<ExampleWheelController>(Wheel, ("acceleration", 20f),
            ("motionVectorRenderer", Add<Renderer>(Wheel, ("m_Material", "Materials/MotionVectors"))));

        // Activation wakes every active object top-down in hierarchy order, which is the order the
        // building steps above rely on.
        Root.SetActive(true);
    }

    // ---- Building helpers ----

    public static GameObject Make(string strName, GameObject parent, bool bActive = true, bool bRect = false)
    {
        // bRect gives a RectTransform instead of a Transform. SetParent with false keeps local
        // values, so a new child sits at its parent's origin.
        GameObject go = bRect ? new GameObject(strName, typeof(RectTransform)) : new GameObject(strName);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        if (!bActive)
            go.SetActive(false);
        return go;
    }

    static GameObject Label(string strName, GameObject parent, string strText, bool bActive = true, bool bRect = false)
    {
        GameObject go = Make(strName, parent, bActive, bRect);
        // The Text component is filled as it is added, so the label never shows an empty text.
        Add<Text>(go, ("text", strText));
        return go;
    }

    static GameObject Tog(string strName, GameObject parent, bool bOn = false)
    {
        GameObject go = Make(strName, parent);
        Add<Toggle>(go, ("isOn", bOn));
        return go;
    }

    /// <summary>
    /// Fields are set right after AddComponent. Under the inactive root this comes before the
    /// component's Awake.
    /// </summary>
    static T Add<T>(GameObject go, params (string, object)[] fields) where T : Component
    {
        T component = go.AddComponent<T>();
        foreach ((string strField, object value) in fields)
            Set(component, strField, value);
        return component;
    }

    /// <summary>
    /// The identifier and saveData are set after the given fields, so they always win over a field
    /// of the same name passed in.
    /// </summary>
    static T Persist<T>(GameObject go, params (string, object)[] fields) where T : Persistent
    {
        T component = Add<T>(go, fields);
        Set(component, "strUniqueIdentifier", typeof(T).Name);
        Set(component, "saveData", saveData);
        return component;
    }

    /// <summary>Sets a field (private or inherited too), converting: a string is an asset's or prefab's
    /// Resources path; a GameObject gives its Transform or component of the field's type.</summary>
    public static void Set(object target, string strField, object value)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // The search starts at the runtime type and walks its bases with DeclaredOnly, so private
        // fields of base classes are found too. The first, most derived match is the one set.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(strField, flags);
            if (field != null)
            {
                field.SetValue(target, Convert(value, field.FieldType));
                return;
            }
        }
        // A missing field only prints a warning, and Build carries on.
        Warn("no field " + target.GetType().Name + "." + strField);
    }

    static object Convert(object value, Type type)
    {
        // Null, and values already of the field's type, pass through unchanged.
        if (value == null || type.IsInstanceOfType(value))
            return value;
        // A string given for an asset field is loaded from Resources as that type. If missing it
        // warns and the field is set to null.
        if (value is string strPath && typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            UnityEngine.Object asset = Resources.Load(strPath, type);
            if (asset == null) Warn("missing Resources/" + strPath + " (" + type.Name + ")");
            return asset;
        }
        // A GameObject given for a component field yields its component of that type; Transform
        // counts, being a component. If there is none it throws and Build stops.
        if (value is GameObject go && typeof(Component).IsAssignableFrom(type))
            return go.GetComponent(type) ?? throw new ArgumentException("no " + type.Name + " on " + go.name);
        // Arrays convert element by element, e.g. a string[] of prefab paths into a GameObject[]
        // through the string branch.
        if (value is Array array && type.IsArray)
        {
            Array converted = Array.CreateInstance(type.GetElementType(), array.Length);
            for (int i = 0; i < array.Length; i++)
                converted.SetValue(Convert(array.GetValue(i), type.GetElementType()), i);
            return converted;
        }
        // Everything else goes through ChangeType, e.g. an int into a float field.
        return System.Convert.ChangeType(value, type);
    }

    static void Warn(string strWhat) { Console.WriteLine("SCENE: " + strWhat); }

    // ---- Finding (inactive objects too, which GameObject.Find skips) ----

    /// <summary>An object by scene path "A/B/C": the path's end must match, as for GameObject.Find, so the
    /// leading "Scene/" may be left out; a leading '/' starts at a root; "[N]" matches the Nth child.
    /// Active objects win over inactive ones.</summary>
    public static GameObject Find(string strPath)
    {
        // A leading '/' means the first part must be a root.
        bool bFromRoot = strPath.StartsWith("/");
        // Slashes at both ends are trimmed before splitting, so "/Scene/UI/" gives Scene, UI.
        string[] parts = strPath.Trim('/').Split('/');
        GameObject inactiveMatch = null;
        foreach (GameObject candidate in Host.SceneObjects())
        {
            Transform t = candidate.transform;
            int i = parts.Length - 1;
            // Matching runs from the last part up the parents; a part matches by name or as "[N]"
            // against the sibling index.
            for (; i >= 0 && t != null; i--, t = t.parent)
                if (!(parts[i] == t.gameObject.name || parts[i] == "[" + t.GetSiblingIndex() + "]"))
                    break;
            // A mismatch, or a path longer than the object's ancestry, leaves i ≥ 0. With a
            // leading '/', the walk must also end past a root. For example, "UI/Home" and
            // "/Scene/UI/Home" find Scene/UI/Home, but "/UI/Home" does not, because t is still
            // Scene.
            if (i >= 0 || (bFromRoot && t != null))
                continue;
            // The first active match returns at once. Otherwise the first inactive match is
            // remembered and returned only if no active one turns up.
            if (candidate.activeInHierarchy)
                return candidate;
            inactiveMatch ??= candidate;
        }
        return inactiveMatch;
    }

    /// <summary>"Scene/UI/Home" for an object.</summary>
    public static string PathOf(GameObject go)
    {
        // The path has no leading '/', with the root's name first.
        string strPath = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
            strPath = t.gameObject.name + "/" + strPath;
        return strPath;
    }
}
