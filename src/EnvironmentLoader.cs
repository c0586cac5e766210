using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the levels of a run: a fresh starting level per environment change or reset, then one
/// more level beyond a random open exit each time a wave is cleared. Directions 0 to 3 are +z, +x,
/// -z and -x (90 degrees apart, as the WaveSubSpawners and the DistanceFog children are laid out);
/// levels are never rotated, so a level's exits are world directions.
/// </summary>
public class EnvironmentLoader : MonoBehaviour
{
	internal static EnvironmentLoader instance;

	// The environment the EnvironmentComponentSpawners of every level build their pieces from.
	internal static ZREnvironment currentEnvironment;

	[Header("Levels")]
	[Tooltip("0 is the starting level, the rest are loaded during a run")]
	public GameObject[] prefabLevels;
	[Tooltip("Per prefab: bit d set means the level is open in direction d (1 +z, 2 +x, 4 -z, 8 -x)")]
	public int[] iLevelExitMasks;
	private const float fLevelSpacing = 100f;
	private const float fFireWallBackOffset = 50f;

	[Header("Loaded")]
	public GameObject gameobjStartingLevel;
	// [0] is the level the player is on, [1] the one left behind.
	public List<GameObject> lstLoadedLevels = new List<GameObject>();
	public int iNextLevelToLoad = 1;
	// Open exits of lstLoadedLevels[0] by direction, the way back excluded.
	public bool[] bExits = new bool[4];
	public int iLoadInDirection;

	[Header("Scene")]
	public Transform transformFireWallParent;
	public GameObject gameobjNavMesh;
	public Collider colliderFloorKillBox;

	[Header("Spawned into levels")]
	public GameObject prefabFog;
	public GameObject prefabCloudBurst;
	public GameObject[] spawnableFish;
	public GameObject[] spawnableWeapons;

	// Set when a cloud save was loaded, so the next reset rebuilds with the loaded selection.
	public bool bResetData;

	internal event Action AfterLevelLoad;

	private void Awake()
	{
		instance = this;
	}

	public void UpdateEnvironment(ZREnvironment environment)
	{
		currentEnvironment = environment;

		// Destroy is deferred, but the fresh level wakes at once, so DistanceFog.instance and
		// ZRLogoAndBehindCamera.instance already point at the new one.
		for(int i = 0; i < lstLoadedLevels.Count; i++)
		{
			if(lstLoadedLevels[i] != null)
				Destroy(lstLoadedLevels[i]);
		}
		lstLoadedLevels.Clear();

		// The starting level counts as entered in direction 0, which also faces the firewall.
		iNextLevelToLoad = 1;
		iLoadInDirection = 0;

		gameobjStartingLevel = Instantiate(prefabLevels[0], transform.position, Quaternion.identity, transform);
		lstLoadedLevels.Add(gameobjStartingLevel);

		SetExits(iLevelExitMasks[0], -1);
		PlaceMovementTarget(gameobjStartingLevel);

		// A declined revive leaves FireWall.bPlayerDeath set and nothing else clears it; a fresh
		// starting level means a new run, whose wall must be able to ignite.
		FireWall.bPlayerDeath = false;
		QuenchFirewalls();
		PlaceFireWall(gameobjStartingLevel, iLoadInDirection);

		if(AfterLevelLoad != null)
			AfterLevelLoad();
	}

