/*
 * Drives the game scene through SceneTest command strings and checks a run from the play button
 * onward: the first wave's spawn, each zombie kind's behaviour, the coins and score paid per kill,
 * and the level loads that follow a cleared wave. Every zombie, whether spawned or placed, sits
 * under one container transform. The helpers therefore read kinds, counts and positions from that
 * container's children, and KillWave clears a wave by hitting its first child until none remain.
 * Tests that compare kinds or spawn sides seed Unity's Random first, so those results repeat from
 * run to run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests : SceneTest
{
    /// <summary>
    /// The container for every spawned or placed zombie; its childCount is the number still alive,
    /// as the wave and kill assertions use it.
    /// </summary>
    static Transform Zombies => Scene.Zombies.transform;

    /// <summary>
    /// Strips the prefab prefix and the clone suffix, so "Zombie_Charger(Clone)" reads "Charger";
    /// the array follows sibling order, which the first test compares against a fixed sequence.
    /// </summary>
    static string[] ZombieKinds() =>
        Enumerable.Range(0, Zombies.childCount).Select(i => Zombies.GetChild(i).name.Replace("Zombie_", "").Replace("(Clone)", "")).ToArray();

    /// <summary>
    /// Instantiates the prefab at Resources path "Zombies/Zombie_&lt;kind&gt;" at height 0.1 and
    /// parents it to the container, so placed zombies count and index like spawned ones in the
    /// "Zombies/[i]" commands.
    /// </summary>
    static GameObject Place(string strKind, float fX, float fZ) =>
        Object.Instantiate(Resources.Load<GameObject>("Zombies/Zombie_" + strKind), new Vector3(fX, 0.1f, fZ), Quaternion.identity, Zombies);

    static float Distance(GameObject a, GameObject b) => Vector3.Distance(a.transform.position, b.transform.position);

    /// <summary>
    /// Each pass hits index 0 with a Bullet of 100; the loop ends only once every such hit has
    /// removed the zombie at index 0.
    /// </summary>
    static void KillWave()
    {
        while (Zombies.childCount > 0)
            Do("hit Zombies/[0]/Zombie Bullet 100");
    }

    [Fact]
    public void BeginGameRunsInAndSpawnsTheFirstWaveFromFourSides()
    {
        // Seed 1 fixes the wave's kind order and which spawn point shows its effect, both asserted
        // below.
        Random.InitState(1);
        Do("click UI/Home/PlayButton UIManager.BeginGame");
        Assert.False(Shown("UI/Home"));
        Assert.True(Shown("UI/Scoring/InGameScore"));
        Assert.False(Shown("UI/Scoring/MainMenuScore"));
        Assert.Contains("AUDIO BGMusic: play Audio/Music_InGame", Log);
        Assert.Contains("ANALYTICS game_start {SelectedCharacter=Runner, SelectedSkin=Classic, SelectedMap=City}", Log);
        Assert.Contains("ANIM Player: bIsRunning = true", Log);

        // One second in, the player has run to PlayerMovementTarget at (0, 0, 15), wave 1 is
        // announced and a spawn effect is up before any zombie exists.
        Do("wait 1");
        Vector3 vect3Target = Find("PlayerMovementTarget").transform.position;
        Assert.Equal(new Vector3(0f, 0f, 15f), vect3Target);
        Assert.Equal(vect3Target, Find("Humans/[0]").transform.position);
        Assert.Equal("1", TextOf("UI/Scoring/InGameScore/Wave"));
        Assert.True(Shown("WaveSpawner/SubSpawner2/SpawnPoint1/SpawnFX"));

        // Two seconds later the effect has gone and the eight zombies of wave 1 have appeared.
        Do("wait 2");
        Assert.False(Shown("WaveSpawner/SubSpawner2/SpawnPoint1/SpawnFX"));
        Assert.Equal(new[] { "Standard", "Standard", "Charger", "Standard", "Standard", "Standard", "Standard", "Charger" }, ZombieKinds());
        int[] iPerSide = new int[4];
        for (int i = 0; i < Zombies.childCount; i++)
        {
            Vector3 v = Zombies.GetChild(i).position - vect3Target;
            // Buckets each zombie by the larger axis of its offset from the target: 0 is +z, 1 is
            // +x, 2 is -z, 3 is -x. An offset of (4, 0, -10) has the larger |z| with z negative,
            // so it counts for side 2; a tie of |x| and |z| falls to the z sides. Two per side
            // shows the wave came from all four directions.
            iPerSide[Mathf.Abs(v.x) > Mathf.Abs(v.z) ? (v.x > 0 ? 1 : 3) : (v.z > 0 ? 0 : 2)]++;
        }
        Assert.Equal(new[] { 2, 2, 2, 2 }, iPerSide);

        // The fire wall is still inactive at 3 s and active by 4 s; its first child's y scale then
        // keeps growing, compared one second apart.
        GameObject fireWall = Find("FireWallParent/Pivot/FireWall");
        Assert.False(fireWall.activeSelf);
        Do("wait 1");
        Assert.True(fireWall.activeSelf);
        float fLength = fireWall.transform.GetChild(0).localScale.y;
        Do("wait 1");
        Assert.True(fireWall.transform.GetChild(0).localScale.y > fLength);
        NoErrors();
    }

    [Fact]
    public void ZombiesChaseBackOffEnrageDetonateAndThrow()
    {
        // Half a second into the run, one zombie of each kind is placed at its own spot, plus a
        // second Standard at (-40, 35) beside the Thrower for it to throw.
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 0.5");
        GameObject player = Find("Humans/[0]");
        GameObject standard = Place("Standard", 0f, 35f), charger = Place("Charger", 0f, 11.5f), heavy = Place("Heavy", 20f, 15f);
        GameObject explosive = Place("Explosive", 0f, 25f), thrower = Place("Thrower", -40f, 15f), throwable = Place("Standard", -40f, 35f);

        // A 5-damage hit only triggers the Heavy's hurt animation while it stays calm; the next
        // point switches it to the enraged model at speed 3.75, and a third hit leaves the speed
        // at 3.75, so enraging applies once instead of stacking.
        Do("hit Zombies/Zombie_Heavy(Clone)/Zombie Bullet 5");
        Assert.Contains("ANIM Zombie: trigger trigTookDamage", Log);
        Assert.True(Shown("Zombie_Heavy(Clone)/Zombie/Model_Calm"));
        Do("hit Zombies/Zombie_Heavy(Clone)/Zombie Bullet 1");
        Assert.False(Shown("Zombie_Heavy(Clone)/Zombie/Model_Calm"));
        Assert.True(Shown("Zombie_Heavy(Clone)/Zombie/Model_Enraged"));
        Assert.Equal(3.75f, heavy.GetComponent<UnityEngine.AI.NavMeshAgent>().speed);
        Do("hit Zombies/Zombie_Heavy(Clone)/Zombie Bullet 1");
        Assert.Equal(3.75f, heavy.GetComponent<UnityEngine.AI.NavMeshAgent>().speed);

        // 1.5 s later the Explosive is arming but has not shaken the camera; at 3 s it has
        // detonated and left a Detonation object. Score and stash stay 0, so a detonation pays
        // nothing.
        Do("wait 1.5");
        Assert.Contains("ANIM Zombie: bIsArming = true", Log);
        Assert.DoesNotContain("trigHeavyShake", Log);
        Do("wait 1.5");
        // Unity's == on a destroyed object compares equal to null, which is how the detonated
        // zombie is detected.
        Assert.True(explosive == null);
        Assert.NotNull(Scene.Find("Detonation(Clone)"));
        Assert.Contains("ANIM MainCamera: trigger trigHeavyShake", Log);
        Assert.Equal("0", TextOf("UI/Scoring/InGameScore/Score"));
        Assert.Equal("0", TextOf("UI/Scoring/CoinStash"));

        // The chasers hold a band around the player instead of closing in: Standard and Heavy at 5
        // to 12, the Charger, placed closest, at 3.5 to 8. The Thrower stays beyond 35, while the
        // Standard beside it has been thrown to within 8.
        Assert.InRange(Distance(standard, player), 5f, 12f);
        Assert.InRange(Distance(heavy, player), 5f, 12f);
        Assert.InRange(Distance(charger, player), 3.5f, 8f);
        Assert.Contains("ANIM Zombie: trigger trigThrowEnemy", Log);
        Assert.True(Distance(thrower, player) > 35f);
        Assert.InRange(Distance(throwable, player), 0f, 8f);

        // The blast still burning catches the player.
        Do("touch Humans/[0]/Player Detonation(Clone)", "wait 1.5");
        // Death is judged after the 1.5 s wait: the player's death trigger fires and the banner
        // names the explosive zombie.
        Assert.Contains("ANIM Player: trigger trigDeath", Log);
        Assert.Equal("CAUGHT BY EXPLOSIVE ZOMBIE", TextOf("Banner_KilledBy(Clone)/Content/Text"));
        NoErrors();
    }

    [Fact]
    public void HitsPayCoinsAndScoreAndCountKills()
    {
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 0.5");
        // Each kill shifts the next zombie to index 0, so the hits below reach Standard, Charger,
        // Heavy and then the Thrower in placement order.
        Place("Standard", 0f, 40f);
        Place("Charger", 10f, 40f);
        Place("Heavy", -10f, 40f);
        Place("Thrower", 30f, 40f);
        Place("Standard", 30f, 60f);

        // The Standard survives 2 damage and dies on the third point; a stash of 0 after the first
        // hit shows that damage alone pays nothing. The kill pays 4 coins and 10 score and leaves
        // a DeathFX.
        Do("hit Zombies/[0]/Zombie Bullet 2");
        Assert.Equal("0", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal(5, Zombies.childCount);
        Do("hit Zombies/[0]/Zombie Bullet 1");
        Assert.Equal("4", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal("10", TextOf("UI/Scoring/InGameScore/Score"));
        Assert.NotNull(Scene.Find("DeathFX(Clone)"));
        // Each kind pays at its own rate: the Charger, killed by one PiercingBullet, adds 4.8
        // coins and 15 score (8.8, 25); the Heavy, killed by one BulletSpecial, adds 10 and 40
        // (18.8, 65).
        Do("hit Zombies/[0]/Zombie PiercingBullet 2");
        Assert.Equal("8.8", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal("25", TextOf("UI/Scoring/InGameScore/Score"));
        Do("hit Zombies/[0]/Zombie BulletSpecial 10");
        Assert.Equal("18.8", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal("65", TextOf("UI/Scoring/InGameScore/Score"));

        // After 0.2 s a Bullet of 6 leaves no zombie and adds 13.6 coins and 40 score. Five hit
        // commands give exactly five EnemyHit sounds, one per hit.
        Do("wait 0.2", "hit Zombies/[0]/Zombie Bullet 6");
        Assert.Equal(0, Zombies.childCount);
        Assert.Equal("32.4", TextOf("UI/Scoring/CoinStash"));
        Assert.Equal("105", TextOf("UI/Scoring/InGameScore/Score"));
        Assert.Equal(5, Host.LogLines.Count(s => s == "AUDIO WeaponManager: play Audio/EnemyHit"));

        // Touching the fire wall ends the run; the game_end event reports the 32.4 stash as the
        // whole number 32, with all five kills.
        Do("wait 8", "touch Humans/[0]/Player FireWallParent/Pivot/FireWall");
        Assert.Contains("ANALYTICS game_end {CoinsEarned=32, ZombiesKilled=5, CauseOfDeath=FireWall}", Log);
        NoErrors();
    }

    [Fact]
    public void ClearedWavesLoadTheNextLevelsWithTheirZombieRules()
    {
        // Seed 3 gives a first wave of 8 with no Thrower and fixes the kinds of the later waves.
        Random.InitState(3);
        EnvironmentLoader loader = EnvironmentLoader.instance;
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 3");
        Assert.Equal(8, Zombies.childCount);
        Assert.DoesNotContain("Thrower", ZombieKinds());
        // Kept before the clear: after the load, index 0 of lstLoadedLevels holds the new level,
        // while the start level remains and is checked for its fog changes.
        GameObject levelStart = loader.lstLoadedLevels[0];

        // Clearing the wave loads the next level at z 100 within half a second and advances
        // iNextLevelToLoad to 2. The start level's fog wall goes inactive and a CloudBurst spawns
        // under its DistanceFog.
        KillWave();
        Do("wait 0.5");
        GameObject level = loader.lstLoadedLevels[0];
        Assert.Equal(2, loader.iNextLevelToLoad);
        Assert.Equal(new Vector3(0f, 0f, 100f), level.transform.position);
        Assert.False(levelStart.transform.Find("DistanceFog/Fog0/FogWall").gameObject.activeSelf);
        Assert.NotNull(levelStart.transform.Find("DistanceFog/CloudBurst(Clone)"));
        Assert.Contains("ANIM FogWall: trigger trigLoadInDirection", Log);
        // The new level arrives already filled: a CITY road piece, a weapon pickup and a fish in
        // their spawn points.
        Assert.Equal("CITY_StraightRoad(Clone)", level.transform.Find("Piece1").GetChild(0).name);
        Assert.StartsWith("Pickup_", level.transform.Find("WeaponSpawn0").GetChild(0).name);
        Assert.StartsWith("Fish_", level.transform.Find("FishSpawn").GetChild(0).name);
        // The fire wall is switched off and its parent moved to z 50, halfway between the two
        // levels.
        Assert.False(Shown("FireWallParent/Pivot/FireWall"));
        Assert.Equal(new Vector3(0f, 0f, 50f), Find("FireWallParent").transform.position);
        // The wall kindled on arriving at the first level was still waiting its 3 s; the load dropped it.
        Do("wait 1");
        Assert.False(Shown("FireWallParent/Pivot/FireWall"));

        // 6.5 s on, the player stands at the new level's position, wave 2 holds 12 Standards and
        // the fire wall burns again.
        Do("wait 6.5");
        Assert.Equal(level.transform.position, Find("Humans/[0]").transform.position);
        Assert.Equal("2", TextOf("UI/Scoring/InGameScore/Wave"));
        Assert.Equal(Enumerable.Repeat("Standard", 12), ZombieKinds());
        Assert.True(Shown("FireWallParent/Pivot/FireWall"));

        // Each cleared wave adds four zombies, so wave 3 has 16. The log shows a Thrower refused
        // as too soon, and none is in wave 3.
        KillWave();
        Do("wait 7.5");
        Assert.Equal(3, loader.iNextLevelToLoad);
        Assert.Equal(16, Zombies.childCount);
        Assert.DoesNotContain("Thrower", ZombieKinds());
        Assert.Contains("Unable to spawn thrower zombie, too soon.", Log);

        // By wave 4 the Thrower is allowed and appears.
        KillWave();
        Do("wait 7.5");
        Assert.Equal(4, loader.iNextLevelToLoad);
        Assert.Contains("Thrower", ZombieKinds());
        NoErrors();
    }
}
