/*
 * Animates and clears the fog walls around the loaded area. Start plays the wall opposite the
 * entry direction, and ClearFogInDirection later hides one wall and spawns a cloud burst facing
 * it.
 */
using UnityEngine;

public class DistanceFog : MonoBehaviour
{
	internal static DistanceFog instance;
	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		// The child index is (direction + 2) mod 4. For example, direction 1 selects child 3.
		// Values outside 0 to 3 trigger nothing.
		switch(EnvironmentLoader.instance.iLoadInDirection)
		{
		case 0:
			transform.GetChild(2).GetChild(0).GetComponent<Animator>().SetTrigger("trigLoadInDirection");
			break;

		case 1:
			transform.GetChild(3).GetChild(0).GetComponent<Animator>().SetTrigger("trigLoadInDirection");
			break;

		case 2:
			transform.GetChild(0).GetChild(0).GetComponent<Animator>().SetTrigger("trigLoadInDirection");
			break;

		case 3:
			transform.GetChild(1).GetChild(0).GetComponent<Animator>().SetTrigger("trigLoadInDirection");
			break;

		default:
			break;
		}
	}

	internal void ClearFogInDirection(int iDirection)
	{
		transform.GetChild(iDirection).GetChild(0).gameObject.SetActive(false);
		Transform fogBurst = Instantiate(EnvironmentLoader.instance.prefabCloudBurst, transform.position, transform.rotation, transform).transform;
		// A turn of 90 degrees per index aims the burst, so direction 3 faces 270 degrees.
		fogBurst.Rotate(0, 90 * iDirection, 0);
	}
}
