using Xunit;

public class LaunchTests : SceneTest
{
    [Fact]
    public void FirstLaunchShowsTheHomeScreen()
    {
        Assert.True(Shown("UI/Home"));
        Assert.Equal("0", TextOf("UI/Scoring/CoinStash"));
        Assert.Contains("AUDIO BGMusic: play Audio/Music_MainMenu", Log);
        NoErrors();
    }
}
