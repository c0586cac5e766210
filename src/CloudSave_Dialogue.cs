/*
 * Overwrites the local save file at the given path with save text received from the cloud.
 */
using UnityEngine;

public class CloudSave_Dialogue : MonoBehaviour
{
	public void WriteSaveDataFromCloud(string strSaveStatePath, string strCloudSaveData)
	{
		System.IO.File.WriteAllText(strSaveStatePath, strCloudSaveData);
    }
}
