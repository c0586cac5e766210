/*
 * Runs a Unity game's screen flow around one run. It places home-screen buttons for the screen's
 * aspect ratio and starts a run in BeginGame. On a death it either offers a revive once per run or
 * builds the death screen, and EndGame later tears that screen down to return home. A death, a
 * revive and a new run each flip the same group of flags together: EnemyBehaviour.bAllowRewards,
 * Enemy_ZombieThrower.bAllowThrowing, the FireWall flags and GameSceneManager's bPlayerDied, so a
 * change to one path must keep the others in step. The death screen picks at most three banners in
 * a fixed priority order, gated by cooldown timestamps, and reveals them one by one through timed
 * Invoke calls before the restart control appears. Save writes those timestamps as one
 * underscore-joined string, and Load reads them back token by token.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using EasyMobile;
using PathologicalGames;
using UnityEngine.Analytics;

public class UIManager : Persistent
{
    /// <summary>
    /// Set in Awake so other classes can reach this component through the static field; an Awake on
    /// a later instance overwrites it.
    /// </summary>
    internal static UIManager instance = null;

    public GameObject gameobjHomeScreen;
    public GameObject gameobjInGame;
    public GameObject gameobjScoring;
    public GameObject gameobjCharacterSelect;
    public GameObject gameobjDeathScreen;
    public GameObject gameobjShopScreen;
    public GameObject gameobjBehindCamera;
    public GameObject gameobjPowerUpMenu;

    public int iPlayerDefaultMovementSpeed;

    /// <summary>
    /// The pivot animator's "bInGame" bool moves the camera between menu and run, while the camera
    /// animator plays the shake triggers chosen in ScreenShake.
    /// </summary>
    [SerializeField]
    private Animator animMainCameraPivot;
    [SerializeField]
    private Animator animMainCamera;

    public GameObject gobjClearTouchBlocker;
    public Transform tformRewardedAdContent;

    /// <summary>
    /// Static, so it is shared by every UIManager; while true, TryActivatePlayerDeathReviveScreen
    /// ignores deaths. OnReviveConfirmed sets it and DisablePlayerProtection clears it 3 seconds
    /// later.
    /// </summary>
    internal static bool bPlayerProtected;

    internal Action LogoBecameHidden;
    internal Action LogoBecameVisible;

    public GameObject gObjReviveScreen;
    private string strLastCauseOfDeath;

    /// <summary>
    /// Limits the revive offer to once per run: the revive path sets it and BeginGame clears it.
    /// </summary>
    private bool bHasReviveScreenBeenShown;

    public Transform transformPlayerMovementTarget;

    internal bool bGameInProgress;

    public GameObject gameobjPauseMenu;

    public GameObject gameobjBlockTouchInput;

    public GameObject gameobjNotifications;

    public bool bRemoveAds;

    [Header("Screenshot Camera")]
    public Canvas canvasShareScreens;
    public Camera cameraInGameScreenShot;
    public Camera cameraMenuScreenShot;

    [Header("Screenshot Props")]
    public GameObject gameobjUnlockSpotlight;

    [Header("Lighting")]
    public Transform transformLighting;

    [Header("Character and Environment Select button positions")]
    public RectTransform transformCharSelectButton;
    public RectTransform transformEnvSelectButton;
    public RectTransform transformLeaderboardButton;

    private int iScreenHeight;
    private int iScreenWidth;
    /// <summary>
    /// Width-to-height ratio at or below which Awake shifts the character and environment select
    /// buttons; wider screens put both at the origin.
    /// </summary>
    private const float fPointAtWhichToAdjustHomeScreenButtonPlacements = 1.52f;

    /// <summary>
    /// Static event raised from OnPlayerDeath before progress is saved; it is only invoked when
    /// something has subscribed.
    /// </summary>
    public static Action PlayerHasDied;

    [Header("ScoreUI")]
    public GameObject gameobjInGameScore;
    public GameObject gameobjMainMenuScore;


    [Header("Deathscreen Banner Timing")]
    public float fTimeBetweenRateUs;
    /// <summary>
    /// Earliest time the rate-us banner may appear again; a death that shows it pushes this
    /// fTimeBetweenRateUs hours past the death time.
    /// </summary>
    private DateTime nextRateUs;
    internal bool bHasClickedRateUs;

    public float fTimeBetweenChestVideoAd;
    /// <summary>
    /// Earliest time the rewarded chest banner may appear; LoadRewardedAdLootbox and
    /// HasWatchedGiftAd push it fTimeBetweenChestVideoAd hours ahead.
    /// </summary>
    internal DateTime nextChestVideoAd;

    public float fTimeBetweenChestReminder;
    /// <summary>
    /// Earliest time the next-gift reminder may appear again, pushed fTimeBetweenChestReminder
    /// minutes ahead each time it shows. Save does not store it and Load only sets it in its
    /// first-run branch, so after a successful Load it keeps its prior value, the DateTime default
    /// on a fresh object.
    /// </summary>
    private DateTime nextChestReminder;

    private DateTime timeOfPlayerDeath;

    //GeneralUse - Death Screen
    private int iDeathScreenBannerIndicator;
    /// <summary>
    /// Animator of the first revealed banner button; later banner buttons start their "ButtonFlash"
    /// at its normalized time so every flash plays in step. EndGame clears it for the next death
    /// screen.
    /// </summary>
    private Animator animFirstBannerButton;

    /// <summary>
    /// A run's coins must be strictly greater than this before the double-coins ad banner can be
    /// offered.
    /// </summary>
    [Header("Reward Variables")]
    public int iCoinsRequiredForDoubleCoinsAd;

    [Header("Share Screens and Related")]
    public Transform gameobjShareScreensParent;

    [Header("Notifications")]
    public GameObject gameobjBlackBackground;
    public GameObject gameobjNoInternetConnection;
    public GameObject gameobjNoInternetConnectionGeneral;

    /// <summary>
    /// One dictionary is reused for the game_start and game_end analytics events and cleared after
    /// each send, because Dictionary.Add throws on a key that is already present.
    /// </summary>
    [Header("Analytics")]
    private Dictionary<string, object> analyticsEventParams = new Dictionary<string, object>();

    //GeneralUse - Awake and Start
    protected override void Awake()
    {
        base.Awake();

        instance = this;

        // Fires the light camera shake a quarter second after this component wakes, through
        // OnLogoAnimFinished.
        Invoke("OnLogoAnimFinished", 0.25f);

        // The ratios below use the main camera's pixel size as read here, so a later resolution
        // change does not move the buttons again.
        iScreenHeight = Camera.main.pixelHeight;
        iScreenWidth = Camera.main.pixelWidth;

        //ADJUST SELECT BUTTON POSITIONS DEPENDING ON SCREEN RESOLUTION
        if ((float)iScreenWidth / iScreenHeight <= fPointAtWhichToAdjustHomeScreenButtonPlacements)
        {
            // Bands within the narrow case: 5:4 (1.25) gets x offsets of 20 and -20 with y 70;
            // 1024x768 (1.333) gets y 70 only; 3:2 (1.5) gets the x offsets with y 0; 1280x800
            // (1.6) is past 1.52, so both buttons sit at the origin.
            if ((float)iScreenWidth / iScreenHeight <= 1.32f)
            {
                transformCharSelectButton.localPosition = new Vector3(20, 70, 0);
                transformEnvSelectButton.localPosition = new Vector3(-20, 70, 0);
            }
            else if ((float)iScreenWidth / iScreenHeight <= 1.42f)
            {
                transformCharSelectButton.localPosition = new Vector3(0, 70, 0);
                transformEnvSelectButton.localPosition = new Vector3(0, 70, 0);
            }
            else
            {
                transformCharSelectButton.localPosition = new Vector3(20, 0, 0);

                transformEnvSelectButton.localPosition = new Vector3(-20, 0, 0);
            }
        }
        else
        {
            transformCharSelectButton.localPosition = new Vector3(0, 0, 0);
            transformEnvSelectButton.localPosition = new Vector3(0, 0, 0);
        }
    }

    //GeneralUse - Awake and Start
    private void Start()
    {
        // On screens narrower than 3:2, the first two children of the in-game panel move to fixed
        // local positions; wider screens keep the layout's positions.
        if (Camera.main.aspect < 1.5f)
        {
            gameobjInGame.transform.GetChild(0).localPosition = new Vector3(80, 30, 0);
            Debug.Log(gameobjInGame.transform.GetChild(0).localPosition);
            gameobjInGame.transform.GetChild(1).localPosition = new Vector3(735, 30, 0);
        }
    }

    //GeneralUse - InGame
    internal void TryActivatePlayerDeathReviveScreen(string causeOfDeath)
    {
        // A death during the 3-second post-revive window is ignored entirely, so none of the death
        // handling below runs.
        if (bPlayerProtected)
        {
            return;
        }

        // Stored so DeclineRevive can hand the same cause to the death screen later.
        strLastCauseOfDeath = causeOfDeath;

        // These run on every handled death, whether or not a revive is offered.
        Player_Movement.instance.OnPlayerDeath();
        Player_Movement.instance.PlayOof();
        WaveSpawner.instance.WaveReset();

        // A revive is offered only once per run, only after the environment loader's
        // iNextLevelToLoad passes 4, and only when the device reports some network reachability,
        // since accepting may show an ad.
        if (!bHasReviveScreenBeenShown && EnvironmentLoader.instance.iNextLevelToLoad > 4 && CheckNetworkAvailability())
        {
            // The first revive screen ever shown, tracked in PlayerPrefs, gets a clear blocker
            // that absorbs touches for one second.
            if (PlayerPrefs.GetInt("has_seen_revivescreen", 0) == 0)
            {
                gobjClearTouchBlocker.SetActive(true);
                Invoke("DisableClearTouchBlocker", 1f);
                PlayerPrefs.SetInt("has_seen_revivescreen", 1);
            }

            // Freezes the run while the choice is pending: the navmesh goes off, throwing and
            // rewards are blocked, the fire wall stops and time pauses. OnReviveConfirmed undoes
            // each of these.
            EnvironmentLoader.instance.gameobjNavMesh.SetActive(false);
            Enemy_ZombieThrower.bAllowThrowing = false;

            FireWall.bIsIgnited = false;
            FireWall.bPlayerDeath = true;

            GameServicesHandler.instance.ManualPauseTime(true);

            EnemyBehaviour.bAllowRewards = false;

            GameSceneManager.instance.bPlayerDied = true;

            gObjReviveScreen.SetActive(true);
            gObjReviveScreen.GetComponent<Animator>().SetTrigger("trigPopOut");
            

            bHasReviveScreenBeenShown = true;

            TutorialManager.instance.CheckTutorialRevive();
        }
        //NO REVIVE AVAILABLE
        else
        {
            // Without a revive, death handling goes straight through GameSceneManager with the
            // stored cause, and the weapon is dropped.
            GameSceneManager.instance.OnPlayerDeath(strLastCauseOfDeath);
            Player_Movement.instance.enabled = false;
            WeaponManager.instance.ClearWeapon();
        }

        // Movement is disabled on both branches; only OnReviveConfirmed turns it back on.
        Player_Movement.instance.enabled = false;
    }

    //ReviveScreen
    public void AcceptRevive()
    {
        // With ads removed the revive is granted at once. Otherwise the interstitial is shown
        // tagged as a revive reward; without a connection, CheckForInternetConnection shows its
        // popup and the revive screen stays open.
        if (bRemoveAds)
        {
            OnReviveConfirmed();
        }
        else
        {
            if (CheckForInternetConnection())
            {
                AdManager.instance.interstitialReward = AdManager.interstitialRewardChoices.revive;
                AdManager.instance.ShowInterstitial("Revive");
            }
        }
    }

    //ReviveScreen
    public void OnReviveConfirmed()
    {
        // Clears the revive reward tag that AcceptRevive set before the ad.
        AdManager.instance.interstitialReward = AdManager.interstitialRewardChoices.none;

        GameSceneManager.instance.InitiateScreenFlash();

        // The wave is reset and leftover zombies are gathered before the player returns.
        WaveSpawner.instance.WaveReset();

        WaveSpawner.instance.CollectStragglerZombies();

        // Protection lasts 3 seconds through the Invoke below; during it,
        // TryActivatePlayerDeathReviveScreen returns at once.
        bPlayerProtected = true;

        Player_Movement.instance.GetComponent<BoxCollider>().enabled = true;

        // Moving the player's parent to the first loaded level's position puts the revived player
        // back there.
        Player_Movement.instance.transform.parent.position = EnvironmentLoader.instance.lstLoadedLevels[0].transform.position;
        Invoke("DisablePlayerProtection", 3.0f);

        Player_Movement.instance.enabled = true;
        WeaponManager.instance.RenewCurrentWeapon();

        EnvironmentLoader.instance.gameobjNavMesh.SetActive(true);
        Enemy_ZombieThrower.bAllowThrowing = true;

        // The first fire wall is Reset while FireWall.bPlayerDeath is still true; the flag is then
        // cleared and the wall kindled again, undoing the flags set when the revive screen opened.
        EnvironmentLoader.instance.QuenchFirewalls();

        EnvironmentLoader.instance.transformFireWallParent.GetChild(0).GetChild(0).GetComponent<FireWall>().Reset();
        
        FireWall.bPlayerDeath = false;
        EnvironmentLoader.instance.transformFireWallParent.GetChild(0).GetChild(0).GetComponent<FireWall>().KindleFireWall();

        // Time resumes only after the world has been restored.
        GameServicesHandler.instance.ManualPauseTime(false);

        EnemyBehaviour.bAllowRewards = true;

        GameSceneManager.instance.bPlayerDied = false;

        gObjReviveScreen.SetActive(false);
    }

    //ReviveScreen
    private void DisablePlayerProtection()
    {
        // Ends the post-revive protection; it runs through the 3-second Invoke in
        // OnReviveConfirmed.
        bPlayerProtected = false;
    }

    //ReviveScreen
    public void DeclineRevive()
    {
        // Ends the run the same way as the no-revive branch, using the cause stored at death, and
        // also clears the ad reward tag and hides the revive screen.
        AdManager.instance.interstitialReward = AdManager.interstitialRewardChoices.none;

        GameSceneManager.instance.OnPlayerDeath(strLastCauseOfDeath);
        Player_Movement.instance.enabled = false;
        WeaponManager.instance.ClearWeapon();

        gObjReviveScreen.SetActive(false);
    }

    //GeneralUse - HomeScreen
    private void OnLogoAnimFinished()
    {
        // Magnitude 0 selects the light shake trigger in ScreenShake.
        ScreenShake(0);
    }

    //GeneralUse - Extern
    public void BeginGame()
    {
        // The gate is cleared below, so calls after the first do nothing until
        // GameOverseer.bCanStartGame is set again elsewhere.
        if (GameOverseer.bCanStartGame)
        {
            GameServicesHandler.instance.ManualPauseTime(false);

            // Each run gets its one revive offer afresh.
            bHasReviveScreenBeenShown = false;

            bGameInProgress = true;

            EnemyBehaviour.bAllowRewards = true;

            Enemy_ZombieThrower.bAllowThrowing = true;

            WeaponManager.instance.ClearWeapon();

            // Run speed starts at twice the configured default.
            Player_Movement.instance.iMovementSpeed = iPlayerDefaultMovementSpeed * 2;

            Player_Movement.instance.transformTarget = transformPlayerMovementTarget;

            Player_Movement.instance.bPlayerReachedTarget = false;

            // The character indicator appears after 2 seconds. The behind-camera object flips
            // after half a second, and EndGame flips it back.
            Invoke("ActivateCharacterIndicator", 2.0f);
            Invoke("ToggleBehindCameraVisibility", 0.5f);

            gameobjInGameScore.SetActive(true);
            gameobjMainMenuScore.SetActive(false);
            
            GameOverseer.bCanStartGame = false;
            animMainCameraPivot.SetBool("bInGame", true);

            gameobjHomeScreen.SetActive(false);
            gameobjCharacterSelect.SetActive(false);

            BGMusic.instance.BGMusicInGame();


            #region Poolkit Settings
            // Both spawners draw from the shared PoolManager instance for this run.
            WeaponManager.instance.poolManager = PoolManager.instance;
            WaveSpawner.instance.poolManager = PoolManager.instance;
            #endregion

            CharacterSelect.instance.ClearAvailableCharacters();

            // Round counters start at zero, so the death screen and the game_end event count this
            // run only.
            CoinSaver.instance.fCoinsEarnedInRound = 0;

            EnemyBehaviour.iZombiesKilledThisGame = 0;

            HideLogoOnly();

            GameServicesHandler.instance.timeRoundStarted = System.DateTime.Now;

            WaveSpawner.instance.SetZombieSpawnFX();

            PowerUp_Manager.instance.ActivatePowerups();

            // The game_start event carries the selected character, skin and map; the shared
            // dictionary is cleared right after sending.
            analyticsEventParams.Add("SelectedCharacter", CharacterSelect.instance.selectedCharacter.strName);
            analyticsEventParams.Add("SelectedSkin", CharacterSkinSelect.instance.selectedSkin.strName);
            analyticsEventParams.Add("SelectedMap", EnvironmentLoader.currentEnvironment.strName);

            AnalyticsResult gameStartEndResults = AnalyticsEvent.Custom("game_start", analyticsEventParams);
            if (GameOverseer.bIsDebugging)
            {
                if (gameStartEndResults == AnalyticsResult.Ok)
                {
                    Debug.Log("ANALYTICS :: Successfully sent \"game_start\" event");
                }
                else
                {
                    Debug.Log("ANALYTICS :: Failed to send \"game_start\" event");
                }
            }
            analyticsEventParams.Clear();

            //Analytics counters
            PlayerPrefs.SetInt("total_runs_started", PlayerPrefs.GetInt("total_runs_started", 0) + 1);
        }
    }

    /// <summary>
    /// Returns false only when Unity reports the network as not reachable; this is no test of a
    /// working connection. Unlike CheckForInternetConnection, it shows no popup.
    /// </summary>
    private bool CheckNetworkAvailability()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs through a delayed Invoke to remove the first-time touch blocker.
    /// </summary>
    private void DisableClearTouchBlocker()
    {
        gobjClearTouchBlocker.SetActive(false);
    }

    //GameSceneManager :: ActivateDeathScreen
    internal void OnPlayerDeath(string strCauseOfDeath)
    {
        //FIRST TIME DEATH SCREEN CLEAR TOUCH
        if (PlayerPrefs.GetInt("has_seen_deathscreen", 0) == 0)
        {
            // On the first death screen ever shown, touches are absorbed for 1.5 seconds.
            gobjClearTouchBlocker.SetActive(true);
            Invoke("DisableClearTouchBlocker", 1.5f);

            PlayerPrefs.SetInt("has_seen_deathscreen", 1);
        }

        GameServicesHandler.instance.ManualPauseTime(true);

        if (PlayerHasDied != null)
        {
            PlayerHasDied();
        }

        // Progress is saved as soon as the player dies, before the screen is built.
        GameServicesHandler.instance.PublicSave();
        SaveManager.instance.WriteAll();

        EnemyBehaviour.bAllowRewards = false;
        Enemy_ZombieThrower.bAllowThrowing = false;

        GameSceneManager.instance.bPlayerDied = true;

        PowerUp_Manager.instance.ResetPowerups();

        // With ads removed, the DoubleCoins rewarded video is requested directly, and the
        // double-coins banner below is excluded.
        if (bRemoveAds)
        {
            AdManager.instance.ShowRewardedVideo("DoubleCoins");
        }

        gameobjInGame.SetActive(false);
        gameobjScoring.SetActive(false);
        gameobjDeathScreen.SetActive(true);

        gameobjInGameScore.SetActive(false);
        gameobjMainMenuScore.SetActive(true);

        // Copies wave, score and coins into the stats panel, child 2 of the death screen. The
        // banner list is child 3 and the restart control is child 1; these indexes must match the
        // prefab layout.
        gameobjDeathScreen.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<Text>().text = GameSceneManager.instance.textWaveNumber.text;
        gameobjDeathScreen.transform.GetChild(2).GetChild(1).GetChild(0).GetComponent<Text>().text = GameSceneManager.instance.textPlayerScore.text;
        gameobjDeathScreen.transform.GetChild(2).GetChild(2).GetChild(2).GetComponent<Text>().text = CoinSaver.instance.fCoinsEarnedInRound.ToString();

        // Banners are instantiated under this parent, and its child order is the order
        // ActivateDeathScreenBanner reveals them.
        Transform transformDeathscreenBannerParent = gameobjDeathScreen.transform.GetChild(3);

        //Sets value of timeOfPlayerDeath to now
        DateTime timeOfPlayerDeath = DateTime.Now;

        //Set active banner to first
        iDeathScreenBannerIndicator = 0;

        #region Leaderboards
        // The score goes to the "High Scores" leaderboard only when game services are initialized.
        if (GameServices.IsInitialized())
        {
            //Reports the score to the score leaderboard
            GameServices.ReportScore(GameSceneManager.instance.iPlayerScore, "High Scores");
        }
        #endregion

        //FIRST BANNER :: NEW HIGH SCORE
        int iBannersActive = 0;
        // Banners are tried in priority order, each needing fewer than three placed so far. The
        // coins-until-chest fallback is added whenever the limit is not reached, so at least one
        // banner is always created, and the kills and killed-by banners appear only when at most
        // one earlier banner qualified. Example: chest ready (1), fallback (2), 30 kills (3), so
        // killed-by is skipped.
        if (iBannersActive < 3 && ScoreSaver.bNewHighscore)
        {
            Transform instantiatedBanner = Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_NewHighscore"), transformDeathscreenBannerParent).transform;
            Text bannerText = instantiatedBanner.GetChild(0).GetChild(3).GetComponent<Text>();
            // Appends the high score and "!" to the prefab's own text.
            bannerText.text = bannerText.text + ScoreSaver.instance.textHighScore.text + "!";

            iBannersActive++;
        }

        //SECOND BANNER :: RATE US
        bool bHasActivatedRateUs = false;
        // Needs the rate-us banner not yet clicked, the store review allowing a request, the
        // cooldown passed and a network. Showing it restarts the cooldown for fTimeBetweenRateUs
        // hours.
        if (iBannersActive < 3 && !bHasClickedRateUs && StoreReview.CanRequestRating() && timeOfPlayerDeath > nextRateUs && CheckNetworkAvailability())
        {
            Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_RateUs"), transformDeathscreenBannerParent);
            nextRateUs = timeOfPlayerDeath.AddHours(fTimeBetweenRateUs);

            bHasActivatedRateUs = true;
            iBannersActive++;
        }

        //THIRD BANNER :: REWARDED AD CHEST
        bool bHasActivatedChestVideo = false;
        // Only the cooldown gates the chest banner; this branch does not advance the cooldown,
        // which LoadRewardedAdLootbox or HasWatchedGiftAd do.
        if (iBannersActive < 3 && timeOfPlayerDeath > nextChestVideoAd)
        {
            Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_RewardedAdLootbox"), transformDeathscreenBannerParent);

            bHasActivatedChestVideo = true;
            iBannersActive++;
        }

        //FOURTH BANNER :: REWARDED AD DOUBLE COINS
        if (iBannersActive < 3 && CoinSaver.instance.fCoinsEarnedInRound > iCoinsRequiredForDoubleCoinsAd && CheckNetworkAvailability() && AdManager.instance.bCanShowAds && !bRemoveAds)
        {
            // Offered when this run's coins are strictly above iCoinsRequiredForDoubleCoinsAd, a
            // network is reported, ads can show and ads are not removed.
            Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_RewardedAdDoubleCoins"), transformDeathscreenBannerParent);
            iBannersActive++;
        }

        //FIFTH BANNER :: NEXT GIFT IN:
        if (iBannersActive < 3 && !bHasActivatedChestVideo && timeOfPlayerDeath < nextChestVideoAd && timeOfPlayerDeath > nextChestReminder)
        {
            // Shown only while the chest is still on cooldown and the reminder cooldown has
            // passed, never with the chest banner. The countdown uses the TimeSpan's hour, minute
            // and second parts: a chest due 1 h 5 min 9 s after death reads "NEXT GIFT READY IN
            // 01:05:09". The banner component also gets the target time and the text field.
            Transform instantiatedBanner = Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_NextGiftIn"), transformDeathscreenBannerParent).transform;
            nextChestReminder = timeOfPlayerDeath.AddMinutes(fTimeBetweenChestReminder);

            DeathScreenBanner banner = instantiatedBanner.GetComponent<DeathScreenBanner>();
            banner.bGiftTimer = true;
            banner.timeOfNextGift = nextChestVideoAd;
            banner.textVariableGeneric = instantiatedBanner.GetChild(0).GetChild(3).GetComponent<Text>();

            TimeSpan timeOfNextGift = nextChestVideoAd - timeOfPlayerDeath;

            instantiatedBanner.GetChild(0).GetChild(3).GetComponent<Text>().text = "NEXT GIFT READY IN " + string.Format("{0:D2}:{1:D2}:{2:D2}", timeOfNextGift.Hours, timeOfNextGift.Minutes, timeOfNextGift.Seconds);

            bHasActivatedChestVideo = true;
            iBannersActive++;
        }

        //SIXTH BANNER :: FALLBACK COINS UNTIL REWARD CHEST
        bool bHasActivatedFallBackBanner = false;
        if (iBannersActive < 3)
        {
            Transform instantiatedBanner =  Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_CoinsUntilReward"), transformDeathscreenBannerParent).transform;

            // Example: a chest price of 500 and a stash of 320.7 coins gives 500 - 320 = 180,
            // shown as "180 COINS UNTIL NEXT REWARD CHEST". At zero or below, the text changes and
            // child 4 of the banner content is switched on.
            var iCoinsUntilReward = LootboxCount.instance.iLootboxPrice - Mathf.FloorToInt(CoinSaver.instance.fCurrentCoinStash);

            if (iCoinsUntilReward > 0)
            {
                instantiatedBanner.GetChild(0).GetChild(3).GetComponent<Text>().text = iCoinsUntilReward + " COINS UNTIL NEXT REWARD CHEST";
            }
            else
            {
                instantiatedBanner.GetChild(0).GetChild(3).GetComponent<Text>().text = "GET A REWARD CHEST";
                instantiatedBanner.GetChild(0).GetChild(4).gameObject.SetActive(true);
            }

            iBannersActive++;
        }

        //SEVENTH BANNER :: ZOMBIES KILLED
        if (iBannersActive < 3 && EnemyBehaviour.iZombiesKilledThisGame > 1)
        {
            // Needs at least two kills this run.
            Transform instantiatedBanner = Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_ZombiesKilled"), transformDeathscreenBannerParent).transform;
            instantiatedBanner.GetChild(0).GetChild(3).GetComponent<Text>().text = EnemyBehaviour.iZombiesKilledThisGame + " ZOMBIES DESTROYED THIS RUN";

            iBannersActive++;
        }

        //EIGHTH BANNER :: KILLED BY
        if (iBannersActive < 3)
        {
            // Maps the cause string to a line of text. An unknown cause leaves the text empty and,
            // in debug builds, is logged.
            Transform instantiatedBanner = Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_KilledBy"), transformDeathscreenBannerParent).transform;
            string strTextPlug = string.Empty;

            switch (strCauseOfDeath)
            {
                case "FireWall":
                    strTextPlug = "CAUGHT BY FIRE WALL";
                    break;
                //Different Zombie Types
                case "Zombie_Charger":
                    strTextPlug = "CAUGHT BY CHARGER ZOMBIE";
                    break;
                case "Zombie_Thrower":
                    strTextPlug = "CAUGHT BY THROWER ZOMBIE";
                    break;
                case "Zombie_Heavy":
                    strTextPlug = "CAUGHT BY HEAVY ZOMBIE";
                    break;
                case "Zombie_Standard":
                    strTextPlug = "CAUGHT BY STANDARD ZOMBIE";
                    break;
                case "Zombie_Explosion":
                    strTextPlug = "CAUGHT BY EXPLOSIVE ZOMBIE";
                    break;
                case "BrokeThroughWall":
                    strTextPlug = "YOU BROKE THROUGH THE WALL, SORRY";
                    break;
                default:
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("No case found for :: " + strCauseOfDeath);
                    }
                    break;
            }

            instantiatedBanner.GetChild(0).GetChild(3).GetComponent<Text>().text = strTextPlug;

            iBannersActive++;
        }

        // game_end carries coins, kills and cause, and the dictionary is cleared for the next
        // game_start.
        analyticsEventParams.Add("CoinsEarned", CoinSaver.instance.fCoinsEarnedInRound);
        analyticsEventParams.Add("ZombiesKilled", EnemyBehaviour.iZombiesKilledThisGame);
        analyticsEventParams.Add("CauseOfDeath", strCauseOfDeath);

        AnalyticsResult gameStartEndResults = AnalyticsEvent.Custom("game_end", analyticsEventParams);
        if (GameOverseer.bIsDebugging)
        {
            if (gameStartEndResults == AnalyticsResult.Ok)
            {
                Debug.Log("ANALYTICS :: Successfully sent \"game_end\" event");
            }
            else
            {
                Debug.Log("ANALYTICS :: Failed to send \"game_end\" event");
            }
        }
        analyticsEventParams.Clear();

        // Schedules one reveal per banner, starting at 0.5 s and spaced 0.25 s apart, so three
        // banners reveal at 0.5, 0.75 and 1.0 s. Each reveal reads the shared index, so firing
        // order, not j, decides which banner appears; the last reveal enables restart.
        if (transformDeathscreenBannerParent.childCount > 0)
        {
            for (int j = 0; j < transformDeathscreenBannerParent.childCount; j++)
            {
                Invoke("ActivateDeathScreenBanner", 0.5f + (j * 0.25f));
            }
        }
        else
        {
            // With no banners, the restart control is enabled at once.
            AllowRestart();
        }

        // The run is over, so the focus handler no longer opens the pause menu.
        bGameInProgress = false;

        GameServicesHandler.instance.TentativeCloudSave();

        TutorialManager.instance.CheckTutorialDeathscreen();
    }

    /// <summary>
    /// Adds a new chest banner at the given position in the banner list with its content already
    /// visible, outside the staggered reveal, and restarts the chest cooldown.
    /// </summary>
    internal void LoadRewardedAdLootbox(int iSiblingIndex)
    {
        Transform instantiatedBanner = Instantiate(Resources.Load<GameObject>("DeathScreenBanners/Banner_RewardedAdLootbox"), gameobjDeathScreen.transform.GetChild(3)).transform;
        instantiatedBanner.SetSiblingIndex(iSiblingIndex);
        instantiatedBanner.GetChild(0).gameObject.SetActive(true);

        nextChestVideoAd = DateTime.Now.AddHours(fTimeBetweenChestVideoAd);
    }

    /// <summary>
    /// Reveals the banner at iDeathScreenBannerIndicator, which OnPlayerDeath resets to 0, by
    /// enabling its first child. A banner whose content has a "PixelButton" has its child 4 treated
    /// as the flashing button.
    /// </summary>
    private void ActivateDeathScreenBanner()
    {
        
        Transform chosenBanner = gameobjDeathScreen.transform.GetChild(3).GetChild(iDeathScreenBannerIndicator).GetChild(0);

        chosenBanner.gameObject.SetActive(true);

        if (chosenBanner.Find("PixelButton"))
        {
            if (animFirstBannerButton == null)
            {
                animFirstBannerButton = chosenBanner.GetChild(4).GetComponent<Animator>();
            }
            else
            {
                chosenBanner.GetChild(4).GetComponent<Animator>().Play("ButtonFlash", 0, animFirstBannerButton.GetCurrentAnimatorStateInfo(0).normalizedTime);
            }
        }

        // Example: with three banners, the third reveal raises the index to 3, which equals
        // childCount, so AllowRestart runs.
        iDeathScreenBannerIndicator++;

        //IF SIZE HAS BEEN REACHED :: SHOW RESTART BUTTON
        if (iDeathScreenBannerIndicator == gameobjDeathScreen.transform.GetChild(3).childCount)
        {
            AllowRestart();
        }
    }

    /// <summary>
    /// Enables child 1 of the death screen, either after the last banner reveal or at once when no
    /// banners exist.
    /// </summary>
    private void AllowRestart()
    {

        gameobjDeathScreen.transform.GetChild(1).gameObject.SetActive(true);

    }

    //GeneralUse - Extern - Character Select
    public void GoToLootboxScreen()
    {
        // Hides the home and character-select panels before handing over to the loot box screen
        // and its tutorial check.
        gameobjHomeScreen.SetActive(false);
        gameobjCharacterSelect.SetActive(false);

        LootboxCount.instance.EnterLootboxScreen();
        TutorialManager.instance.CheckTutorialLootScreen();
    }


    //GeneralUse - Extern - Lootscreen
    public void LeaveLootboxScreen()
    {

        //Removes character
        if (Player_Movement.instance.transform.childCount > 4)
        {
            // Keeps the player's first four children and destroys the rest. Destroy takes effect
            // at the end of the frame, so childCount does not shrink during the loop and every
            // index from 4 up is visited.
            for (int j = 4; j < Player_Movement.instance.transform.childCount; j++)
            {
                Destroy(Player_Movement.instance.transform.GetChild(j).gameObject);
            }
        }

        gameobjHomeScreen.SetActive(true);
        gameobjCharacterSelect.SetActive(true);

        LootboxCount.instance.ExitLootboxScreen();

        PowerUp_Manager.instance.CheckPowerUpQuantities();

        GameServicesHandler.instance.TentativeCloudSave();
    }

    //GeneralUse - Extern - HomeScreen
    public void GoToShopScreen()
    {
        // The shop opens only when a network is reported. Items are loaded only while the item
        // container is empty and the shop is not flagged unavailable, so later visits reuse the
        // loaded list. Without a network only the no-connection popup shows, yet the home panels
        // are hidden in both cases.
        if (CheckNetworkAvailability())
        {
            gameobjShopScreen.SetActive(true);

            if (gameobjShopScreen.transform.GetChild(2).GetChild(1).GetChild(0).childCount == 0 && !InAppPurchase.instance.bShopUnavailable)
            {
                InAppPurchase.instance.gameobjLoadingItems.SetActive(true);
                InAppPurchase.instance.gameobjLoadingItemsFailed.SetActive(false);
                InAppPurchase.instance.LoadPurchasableContent();
            }
        }
        else
        {
            gameobjNoInternetConnection.SetActive(true);
            gameobjBlackBackground.SetActive(true);
        }

        gameobjScoring.SetActive(false);
        gameobjHomeScreen.SetActive(false);
        gameobjCharacterSelect.SetActive(false);
    }

    //GeneralUse - Extern - ShopScreen
    public void LeaveShopScreen()
    {


        // Restores the home panels. It also hides the loading indicator and stops every coroutine
        // on InAppPurchase, which ends any item load still running.
        gameobjShopScreen.SetActive(false);

        gameobjScoring.SetActive(true);
        gameobjHomeScreen.SetActive(true);
        gameobjCharacterSelect.SetActive(true);

        InAppPurchase.instance.gameobjLoadingItems.SetActive(false);
        InAppPurchase.instance.StopAllCoroutines();

        PowerUp_Manager.instance.CheckPowerUpQuantities();
    }

    //GeneralUse - Extern - HomeScreen
    public void ShowPowerUpMenu()
    {
        // Opening the power-up menu hides the scoring, home and character-select panels and runs
        // its tutorial check.
        gameobjPowerUpMenu.SetActive(true);

        gameobjScoring.SetActive(false);
        gameobjHomeScreen.SetActive(false);
        gameobjCharacterSelect.SetActive(false);

        TutorialManager.instance.CheckTutorialPowerups();
    }

    //GeneralUse - Extern - PowerUpScreen
    public void HidePowerUpMenu()
    {
        // Closing the power-up menu restores the panels, saves power-up data and writes all saves.
        gameobjPowerUpMenu.SetActive(false);

        gameobjScoring.SetActive(true);
        gameobjHomeScreen.SetActive(true);
        gameobjCharacterSelect.SetActive(true);

        PowerUp_Manager.instance.PublicSave();
        SaveManager.instance.WriteAll();
    }

    //GeneralUse - Extern - Home Screen and CharSelect
    public void HideLogo()
    {
        // Plays the logo's exit animation and then raises LogoBecameHidden when it has listeners;
        // HideLogoOnly below does the same without the event.
        ZRLogoAndBehindCamera.instance.gameobjZRLogo.transform.GetChild(0).GetComponent<Animator>().SetTrigger("trigExit");

        if (LogoBecameHidden != null)
        {
            LogoBecameHidden();
        }
    }

    //GeneralUse - Extern - While in-game
    public void HideLogoOnly()
    {
        ZRLogoAndBehindCamera.instance.gameobjZRLogo.transform.GetChild(0).GetComponent<Animator>().SetTrigger("trigExit");
    }

    //GeneralUse - Extern - Character Select
    public void ShowLogo()
    {
        // Re-enables the logo, raises LogoBecameVisible when it has listeners and runs the
        // main-menu tutorial check; ShowLogoOnly below skips the event.
        ZRLogoAndBehindCamera.instance.gameobjZRLogo.SetActive(true);

        if (LogoBecameVisible != null)
        {
            LogoBecameVisible();
        }
        
        TutorialManager.instance.CheckTutorialMainMenu();
    }

    //GeneralUse - Extern - While in-game
    public void ShowLogoOnly()
    {
        ZRLogoAndBehindCamera.instance.gameobjZRLogo.SetActive(true);
        TutorialManager.instance.CheckTutorialMainMenu();
    }

    //GeneralUse - Extern - DeathScreen
    public void EndGame()
    {
        // CancelInvoke stops every pending Invoke on this component, including banner reveals and
        // touch-blocker timers that have not fired yet.
        CancelInvoke();

        GameServicesHandler.instance.ManualPauseTime(true);

        // Touch input is blocked and time is paused while the menu comes back.
        gameobjBlockTouchInput.SetActive(true);

        animFirstBannerButton = null;

        gameobjHomeScreen.SetActive(true);
        gameobjInGame.SetActive(false);
        gameobjDeathScreen.SetActive(false);

        gObjReviveScreen.SetActive(false);

        gameobjCharacterSelect.SetActive(true);
        gameobjScoring.SetActive(true);


        animMainCameraPivot.SetBool("bInGame", false);


        // Any exception from toggling the behind camera is swallowed, so the rest of the teardown
        // still runs.
        try
        {
            ToggleBehindCameraVisibility();
        }
        catch
        { }
        

        ShowLogoOnly();

        gameobjInGameScore.SetActive(false);
        gameobjMainMenuScore.SetActive(true);
        
        // Removes the banners that OnPlayerDeath built. Destroy is deferred, so the loop over
        // childCount still reaches every banner.
        Transform transformGlobalDeathscreenPool = gameobjDeathScreen.transform.GetChild(3);

        for (int i = 0; i < transformGlobalDeathscreenPool.childCount; i++)
        {
            Destroy(transformGlobalDeathscreenPool.GetChild(i).gameObject);
        }

        //Try to rate app :: Will only have function if permitted conditions by Store Review are met
        if (StoreReview.CanRequestRating())
        {
            // A rating is requested only when the store review reports that a request is currently
            // allowed.
            StoreReview.RequestRating();
        }
    }

    //GeneralUse - Extern - All
    internal void ScreenShake(int iMagnitude)
    {
        //Start Screen :: Logo Appear
        if (iMagnitude == 0)
        {
            // Magnitudes map to camera triggers: 0 light, 1 heavy, 2 character select, 5 weapon
            // spawned; 3, 4 and any other value do nothing.
            animMainCamera.SetTrigger("trigLightShake");
        }
        //(SETUNUSED) (WAS) Start Screen :: On Logo Spin
        else if (iMagnitude == 1)
        {
            animMainCamera.SetTrigger("trigHeavyShake");
        }
        //In-game :: PlayerSpawn 
        else if (iMagnitude == 2)
        {
            animMainCamera.SetTrigger("trigCharacterSelectShake");
        }
        //In-game :: Splat
        else if (iMagnitude == 3)
        {
                
        }
        else if (iMagnitude == 4)
        {

        }
        else if (iMagnitude == 5)
        {
            animMainCamera.SetTrigger("trigWeaponSpawned");
        }
    }

    //InGame
    private void ActivateCharacterIndicator()
    {
        // Enables child 1 of the player's parent; BeginGame runs this two seconds into a run.
        Player_Movement.instance.transform.parent.GetChild(1).gameObject.SetActive(true);
    }

    //InGame
    private void ToggleBehindCameraVisibility()
    {
        // If the singleton is not set yet, Awake on the starting level's ZRLogoAndBehindCamera is
        // called directly before the instance is read.
        if (!ZRLogoAndBehindCamera.instance)
        {
            EnvironmentLoader.instance.gameobjStartingLevel.GetComponent<ZRLogoAndBehindCamera>().Awake();
        }

        // The field is refreshed from the singleton on each call and its active state is flipped.
        // BeginGame and EndGame each call this once, so a run's start and end cancel out.
        gameobjBehindCamera = ZRLogoAndBehindCamera.instance.gameobjBehindCamera;
        if (!gameobjBehindCamera.activeSelf)
        {
            gameobjBehindCamera.SetActive(true);
        }
        else
        {
            gameobjBehindCamera.SetActive(false);
        }
    }

    // Set the save key
    protected override string SetKey()
    {
        // The save key is the base class's strUniqueIdentifier.
        return strUniqueIdentifier;
    }

    // Save our various data together
    protected override void Save()
    {
        // Produces "RateUs_<time>_RateUsClicked_<True|False>_RewardChestAd_<time>", using the
        // default string forms of DateTime and bool; nextChestReminder is not included.
        var sb = new StringBuilder();

        // 1. Save our RateUs Timestamp
        sb.Append("RateUs");
        sb.Append('_');
        sb.Append(nextRateUs.ToString());
        sb.Append('_');

        // 2. Save whether RateUs has been clicked
        sb.Append("RateUsClicked");
        sb.Append('_');
        sb.Append(bHasClickedRateUs.ToString());
        sb.Append('_');

        // 3. Save the Chest Video Add Timestamp
        sb.Append("RewardChestAd");
        sb.Append('_');
        sb.Append(nextChestVideoAd.ToString());

        // 4. Save to our pre-prepared key & string data
        saveData.Save(strKey, sb.ToString());
    }

    // Load our various data together
    protected override void Load()
    {
        // Load
        string data = string.Empty;

        // Try and load the data, and parse it sequential
        if (saveData.Load(strKey, ref data))
        {
            // Split our data up into chunks
            string[] tokens = data.Split('_');

            // Tokens are read as key then value. Each known key steps i onto its value, and the
            // loop's own step moves on to the next key; an unknown key is logged and the token
            // after it is skipped. A failed parse leaves the field at DateTime.MinValue or false.
            for (int i = 0; i < tokens.Length; i++)
            {
                switch (tokens[i])
                {
                    // 1. Load our RateUs timestamp
                    case "RateUs":
                        i++;
                        DateTime.TryParse(tokens[i], out nextRateUs);
                        break;

                    // 2. Load our RateUs has been clicked boolean
                    case "RateUsClicked":
                        i++;
                        bool.TryParse(tokens[i], out bHasClickedRateUs);
                        break;

                    // 3. Load the next Chest Video Ad timestamp
                    case "RewardChestAd":
                        i++;
                        DateTime.TryParse(tokens[i], out nextChestVideoAd);
                        break;
                        
                    default:
                        Debug.Log("Could not find \"" + tokens[i] + "\"");
                        i++;
                        break;
                }
            }
        }
        else
        {
            // With no saved data, the chest and reminder are ready now and rate-us is held back
            // fTimeBetweenRateUs hours. Save then writes these values so the next Load finds them.
            nextChestReminder = System.DateTime.Now;
            nextChestVideoAd = DateTime.Now;
            nextRateUs = DateTime.Now.AddHours(fTimeBetweenRateUs);

            bHasClickedRateUs = false;

            Save();
        }
    }

    /// <summary>
    /// Sets all three cooldowns to now, so every timed banner can appear at the next death, and
    /// saves. Unlike the first-run defaults, rate-us is not held back.
    /// </summary>
    internal void ResetTimers()
    {
        DateTime dtimer = DateTime.Now;

        nextRateUs = dtimer;
        nextChestVideoAd = dtimer;
        nextChestReminder = dtimer;

        Save();
    }

    //GeneralUse - Pause
    public void OnApplicationFocus(bool focus)
    {
        // Losing focus mid-run opens the pause menu and calls ToggleTime with 0; outside a run
        // nothing happens.
        if (!focus && bGameInProgress)
        {
            gameobjPauseMenu.SetActive(true);
            GameOverseer.instance.ToggleTime(0);
        }
    }

    /// <summary>
    /// Restarts the chest cooldown for fTimeBetweenChestVideoAd hours and saves it at once.
    /// </summary>
    public void HasWatchedGiftAd()
    {
        nextChestVideoAd = System.DateTime.Now.AddHours(fTimeBetweenChestVideoAd);

        Save();
    }

    /// <summary>
    /// Uses the same test as CheckNetworkAvailability, but on failure also shows the general
    /// no-connection popup and the dark background.
    /// </summary>
    public bool CheckForInternetConnection()
    {
        if (!CheckNetworkAvailability())
        {
            gameobjNoInternetConnectionGeneral.SetActive(true);
            gameobjBlackBackground.SetActive(true);

            return false;
        }

        return true;
    }
}
