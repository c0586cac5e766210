using UnityEngine;

/// <summary>
/// The zoo's special scenery shows one of its children (the animal enclosures). Every level of a
/// run shows the same animals; an environment change picks them afresh.
/// </summary>
public class ZooSpecialScenery : MonoBehaviour
{
	internal static bool bInitialiseAnimals;

	// Remembered across levels, so a new level does not swap the animals the player has seen.
	private static int iChosenAnimals = -1;

	private void Start()
	{
		if(transform.childCount == 0)
			return;

		if(bInitialiseAnimals || iChosenAnimals < 0 || iChosenAnimals >= transform.childCount)
		{
			iChosenAnimals = Random.Range(0, transform.childCount);
			bInitialiseAnimals = false;
		}

		for(int i = 0; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActive(i == iChosenAnimals);
	}
}
