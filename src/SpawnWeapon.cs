using UnityEngine;

//This class spawns a random weapon from the SpawnableWeapons list.
public class SpawnWeapon : MonoBehaviour {

	/// <summary>
	/// The random delay of 0 to 0.4 seconds means pickups in one level do not all appear on the
	/// same frame.
	/// </summary>
	void Start () {
        //Randomly vary the first weapon that spawns in the level to make things more interesting.
        Invoke("SpawnWeaponPickup", Random.Range(0f, 0.4f));
	}

    void SpawnWeaponPickup()
    {
        //Spawn a random weapon.
        Instantiate(EnvironmentLoader.instance.spawnableWeapons[Random.Range(0, EnvironmentLoader.instance.spawnableWeapons.Length)], transform.position, transform.rotation, transform);
    }
}
