using UnityEngine;

/// <summary>
/// The bonus-coins offer on the home screen (UIManager.tformRewardedAdContent). Its child 0 is the
/// offer itself, shown once "runs_until_bonus_coins" runs have been started since the last bonus;
/// the object holding this script stays active so the check runs each time the home screen shows.
/// </summary>
public class RewardedAdContent : MonoBehaviour
{
    void OnEnable()
    {
        // total_runs_started is counted by UIManager.BeginGame; last_bonus_coins_run is the count
        // when the last bonus was paid. AdManager raises runs_until_bonus_coins on each bonus, so
        // the offer comes round less often.
        int iRunsSinceLastBonus = PlayerPrefs.GetInt("total_runs_started", 0) - PlayerPrefs.GetInt("last_bonus_coins_run", 0);

        transform.GetChild(0).gameObject.SetActive(iRunsSinceLastBonus >= PlayerPrefs.GetInt("runs_until_bonus_coins", 3));
    }

    public void ShowBonusCoinsAd()
    {
        // Without a connection no ad can pay the bonus, unless ads are removed.
        if (UIManager.instance.bRemoveAds || UIManager.instance.CheckForInternetConnection())
        {
            GameObject gameobjOffer = transform.GetChild(0).gameObject;

            // The offer hides while the ad runs; AdManager shows its caller again if the ad is
            // cancelled.
            gameobjOffer.SetActive(false);

            AdManager.instance.interstitialReward = AdManager.interstitialRewardChoices.coins;

            // A named placement shows on demand; an empty one would go through the interstitial
            // skip counter and might never show, leaving the bonus unpaid.
            AdManager.instance.ShowInterstitial("BonusCoins", gameobjOffer);
        }
    }

    /// <summary>
    /// Called by AdManager when the bonus is paid: this run becomes the last bonus run and the
    /// offer hides.
    /// </summary>
    internal static void SetLastBonusCoins()
    {
        PlayerPrefs.SetInt("last_bonus_coins_run", PlayerPrefs.GetInt("total_runs_started", 0));

        UIManager.instance.tformRewardedAdContent.GetChild(0).gameObject.SetActive(false);
    }
}
