/*
 * One in-app purchase entry in the shop: it shows owned state, starts purchases and opens the
 * description popup. InitiatePurchase subscribes to InAppPurchase.PurchaseSuccess before calling
 * PurchaseProduct, and CheckPurchased unsubscribes on its first callback, so each attempt handles
 * a single result. On enable, owned state is read from InAppPurchase.lstPurchasedContent by
 * strUnlocalisedName.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Android;

public class ItemShop_Item : MonoBehaviour
{
	public string strUnlocalisedName;
	public string strProdName;
	public string strDescription;
	public Text textProdName;
	public Text textProdPrice;
	public GameObject gameobjOwned;
	public GameObject gameobjDeferred;
	public Image imagePurchasePromo;

	public void InitiatePurchase()
	{
		InAppPurchase.instance.PurchaseSuccess += CheckPurchased;
		InAppPurchase.instance.PurchaseProduct(strUnlocalisedName);

	}

	private void OnEnable()
	{
		// Entries without an id skip the owned check and keep their scene state.
		if (!string.IsNullOrEmpty(strUnlocalisedName))
		{
			bool bCheckPurchased = InAppPurchase.instance.lstPurchasedContent.Contains(strUnlocalisedName);
			textProdPrice.transform.parent.gameObject.SetActive(!bCheckPurchased);
			gameobjOwned.SetActive(bCheckPurchased == true);
		}
	}

	/// <summary>
	/// Hides the price after a success; shows the owned marker when the content unlocked now,
	/// otherwise the deferred marker.
	/// </summary>
	void CheckPurchased(bool bSuccessfulPurchase,bool bUnlockedNow)
	{
		InAppPurchase.instance.PurchaseSuccess -= CheckPurchased;
		textProdPrice.transform.parent.gameObject.SetActive(!bSuccessfulPurchase);
		if (bUnlockedNow)
		{
			gameobjOwned.SetActive(bSuccessfulPurchase == true);
		}
		else
		{
			gameobjDeferred.SetActive(bSuccessfulPurchase == true);
		}
	}

	public void ShowDescription()
	{
		foreach(Text textItemDetails in InAppPurchase.instance.textItemDetails)
			textItemDetails.text = strDescription;
		InAppPurchase.instance.gameobjItemDetails.SetActive(true);
		UIManager.instance.gameobjBlackBackground.SetActive(true);
    }
}
