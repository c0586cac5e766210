/*
 * Checks that the first launch and a relaunch both open the home screen with zero coins and high
 * score, the menu music, the camera shake, the player's customisation target and the logo.
 */
using System.IO;
using Xunit;

public class LaunchTests : SceneTest
{
    [Fact]
    public void FirstAndNextLaunchShowTheHomeScreen()
    {
        // Exactly one save file must exist before the first pass.
        Assert.Single(Directory.GetFiles(strDataDir, "*SaveData.txt"));
        for (int i = 0; i < 2; i++)
        {
            // The second pass launches again and must find the same home state.
            if (i == 1)
                Launch();
            Assert.True(Shown("UI/Home"));
            Assert.Equal("0", TextOf("UI/Scoring/CoinStash"));
            Assert.Equal("0", TextOf("UI/Scoring/MainMenuScore/HighScore"));
            Assert.Contains("AUDIO BGMusic: play Audio/Music_MainMenu", Log);
            Assert.Contains("ANIM MainCamera: trigger trigLightShake", Log);
            Assert.True(Shown("Characters/Humans/Runner(Clone)/Player/Customisation/CustomisationTarget(Clone)"));
            Assert.True(Shown("Level_Start(Clone)/Logo/ZRLogo"));
            NoErrors();
        }
    }
}
