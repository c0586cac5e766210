using UnityEngine;

/// <summary>
/// Base of every script whose state goes into the save file. SaveManager raises save and load for
/// all of them at once, so each only says how its own state becomes one entry under its key.
/// </summary>
public abstract class Persistent : MonoBehaviour
{
	/// <summary>
	/// The key of this object's entry; it must be unique in the scene, or two objects overwrite
	/// each other's data.
	/// </summary>
	public string strUniqueIdentifier;

	public SaveData saveData;

	protected string strKey;

	protected virtual void Awake()
	{
		strKey = SetKey();
	}

	// Subscribing only while enabled keeps disabled or destroyed objects out of SaveAll and LoadAll.
	protected virtual void OnEnable()
	{
		SaveManager.CommenceSaveAll += Save;
		SaveManager.CommenceLoadAll += Load;
	}

	protected virtual void OnDisable()
	{
		SaveManager.CommenceSaveAll -= Save;
		SaveManager.CommenceLoadAll -= Load;
	}

	protected abstract string SetKey();

	protected abstract void Save();

	protected abstract void Load();
}
