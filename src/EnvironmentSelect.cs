/*
 * Manages which game environments are unlocked and selected, shows them on a swipeable carousel,
 * and persists the choice. Environments come from Resources/Environments, and
 * bUnlockedEnvironments is indexed in the same order. During a touch, Update moves the option row
 * with the carousel drag and steps iSelectedEnvironmentPointer toward the option under the drag;
 * on release the row snaps to that option. SelectEnvironmentOption commits the pointer to
 * iSelectedEnvironment, saves it and asks EnvironmentLoader to switch. Save and Load share one
 * underscore-separated string.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class EnvironmentSelect : Persistent
{
	public static EnvironmentSelect instance;

	[Header("Available Environments")]
	public GameObject gameobjLockedContent;
	/// <summary>
	/// Array index here is the environment index used by the pointer, unlock flags and save data.
	/// </summary>
	public ZREnvironment[] lstEnvironments;
	
	[Header("Selected Environment")]
	public int iSelectedEnvironment;
	public ZREnvironment selectedEnvironment;

	/// <summary>
	/// bLastRandomiseEnv holds the committed setting; ClearDisplayedOptions restores bRandomiseEnv
	/// and the toggle from it, so toggling without selecting is discarded.
	/// </summary>
	internal bool bRandomiseEnv, bLastRandomiseEnv;
	public Toggle toggleRandomiseEnv;
	List<int> lstRandomEnvOptions = new List<int>();

	SlideCarousel attachedSlideCarousel;
	bool bTouchActive;
	bool bOptionsAreSnapped = true;
	int iScreenWidth;
	float fListWidth;
	float fLastCarouselRelativePos;
	float fCarouselPosition;
	/// <summary>
	/// The row is placed at fOptionDistance times an index, so each index step slides it 375 units
	/// left.
	/// </summary>
	float fOptionDistance = -375;
	public int iSelectedEnvironmentPointer;
	public int iPreviousSelectedEnvironmentPointer;
	/// <summary>
	/// Pointer when the touch began; the drag is measured from it.
	/// </summary>
	public int iPreviousEnvironmentPointer;
	int iLastEnv;

	public bool[] bUnlockedEnvironments = new bool[0];
	public string strSelectedEnvironment = string.Empty;
	public Transform transformEnvSelectParent;
	public GameObject gameobjOptionPrefab;

	public GameObject gameobjSelectButton;

	protected override void Awake()
	{
		base.Awake();
		attachedSlideCarousel = GetComponent<SlideCarousel>();
		LoadAvailableEnvironments();
		instance = this;
	}

	void LoadAvailableEnvironments()
	{
		if(lstEnvironments.Length > 0)
			lstEnvironments = new ZREnvironment[0];

		lstEnvironments = Resources.LoadAll<ZREnvironment>("Environments");
	}

	void Start()
	{
		iScreenWidth = Screen.width;
		// Screen width over the negative option spacing; Update uses it to turn drag distance into
		// option steps.
		fListWidth = iScreenWidth / fOptionDistance;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		attachedSlideCarousel.TouchStarted += StartTouch;
		attachedSlideCarousel.TouchEnded += ThrowCarousel;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		attachedSlideCarousel.TouchStarted -= StartTouch;
		attachedSlideCarousel.TouchEnded -= ThrowCarousel;
	}

	/// <summary>
	/// Picks uniformly among unlocked environments, or among all when everything is unlocked, and
	/// commits the pick through SelectEnvironmentOption.
	/// </summary>
	internal void SelectAndApplyRandomEnvironment()
	{
		bool bUnlockEverything = InAppPurchase.instance.bUnlockEverything;
		lstRandomEnvOptions.Clear();

		for(int i = 0; i < lstEnvironments.Length; i++)
		{
			// Requires bUnlockedEnvironments to be at least as long as lstEnvironments.
			if(bUnlockedEnvironments[i] || bUnlockEverything)
				lstRandomEnvOptions.Add(i);
		}
		iSelectedEnvironmentPointer = lstRandomEnvOptions[UnityEngine.Random.Range(0, lstRandomEnvOptions.Count)];
		SelectEnvironmentOption();
	}

	public void ToggleRandomiseEnvironment(bool bIsActive)
	{
		bRandomiseEnv = bIsActive;
	}

	void Update()
	{
		if (bTouchActive)
		{
			// The row follows the finger: the start option's position plus twice the drag.
			transformEnvSelectParent.localPosition = new Vector3((fOptionDistance * iPreviousEnvironmentPointer) + (attachedSlideCarousel.fRelativePosition * 2.0f), 0.0f, 0.0f);

			// Since fListWidth is iScreenWidth / fOptionDistance, this reduces to
			// fRelativePosition * 2 / -375: a drag of 75 gives -0.4 (no step) and 150 gives -0.8,
			// rounding to one step toward index 0.
			fCarouselPosition = attachedSlideCarousel.fRelativePosition * 2.0f * fListWidth / iScreenWidth;

			int iComparePosition = iPreviousEnvironmentPointer + Mathf.RoundToInt(fCarouselPosition);


			// Moves at most one option per frame and stops at either end of the list, so a long
			// drag walks the pointer over several frames.
			if (iComparePosition != iSelectedEnvironmentPointer)
			{
				if (iComparePosition < iSelectedEnvironmentPointer && iSelectedEnvironmentPointer - 1 >= 0)
					iSelectedEnvironmentPointer--;
				else if (iComparePosition > iSelectedEnvironmentPointer && iSelectedEnvironmentPointer < lstEnvironments.Length - 1)
					iSelectedEnvironmentPointer++;
			}
		}
		else
		{
			if (!bOptionsAreSnapped)
			{
				transformEnvSelectParent.localPosition = new Vector3((fOptionDistance * iSelectedEnvironmentPointer), 0.0f, 0.0f);
				bOptionsAreSnapped = true;
			}
		}

		// Refreshes the select button only when the pointer changed and is in range; locked
		// options hide it unless everything is unlocked.
		if (iSelectedEnvironmentPointer != iPreviousSelectedEnvironmentPointer && iSelectedEnvironmentPointer >= 0 && iSelectedEnvironmentPointer < lstEnvironments.Length)
		{
			if (!bUnlockedEnvironments[iSelectedEnvironmentPointer] && !InAppPurchase.instance.bUnlockEverything)
			{
				gameobjSelectButton.SetActive(false);
			}
			else
			{
				gameobjSelectButton.SetActive(true);
			}
		}

		if (iPreviousSelectedEnvironmentPointer != iSelectedEnvironmentPointer)
			iPreviousSelectedEnvironmentPointer = iSelectedEnvironmentPointer;
	}

	void StartTouch()
	{
		bTouchActive = true;
		// Cleared so Update snaps the row exactly once after release.
		bOptionsAreSnapped = false;
		iPreviousEnvironmentPointer = iSelectedEnvironmentPointer;
	}

	void ThrowCarousel()
	{
		bTouchActive = false;
		fLastCarouselRelativePos = 0.0f;
	}

	/// <summary>
	/// Rebuilds the carousel from the committed environment: one option per environment with
	/// preview, name and, where locked, a lock overlay. The child paths used below depend on the
	/// option prefab's hierarchy.
	/// </summary>
	public void DisplayEnvironmentOptions()
	{
		ClearDisplayedOptions();
		iSelectedEnvironmentPointer = iSelectedEnvironment;
		iPreviousSelectedEnvironmentPointer = iSelectedEnvironmentPointer;
		attachedSlideCarousel.enabled = true;

		if (!bUnlockedEnvironments[iSelectedEnvironmentPointer] && !InAppPurchase.instance.bUnlockEverything)
		{
			gameobjSelectButton.SetActive(false);
		}
		else
		{
			gameobjSelectButton.SetActive(true);
		}

		GameObject gameobjOption = null;
		for(int i = 0; i < lstEnvironments.Length; i++)
		{
			gameobjOption = Instantiate(gameobjOptionPrefab, transformEnvSelectParent);
			gameobjOption.transform.GetChild(2).GetChild(0).GetComponent<Image>().sprite = lstEnvironments[i].imgPreview;
			gameobjOption.transform.GetChild(3).GetChild(3).GetComponent<Text>().text = lstEnvironments[i].strPresentedName;
			if (!bUnlockedEnvironments[i] && !InAppPurchase.instance.bUnlockEverything)
			{
				Instantiate(gameobjLockedContent, gameobjOption.transform.position, Quaternion.identity, gameobjOption.transform);
			}
		}

		transformEnvSelectParent.localPosition = new Vector3((fOptionDistance * iSelectedEnvironment), 0.0f, 0.0f);

        TutorialManager.instance.CheckTutorialEnvSelect();
    }

	public void ClearDisplayedOptions()
	{
		// Destroy takes effect at the end of the frame, so childCount stays fixed and the loop
		// reaches every child.
		for(int i = 0; i < transformEnvSelectParent.childCount; i++)
			Destroy(transformEnvSelectParent.GetChild(i).gameObject);
		attachedSlideCarousel.enabled = false;
		bRandomiseEnv = bLastRandomiseEnv;
		toggleRandomiseEnv.isOn = bRandomiseEnv;
	}

	public void SelectEnvironmentOption()
	{
		// The randomise setting is committed and saved even when the environment itself is
		// unchanged.
		bLastRandomiseEnv = bRandomiseEnv;
		Save();
		SaveManager.instance.WriteAll();

		// Already equipped
		if (iSelectedEnvironment == iSelectedEnvironmentPointer)
		{
			Save();
			SaveManager.instance.WriteAll();
			ClearDisplayedOptions();
			return;
		}

		// Raised whenever the environment actually changes, here and in the lootbox path.
		ZooSpecialScenery.bInitialiseAnimals = true;

		iSelectedEnvironment = iSelectedEnvironmentPointer;
		selectedEnvironment = lstEnvironments[iSelectedEnvironment];
		strSelectedEnvironment = selectedEnvironment.name;
		Save();
		SaveManager.instance.WriteAll();

		EnvironmentLoader.instance.UpdateEnvironment(selectedEnvironment);
		ClearDisplayedOptions();
	}

	/// <summary>
	/// Defers the switch until the lootbox animation raises LootboxPop; the handler unsubscribes
	/// itself, so it runs once per award, uses whatever iSelectedEnvironmentPointer holds at the
	/// pop, and does not save.
	/// </summary>
	public void AwardEnvironmentFromLootbox()
	{
		LootboxAnimEvents.LootboxPop += ActivateRewardEnvironmentFromLootbox;
	}

	public void ActivateRewardEnvironmentFromLootbox()
	{
		LootboxAnimEvents.LootboxPop -= ActivateRewardEnvironmentFromLootbox;

		// Already equipped
		if (iSelectedEnvironment == iSelectedEnvironmentPointer)
		{
			return;
		}

		ZooSpecialScenery.bInitialiseAnimals = true;

		iSelectedEnvironment = iSelectedEnvironmentPointer;
		selectedEnvironment = lstEnvironments[iSelectedEnvironment];
		strSelectedEnvironment = selectedEnvironment.name;
		EnvironmentLoader.instance.UpdateEnvironment(selectedEnvironment);
	}

	protected override string SetKey()
	{
		return strUniqueIdentifier;
	}

	protected override void Save()
	{
		// Example: index 2, name "002", flags true,false,true and randomise off give
		// "2_002_1--1_False".
		StringBuilder sbDataSegment = new StringBuilder();
		for (int i = 0; i < bUnlockedEnvironments.Length; i++)
		{
			if (bUnlockedEnvironments[i])
				sbDataSegment.Append(1);
			sbDataSegment.Append("-");
		}
		// Drops the trailing dash after the last flag.
		sbDataSegment.Remove(sbDataSegment.Length - 1, 1);

		string strData = iSelectedEnvironment + "_"
			+ strSelectedEnvironment + "_"
			+ sbDataSegment + "_"
			+ bRandomiseEnv;

		saveData.Save(strKey, strData);
	}

	protected override void Load()
	{
		string strData = string.Empty;
		// Sized from the current folder, so environments added since the last save start locked.
		bUnlockedEnvironments = new bool[Resources.LoadAll<ZREnvironment>("Environments").Length];

		if (saveData.Load(strKey, ref strData))
		{
			// Segments are index, asset name, dash-separated unlock flags, then randomise flag; a
			// save without the fourth segment lands in the catch and keeps randomise off.
			string[] strDataSegments = strData.Split('_');
			iSelectedEnvironment = int.Parse(strDataSegments[0]);
			strSelectedEnvironment = strDataSegments[1];
			try
			{
				bRandomiseEnv = false;
				if (bool.TryParse(strDataSegments[3], out bRandomiseEnv))
				{
					toggleRandomiseEnv.isOn = bRandomiseEnv;
					bLastRandomiseEnv = bRandomiseEnv;
				}
				else
				{
					toggleRandomiseEnv.isOn = false;
					bLastRandomiseEnv = false;
				}
			}
			catch
			{
				if (Debug.isDebugBuild)
					Debug.Log("No environment randomisation settings exist");
			}
			// A non-empty entry means unlocked, so "1--1" becomes true,false,true; only the
			// shorter of the saved and current lengths is read, leaving any extra current flags
			// false.
			strDataSegments = strDataSegments[2].Split('-');

			if (strDataSegments.Length < bUnlockedEnvironments.Length)
			{
				for (int i = 0; i < strDataSegments.Length; i++)
				{
					bUnlockedEnvironments[i] = (strDataSegments[i].Length == 0) ? false : true;
				}
			}
			else
			{
				for (int i = 0; i < bUnlockedEnvironments.Length; i++)
				{
					bUnlockedEnvironments[i] = (strDataSegments[i].Length == 0) ? false : true;
				}
			}
		}
		else
		{
			// With no save, defaults to index 0 named "000" and writes that at once.
			iSelectedEnvironment = 0;
			strSelectedEnvironment = "000";
			Save();
			SaveManager.instance.WriteAll();
		}

		// Resolves the asset by name and falls back to the folder's first environment when the
		// name no longer matches.
		selectedEnvironment = Resources.Load<ZREnvironment>("Environments/" + strSelectedEnvironment);
		if (selectedEnvironment == null)
		{
			Debug.LogError("ERROR :: Could not find the saved Environment, attempting alternate solution");
			selectedEnvironment = Resources.LoadAll<ZREnvironment>("Environments")[0];
			if (selectedEnvironment == null)
			{
				Debug.LogError("ERROR (Cont.) :: Alternative Environment load solution failed");
			}
			else
			{
				iSelectedEnvironment = 0;
				strSelectedEnvironment = selectedEnvironment.name;
			}
		}

		EnvironmentLoader.instance.UpdateEnvironment(Resources.Load<ZREnvironment>("Environments/" + strSelectedEnvironment));
	}

	/// <summary>
	/// Default-source environments become unlocked, Loot ones are relocked only on a full reset,
	/// Undefined ones are locked, and other sources keep their flag; nothing is saved here, and the
	/// flag array must already be sized.
	/// </summary>
	internal void LoadDefaults(bool bFullReset = false)
	{
		bRandomiseEnv = false;
		bLastRandomiseEnv = false;
		toggleRandomiseEnv.isOn = false;
		ZREnvironment[] loadedEnvironments = Resources.LoadAll<ZREnvironment>("Environments");
		int iCurrentEnv = 0;
		foreach (ZREnvironment env in loadedEnvironments)
		{
			if (env.contentSource == ZREnvironment.ContentSourceOptions.Default)
			{
				bUnlockedEnvironments[iCurrentEnv] = true;
			}
			else if (env.contentSource == ZREnvironment.ContentSourceOptions.Loot && bFullReset)
			{
				bUnlockedEnvironments[iCurrentEnv] = false;
			}
			else if (env.contentSource == ZREnvironment.ContentSourceOptions.Undefined)
			{
				if (Debug.isDebugBuild)
					Debug.LogError("ERROR :: Character source not defined");
				bUnlockedEnvironments[iCurrentEnv] = false;
			}
			iCurrentEnv++;
		}
	}

	internal void UnlockPurchasedContent()
	{
		
	}

	internal string UnlockContentAndSave(int iContentToUnlock)
	{
		// Remembers the committed environment for UsePreviousEnvironment; the flags are saved, but
		// not written through SaveManager.
		iLastEnv = iSelectedEnvironment;
		bUnlockedEnvironments[iContentToUnlock] = true;
		Save();
		return lstEnvironments[iContentToUnlock].strPresentedName;
	}

	internal string LockContentAndSave(int iContentToLock)
	{
		bUnlockedEnvironments[iContentToLock] = false;
		Save();
		return lstEnvironments[iContentToLock].strPresentedName;
	}

	public void UsePreviousEnvironment()
	{
		// Points the carousel back at the remembered environment and commits it through
		// SelectEnvironmentOption.
		iSelectedEnvironmentPointer = iLastEnv;
		selectedEnvironment = lstEnvironments[iSelectedEnvironment];
		strSelectedEnvironment = selectedEnvironment.name;
		SelectEnvironmentOption();
	}
}
