/*
 * Holds a static instance and routes persistence requests. SaveAll and LoadAll only raise events
 * that other components subscribe to, while the instance methods pass the work on to the SaveData
 * asset.
 */
using System;
using UnityEngine;

public class SaveManager : MonoBehaviour
{
	internal static SaveManager instance;

	public SaveData saveData;

	public bool bUnlockAllItems;

	internal static event Action CommenceSaveAll;

	internal static event Action CommenceLoadAll;

	internal static event Action CommenceWriteAll;

	internal static event Action CommenceReadAll;

	private void Awake()
	{
		instance = this;
	}

	public static void SaveAll()
	{
		// Raising an event with no subscribers would throw, hence the null check.
		if (SaveManager.CommenceSaveAll != null)
		{
			SaveManager.CommenceSaveAll();
		}
	}

	public static void LoadAll()
	{
		if (SaveManager.CommenceLoadAll != null)
		{
			SaveManager.CommenceLoadAll();
		}
	}

	public void WriteAll()
	{
		saveData.WriteValues();
	}

	public void ReadAll()
	{
		saveData.ReadValues();
	}

	public void DelayedWipeData(float fDelay)
	{
		// Calls WipeData by name after fDelay seconds, so renaming that method breaks this call
		// without a compile error.
		Invoke("WipeData", fDelay);
	}

	private void WipeData()
	{
		saveData.WipeData();
	}

	public void ReWriteDefaultSaveData()
	{
		saveData.ReWriteDefaultSaveData();
	}

	public void ResetLists()
	{
		saveData.Reset();
	}
}
