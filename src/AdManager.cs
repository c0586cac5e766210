/*
 * Drives rewarded videos and interstitials through the Appodeal SDK as a scene-wide singleton.
 * Start initializes the SDK only once a GDPR answer is stored. ShowInterstitial and
 * ShowRewardedVideo either show a loaded ad or poll with Invoke until one loads or the connection
 * drops, and the SDK callbacks on this object record the outcome. Rewards are granted by
 * coroutines that wait on shared flags and on the reward name and value set by the show paths or
 * callbacks, then save through SaveManager. With ads removed, both show methods skip the SDK and
 * grant the result directly.
 */
using AppodealAds.Unity.Api;
using System;
using System.Collections;
using AppodealAds.Unity.Common;
using UnityEngine;
using UnityEngine.UI;
using AppodealPrototype;

/// <summary>
/// Implements the SDK listener interfaces, so Appodeal calls the on... methods below on this
/// instance once setRewardedVideoCallbacks and setInterstitialCallbacks have run.
/// </summary>
public class AdManager : MonoBehaviour, IRewardedVideoAdListener, IInterstitialAdListener, IPermissionGrantedListener
{
    /// <summary>
    /// Set in Awake; the last AdManager to wake is the one other scripts reach.
    /// </summary>
    public static AdManager instance { get; private set; }

    #region VARIABLES
    #region INTERSTITIAL AD
    public int iCoinInterstitialReward = 50;
    /// <summary>
    /// Number of ShowInterstitial calls to skip before one may show; 0 lets every eligible call
    /// show once the cooldown has passed.
    /// </summary>
    public int iInterstitialInterval = 0;
    /// <summary>
    /// Countdown toward the next interstitial, reset to iInterstitialInterval after every show and
    /// every rewarded request that reaches the SDK check.
    /// </summary>
    private int iTriesBeforeInterstitial;
    public bool bShowDefaultInterstitials = true;
    /// <summary>
    /// Cooldown in minutes; 1.5 means at least 90 seconds between interstitials, and also after
    /// scene start.
    /// </summary>
    public float fTimeBetweenInterstitials = 1.5f;
    /// <summary>
    /// Placement remembered for the interstitial retry and poll loops.
    /// </summary>
    private string strInterstitialToRetry = string.Empty;
    private DateTime timeOfNextInterstitial;
    /// <summary>
    /// Read when an interstitial closes to decide what, if anything, the player gets.
    /// </summary>
    internal interstitialRewardChoices interstitialReward;

    internal enum interstitialRewardChoices
    {
        none,
        revive,
        coins
    }

    private bool bRetryingInterstitial = false;
    #endregion
    #region RETRY AD PLACEMENTS
    public AudioPlayer audioPlayer;
    public AudioClip sfxGetRewardChest;
    public AudioClip sfxGetCoins;
    public AudioClip sfxRerollReward;

    /// <summary>
    /// Reward key consumed by ClaimReward: RewardChest, DoubleCoins or RerollReward; any other
    /// value grants nothing.
    /// </summary>
    private string strRewardName = string.Empty;

    #region RETRY AD PLACEMENTS
    [Header("Notifications")]
    public GameObject gameobjInterstitialFailedToLoad = null;
    public GameObject gameobjInterstitialLoading = null;
    public GameObject gameobjFailedToLoad = null;
    public GameObject gameobjVideoExpired = null;
    public GameObject gameobjLoading = null;
    /// <summary>
    /// Object that requested the ad; retry cancels and aborted rewards set it active again and then
    /// clear it.
    /// </summary>
    public GameObject gameobjCaller = null;
    public GameObject gameobjManuallyClaimReward = null;
    public GameObject gameobjNoReward = null;

    /// <summary>
    /// Guards the RetryPlacement loop so a second rewarded request does not start a second poll.
    /// </summary>
    private bool bRetryingPlacement = false;
    #endregion

    /// <summary>
    /// Time the rewarded video was shown, used to decide whether an early close still earns the
    /// reward.
    /// </summary>
    private DateTime timeAdStarted;
    /// <summary>
    /// Placement of the last rewarded request, replayed by RetryPlacement and mapped to a reward by
    /// ManuallyRewardPlayerForVideo.
    /// </summary>
    private string strPlacementRetry = null;
    #endregion

