using UnityEngine;

//This class spawns an instance of a fish from the list of spawnable fish.
public class SpawnFish : MonoBehaviour {

    /// <summary>
    /// Subscribing only while enabled keeps a disabled or destroyed spawner from receiving settings
    /// changes.
    /// </summary>
    void OnEnable()
    {
        SettingsMenu.UpdateFishActive += UpdateFishActivity;
    }

    void OnDisable()
    {
        SettingsMenu.UpdateFishActive -= UpdateFishActivity;
    }

    void Start () {
        //Only spawn fish if the SettingsMenu indicates that the fish have not been disabled.
        if(SettingsMenu.bAreFishDisabled == false)
        {
            int iFishIndex = Random.Range(0, EnvironmentLoader.instance.spawnableFish.Length);

            //Create new instance of the fish in the position of this spawner.
            Instantiate(EnvironmentLoader.instance.spawnableFish[iFishIndex], transform.position, transform.rotation, transform);
        }

    }

    void UpdateFishActivity()
    {
        if(SettingsMenu.bAreFishDisabled == true)
        {
            // Assumes the fish is the only child and exists; when there is no child, GetChild(0)
            // throws.
            Destroy(transform.GetChild(0).gameObject);
        }
        else if(transform.childCount == 0)
        {
            // Only respawn when no fish is present, so toggling fish on twice never stacks two.
            int iFishIndex = Random.Range(0, EnvironmentLoader.instance.spawnableFish.Length);

            //Create new instance of the fish in the position of this spawner.
            Instantiate(EnvironmentLoader.instance.spawnableFish[iFishIndex], transform.position, transform.rotation, transform);
        }
    }
}
