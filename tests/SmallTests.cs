/*
 * Smaller scene tests for the settings fish toggle and sign-in, one-time tutorials, background
 * music through play, pause and ads, the home screen frame-time label, joysticks and per-platform
 * help text, the effects of a run, the rain trigger, TimedSelfDestruct, arrow-key wheel spin and
 * the post-processing MaterialFactory. Like the shop tests, they drive the scene through Do
 * commands and check paths, texts, log lines and components. Shows captures what the host prints
 * for a show command, so component summaries can be matched as text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class SmallTests : SceneTest
{
    /// <summary>
    /// Exact whole-line matches, counted with LINQ.
    /// </summary>
    static int Count(string strLine) => Host.LogLines.Count(s => s == strLine);

    static Animator AnimatorOf(Transform transform) => transform.GetComponent<Animator>();

    // What the host's `show PATH` prints.
    static string Shows(string strPath)
    {
        // Console.Out is swapped for a StringWriter and restored in finally, so an exception from
        // Do still leaves later output going to the real console.
        System.IO.TextWriter previous = Console.Out;
        System.IO.StringWriter writer = new System.IO.StringWriter();
        Console.SetOut(writer);
        try { Do("show " + strPath); }
        finally { Console.SetOut(previous); }
        return writer.ToString();
    }

    [Fact]
    public void SettingsRemoveAndRespawnFishAndFollowSignIn()
    {
        Do("click UI/Settings/Panel GameObject.SetActive true", "click UI/Settings/Panel/FishToggle SettingsMenu.ToggleFish");
        // Switching fish off empties FishSpawn at once.
        Assert.Equal(0, Find("Level_Start(Clone)/FishSpawn").transform.childCount);

        Launch();
        Do("click UI/Settings/Panel GameObject.SetActive true");
        // The off state survives a relaunch: no fish spawn and the toggle reads off.
        Assert.Equal(0, Find("Level_Start(Clone)/FishSpawn").transform.childCount);
        Assert.False(Find("UI/Settings/Panel/FishToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
        // After the call that passes true, exactly one fish is spawned again.
        Do("click UI/Settings/Panel/FishToggle SettingsMenu.ToggleFish", "click UI/Settings/Panel/FishToggle SettingsMenu.ToggleFish true");
        Assert.Equal(1, Find("Level_Start(Clone)/FishSpawn").transform.childCount);

        // "signin on" lets sign-in succeed, after which sign-in and sign-out buttons swap, and
        // swap back on sign-out.
        Do("signin on", "click UI/Settings/Panel/SignInButton GameServicesHandler.AndroidSignIn");
        Assert.True(Shown("UI/Settings/Panel/SignOutButton") && !Shown("UI/Settings/Panel/SignInButton"));
        Do("click UI/Settings/Panel/SignOutButton GameServicesHandler.AndroidSignOut");
        Assert.True(Shown("UI/Settings/Panel/SignInButton") && !Shown("UI/Settings/Panel/SignOutButton"));
        NoErrors();
    }

    [Fact]
    public void EachTutorialShowsTheFirstTimeOnly()
    {
        Do("click UI/Home/PowerUpsButton UIManager.ShowPowerUpMenu");
        Assert.True(Shown("UI/Tutorials/Powerups"));
        Do("click UI/Tutorials/Powerups GameObject.SetActive false", "click UI/PowerUps/BackButton UIManager.HidePowerUpMenu",
            "click UI/Home/PowerUpsButton UIManager.ShowPowerUpMenu");
        // Once closed, the power-ups tutorial stays hidden on reopening, and still after a
        // relaunch, while the loot tutorial shows on its own first visit.
        Assert.False(Shown("UI/Tutorials/Powerups"));

        Launch();
        Do("click UI/Home/PowerUpsButton UIManager.ShowPowerUpMenu");
        Assert.False(Shown("UI/Tutorials/Powerups"));
        Do("click UI/PowerUps/BackButton UIManager.HidePowerUpMenu", "click UI/Home/LootboxButton UIManager.GoToLootboxScreen");
        Assert.True(Shown("UI/Tutorials/LootScreen"));
        NoErrors();
    }

    [Fact]
    public void MusicFollowsPlayAndAnAdMutesIt()
    {
        // Seed 1 gives the same run as the shop tests' Die.
        UnityEngine.Random.InitState(1);
        AudioSource music = Find("BGMusic").GetComponent<AudioSource>();
        // Main-menu music plays once at launch, and in-game music once when play starts.
        Assert.Equal(1, Count("AUDIO BGMusic: play Audio/Music_MainMenu"));
        Do("click UI/Home/PlayButton UIManager.BeginGame");
        Assert.Equal(1, Count("AUDIO BGMusic: play Audio/Music_InGame"));

        // Losing focus during play and pausing switches to the paused clip at volume 0.6.
        Do("wait 6", "focus off", "click UI/PauseMenu BGMusic.BGMusicPaused", "click UI/PauseMenu/ResumeButton GameOverseer.ToggleTime 2");
        Assert.Equal("Audio/Music_Paused", music.clip.name);
        Assert.Equal(0.6f, music.volume);
        // Two resume calls still give only one more in-game play, two in all with the first, and
        // after 4 seconds the volume is back to 1.
        Do("click UI/PauseMenu/ResumeButton BGMusic.BGMusicInGame", "click UI/PauseMenu/ResumeButton BGMusic.BGMusicInGame",
            "click UI/PauseMenu GameObject.SetActive false", "wait 4");
        Assert.Equal(1f, music.volume);
        Assert.Equal(2, Count("AUDIO BGMusic: play Audio/Music_InGame"));

        Do("touch Zombies/[0]/Zombie Humans/[0]/Player", "wait 3",
            "click UI/DeathScreen/Banners/Banner_RewardedAdLootbox(Clone)/Content/PixelButton DeathScreenBanner.ShowRewardedVideo FreeGift",
            "click GDPR/PrepPanel/NextButton Classy_GDPR.LoadNextPanel", "click GDPR/PrepPanel GameObject.SetActive false",
            "click GDPR/Dialog/Main/YesButton Classy_GDPR.onYesClick", "click GDPR/Dialog/CloseButton Classy_GDPR.onCloseClick", "wait 1");
        // Joining the filtered lines in log order shows that the mute starts before the video and
        // ends after it.
        string strAd = string.Join("|", Host.LogLines.Where(s => s.StartsWith("AUDIO BGMusic: mute") || s.StartsWith("ADS: show")));
        Assert.Equal("AUDIO BGMusic: mute on|ADS: show rewarded video FreeGift|AUDIO BGMusic: mute off", strAd);
        Assert.False(music.mute);
        // With ad showing switched off in the scene the gift comes without an ad, and the music plays on.
        AdManager.instance.bCanShowAds = false;
        Do("click AdManager AdManager.ShowRewardedVideo FreeGift", "wait 1");
        // The gift still counts, making the total 2, and the music is never muted.
        Assert.Equal("2", TextOf("UI/LootboxScreen/Count"));
        Assert.False(music.mute);

        Do("click UI/DeathScreen/RestartButton GameOverseer.RestartLevel", "click UI/DeathScreen/RestartButton UIManager.EndGame");
        // After the restart the loot box button signals an available loot box.
        Assert.Equal("trigLootboxAvailable", AnimatorOf(Find("UI/Home/LootboxButton").transform).LastTrigger);
        NoErrors();
    }

    [Fact]
    public void HomeScreenDrawsFpsMovesJoysticksAndShowsHelpByPlatform()
    {
        Do("wait 2");
        // The single GUI label must read "N.N ms (N fps)", with the fps within 1 of 30; the label
        // is the failure message.
        Match fps = Regex.Match(GUI.Labels.Single(), @"^(\d+\.\d) ms \((\d+) fps\)$");
        Assert.True(fps.Success && Math.Abs(int.Parse(fps.Groups[2].Value) - 30) <= 1, GUI.Labels.Single());
        Assert.Equal("trigNoLootboxAvailable", AnimatorOf(Find("UI/Home/LootboxButton").transform).LastTrigger);

        // The middle tap at x 900 moves neither joystick; only the left and right taps log a move.
        Do("tap 100 500", "tap 900 500", "tap 1800 400");
        Assert.Equal(new[] { "JOYSTICK JoystickLeft: moved to (100, 500)", "JOYSTICK JoystickRight: moved to (1800, 400)" },
            Host.LogLines.Where(s => s.StartsWith("JOYSTICK")));

        // The SetLogoInactive animation event hides the logo.
        Do("event Level_Start(Clone)/Logo/ZRLogo SetLogoInactive");
        Assert.False(Shown("Level_Start(Clone)/Logo"));

        Do("click UI/Settings/Panel GameObject.SetActive true");
        Assert.StartsWith("TO ENABLE GAME SERVICES ON ANDROID", TextOf("UI/Settings/Panel/HowToEnableGameServices"));
        Launch();
        // The platform is set after Launch and before settings open, so the help text picks iOS;
        // the editor gets the plain title.
        Host.SetPlatform(RuntimePlatform.IPhonePlayer);
        Do("click UI/Settings/Panel GameObject.SetActive true");
        Assert.StartsWith("TO ENABLE GAME SERVICES ON iOS", TextOf("UI/Settings/Panel/HowToEnableGameServices"));
        Launch();
        Host.SetPlatform(RuntimePlatform.WindowsEditor);
        Do("click UI/Settings/Panel GameObject.SetActive true");
        Assert.Equal("GAME SERVICES", TextOf("UI/Settings/Panel/HowToEnableGameServices"));
        NoErrors();
    }

    [Fact]
    public void ARunShrinksShadowsClearsFogAndEndsTimedEffects()
    {
        UnityEngine.Random.InitState(4);
        Do("click UI/Home/PlayButton UIManager.BeginGame", "wait 8");
        // Lifting the zombie 10 units makes its shadow scale (1, 0.5, 1) after 0.1 seconds.
        Find("Zombies/[0]/Zombie").transform.localPosition = new Vector3(0f, 10f, 0f);
        Do("wait 0.1");
        Assert.Equal(new Vector3(1f, 0.5f, 1f), Find("Zombies/[0]/Shadow").transform.localScale);

        // Eight hits of 500 kill the zombie, leaving a DeathFX clone.
        for (int i = 0; i < 8; i++)
            Do("hit Zombies/[0]/Zombie Bullet 500");
        Assert.NotNull(Scene.Find("/DeathFX(Clone)"));
        Do("wait 0.5");
        EnvironmentLoader loader = EnvironmentLoader.instance;
        int iDirection = loader.iLoadInDirection;
        // The new level is at index 0 and the old at 1. The old fog child at iDirection goes off
        // and the new fog triggers the opposite side, for example direction 1 gives child 3.
        Transform oldFog = loader.lstLoadedLevels[1].transform.Find("DistanceFog"), newFog = loader.lstLoadedLevels[0].transform.Find("DistanceFog");
        Assert.False(oldFog.GetChild(iDirection).GetChild(0).gameObject.activeSelf);
        Assert.Equal("trigLoadInDirection", AnimatorOf(newFog.GetChild((iDirection + 2) % 4).GetChild(0)).LastTrigger);
        Transform burst = oldFog.Find("CloudBurst(Clone)");
        // The cloud burst faces the load direction, 90 degrees about Y per step.
        Assert.Equal(Quaternion.Euler(0f, 90f * iDirection, 0f).eulerAngles, burst.rotation.eulerAngles);

        Do("wait 2");
        // After two seconds Unity's == null shows the burst was destroyed; the DeathFX is gone
        // too.
        Assert.True(burst == null);
        Assert.Null(Scene.Find("/DeathFX(Clone)"));
        NoErrors();
    }

    [Fact]
    public void RainGetsTheKillBoxAndATimedObjectDeactivatesForReuse()
    {
        // The rain particle trigger's first collider is the FloorKillBox BoxCollider itself.
        Assert.Same(Find("FloorKillBox").GetComponent<BoxCollider>(), Find("Rain").GetComponent<ParticleSystem>().trigger.GetCollider(0));
        Assert.Contains("Rain [trigger: Scene/FloorKillBox]", Shows("Rain"));

        // The object is made inactive so fTimeRemaining is set before the component first runs.
        GameObject timed = Scene.Make("Timed", Scene.Root, false);
        timed.AddComponent<TimedSelfDestruct>().fTimeRemaining = 1f;
        timed.SetActive(true);

        // When time runs out the object is only deactivated, not destroyed.
        Do("wait 1");
        Assert.False(timed.activeSelf);
        // Reactivating restarts the full one-second timer: on after 0.5 seconds, off after 1.1,
        // and the object still exists.
        timed.SetActive(true);
        Do("wait 0.5");
        Assert.True(timed.activeSelf);
        Do("wait 0.6");
        Assert.False(timed.activeSelf);
        Assert.True(timed != null);
        NoErrors();
    }

    [Fact]
    public void HoldingAnArrowSpinsTheWheelAndClampsItsMotionAmount()
    {
        // The renderer's material instance is read, so the shader value set on the wheel can be
        // seen.
        Material material = Scene.Wheel.GetComponent<Renderer>().material;
        // Half a second of up arrow gives 0.1, to three decimals; two seconds clamp at 0.25, and
        // five seconds of down arrow at -0.25.
        Do("key UpArrow 0.5");
        Assert.Equal(0.1f, material.GetFloat("_MotionAmount"), 3);
        Do("key UpArrow 2");
        Assert.Equal(0.25f, material.GetFloat("_MotionAmount"));
        Assert.Contains("Wheel {_MotionAmount=0.25}", Shows("Wheel"));
        Assert.NotEqual(Quaternion.identity, Scene.Wheel.transform.rotation);
        Do("key DownArrow 5");
        Assert.Equal(-0.25f, material.GetFloat("_MotionAmount"));
        NoErrors();
    }

    [Fact]
    public void MaterialFactoryMakesOneMaterialPerShaderAndDisposesThem()
    {
        MaterialFactory factory = new MaterialFactory();
        Material bloom = factory.Get("Hidden/Post FX/Bloom");
        // The name is "PostFX - " plus the last part of the shader path, for example "Hidden/Post
        // FX/Bloom" gives "PostFX - Bloom" and "Standard" gives "PostFX - Standard".
        Assert.Equal("PostFX - Bloom", bloom.name);
        Assert.Same(Shader.Find("Hidden/Post FX/Bloom"), bloom.shader);
        Assert.Equal(HideFlags.DontSave, bloom.hideFlags);
        // A second Get for the same shader returns the cached material.
        Assert.Same(bloom, factory.Get("Hidden/Post FX/Bloom"));
        Assert.Equal("PostFX - Standard", factory.Get("Standard").name);
        // A shader that cannot be found throws ArgumentException.
        Assert.Throws<ArgumentException>(() => factory.Get("Hidden/Post FX/Missing"));

        // Dispose destroys the cached materials, and a later Get makes a new one.
        factory.Dispose();
        Assert.True(bloom == null);
        Material again = factory.Get("Hidden/Post FX/Bloom");
        Assert.True(again != null && !ReferenceEquals(again, bloom));
    }
}