    #region OTHER BOOLS
    public bool bConsentChecked = false;
    /// <summary>
    /// True while ClaimReward must wait for the ad result before granting.
    /// </summary>
    private bool bWatchingAd = false;
    public bool bCanShowAds = true;
    /// <summary>
    /// True while the ad is still on screen; ClaimReward holds its sounds and animation until it
    /// drops.
    /// </summary>
    private bool bAdIsOpen = false;
    #endregion

    #region REWARDS
    private bool bIsFocus = false;
    /// <summary>
    /// Reward amount from the SDK or from the fallback paths: 1 for a chest or reroll, 2 for
    /// doubled coins.
    /// </summary>
    private double doubleRewardValue = 0;
    private int iRewardValue = 0;
    #endregion
    #endregion

    private void Awake()
    {
        instance = this;
        // Seeds the countdown so the first eligible interstitial needs the full interval.
        iTriesBeforeInterstitial = iInterstitialInterval;
    }

    public void RequestPermissions()
    {
        Appodeal.requestAndroidMPermissions(this);
    }

    void Start()
    {
        // With ads removed the SDK is never initialized, and both show methods return before
        // touching it.
        if (!UIManager.instance.bRemoveAds)
            InitializeAppodeal();

        // Blocks interstitials for the first cooldown after the scene starts.
        timeOfNextInterstitial = DateTime.Now.AddMinutes(fTimeBetweenInterstitials);
    }

    internal void InitializeAppodeal()
    {
        if (Debug.isDebugBuild)
            Debug.Log("ATTEMPTING TO LOAD :: AD MANAGER.");

        Appodeal.disableWriteExternalStoragePermissionCheck();

        // 0 means no GDPR answer has been stored yet; the SDK is then left uninitialized and show
        // requests raise the consent dialogue instead.
        int iGDPRAnswer = PlayerPrefs.GetInt("result_gdpr", 0);
        if (iGDPRAnswer != 0)
        {
            bConsentChecked = true;
            // A nonzero stored SDK answer becomes the consent flag passed to initialize.
            bool bLoadGDPRSDK = (PlayerPrefs.GetInt("result_gdpr_sdk", 0) == 0 ? false : true);
            string appKey = "YOUR_APPODEAL_APP_KEY";

            Appodeal.disableLocationPermissionCheck();

            Appodeal.muteVideosIfCallsMuted(true);
            Appodeal.setTesting(false);
            Appodeal.setLogLevel(Appodeal.LogLevel.None);
            // Only the rewarded video and interstitial ad types are requested; the callbacks are
            // registered right after so the on... methods receive events.
            Appodeal.initialize(appKey, Appodeal.REWARDED_VIDEO | Appodeal.INTERSTITIAL, bLoadGDPRSDK);
            Appodeal.setRewardedVideoCallbacks(this);
            Appodeal.setInterstitialCallbacks(this);

            iTriesBeforeInterstitial = iInterstitialInterval;
        }
        else
        {
            bConsentChecked = false;
            PlayerPrefs.SetInt("result_gdpr", 0);
        }
    }

