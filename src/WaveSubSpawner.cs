using UnityEngine;

//This class handles the spawning zombie from the spawn points assigned to this spawner.
//Class is a child class of WaveSpawner.
public class WaveSubSpawner : MonoBehaviour {
    //Easier access to some frequently used variables.
    public int iDirection;                                                    //Direction associated with this spawner.
    internal int iZombiesToSpawn;                                            //Number of zombies that this spawner is required to spawn.
    internal int iSpawnedEnemies;                                            //Number of zombies that this spawner has actually spawned.
    internal int iSpawnerIndicator;                                          //Current spawner being used.

    private int iNextLevelToLoad = 1;                                           //Level being loaded, used to restrict which zombies may spawn.
    private int iZombieOptionCount;                                             //Number of zombie options.
    private float fDirectionSpawnDelay;                                        //Spawning delay that accounts for the direction that this spawner is in.

    /*Some of these values are taken from the WaveSpawner when this spawner starts.*/
    public GameObject gobjZombieSpawnFX;                                     //FX used when zombies spawn.
    public Transform transformZombieParent;                                  //Zombie parent object.
    public Transform[] transformSpawnPositions = new Transform[2];          //Zombie spawn transforms.
    public int[] iZombieSpawnRates;                                          //Zombie spawn rates.

    // Use this for initialization
    void Start () {
        //Here I connect outside variables to better access them in this class.
        transformZombieParent = WaveSpawner.instance.transformZombieParent;
        iZombieSpawnRates = WaveSpawner.instance.iZombieSpawnRates;
        iZombieOptionCount = WaveSpawner.instance.gameobjZombie.Length;
        // Directions 0 to 3 give a stagger of 0, 0.25, 0.5 or 0.75 seconds, so the four sides
        // start spawning at different times.
        fDirectionSpawnDelay = iDirection / 4f;

        LoadZombieSpawnFX();
    }

    //This method is called by the spawner and starts the spawning of zombies.
    internal void CommenceZombieSpawning(int iZombiesAllocated)
    {
        iZombiesToSpawn = iZombiesAllocated;
        iSpawnedEnemies = 0;
        // Read per wave, because SpawnNewEnemy filters zombie types by this level number.
        iNextLevelToLoad = EnvironmentLoader.instance.iNextLevelToLoad;
        //Set the position of the zombie spawns to the right distance depending on if there is a wall or exit in this direction.
        for(int i = 0; i < transformSpawnPositions.Length; i++)
        {
            //Make sure the zombie enter the level from the exits.
            if (EnvironmentLoader.instance.bExits[iDirection] == true) { 
                 //Have to spawn zombies further ahead when the level does not end at the exit but instead continues on after it for a few more meters.
                if(iDirection == 0 || iDirection == 2)
                {
                    // Exits in directions 0 and 2 place spawns at z 70, exits in 1 and 3 at z 90,
                    // and walls at z 45.
                    transformSpawnPositions[i].localPosition = new Vector3(transformSpawnPositions[i].localPosition.x, 0f, 70);
                }
                else
                {
                    transformSpawnPositions[i].localPosition = new Vector3(transformSpawnPositions[i].localPosition.x, 0f, 90);
                }
            }
            else
            {
                //Make the zombies spawn off the edge of the screen if there is not an exit in the location of this spawner.
                transformSpawnPositions[i].localPosition = new Vector3(transformSpawnPositions[i].localPosition.x, 0f, 45);
            }
        }

        //Enable the gameobject attached to the spawn transform, the gameobject is of a prefab which contains a light, particle effect and trigger collider 
        //which the zombies will collide with to know when to stop moving and being forced off screen.
        if(iZombiesToSpawn < transformSpawnPositions.Length)
        {
            // With fewer zombies than spawn points, only the points that will actually be used
            // light up.
            for (int i = 0; i < iZombiesToSpawn; i++)
            {
                transformSpawnPositions[i].GetChild(0).gameObject.SetActive(true);
            }
        }
        else
        {
            for(int i = 0; i < transformSpawnPositions.Length; i++)
            {
                transformSpawnPositions[i].GetChild(0).gameObject.SetActive(true);
            }
        }

        //Begin the repeating invoking of the SpawnNewEnemy method.
        InvokeRepeating("SpawnNewEnemy", 1 - (WaveSpawner.fTimeBetweenSpawnsIncrease * 10) + fDirectionSpawnDelay, 0.1f - WaveSpawner.fTimeBetweenSpawnsIncrease);
    }

