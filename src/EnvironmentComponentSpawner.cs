/*
 * At Start, instantiates one piece of the current environment's road or scenery set as a child, at
 * this object's position and rotation. The inspector value picks the piece, and special scenery
 * also gets a fog prefab after the first level.
 */
using UnityEngine;

public class EnvironmentComponentSpawner : MonoBehaviour
{
	/// <summary>
	/// The range 0 to 8 matches the branches below: 0 to 4 pick road pieces and 5 to 8 pick
	/// scenery. EnvironmentLoader.currentEnvironment must already be set when Start runs, because
	/// every branch reads from it.
	/// </summary>
	[SerializeField]
	[Range(0, 8)]
	private int iEnvironmentComponent = 0;

	private void Start()
	{
		// Straights
		if(iEnvironmentComponent == 0)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjStraightRoad, transform.position, transform.rotation, transform);
		}
		// Ends
		else if(iEnvironmentComponent == 1)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjEndRoad, transform.position, transform.rotation, transform);
		}
		// Corners
		else if(iEnvironmentComponent == 2)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjCornerRoad, transform.position, transform.rotation, transform);
		}
		// T Intersections
		else if(iEnvironmentComponent == 3)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjTIntersectionRoad, transform.position, transform.rotation, transform);
		}
		// Major Intersections
		else if(iEnvironmentComponent == 4)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjMajorIntersectionRoad, transform.position, transform.rotation, transform);
		}
		// Straight Scenery
		else if(iEnvironmentComponent == 5)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjStraightScenery, transform.position, transform.rotation, transform);
		}
		// Corner Scenery
		else if(iEnvironmentComponent == 6)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjCornerScenery, transform.position, transform.rotation, transform);
		}
		// Inverted Corner Scenery
		else if(iEnvironmentComponent == 7)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjInvertedCornerScenery, transform.position, transform.rotation, transform);
		}
		// Special Scenery eg. lake and tree
		else if(iEnvironmentComponent == 8)
		{
			Instantiate(EnvironmentLoader.currentEnvironment.gameobjSpecialScenery, transform.position, transform.rotation, transform);

			// confirm this is the first bit of special scenery, must be on first available area always for specials
			if(EnvironmentLoader.instance.iNextLevelToLoad > 1)
				Instantiate(EnvironmentLoader.instance.prefabFog, transform.position, transform.rotation, transform);
		}
	}
}