    /// <summary>
    /// Placement calls show at once when an ad is ready and otherwise start a poll; calls without a
    /// placement, or made while a rewarded retry runs, fall through to the countdown and cooldown
    /// gate. Example with iInterstitialInterval 2 and the cooldown passed: two calls take the
    /// counter from 2 to 1 to 0, and the third call shows an ad and resets it to 2.
    /// </summary>
    public void ShowInterstitial(string strPlacement, GameObject caller = null)
    {
        strInterstitialToRetry = strPlacement;
        gameobjCaller = caller;

        // Ad-free players still get the interstitial reward, through the same close path an ad
        // would take.
        if (UIManager.instance.bRemoveAds)
        {
            onInterstitialClosed();
            return;
        }

        if (!string.IsNullOrEmpty(strPlacement))
        {
            // Placement ads need consent first; dialogue mode 2 is used for this case.
            if (bConsentChecked == false)
            {
                Classy_GDPR.instance.PrepareConsentDialogue(2, string.Empty);
                return;
            }

            if (Appodeal.isLoaded(Appodeal.INTERSTITIAL) && Appodeal.canShow(Appodeal.INTERSTITIAL, strPlacement))
            {
                Appodeal.show(Appodeal.INTERSTITIAL, strPlacement);
                iTriesBeforeInterstitial = iInterstitialInterval;
                timeOfNextInterstitial = DateTime.Now.AddMinutes(fTimeBetweenInterstitials);
                return;
            }

            // While a rewarded retry is active this block is skipped and the call drops into the
            // countdown logic below.
            if (!bRetryingPlacement)
            {
                if (!string.IsNullOrEmpty(strPlacement))
                {
                    gameobjInterstitialLoading.SetActive(true);
                    UIManager.instance.gameobjBlackBackground.SetActive(true);
                }
                Invoke("RetryInterstitialPlacement", 0.5f);
                bRetryingInterstitial = true;
                return;
            }
        }

        bool bShowAd = false;
        // Without consent the ad is only due once more than 8 runs have been started, and then the
        // consent dialogue appears in place of the ad.
        if (!bConsentChecked)
        {
            if (PlayerPrefs.GetInt("total_runs_started", 0) > 8)
                bShowAd = true;
            else
                iTriesBeforeInterstitial--;
        }
        else if (iTriesBeforeInterstitial < 1)
        {
            bShowAd = true;
        }
        else
        {
            iTriesBeforeInterstitial--;
        }

        // Both the countdown and the cooldown must allow it; a due call inside the cooldown shows
        // nothing and leaves the counter where it is.
        if (bShowAd && DateTime.Now > timeOfNextInterstitial)
        {
            if (!bConsentChecked)
            {
                Classy_GDPR.instance.PrepareConsentDialogue(1, string.Empty);
                return;
            }

            // Default interstitials are checked without a placement name.
            if (Appodeal.isLoaded(Appodeal.INTERSTITIAL) && Appodeal.canShow(Appodeal.INTERSTITIAL))
            {
                Appodeal.show(Appodeal.INTERSTITIAL);
                iTriesBeforeInterstitial = iInterstitialInterval;
                timeOfNextInterstitial = DateTime.Now.AddMinutes(fTimeBetweenInterstitials);
            }
            else if (!bRetryingPlacement)
            {
                if (!string.IsNullOrEmpty(strPlacement))
                {
                    gameobjInterstitialLoading.SetActive(true);
                    UIManager.instance.gameobjBlackBackground.SetActive(true);
                }
                Invoke("RetryInterstitialPlacement", 0.5f);
                bRetryingInterstitial = true;
            }
        }
    }

    #region INTERSTITIAL

    #region CALLBACKS
    public void onInterstitialLoaded(bool isPrecache)
    {
    }

    public void onInterstitialFailedToLoad()
    {
    }

    /// <summary>
    /// Mutes music while the interstitial plays; ClaimInterstitialReward unmutes it.
    /// </summary>
    public void onInterstitialShown()
    {
        MuteGameBGAudio();
    }

    public void onInterstitialClosed()
    {
        // Also called directly on the ad-free path, so the reward runs whether or not an ad was
        // shown.
        StartCoroutine(ClaimInterstitialReward());
    }

    private IEnumerator ClaimInterstitialReward()
    {
        // Defers the unmute and reward by one frame after the close notification.
        yield return null;

        UnmuteGameBGAudio();
        switch (interstitialReward)
        {
            case interstitialRewardChoices.none:
                if (Debug.isDebugBuild)
                    Debug.Log("No reward was specified");
                break;
            case interstitialRewardChoices.revive:
                UIManager.instance.OnReviveConfirmed();
                break;
            case interstitialRewardChoices.coins:
                RewardedAdContent.SetLastBonusCoins();
                // Adds 3 to the runs-until-bonus counter, defaulting to 3 when never saved, so the
                // first use stores 6.
                PlayerPrefs.SetInt("runs_until_bonus_coins", PlayerPrefs.GetInt("runs_until_bonus_coins", 3) + 3);
                audioPlayer.PlaySound(sfxGetCoins);
                CoinSaver.instance.UpdateCoinStashAndSave(iCoinInterstitialReward);
                break;
        }
        // Saves after every close, including the none case.
        SaveManager.instance.WriteAll();
    }