    /*SpawnNewEnemy uses an and if statement to work out which zombie to spawn and
     * then checks to see if it is still required to spawn any zombies.*/
    internal void SpawnNewEnemy()
    {
        // The rates are read as ascending cumulative thresholds out of 100. The first rate at or
        // above the roll picks the zombie.
        int iZombieToSpawnIndex = Random.Range(0, 100);      //Set a random number from 0 to 99 for the zombie selection.
        for(int i = 0; i < iZombieOptionCount; i++)
        {
            //Convert the index to the chosen zombie index - that's how I am using the current random number variable.
            if (iZombieToSpawnIndex <= iZombieSpawnRates[i])
            {
                // The roll variable is reused to hold the chosen prefab index from here on.
                iZombieToSpawnIndex = i;
                //This if statement ensures that throwers do not spawn too early in the game.
                if(iNextLevelToLoad < 4 && iZombieToSpawnIndex == 4)
                {
                    // Index 4 is treated as the thrower; before level 4 it falls back to index 0.
                    iZombieToSpawnIndex = 0;
                    if (Debug.isDebugBuild) { Debug.Log("Unable to spawn thrower zombie, too soon."); }
                }
                break;
            }
        }
        /* This if statement ensures that only regular walkers spawn for this level only. */
        if (iNextLevelToLoad == 2) { iZombieToSpawnIndex = 0; }

        //This if statement checks to ensure that the correct number of zombies have not already been spawned or ordered to spawn in the spawn schedule.
        if(iSpawnedEnemies < iZombiesToSpawn)
        {
            //Instantiate enemy zombie prefab and position this zombie at the next spawn transform.
            Instantiate(WaveSpawner.instance.gameobjZombie[iZombieToSpawnIndex], transformSpawnPositions[iSpawnerIndicator].position, Quaternion.identity, transformZombieParent);
            iSpawnedEnemies++;
            // The shared count across all directions is what CheckIfWaveSpawnComplete compares
            // against the wave total.
            WaveSpawner.iSpawnedEnemies++;
            //These iterators ensure that the next zombie is spawned at the next spawnpoint.
            if(iSpawnerIndicator < transformSpawnPositions.Length - 1)
            {
                iSpawnerIndicator++;
            }
            else
            {
                iSpawnerIndicator = 0; //This sets the next zombie to be spawned at the first spawnpoint.
            }
        }

        //Here I check to see if the spawner has as many zombies as it needs to spawn for the current wave.
        if(iSpawnedEnemies == iZombiesToSpawn)
        {
            //For each spawnpoint on the current spawner, set the gameobject attached to the transform to inactive - all these gameobjects are prefabs.
            for(int i = 0; i < transformSpawnPositions.Length; i++)
            {
                transformSpawnPositions[i].GetChild(0).gameObject.SetActive(false);
            }
            //Check to see if other spawners still have enemies to spawn.
            CheckIfWaveSpawnComplete();
            //Cancel this repeating invoke.
            CancelInvoke();
        }
    }

    //This method deactivates the gameobjects attached to all the spawn transforms of this spawner.
    internal void ClearSpawners()
    {
        for (int i = 0; i < transformSpawnPositions.Length; i++)
        {
            transformSpawnPositions[i].GetChild(0).gameObject.SetActive(false);
        }
    }

    //This method is called to check for if there are no zombies left to spawn.
    private void CheckIfWaveSpawnComplete()
    {
        // Only the last sub spawner to finish reaches the total, so CheckForAfterWaveSpawned runs
        // once per wave.
        if(WaveSpawner.iSpawnedEnemies >= WaveSpawner.iZombiestoSpawn)
        {
            WaveSpawner.instance.CheckForAfterWaveSpawned();
        }
    }

    /*This method loads the correct particle effect for the zombies to use when spawning
     * based on the current environment.*/
    internal void LoadZombieSpawnFX()
    {
        // Both the folder and the file prefix use the upper-cased environment name, so the
        // resource path must match that case exactly.
        gobjZombieSpawnFX = Resources.Load<GameObject>("Environments/" + EnvironmentLoader.currentEnvironment.strName.ToUpper() + "/" + EnvironmentLoader.currentEnvironment.strName.ToUpper() + "_SpawnFX");
    }
}
