/*
 * Handles the buttons on a death-screen banner: buying a lootbox with coins, watching a rewarded
 * video, scheduling a gift notification, and counting down to the next free gift. While bGiftTimer
 * is set, Update refreshes a countdown label once per second. When the gift time passes, it asks
 * UIManager to load a rewarded-ad lootbox banner at this banner's sibling index and destroys
 * itself. Each click handler here reports a death_banner_click analytics event through
 * RelayAnalyticsEvent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.SimpleAndroidNotifications;
using UnityEngine.Analytics;

public class DeathScreenBanner : MonoBehaviour
{
	/// <summary>
	/// Static, so every banner shares one counter; BuyLootbox takes the price, count update and
	/// sounds from it.
	/// </summary>
	internal static LootboxCount lootboxCountInstance;

	[SerializeField]
	private AudioPlayer audioPlayer;
	[SerializeField]
	private AudioClip sfxOnClick;

	Dictionary<string, object> analyticsEventParams = new Dictionary<string, object>();

	internal bool bGiftTimer;
	/// <summary>
	/// Time.time of the next countdown refresh, which throttles label updates to one per second.
	/// </summary>
	float fNextTimerUpdate;
	internal DateTime timeOfNextGift;
	internal Text textVariableGeneric;

	void Update()
	{
		if (bGiftTimer)
		{
			if (Time.time > fNextTimerUpdate)
			{
				// Example: gift due at 14:00:00 with the clock at 12:30:15 leaves 01:29:45 on the
				// label.
				TimeSpan timePeriod = timeOfNextGift - DateTime.Now;
				if (timePeriod > TimeSpan.Zero)
				{
					textVariableGeneric.text = "NEXT GIFT READY IN " + string.Format("{0:D2}:{1:D2}:{2:D2}", timePeriod.Hours, timePeriod.Minutes, timePeriod.Seconds);
					fNextTimerUpdate = Time.time + 1;
				}
				else
				{
					// The sibling index lets the replacement banner take this banner's slot before
					// this one is destroyed.
					UIManager.instance.LoadRewardedAdLootbox(transform.GetSiblingIndex());
					Destroy(gameObject);
				}
			}
		}
	}

	public void EnoughCoinsForALootbox(GameObject gameobjCaller)
	{
		if (CoinSaver.instance.fCurrentCoinStash < LootboxCount.instance.iLootboxPrice)
		{
			// Example: price 500 and a stash of 320 show "180 COINS UNTIL NEXT REWARD CHEST"; the
			// caller is hidden only when coins fall short.
			transform.GetChild(0).GetChild(3).GetComponent<Text>().text = (LootboxCount.instance.iLootboxPrice - CoinSaver.instance.fCurrentCoinStash) + " COINS UNTIL NEXT REWARD CHEST";
			gameobjCaller.SetActive(false);
		}
	}

	public void BuyLootbox()
	{
		if(CoinSaver.instance.fCurrentCoinStash >= lootboxCountInstance.iLootboxPrice)
		{
			// Deducts the price and adds one lootbox, then saves and writes everything before
			// playing the success sound and animation.
			CoinSaver.instance.UpdateCoinStashAndSave(-lootboxCountInstance.iLootboxPrice);
			lootboxCountInstance.UpdateLootboxCount(1);
			SaveManager.SaveAll();
			SaveManager.instance.WriteAll();
			audioPlayer.PlaySound(lootboxCountInstance.sfxLootboxPurchaseSuccess);
			GetComponent<Animator>().SetTrigger("trigAddLootbox");

			RelayAnalyticsEvent("BuyLootbox");
		}
		else
			audioPlayer.PlaySound(lootboxCountInstance.sfxLootboxPurchaseFailure);

	}

	public void ShowRewardedVideo(string strPlacement)
	{
		// Nothing happens unless ads are removed or an internet connection is found; otherwise the
		// banner hides itself and hands itself to AdManager with the placement.
		if (UIManager.instance.bRemoveAds || UIManager.instance.CheckForInternetConnection())
		{
            RelayAnalyticsEvent(strPlacement);
			gameObject.SetActive(false);
			AdManager.instance.ShowRewardedVideo(strPlacement, gameObject);
		}
	}

	public void SetNextGiftNotification()
	{
		RelayAnalyticsEvent("SetNextGiftNotification");
		// Fires after the time remaining until timeOfNextGift.
		NotificationManager.SendWithAppIcon((timeOfNextGift - DateTime.Now), "Zombie Panic", "Your free gift is waiting for you!", new Color32(0xff, 0x44, 0x44, 255), NotificationIcon.Bell);
		gameObject.SetActive(false);
		audioPlayer.PlaySound(sfxOnClick);
	}

	private void RelayAnalyticsEvent(string strBannerType)
	{
		analyticsEventParams.Add("BannerType", strBannerType);
		AnalyticsResult analyticsResult = AnalyticsEvent.Custom("death_banner_click", analyticsEventParams );
		if (GameOverseer.bIsDebugging)
		{
			if (analyticsResult == AnalyticsResult.Ok)
				Debug.Log("ANALYTICS :: Successfully sent \"death_banner_click\" event");
			else
				Debug.Log("ANALYTICS :: Failed to send \"death_banner_click\" event");
		}
		analyticsEventParams.Clear();
    }
}