    public void onInterstitialClicked()
    {
    }

    public void onInterstitialExpired()
    {
    }
    #endregion

    /// <summary>
    /// Polls every 0.5 s until a rewarded video is ready, then shows it for the placement held by
    /// the consent dialogue; a lost connection ends the poll without showing anything.
    /// </summary>
    internal void AttemptShowRewardedVideo()
    {
        if (Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) && Appodeal.canShow(Appodeal.REWARDED_VIDEO))
        {
            Classy_GDPR.instance.LoadingAppodeal.SetActive(false);
            UIManager.instance.gameobjBlackBackground.SetActive(false);
            ShowRewardedVideo(Classy_GDPR.instance.strCallerAdPlacement, null);
        }
        else
        {
            if (!UIManager.instance.CheckForInternetConnection())
            {
                CancelInvoke("AttemptShowRewardedVideo");
            }
            else
            {
                Invoke("AttemptShowRewardedVideo", 0.5f);
            }
        }
    }

    /// <summary>
    /// Stops both consent-side polls and reactivates the caller object so the UI that asked comes
    /// back.
    /// </summary>
    public void CancelAttemptShowReward()
    {
        CancelInvoke("AttemptShowRewardedVideo");
        CancelInvoke("AttemptShowInterstitial");
        bRetryingPlacement = false;

        if (gameobjCaller)
            gameobjCaller.SetActive(true);
        gameobjCaller = null;
    }

    /// <summary>
    /// Same poll as AttemptShowRewardedVideo but for the stored interstitial placement at 0.1 s
    /// intervals; a successful show resets the countdown and cooldown.
    /// </summary>
    internal void AttemptShowInterstitial()
    {
        if (Appodeal.isLoaded(Appodeal.INTERSTITIAL) &&
            Appodeal.canShow(Appodeal.INTERSTITIAL, strInterstitialToRetry))
        {
            Classy_GDPR.instance.LoadingAppodeal.SetActive(false);
            UIManager.instance.gameobjBlackBackground.SetActive(false);

            Appodeal.show(Appodeal.INTERSTITIAL, strInterstitialToRetry);
            iTriesBeforeInterstitial = iInterstitialInterval;
            timeOfNextInterstitial = DateTime.Now.AddMinutes(fTimeBetweenInterstitials);
        }
        else
        {
            if (!UIManager.instance.CheckForInternetConnection())
            {
                CancelInvoke("AttemptShowInterstitial");
            }
            else
            {
                Invoke("AttemptShowInterstitial", 0.1f);
            }
        }
    }

    /// <summary>
    /// Once an interstitial is ready, re-enters ShowInterstitial with the stored placement and
    /// caller, which then shows it directly; repeats every 0.5 s while online.
    /// </summary>
    private void RetryInterstitialPlacement()
    {
        if (Appodeal.isLoaded(Appodeal.INTERSTITIAL) && Appodeal.canShow(Appodeal.INTERSTITIAL))
        {
            gameobjInterstitialLoading.SetActive(false);
            UIManager.instance.gameobjBlackBackground.SetActive(false);
            ShowInterstitial(strInterstitialToRetry, gameobjCaller);
            bRetryingInterstitial = false;
        }
        else
        {
            if (!UIManager.instance.CheckForInternetConnection())
            {
                CancelInvoke("RetryInterstitialPlacement");
                bRetryingInterstitial = false;
            }
            else
            {
                Invoke("RetryInterstitialPlacement", 0.5f);
            }
        }
    }

    public void CancelRetryInterstitialPlacementInvokes()
    {
        CancelInvoke("RetryInterstitialPlacement");
        bRetryingInterstitial = false;

        if (gameobjCaller)
            gameobjCaller.SetActive(true);
        gameobjCaller = null;
    }
    #endregion

    #region REWARDED VIDEO
    /// <summary>
    /// Records caller and placement for retries, then either grants the reward without an ad (ads
    /// removed, or bCanShowAds false), shows a loaded video, or starts RetryPlacement. Paths past
    /// the consent check reset the interstitial countdown and cooldown, so a rewarded request also
    /// postpones the next interstitial.
    /// </summary>
    public void ShowRewardedVideo(string strPlacement, GameObject caller = null)
    {
            gameobjCaller = caller;
            strPlacementRetry = strPlacement;

        if (UIManager.instance.bRemoveAds)
        {
            bWatchingAd = true;
            bAdIsOpen = true;
            // ClaimReward starts before the fields are set; since bWatchingAd is already true it
            // yields on its first check and reads the values set below on the next frame.
            StartCoroutine(ClaimReward());

            switch (strPlacement)
            {
                case "FreeGift":
                    strRewardName = "RewardChest";
                    doubleRewardValue = 1;
                    bWatchingAd = false;
                    bAdIsOpen = false;
                    break;
                case "DoubleCoins":
                    strRewardName = "DoubleCoins";
                    doubleRewardValue = 2;
                    bWatchingAd = false;
                    bAdIsOpen = false;
                    break;
                case "RerollReward":
                    strRewardName = "RerollReward";
                    doubleRewardValue = 1;
                    bWatchingAd = false;
                    bAdIsOpen = false;
                    break;
                default:
                    break;
            }
            bWatchingAd = false;
            return;
        }


            // User must agree to the GDPR
        if (!bConsentChecked)
        {
            // Dialogue mode 0 is passed the placement that was requested.
            Classy_GDPR.instance.PrepareConsentDialogue(0, strPlacement);            
            return;
        }

        if (Debug.isDebugBuild)
            Debug.Log("Load Placement :: " + strPlacement);
        iTriesBeforeInterstitial = iInterstitialInterval;
        timeOfNextInterstitial = DateTime.Now.AddMinutes(fTimeBetweenInterstitials);

        if (Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) && Appodeal.canShow(Appodeal.REWARDED_VIDEO))
        {
            bWatchingAd = true;
            // Only a shown ad closes and unmutes again.
            if (bCanShowAds)
                MuteGameBGAudio();
            // Waits for onRewardedVideoFinished, ManuallyRewardPlayerForVideo or the fallbacks
            // below to clear bWatchingAd.
            StartCoroutine(ClaimReward());

            switch (strPlacement)
            {
                case "FreeGift":
                    if (bCanShowAds)
                        Appodeal.show(Appodeal.REWARDED_VIDEO, "FreeGift");
                    else
                    {
                        // With bCanShowAds false no video plays; the reward is set here and
                        // ClaimReward proceeds on its next frame.
                        strRewardName = "RewardChest";
                        doubleRewardValue = 1;
                        bWatchingAd = false;
                        bAdIsOpen = false;
                    }
                    break;
                case "DoubleCoins":
                    if (bCanShowAds)
                        Appodeal.show(Appodeal.REWARDED_VIDEO, "DoubleCoins");
                    else
                    {
                        strRewardName = "DoubleCoins";
                        doubleRewardValue = 2;
                        bWatchingAd = false;
                        bAdIsOpen = false;
                    }
                    break;
                case "RerollReward":
                    if (bCanShowAds)
                        Appodeal.show(Appodeal.REWARDED_VIDEO, "RerollReward");
                    else
                    {
                        strRewardName = "RerollReward";
                        doubleRewardValue = 1;
                        bWatchingAd = false;
                        bAdIsOpen = false;
                    }
                    break;
                default:
                    break;
            }
                gameobjCaller = caller;
        }
        else
        {
            // Only one RetryPlacement poll runs at a time; further requests while it runs are
            // ignored.
            if (!bRetryingPlacement)
            {
                gameobjLoading.SetActive(true);
                UIManager.instance.gameobjBlackBackground.SetActive(true);
                Invoke("RetryPlacement", 0.5f);
                bRetryingPlacement = true;
            }
        }
    }

    /// <summary>
    /// Polls every 0.5 s; when a video is ready it hides the loading notice and replays
    /// ShowRewardedVideo with the stored placement, and when the connection is lost it stops and
    /// clears the retry flag.
    /// </summary>
    private void RetryPlacement()
    {
        if (Appodeal.isLoaded(Appodeal.REWARDED_VIDEO) && Appodeal.canShow(Appodeal.REWARDED_VIDEO))
        {
            gameobjLoading.SetActive(false);
            UIManager.instance.gameobjBlackBackground.SetActive(false);
            ShowRewardedVideo(strPlacementRetry, gameobjCaller);
            bRetryingPlacement = false;
        }
        else
        {
            if (!UIManager.instance.CheckForInternetConnection())
            {
                CancelInvoke("RetryPlacement");
                bRetryingPlacement = false;
            }
            else
            {
                Invoke("RetryPlacement", 0.5f);
            }
        }
    }

    public void CancelRetryPlacementInvokes()
    {
        CancelInvoke("RetryPlacement");
        bRetryingPlacement = false;

        if (gameobjCaller)
            gameobjCaller.SetActive(true);
        gameobjCaller = null;
    }

    #region CALLBACKS
    public void onRewardedVideoLoaded(bool precache)
    {
    }

    /// <summary>
    /// Stores the SDK's reward name and amount and releases ClaimReward's first wait; bAdIsOpen
    /// stays set until the close callback.
    /// </summary>
    public void onRewardedVideoFinished(double amount, string name)
    {
        strRewardName = name;
        doubleRewardValue = amount;

        bWatchingAd = false;
    }

    public void onRewardedVideoExpired()
    {
    }

    public void onRewardedVideoFailedToLoad()
    {
    }

    public void onRewardedVideoShown()
    {
        bRetryingPlacement = false;
        // Starts the clock for the 15 second early-close rule.
        timeAdStarted = DateTime.Now;
    }

    public void onRewardedVideoClicked()
    {
    }

    /// <summary>
    /// An unfinished close still pays out if the video ran at least 15 seconds: shown at 0 s and
    /// closed at 20 s grants the placement's reward, closed at 10 s shows the no-reward notice.
    /// </summary>
    public void onRewardedVideoClosed(bool finished)
    {
        bRetryingPlacement = false;
        UnmuteGameBGAudio();

        if (finished)
        {
            bWatchingAd = false;
            bAdIsOpen = false;
        }
        else
        {
            UnmuteGameBGAudio();
            if(DateTime.Now - timeAdStarted >= TimeSpan.FromSeconds(15))
                ManuallyRewardPlayerForVideo();
            else
            {
                gameobjNoReward.SetActive(true);
                UIManager.instance.gameobjBlackBackground.SetActive(true);

                // Stops the pending ClaimReward, still waiting on bWatchingAd, so nothing is
                // granted; this stops every other coroutine on this object too.
                StopAllCoroutines();

                if (gameobjCaller)
                    gameobjCaller.SetActive(true);
                gameobjCaller = null;

                strRewardName = string.Empty;
                iRewardValue = 0;
            }
        }
    }
    #endregion

    #region MUTE GAME AUDIO
    private void MuteGameBGAudio()
    {
        BGMusic.instance.Mute();
    }

    private void UnmuteGameBGAudio()
    {
        BGMusic.instance.Unmute();
    }
    #endregion

    /// <summary>
    /// Maps the stored placement to the reward the SDK would report and releases both ClaimReward
    /// waits; an unknown placement changes only the flags.
    /// </summary>
    public void ManuallyRewardPlayerForVideo()
    {
        switch (strPlacementRetry)
        {
            case "FreeGift":
                strRewardName = "RewardChest";
                doubleRewardValue = 1;
                break;
            case "DoubleCoins":
                strRewardName = "DoubleCoins";
                doubleRewardValue = 2;
                break;
            case "RerollReward":
                strRewardName = "RerollReward";
                doubleRewardValue = 1;
                break;
            default:
                break;
        }
        bWatchingAd = false;
        bAdIsOpen = false;
    }

    #region CLAIM REWARD
    /// <summary>
    /// Grants in two phases: the reward and the saves happen as soon as bWatchingAd clears, while
    /// sounds, the reroll opening and the coin animation wait until the app has focus and the ad is
    /// closed.
    /// </summary>
    private IEnumerator ClaimReward()
    {
        while (bWatchingAd)
            yield return null;

        switch (strRewardName)
        {
            case "RewardChest":
                // The amount goes through a string: 1 parses to one chest, while a fractional
                // amount fails to parse and grants none.
                if (int.TryParse(doubleRewardValue.ToString(), out iRewardValue))
                {
                    LootboxCount.instance.UpdateLootboxCount(iRewardValue);
                    UIManager.instance.HasWatchedGiftAd();
                }
                break;
            case "DoubleCoins":
                // Adding the round's coins a second time doubles them.
                CoinSaver.instance.UpdateCoinStashAndSave(CoinSaver.instance.fCoinsEarnedInRound);
                break;
            case "RerollReward":
                LootboxCount.instance.RerollReward();
                break;
            default:
                if (Debug.isDebugBuild)
                    Debug.Log("Error :: No reward found.");
                break;
        }
        // Save
        SaveManager.instance.WriteAll();
        // The cloud write follows the local save.
        GameServicesHandler.instance.WriteToCloud(false);

        while (!Application.isFocused)
            yield return null;

        while (bAdIsOpen)
            yield return null;

        switch (strRewardName)
        {
            case "RewardChest":
                if (int.TryParse(doubleRewardValue.ToString(), out iRewardValue))
                    audioPlayer.PlaySound(sfxGetRewardChest);
                break;
            case "DoubleCoins":
                audioPlayer.PlaySound(sfxGetCoins);
                break;
            case "RerollReward":
                LootboxCount.instance.OpenLootbox(true);
                break;
            default:
                if (Debug.isDebugBuild)
                    Debug.Log("Error :: No reward found for \"" + strRewardName + "\".");
                break;
        }

        // Only DoubleCoins animates the death screen's earnings text; both branches clear the
        // reward so a later claim does not repeat it.
        if (strRewardName == "DoubleCoins")
        {
            strRewardName = string.Empty;
            iRewardValue = 0;

            // Walks a fixed child path under the death screen, so that hierarchy must keep its
            // layout.
            Text textCoinEarnings = UIManager.instance.gameobjDeathScreen.transform.GetChild(2).GetChild(2).GetChild(2).GetComponent<Text>();

            // Counts up 3 per frame from the round's coins to double, stopping at double. For
            // example, 12 shows 15, 18, 21, 24, and 10 shows 13, 16, 19, 20.
            int iCurrentCoinsEarnedInRoundCount = Mathf.FloorToInt(CoinSaver.instance.fCoinsEarnedInRound);
            int iNewCoinTotal = iCurrentCoinsEarnedInRoundCount + iCurrentCoinsEarnedInRoundCount;
            while (iCurrentCoinsEarnedInRoundCount < iNewCoinTotal)
            {
                iCurrentCoinsEarnedInRoundCount += 3;
                textCoinEarnings.text = Mathf.Min(iCurrentCoinsEarnedInRoundCount, iNewCoinTotal).ToString();
                yield return null;
            }
        }
        else
        {
            strRewardName = string.Empty;
            iRewardValue = 0;
        }
    }
    #endregion
    #endregion

    private void OnApplicationFocus(bool focus)
    {
        bIsFocus = focus;
    }

    #region IPermissionGrantedListener
    /// <summary>
    /// 0 means granted; any other value is logged as refused.
    /// </summary>
    public void writeExternalStorageResponse(int result)
    {
        if (result == 0)
        {
            Debug.Log("WRITE_EXTERNAL_STORAGE permission granted");
        }
        else
        {
            Debug.Log("WRITE_EXTERNAL_STORAGE permission grant refused");
        }
    }
    public void accessCoarseLocationResponse(int result)
    {
        if (result == 0)
        {
            Debug.Log("ACCESS_COARSE_LOCATION permission granted");
        }
        else
        {
            Debug.Log("ACCESS_COARSE_LOCATION permission grant refused");
        }
    }
    #endregion

    /// <summary>
    /// With both keys removed, the next InitializeAppodeal reads 0 and treats consent as
    /// unanswered.
    /// </summary>
    public void ResetGDPR()
    {
        PlayerPrefs.DeleteKey("result_gdpr");
        PlayerPrefs.DeleteKey("result_gdpr_sdk");
    }
}
