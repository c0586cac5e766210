using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds every Persistent's entry in memory; WriteValues and ReadValues move them to and from the
/// save file, which GameServicesHandler also sends to and takes from the cloud.
/// </summary>
public class SaveData : ResettableScriptableObject
{
	private const string strFileName = "ZombiePanicSaveData.txt";

	/// <summary>
	/// The placeholder key GameServicesHandler.DecryptData subtracts; the two must stay equal or
	/// cloud saves cannot be read back.
	/// </summary>
	private static readonly byte[] arbyteSaveKey = new byte[] { 1, 2, 3, 4 };

	private Dictionary<string, string> dictStringValues = new Dictionary<string, string>();
	private Dictionary<string, int> dictIntValues = new Dictionary<string, int>();

	private static string strSavePath
	{
		get { return Path.Combine(Application.persistentDataPath, strFileName); }
	}

	public void Save(string key, string value)
	{
		dictStringValues[key] = value;
	}

	public void Save(string key, int value)
	{
		dictIntValues[key] = value;
	}

	/// <summary>
	/// An absent key leaves value untouched, so callers can take their no-data branch on false.
	/// </summary>
	public bool Load(string key, ref string value)
	{
		string strFound;
		if (!dictStringValues.TryGetValue(key, out strFound))
		{
			return false;
		}
		value = strFound;
		return true;
	}

	public bool Load(string key, ref int value)
	{
		int iFound;
		if (!dictIntValues.TryGetValue(key, out iFound))
		{
			return false;
		}
		value = iFound;
		return true;
	}

	/// <summary>
	/// Entries are "type#key#value" joined by '|'; the UTF-16 bytes get the key added cyclically,
	/// then Base64, the form DecryptData reads back.
	/// </summary>
	public void WriteValues()
	{
		List<string> lstEntries = new List<string>();
		foreach (KeyValuePair<string, string> entry in dictStringValues)
		{
			lstEntries.Add("string#" + entry.Key + "#" + entry.Value);
		}
		foreach (KeyValuePair<string, int> entry in dictIntValues)
		{
			lstEntries.Add("int#" + entry.Key + "#" + entry.Value);
		}

		byte[] arbyteData = Encoding.Unicode.GetBytes(string.Join("|", lstEntries));
		for (int i = 0; i < arbyteData.Length; i++)
		{
			// Wraps modulo 256, mirroring the wrapping subtraction in DecryptData.
			arbyteData[i] = unchecked((byte)(arbyteData[i] + arbyteSaveKey[i % arbyteSaveKey.Length]));
		}

		File.WriteAllText(strSavePath, Convert.ToBase64String(arbyteData), Encoding.Unicode);
	}

	/// <summary>
	/// The file is the whole truth: values not in it are dropped, and a missing or unreadable file
	/// reads as empty, so every Persistent takes its no-data branch.
	/// </summary>
	public void ReadValues()
	{
		Reset();
		if (!File.Exists(strSavePath))
		{
			return;
		}

		byte[] arbyteData;
		try
		{
			arbyteData = Convert.FromBase64String(File.ReadAllText(strSavePath, Encoding.Unicode));
		}
		catch (FormatException)
		{
			Debug.LogError("SAVE :: unreadable save file, starting empty");
			return;
		}

		for (int i = 0; i < arbyteData.Length; i++)
		{
			arbyteData[i] = unchecked((byte)(arbyteData[i] - arbyteSaveKey[i % arbyteSaveKey.Length]));
		}

		string strRawData = Encoding.Unicode.GetString(arbyteData);
		if (strRawData.Length == 0)
		{
			return;
		}

		foreach (string strEntry in strRawData.Split('|'))
		{
			// At most three parts, so a '#' inside a value stays in the value.
			string[] arstrParts = strEntry.Split(new char[] { '#' }, 3);
			if (arstrParts.Length < 3)
			{
				continue;
			}

			int iValue;
			if (arstrParts[0] == "string")
			{
				dictStringValues[arstrParts[1]] = arstrParts[2];
			}
			else if (arstrParts[0] == "int" && int.TryParse(arstrParts[2], out iValue))
			{
				dictIntValues[arstrParts[1]] = iValue;
			}
		}
	}

	public void WipeData()
	{
		Reset();
		File.WriteAllText(strSavePath, string.Empty, Encoding.Unicode);
	}

	/// <summary>
	/// Writes a save with no entries, so on the next load every Persistent starts from its defaults.
	/// </summary>
	public void ReWriteDefaultSaveData()
	{
		Reset();
		WriteValues();
	}

	public override void Reset()
	{
		dictStringValues.Clear();
		dictIntValues.Clear();
	}
}
