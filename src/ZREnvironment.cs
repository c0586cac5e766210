using UnityEngine;

[CreateAssetMenu()]
public class ZREnvironment : ScriptableObject
{
	/// <summary>
	/// Decides what is unlocked when defaults are loaded; Undefined is an error and stays locked.
	/// </summary>
	public enum ContentSourceOptions
	{
		Undefined,
		Default,
		Loot
	}

	// The default name of the environment, eg "City"; the spawn FX are found under it in upper case
	public string strName;

	// The name shown in the environment carousel
	public string strPresentedName;

	public Sprite imgPreview;

	public ContentSourceOptions contentSource;

	// The pieces each EnvironmentComponentSpawner instantiates, by its iEnvironmentComponent 0 to 8
	[Header("Roads")]
	public GameObject gameobjStraightRoad;
	public GameObject gameobjEndRoad;
	public GameObject gameobjCornerRoad;
	public GameObject gameobjTIntersectionRoad;
	public GameObject gameobjMajorIntersectionRoad;

	[Header("Scenery")]
	public GameObject gameobjStraightScenery;
	public GameObject gameobjCornerScenery;
	public GameObject gameobjInvertedCornerScenery;
	public GameObject gameobjSpecialScenery;
}
