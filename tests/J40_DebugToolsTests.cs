/*
 * Checks the development helpers. These are a key that steps through scenes in build order, the
 * debug save slot used when a scene is entered without a chosen slot, and inspector toggles that
 * fire once. The rest cover editor-only objects that remove themselves, the trailer pan,
 * fake-level setup and the demo end screen. Each test builds objects on the fly, advances frames
 * or seconds, then inspects scenes, flags and components. PressL holds L for three frames before
 * releasing it.
 */
using Selmenex;
using Selmenex.UI;
using Selmenex.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Stage;

public class J40_DebugToolsTests : GameTest
{
    static void PressL()
    {
        EngineHost.PressKey(KeyCode.L);
        Frame(3);
        EngineHost.ReleaseKey(KeyCode.L);
    }

    [Fact]
    public void PressingLLoadsTheNextSceneInBuildOrder()
    {
        EngineHost.SetBuildOrder("SplashScreens", "TitleScreen", "Level_1-1");
        foreach (var scene in new[] { "SplashScreens", "TitleScreen", "Level_1-1" })
            EngineHost.RegisterScene(scene, () => Obj("Debug").AddComponent<LoadLevelOnPress>());
        SceneManager.LoadScene("TitleScreen");
        Frame();
        PressL();
        Assert.Equal("Level_1-1", SceneManager.GetActiveScene().name);
        // From the last scene in build order, the key wraps around to the first.
        PressL();
        Assert.Equal("SplashScreens", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AScenePlayedWithoutASlotGetsTheDebugSlotsAbilities()
    {
        var player = Enter("Test", debugSlot: true);
        // Entering with the debug slot makes it the active slot, which unlocks all four abilities,
        // sets max health to 40 and sets the engineer flag. After NewGame(1), the next scene uses
        // an ordinary slot with side dash locked and 12 health.
        Assert.Same(SaveGameManager.debugSlot, SaveGameManager.activeSlot);
        Assert.True(player.allowDoubleJump && player.allowGroundPound && player.allowSideDash && player.allowRocketBoost);
        Assert.Equal(40f, player.maxHealth);
        Assert.True(SaveGameManager.GetBool("Hub.HasMetEngineer"));
        SaveGameManager.instance.NewGame(1);
        player = Enter("Test2");
        Assert.False(player.allowSideDash);
        Assert.Equal(12f, player.maxHealth);
    }

    [Fact]
    public void InspectorTestTogglesFireOnce()
    {
        Enter();
        int calls = 0, played = 0;
        var tester = Obj("MethodTester").AddComponent<MethodTester>();
        tester.method.AddListener(() => calls++);
        // Setting test to true works as a one-shot trigger. A second later the listener has run
        // once and the flag is cleared, and the cutscene controller has likewise played its active
        // cutscene once and is no longer showing.
        tester.test = true;
        var controller = CutsceneController.instance;
        controller.activeCutscene = Scripted("Test", Do(() => played++));
        controller.test = true;
        Run(1f);
        Assert.Equal(1, calls);
        Assert.False(tester.test);
        Assert.Equal(1, played);
        Assert.False(controller.showing);
    }

    [Fact]
    public void EditorOnlyToolsLeaveAndTheVersionShows()
    {
        var timer = Inactive("DebugTimer");
        timer.AddComponent<Text>();
        timer.AddComponent<DebugTimer>();
        timer.SetActive(true);
        var version = Obj("Version").AddComponent<Text>();
        version.gameObject.AddComponent<VersionNumber>();
        var first = Obj("DebugManager").AddComponent<DebugManager>();
        var second = Obj("DebugManager").AddComponent<DebugManager>();
        Frame();
        // Unity's overloaded equality reports destroyed objects as null, so these checks find the
        // timer and the second DebugManager removed after one frame. The first DebugManager stays
        // the instance and is still alive after a scene load.
        Assert.True(timer == null);
        Assert.Equal("Version 1.0.0.0", version.text);
        Assert.Same(first, DebugManager.instance);
        Assert.True(second == null);
        SceneManager.LoadScene("Level_1-1");
        Frame();
        Assert.True(first != null);
    }

    [Fact]
    public void TrailerPannerHidesThePlayerAndHudOnceTheTubeIsGoneThenPans()
    {
        TrailerPanner panner = null;
        var player = Enter("2-1", level =>
        {
            // noIntro is turned off so the level plays its entry tube, which the panner waits on
            // before hiding anything.
            level.GetComponent<Level>().noIntro = false;
            panner = Obj("TrailerPanner", level).AddComponent<TrailerPanner>();
            panner.panVector = new Vector2(2, 0);
        });
        Run(2.5f);
        var tube = Object.FindObjectOfType<LevelEnterTube>();
        Assert.True(tube != null);
        Assert.Equal(player.transform.position, panner.resetVector);
        // Spawning and finishing the tube by hand ends the intro, and two frames later the player
        // and HUD are hidden.
        tube.SpawnSelmenex();
        tube.OnFinish();
        Frame(2);
        Assert.False(player.gameObject.activeSelf);
        Assert.False(UIManager.instance.HUD.gameObject.activeSelf);
        var x = player.transform.position.x;
        Run(1f);
        // A panVector of (2, 0) moves the player 2 units in x over one second, compared to one
        // decimal place.
        Assert.Equal(x + 2, player.transform.position.x, 1);
    }

    [Fact]
    public void AFakeLevelSetsTheCameraZoneRenderAndControls()
    {
        var player = Enter("Intro", level =>
        {
            var zone = Obj("EnterBounds", level).AddComponent<CameraZone>();
            zone.transform.position = new Vector3(30, 0, 0);
            zone.boundsTrigger = zone.gameObject.AddComponent<BoxCollider2D>();
            zone.boundsTrigger.size = new Vector2(20, 10);
            var fake = Obj("FakeLevel", level).AddComponent<FakeLevel>();
            fake.enterBounds = zone;
            fake.camera2X = true;
            var rc = RenderCamera.instance;
            // A Render2X material is copied from the plane's current material when none is set, so
            // camera2X has a material to switch to.
            if (!rc.render2X) rc.render2X = new Material(rc.renderPlane.material) { name = "Render2X" };
        });
        // The active camera bounds match the zone's trigger, with centre (30, 0, 0) and size 20 by
        // 10, and zero depth for the 2D collider.
        Assert.Equal(new Bounds(new Vector3(30, 0, 0), new Vector3(20, 10, 0)), TargetCamera.instance.activeBounds);
        // StartsWith allows for the suffix Unity appends to a material's name when it is instanced
        // through the renderer.
        Assert.StartsWith("Render2X", RenderCamera.instance.renderPlane.material.name);
        Assert.True(player.enableInput);
    }

    [Fact]
    public void TheDemoEndScreenReturnsToTheSplashScreensAfterElevenSeconds()
    {
        EngineHost.RegisterScene("ConBuildEnd", () => { Scenes.Services(); Obj("EndScreen").AddComponent<ConBuildEndScreenManager>(); });
        SceneManager.LoadScene("ConBuildEnd");
        Frame(2);
        // The screen fades in within two frames, starts fading out at 10 seconds and loads the
        // splash screens one second later, 11 seconds in all.
        Assert.True(Plays(RenderCamera.instance.renderPlane, "FadeIn"));
        Run(10f);
        Assert.True(Plays(RenderCamera.instance.renderPlane, "FadeOut"));
        Assert.Equal("ConBuildEnd", SceneManager.GetActiveScene().name);
        Run(1f);
        Assert.Equal("SplashScreens", SceneManager.GetActiveScene().name);
    }
}
