using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J01_StartTests : GameTest
{
    [Fact]
    public void SplashPlaysBothVideosThenLoadsTheTitleScreen()
    {
        Scenes.Register();
        SceneManager.LoadScene(Scenes.First);
        Frame();
        var splash = Object.FindObjectOfType<SplashScreens>();
        Run(1f);
        Assert.True(splash.fenrorel.isPlaying);
        Assert.False(splash.morningstar.gameObject.activeSelf);
        Run(3f);
        Assert.False(splash.fenrorel.gameObject.activeSelf);
        Assert.True(splash.morningstar.isPlaying);
        Assert.Equal("SplashScreens", SceneManager.GetActiveScene().name);
        Run(3f);
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
    }
}
