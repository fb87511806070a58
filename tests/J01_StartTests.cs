/*
 * Drives the start of the game from the first registered scene: the splash plays two videos in
 * turn, then the title scene loads and brings the shared services. A second service container then
 * destroys itself, and the first container survives loading another scene.
 */
using Selmenex;
using Selmenex.Achievements;
using Selmenex.UI;
using Selmenex.Utilities;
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
        // At 1 s the first video plays and the second is hidden. By 4 s the first is hidden and
        // the second plays while the splash scene is still active. By 7 s the title scene is
        // active.
        Run(1f);
        Assert.True(splash.fenrorel.isPlaying);
        Assert.False(splash.morningstar.gameObject.activeSelf);
        Run(3f);
        Assert.False(splash.fenrorel.gameObject.activeSelf);
        Assert.True(splash.morningstar.isPlaying);
        Assert.Equal("SplashScreens", SceneManager.GetActiveScene().name);
        Run(3f);
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);

        // The title scene brings the services; the keyboard is the system player's.
        Run(1f);
        var save = SaveGameManager.instance;
        var ui = UIManager.instance;
        var music = MusicManager.instance;
        Assert.True(save && ui && music && AchievementManager.instance && LevelController.instance && ScrapManager.instance
            && AudioManager.instance && RenderCamera.instance && CutsceneController.instance);
        Assert.NotNull(Pad.controllers.Keyboard);
        Assert.True(ui.HUD.gameObject.activeSelf);
        Assert.False(ui.pauseMenu.gameObject.activeSelf);

        // A second copy (another scene's container) destroys itself; the first survives a scene load.
        var copy = Scenes.Services();
        // The copy is gone only after this frame, so Assert.False relies on Unity's bool check of
        // a destroyed object.
        Frame();
        Assert.False(copy);
        Assert.Same(ui, UIManager.instance);
        Assert.Same(save, SaveGameManager.instance);
        Assert.Single(Object.FindObjectsOfType<UIManager>());
        SceneManager.LoadScene("Intro_Cutscene2");
        Frame(2);
        Assert.Equal("Intro_Cutscene2", SceneManager.GetActiveScene().name);
        Assert.Null(Object.FindObjectOfType<TitleScreenManager>());
        Assert.True(ui && save && music && ScrapManager.instance);
        Assert.Same(ui, UIManager.instance);
        // ScrapManager's 100 children survive the scene load with it.
        Assert.Equal(100, ScrapManager.instance.transform.childCount);
    }
}
