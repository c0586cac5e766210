/*
 * Runs the in-app shop through the EasyMobile purchasing wrapper and keeps track of what the
 * player owns. Awake sets the static instance and initialises the runtime manager, and OnEnable
 * and OnDisable attach and detach the store event handlers. LoadPurchasableContent waits for
 * initialisation, then builds one shop listing per product, using localised store data where it
 * exists. Purchase events switch the notification objects, report through PurchaseSuccess and
 * grant content by product name. Owned names are kept in lstPurchasedContent, which Save writes as
 * one string together with the unlock-everything flag and Load reads back and replays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EasyMobile;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System;
using System.Text;

public class InAppPurchase : Persistent
{

	internal static InAppPurchase instance;
	[Header("IAP Shop")]
	public Transform					transformItemListParent;
	public GameObject					prefabItemListing;
	public GameObject					gameobjItemDetails;
	public Text[]						textItemDetails				= new Text[2];
	/// <summary>
	/// The handlers invoke this with (succeeded, delivered): a completed purchase passes true,
	/// true; a deferred one passes true, false; a failed one passes false, false. It is called with
	/// no null check, so a listener must be attached before any purchase event arrives.
	/// </summary>
	internal Action<bool, bool>			PurchaseSuccess;
	public bool							bUnlimitedPowerUps;
	public bool							bUnlockEverything;
	public bool							bShopUnavailable;
	public GameObject					gObjSettingsPurchases;
	public GameObject					gObjPopupSetUnlockAll;

	[Header("Notifications")]
	public GameObject					gameobjPurchaseProcessing;
	public GameObject					gameobjPurchaseSuccess;
	public GameObject					gameobjPurchaseFailed;
	public GameObject					gameobjPurchaseDeferred;
	public GameObject					gameobjLoadingItems;
	public GameObject					gameobjLoadingItemsFailed;

	private IAPProduct[]				listIAPProducts				= new IAPProduct[0];
	/// <summary>
	/// After FetchProductMetadata, this array has the same length and order as listIAPProducts,
	/// with null wherever no localised data was found. The listing loop relies on the two arrays
	/// sharing indices.
	/// </summary>
	private ProductMetadata[]			listProdMetadata			= new ProductMetadata[0];
	public List<string>					lstPurchasedContent			= new List<string>();
	public List<string>					lstPreviouslyPurchasedContent = new List<string>();
	public List<Sprite>					lstShopPromoImages			= new List<Sprite>();

	protected override void Awake()
	{
		base.Awake();

		instance = this;

		// Initialise Easy Mobile RunTimeManager if it hasn't already been initialised.
		if (!RuntimeManager.IsInitialized())
		{
			RuntimeManager.Init();
		}
	}

	/// <summary>
	/// Awake runs before OnEnable on the same object, which keeps RuntimeManager.Init ahead of
	/// these subscriptions.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		// Add event handlers.
		// Always do this after RuntimeManager.Init();

		InAppPurchasing.InitializeFailed		+= InAppPurchasingInitializeFailed;
		InAppPurchasing.InitializeSucceeded		+= InAppPurchasingInitializeSucceeded;
		InAppPurchasing.PurchaseCompleted		+= PurchaseCompleteHandler;
		InAppPurchasing.PurchaseDeferred		+= PurchaseDeferredHandler;
		InAppPurchasing.PurchaseFailed			+= PurchaseFailedHandler;
		InAppPurchasing.RestoreCompleted		+= RestoreCompletedHandler;
		InAppPurchasing.RestoreFailed			+= RestoreFailedHandler;
	}

	/// <summary>
	/// Removing the same handlers stops the static events from calling into a disabled or destroyed
	/// instance.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();

		// Remove event handlers

		InAppPurchasing.InitializeFailed		-= InAppPurchasingInitializeFailed;
		InAppPurchasing.InitializeSucceeded		-= InAppPurchasingInitializeSucceeded;
		InAppPurchasing.PurchaseCompleted		-= PurchaseCompleteHandler;
		InAppPurchasing.PurchaseDeferred		-= PurchaseDeferredHandler;
		InAppPurchasing.PurchaseFailed			-= PurchaseFailedHandler;
		InAppPurchasing.RestoreCompleted		-= RestoreCompletedHandler;
		InAppPurchasing.RestoreFailed			-= RestoreFailedHandler;
	}

	// Initialization failed
	void InAppPurchasingInitializeFailed ()
	{
		bShopUnavailable = true;

		gameobjLoadingItems			.SetActive(false);
		gameobjLoadingItemsFailed	.SetActive(true);

		StopCoroutine(LoadInAppPurchasing());
	}

	// Initialization succeeded
	void InAppPurchasingInitializeSucceeded ()
	{
		bShopUnavailable = false;
	}

	internal void LoadPurchasableContent()
	{
		// Stopping all coroutines first means a repeated call restarts loading rather than running
		// two loads side by side.
		StopAllCoroutines();
		StartCoroutine(LoadInAppPurchasing());
	}

	IEnumerator LoadInAppPurchasing()
	{
		bool bInitialized = InAppPurchasing.IsInitialized();
		while (!bInitialized)
		{
			yield return null;

			// Check for connection every 30 frames until successful, if it can't connect back out of shop to main screen.
			if(Time.frameCount % 30 == 1)
			{
				bInitialized = InAppPurchasing.IsInitialized();

				if(!UIManager.instance.CheckForInternetConnection())
					UIManager.instance.LeaveShopScreen();
			}
		}

		// Everything should be properly initialised now, load available items in.
		listIAPProducts = InAppPurchasing.GetAllIAPProducts();
		// This must follow GetAllIAPProducts, because FetchProductMetadata sizes its array from
		// listIAPProducts.
		FetchProductMetadata();

		int iCount = 0;
		foreach(IAPProduct prod in listIAPProducts)
		{
			// Create item listing
			ItemShop_Item item = Instantiate(prefabItemListing, transformItemListParent).GetComponent<ItemShop_Item>();

			// Identity for unlocalized name
			item.strUnlocalisedName = prod.Name;

			switch(item.strUnlocalisedName)
			{
			case "Remove Ads":
				// Only "Remove Ads" gets a promo sprite, so lstShopPromoImages needs at least one
				// entry whenever that product is listed.
				item.imagePurchasePromo.sprite = lstShopPromoImages[0];
				break;

			default:
				break;
			}

			if(Debug.isDebugBuild) Debug.Log("TEST LOADED PURCHASABLE CONTENT :: " + prod.Name );
			// Without localised data, the product's own name, description and price are shown.
			// Names and descriptions are uppercased in both branches.
			if(listProdMetadata[iCount] == null)
			{
				item.textProdName.text		= prod.Name.ToUpper();
				item.strDescription			= prod.Description.ToUpper();
				item.textProdPrice.text		= prod.Price;
				
				if(Debug.isDebugBuild) Debug.Log("No localised metadata found for :: " + item.strUnlocalisedName);
			}
			else
			{
				Debug.Log("IN APP PURCHASE TEST :: ITEM NAME IS :: " + listProdMetadata[iCount].localizedTitle );
				// Removes a fixed bracketed suffix from the store title before uppercasing, so
				// only the bare item name is shown.
				if(listProdMetadata[iCount].localizedTitle.Contains(" (Zombie Panic)"))
				{
					item.textProdName.text					= (listProdMetadata[iCount].localizedTitle.Replace(" (Zombie Panic)", string.Empty)).ToUpper();
				}
				else
				{
					item.textProdName.text					= listProdMetadata[iCount].localizedTitle.ToUpper();
				}

				item.strDescription							= listProdMetadata[iCount].localizedDescription.ToUpper();
				item.textProdPrice.text						= listProdMetadata[iCount].localizedPriceString;


				if(Debug.isDebugBuild) Debug.Log("Found localised metadata for :: " + item.strUnlocalisedName + ", using this information now.");
			}

			if(Debug.isDebugBuild)
			{
			    Debug.Log("Product Name :: " + prod.Name);
			    Debug.Log("Product ID :: " + prod.Id);
			    Debug.Log("Product Description :: " + prod.Description);
			    Debug.Log("Product Price :: " + prod.Price);
			}

			// If user already purchased this then display as owned
			if(lstPurchasedContent.Contains(item.strUnlocalisedName))
			{
				item.textProdPrice.transform.parent.gameObject.SetActive(false);
				item.gameobjOwned.SetActive(true);
			}

			// Replace description for ads
			switch(item.strUnlocalisedName)
			{
			case "Remove Ads":
				item.strDescription	= "* Claim all rewards without watching ads.\n* Unlimited Power-up usage.".ToUpper();
				break;

			default:
				break;
			}

			iCount++;
		}

		gameobjLoadingItems.SetActive(false);
		// The scroll view's scaler fetches its child transforms after every listing has been
		// created, so it sees the full set.
		transformItemListParent.transform.parent.gameObject.GetComponent<ScrollViewItemScaler>().FetchChildTransforms();
		if(Debug.isDebugBuild) Debug.Log("InApp Purchases Module Initiated Successfully");
		yield break;
	}

	public void PurchaseProduct(string prodName)
	{	
		// The processing overlay stays up until one of the purchase handlers hides it.
		UIManager.instance.gameobjBlackBackground.SetActive(true);
		gameobjPurchaseProcessing.SetActive(true);
		InAppPurchasing.Purchase(prodName);
	}

	void PurchaseCompleteHandler(IAPProduct product)
	{
		gameobjPurchaseProcessing.SetActive(false);

		// Content is granted by product name. An unknown name is only logged, but it still reaches
		// Save and the success callback below.
		switch(product.Name)
		{
		case "Remove Ads":
			// The product has been purchased, deliver it to the player!
			lstPurchasedContent.Add("Remove Ads");
			RemoveAdsPurchase();
			UnlimitedPowerUpsPurchase();

			if(Debug.isDebugBuild) Debug.Log("Purchased :: Remove Ads, player should receive it now.");

			break;
	
		default:
			if(Debug.isDebugBuild) Debug.Log("Could not fulfill purchase of " + product.Name + ", case not found.");
			break;
		}

		// Save is followed by SaveManager.WriteAll, the same pairing used by the other methods
		// that change owned content.
		Save();
		SaveManager.instance.WriteAll();

		PurchaseSuccess(true, true);
		gameobjPurchaseSuccess.SetActive(true);
	}

	// A purchase is pending.
	void PurchaseDeferredHandler(IAPProduct product)
	{
		gameobjPurchaseProcessing.SetActive(false);

		if(Debug.isDebugBuild) Debug.Log("Deferred purchase " + product.Name + ".");

		PurchaseSuccess(true, false);

		gameobjPurchaseDeferred.SetActive(true);
	}

	// Purchase failed - show failure message.
	void PurchaseFailedHandler(IAPProduct product)
	{
		gameobjPurchaseProcessing.SetActive(false);

		if(Debug.isDebugBuild) Debug.Log("Failed to purchase " + product.Name + ".");

		PurchaseSuccess(false, false);
		gameobjPurchaseFailed.SetActive(true);
	}

	// Restore completed.
	void RestoreCompletedHandler()
	{
		if(Debug.isDebugBuild) Debug.Log("Purchases restored successfully.");
	}

	// Restore failed.
	void RestoreFailedHandler()
	{
		if(Debug.isDebugBuild) Debug.Log("Failed to restore purchases.");
	}

	// Restore purchases (iOS).
	public void RestorePurchasesIOS()
	{	
		InAppPurchasing.RestorePurchases();
	}

	// Get product detail.
	public void GetProductDetails(string strTargetProduct)
	{
		Product testProd = InAppPurchasing.GetProduct(strTargetProduct);
	    // This only logs, in debug builds, whether the product can be bought and its receipt. An
	    // unknown product does nothing.
	    if(testProd != null)
		{
			if(Debug.isDebugBuild) Debug.Log(strTargetProduct + " available to purchase :: " + testProd.availableToPurchase.ToString());
			if(testProd.hasReceipt)
			{
				if(Debug.isDebugBuild) Debug.Log("Receipt :: " + testProd.receipt);
			}
	    }
	}

	// Fetch product metadata (including localized title, description and price) from appstore or Google Play store.
	void FetchProductMetadata()
	{
		// The array is rebuilt on each call. Entry i is filled in foreach order, so it belongs to
		// listIAPProducts[i].
		listProdMetadata = new ProductMetadata[listIAPProducts.Length];
		int iCount = 0;
		foreach(IAPProduct product in listIAPProducts)
		{
			ProductMetadata prodMeta = InAppPurchasing.GetProductLocalizedData(product.Name);
			if(prodMeta != null)
			{
				listProdMetadata[iCount] = prodMeta;

				if(Debug.isDebugBuild) Debug.Log("Localized title :: " + prodMeta.localizedTitle);
				if(Debug.isDebugBuild) Debug.Log("Localized description :: " + prodMeta.localizedDescription);
				if(Debug.isDebugBuild) Debug.Log("Localized price string :: " + prodMeta.localizedPriceString);
			}
			else
			{
				if(Debug.isDebugBuild) Debug.Log("No localised data found for product :: " + product.Name);
			}	
			iCount++;
		}
	}

	// Get a parsed receipt for an Apple IAP product.
	void ReadAppleInAppPurchaseReceipt(string prodName)
	{
		// Apple receipts are read only on the iPhone player, and Google Play receipts only on
		// Android; on any other platform both methods do nothing.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			AppleInAppPurchaseReceipt receipt = InAppPurchasing.GetAppleIAPReceipt(prodName);
			if (receipt != null)
			{
				if(Debug.isDebugBuild) Debug.Log("Product ID :: " + receipt.productID);
				if(Debug.isDebugBuild) Debug.Log("Original Purchase Date :: " + receipt.originalPurchaseDate.ToShortDateString());
				if(Debug.isDebugBuild) Debug.Log("Original Transaction ID :: " + receipt.originalTransactionIdentifier);
				if(Debug.isDebugBuild) Debug.Log("Purchase Date :: " + receipt.purchaseDate.ToShortDateString());
				if(Debug.isDebugBuild) Debug.Log("Transaction ID :: " + receipt.transactionID);
				if(Debug.isDebugBuild) Debug.Log("Quantity :: " + receipt.quantity);
				if(Debug.isDebugBuild) Debug.Log("Cancellation Date :: " + receipt.cancellationDate.ToShortDateString());
				if(Debug.isDebugBuild) Debug.Log("Subscription Expiration Date :: " + receipt.subscriptionExpirationDate.ToShortDateString());
			}
		}
	}

	// Get a parsed receipt for Google Play product.
	void ReadGooglePlayReceipt(string prodName)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			GooglePlayReceipt receipt = InAppPurchasing.GetGooglePlayReceipt(prodName);

			if (receipt != null)
			{
				if(Debug.isDebugBuild) Debug.Log("Get Package Name :: " + receipt.packageName);
				if(Debug.isDebugBuild)
				{
				    Debug.Log("Product ID :: " + receipt.productID);
				    Debug.Log("Purchase Date :: " + receipt.purchaseDate.ToShortDateString());
				    Debug.Log("Purchase State :: " + receipt.purchaseState.ToString());
				    Debug.Log("Transaction ID :: " + receipt.transactionID);
				    Debug.Log("Purchase Token :: " + receipt.purchaseToken);
				}
			}
		}
	}

	protected override string SetKey()
	{
		return strUniqueIdentifier;
	}

	protected override void Save()
	{
		// For example, the list ["Remove Ads"] with the flag true gives "Remove Ads_True", entries
		// A and B with false give "A-B_False", and an empty list gives "_False". bool.ToString
		// writes True or False, which bool.TryParse in Load accepts.
		StringBuilder sbPurchasedContent = new StringBuilder();
		List<string> lstIgnore = new List<string>();

		// Construct purchased string
		for(int iCount = 0; iCount < lstPurchasedContent.Count; iCount++)
		{
			if(!lstIgnore.Contains(lstPurchasedContent[iCount]))
				sbPurchasedContent.Append(lstPurchasedContent[iCount] + "-");
			else
				lstPurchasedContent.RemoveAt(iCount);
		}

		// Drops the hyphen left after the last entry.
		if(sbPurchasedContent.Length > 0)
			sbPurchasedContent.Remove(sbPurchasedContent.Length - 1, 1);

		sbPurchasedContent.Append("_" + bUnlockEverything);

		saveData.Save(strKey, sbPurchasedContent.ToString());
	}

	protected override void Load()
	{
		string strStringToLoad = string.Empty;

		if(saveData.Load(strKey, ref strStringToLoad))
		{
			// Index 0 holds the hyphen-joined names and index 1 the flag. A string with no
			// underscore leaves bUnlockEverything unchanged.
			string[] strArraySplitString = strStringToLoad.Split('_');

			if(strArraySplitString.Length > 1)
			{
				if(bool.TryParse(strArraySplitString[1], out bUnlockEverything))
				{
					// The parsed flag is mirrored onto the Toggle on the first child of the
					// settings purchases object.
					gObjSettingsPurchases.transform.GetChild(0).GetComponent<Toggle>().isOn = bUnlockEverything;
					if(Debug.isDebugBuild) Debug.Log("FOUND EXISTING SETTING FOR 'bUnlockEverything', " + bUnlockEverything);
				}
				else
				{
					if(Debug.isDebugBuild) Debug.Log("FAILED TO PARSE EXISTING SETTING FOR 'bUnlockEverything'");
				}
				
			}else
			{
				if(Debug.isDebugBuild) Debug.Log("NO EXISTING SETTINGS FOR 'bUnlockEverything'");
			}


			// Empty pieces are skipped, so "_False" adds no content.
			string[] strArray = strArraySplitString[0].Split('-');

			for(int iCount = 0; iCount < strArray.Length; iCount++)
			{
				if(!string.IsNullOrEmpty(strArray[iCount]))
					lstPurchasedContent.Add(strArray[iCount]);
			}
		}
		else
		{
			lstPurchasedContent = new List<string>();
		}

		// Replaying every owned entry restores ad removal and unlimited power-ups on each load.
		for(int iCount = 0; iCount < lstPurchasedContent.Count; iCount++)
		{				
			switch(lstPurchasedContent[iCount])
			{
			case "Remove Ads":
				RemoveAdsPurchase();
				UnlimitedPowerUpsPurchase();
				break;

			default:
				if(Debug.isDebugBuild) Debug.Log("Could not load " + lstPurchasedContent[iCount] + ", case not found.");
				break;
			}
		}
	}

	public void RemoveAdsPurchase()
	{
		// Ad removal always brings unlimited power-ups with it, through the call below.
		UIManager.instance.bRemoveAds = true;
		UnlimitedPowerUpsPurchase();
	}

	public void UnlimitedPowerUpsPurchase()
	{
		bUnlimitedPowerUps = true;
		// PowerUp_Manager rechecks power-up quantities each time this flag changes.
		PowerUp_Manager.instance.CheckPowerUpQuantities();
	}

	/// <summary>
	/// Sets the "set_unlock_all" preference to 1 to record that a choice was made. It copies the
	/// popup's toggle into bUnlockEverything and the settings toggle, but does not call Save.
	/// </summary>
	public void ConfirmUnlockEverythingDecision()
	{
		if(PlayerPrefs.GetInt("set_unlock_all", 0) != 1)
			PlayerPrefs.SetInt("set_unlock_all", 1);

		bUnlockEverything = gObjPopupSetUnlockAll.transform.GetChild(0).GetChild(0).GetComponentInChildren<Toggle>().isOn;
		gObjSettingsPurchases.transform.GetChild(0).GetComponent<Toggle>().isOn = bUnlockEverything;
	}

	/// <summary>
	/// This is the settings path. It stores the flag, records the decision in PlayerPrefs and
	/// rebuilds the saved string, but unlike purchases it does not call WriteAll.
	/// </summary>
	public void ToggleUnlockAllContent(bool bToggle)
	{
		bUnlockEverything = bToggle;

		if(PlayerPrefs.GetInt("set_unlock_all", 0) != 1)
			PlayerPrefs.SetInt("set_unlock_all", 1);
		
		Save();
	}

	/// <summary>
	/// Clears owned content and resets ads, character skins and power-ups before persisting the
	/// empty list.
	/// </summary>
	public void RemoveAllPurchasesAndSave()
	{
		lstPurchasedContent.Clear();
		UIManager.instance.bRemoveAds = false;
		CharacterSkinSelect.instance.bUnlockAllSkins = false;
		bUnlimitedPowerUps = false;
		PowerUp_Manager.instance.CheckPowerUpQuantities();

		Save();
		SaveManager.instance.WriteAll();
	}

	/// <summary>
	/// Grants "Remove Ads" without going through the store, with the same grant and save steps as
	/// PurchaseCompleteHandler but no notifications.
	/// </summary>
	public void MockRemoveAdsPurchase()
	{
		lstPurchasedContent.Add("Remove Ads");
		RemoveAdsPurchase();
		UnlimitedPowerUpsPurchase();

		Save();
		SaveManager.instance.WriteAll();
	}

	public void PublicSave()
	{
		// Gives outside callers access to the protected Save.
		Save();
	}
}