	/// <summary>
	/// Called by the WaveSpawner once the level's wave is cleared. The player runs into the new
	/// level and its wave starts on arrival.
	/// </summary>
	internal void LoadNextLevel()
	{
		List<int> lstOpenExits = new List<int>();
		for(int i = 0; i < bExits.Length; i++)
		{
			if(bExits[i])
				lstOpenExits.Add(i);
		}

		if(lstOpenExits.Count == 0)
		{
			Debug.LogError("ERROR :: Level has no open exit to load the next level through");
			return;
		}

		int iDirection = lstOpenExits[UnityEngine.Random.Range(0, lstOpenExits.Count)];

		// DistanceFog.instance is still the fog of the level being left, the last one woken.
		DistanceFog.instance.ClearFogInDirection(iDirection);

		// Both are read by the new level's spawners and fog when they start.
		iLoadInDirection = iDirection;
		iNextLevelToLoad++;

		int iEntrance = (iDirection + 2) % 4;
		int iLevel = ChooseLevelPrefab(iEntrance);

		Vector3 vect3Position = lstLoadedLevels[0].transform.position + DirectionVector(iDirection) * fLevelSpacing;
		GameObject gameobjLevel = Instantiate(prefabLevels[iLevel], vect3Position, Quaternion.identity, transform);

		lstLoadedLevels.Insert(0, gameobjLevel);
		while(lstLoadedLevels.Count > 2)
		{
			Destroy(lstLoadedLevels[lstLoadedLevels.Count - 1]);
			lstLoadedLevels.RemoveAt(lstLoadedLevels.Count - 1);
		}

		SetExits(iLevelExitMasks[iLevel], iEntrance);
		PlaceMovementTarget(gameobjLevel);

		// The player runs in and Player_Movement starts the next wave on arrival.
		Player_Movement.instance.transformTarget = UIManager.instance.transformPlayerMovementTarget;
		Player_Movement.instance.bPlayerReachedTarget = false;

		QuenchFirewalls();
		PlaceFireWall(gameobjLevel, iDirection);

		if(AfterLevelLoad != null)
			AfterLevelLoad();
	}

	internal void QuenchFirewalls()
	{
		// Each child of the parent is a pivot whose child 0 is a wall.
		for(int i = 0; i < transformFireWallParent.childCount; i++)
		{
			FireWall fireWall = transformFireWallParent.GetChild(i).GetChild(0).GetComponent<FireWall>();
			fireWall.Reset();
		}
	}

	/// <summary>
	/// A run level must be open towards the player and somewhere else, or the run would end in it.
	/// </summary>
	private int ChooseLevelPrefab(int iEntrance)
	{
		List<int> lstCandidates = new List<int>();
		for(int i = 1; i < prefabLevels.Length; i++)
		{
			int iMask = iLevelExitMasks[i];
			if((iMask & (1 << iEntrance)) != 0 && (iMask & ~(1 << iEntrance)) != 0)
				lstCandidates.Add(i);
		}

		if(lstCandidates.Count == 0)
		{
			Debug.LogError("ERROR :: No level prefab fits entrance " + iEntrance + ", using any");
			return prefabLevels.Length > 1 ? UnityEngine.Random.Range(1, prefabLevels.Length) : 0;
		}

		return lstCandidates[UnityEngine.Random.Range(0, lstCandidates.Count)];
	}

	private void SetExits(int iMask, int iEntrance)
	{
		for(int i = 0; i < bExits.Length; i++)
			bExits[i] = (iMask & (1 << i)) != 0 && i != iEntrance;
	}

	private void PlaceMovementTarget(GameObject gameobjLevel)
	{
		UIManager.instance.transformPlayerMovementTarget.position = TargetPoint(gameobjLevel).position;
	}

	private void PlaceFireWall(GameObject gameobjLevel, int iDirection)
	{
		transformFireWallParent.position = TargetPoint(gameobjLevel).position - DirectionVector(iDirection) * fFireWallBackOffset;
		transformFireWallParent.rotation = Quaternion.Euler(0f, 90f * iDirection, 0f);
	}

	// Every level prefab has a child "Target", where the player stands for the level's wave.
	private Transform TargetPoint(GameObject gameobjLevel)
	{
		return gameobjLevel.transform.Find("Target");
	}

	private Vector3 DirectionVector(int iDirection)
	{
		return Quaternion.Euler(0f, 90f * iDirection, 0f) * Vector3.forward;
	}
}
