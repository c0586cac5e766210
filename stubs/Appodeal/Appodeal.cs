// Stand-in for the Appodeal ads API: ads load for LoadSeconds after initialize and only while online, and
// show plays the host's answer through the registered listener at once.
using System.Collections.Generic;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
    public class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int REWARDED_VIDEO = 2;

        public enum LogLevel { None }

        /// <summary>When true, a shown rewarded video closes unfinished (set by the host or a test).</summary>
        public static bool ViewerSkips = false;

        /// <summary>Seconds an ad takes to load after initialize, so the game's retry-while-loading paths run.</summary>
        public static float LoadSeconds = 1f;

        static int iInitializedTypes;
        static float fReadyAt;
        static IRewardedVideoAdListener rewardedListener;
        static IInterstitialAdListener interstitialListener;
        static readonly Dictionary<string, KeyValuePair<double, string>> dictRewards =
            new Dictionary<string, KeyValuePair<double, string>>();

        /// <summary>The reward a finished video on this placement grants, as the ad dashboard sets it.</summary>
        public static void SetReward(string strPlacement, double amount, string strName)
        {
            dictRewards[strPlacement] = new KeyValuePair<double, string>(amount, strName);
        }

        public static void initialize(string strAppKey, int iAdTypes, bool bHasConsent)
        {
            if ((iInitializedTypes | iAdTypes) != iInitializedTypes)
                fReadyAt = Time.unscaledTime + LoadSeconds;
            iInitializedTypes |= iAdTypes;
            Debug.Log("ADS: initialize (consent " + bHasConsent + ")");
        }

        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener)
        {
            rewardedListener = listener;
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener)
        {
            interstitialListener = listener;
        }

        /// <summary>Android M permission prompt: the stand-in player grants both.</summary>
        public static void requestAndroidMPermissions(IPermissionGrantedListener listener)
        {
            Debug.Log("ADS: permissions requested");
            listener.writeExternalStorageResponse(0);
            listener.accessCoarseLocationResponse(0);
        }

        /// <summary>
        /// This method and the four after it have empty bodies in this stub, so the testing mode,
        /// the log level, video muting and the permission checks have no effect, unlike the real
        /// SDK.
        /// </summary>
        public static void disableWriteExternalStoragePermissionCheck()
        {
        }

        public static void disableLocationPermissionCheck()
        {
        }

        public static void muteVideosIfCallsMuted(bool bMute)
        {
        }

        public static void setTesting(bool bTesting)
        {
        }

        public static void setLogLevel(LogLevel logLevel)
        {
        }

        public static bool isLoaded(int iAdType)
        {
            // Nothing is used up by a show here, so an ad type can show again at once, while the
            // real SDK must first load a new ad.
            return (iInitializedTypes & iAdType) == iAdType && Time.unscaledTime >= fReadyAt
                && Application.internetReachability != NetworkReachability.NotReachable;
        }

        public static bool canShow(int iAdType)
        {
            return isLoaded(iAdType);
        }

        /// <summary>
        /// The placement is ignored here, so placement limits set on the Appodeal dashboard never
        /// block a show, as they can in the real SDK.
        /// </summary>
        public static bool canShow(int iAdType, string strPlacement)
        {
            return isLoaded(iAdType);
        }

        public static bool show(int iAdType)
        {
            return show(iAdType, "default");
        }

        public static bool show(int iAdType, string strPlacement)
        {
            if (!isLoaded(iAdType))
            {
                Debug.Log("ADS: nothing to show for " + strPlacement + " (not loaded)");
                return false;
            }
            if (iAdType == REWARDED_VIDEO)
            {
                Debug.Log("ADS: show rewarded video " + strPlacement);
                rewardedListener?.onRewardedVideoShown();
                if (ViewerSkips)
                {
                    Debug.Log("ADS: rewarded video " + strPlacement + " skipped");
                    rewardedListener?.onRewardedVideoClosed(false);
                }
                else
                {
                    KeyValuePair<double, string> reward;
                    if (!dictRewards.TryGetValue(strPlacement, out reward))
                        reward = new KeyValuePair<double, string>(0, string.Empty);
                    Debug.Log("ADS: rewarded video " + strPlacement + " finished, reward " + reward.Key + " " + reward.Value);
                    rewardedListener?.onRewardedVideoFinished(reward.Key, reward.Value);
                    rewardedListener?.onRewardedVideoClosed(true);
                }
            }
            else
            {
                Debug.Log("ADS: show interstitial " + strPlacement);
                interstitialListener?.onInterstitialShown();
                interstitialListener?.onInterstitialClosed();
            }
            return true;
        }
    }
}
