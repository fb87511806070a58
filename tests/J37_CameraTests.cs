/*
 * Checks the follow camera's zone clamping and zone transitions, and the render plane's transition
 * states and first-frame hiding after a load. It also covers small display helpers: sprite
 * numbers, control-name text, the minimap and camera shake. Each test builds only what it needs
 * and steps frames before reading results.
 */
using CreativeSpore.SuperTilemapEditor;
using Selmenex;
using Selmenex.UI;
using Selmenex.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Stage;

public class J37_CameraTests : GameTest
{
    [Fact]
    public void CameraFollowsThePlayerStopsAtTheZoneEdgeAndEasesIntoANewZone()
    {
        var player = Enter();
        var cam = TargetCamera.instance.transform;
        // Moves the player 0.1 per frame for 100 frames, 10 units in all, before the camera gets
        // time to catch up.
        for (int i = 0; i < 100; i++) { player.transform.position += new Vector3(0.1f, 0, 0); Frame(); }
        Run(0.5f);
        Assert.InRange(cam.position.x - player.transform.position.x, -1f, 1f);
        player.transform.position = new Vector3(49, 0, 0);
        Run(0.5f);
        // At player x 49, the camera stops at 50 less 6.65625 instead of following.
        Assert.Equal(50f - 6.65625f, cam.position.x, 3);

        var zone = Inactive("Zone");
        zone.transform.position = new Vector3(70, 0, 0);
        var bounds = zone.AddComponent<LevelCameraBounds>();
        // A linear curve makes the easing between zones proportional to time.
        bounds.transition.transition = AnimationCurve.Linear(0, 0, 1, 1);
        zone.SetActive(true);
        Frame();
        player.transform.position = new Vector3(66, 0, 0);
        EngineHost.Send(zone, "OnTriggerEnter2D", player.collider);
        Frame(30);
        // Thirty frames after entering the new zone, the camera is still between the two
        // positions.
        Assert.InRange(cam.position.x, 44f, 69f);
        Run(1f);
        // A second later it has settled at 70 less 0.34375, on y 0.
        Assert.Equal(70f - 0.34375f, cam.position.x, 3);
        Assert.Equal(0f, cam.position.y, 3);
    }

    [Theory]
    [InlineData(TransitionType.Fade, TransitionDirection.In, "FadeIn", false)]
    [InlineData(TransitionType.Steps, TransitionDirection.Out, "Transition_StepOut", true)]
    public void RenderTransitionsPlayTheirStateAndShowLoadingOnTheWayOut(TransitionType type, TransitionDirection direction, string state, bool loading)
    {
        Scenes.Services();
        Frame();
        RenderCamera.Transition(type, direction);
        Frame();
        Assert.True(Plays(RenderCamera.instance.renderPlane, state));
        // Fade In runs without the loading animation; Steps Out turns it on.
        Assert.Equal(loading, UIManager.instance.loadingAnim.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("Level_1-2", false)]
    [InlineData("MechaKent_ChaseStart", true)]
    public void TheRenderPlaneHidesTheFirstFrameOfANewSceneButTheChaseStart(string scene, bool shownFirstFrame)
    {
        Scenes.Services();
        Frame();
        var plane = RenderCamera.instance.renderPlane;
        SceneManager.LoadScene(scene);
        Frame();
        // On the first frame after loading, the plane is off for ordinary scenes and on for
        // MechaKent_ChaseStart; by the next frame it is on for both.
        Assert.Equal(shownFirstFrame, plane.enabled);
        Frame();
        Assert.True(plane.enabled);
    }

    [Fact]
    public void PresentationHelpersShowNumbersButtonNamesTheMapAndShakeOnScreenOnly()
    {
        Enter();
        var number = Obj("Counter").AddComponent<SpriteNumber>();
        number.digits = new Sprite[10];
        for (int i = 0; i < 10; i++) number.digits[i] = Scenes.Blank("digit" + i);
        number.places = new SpriteRenderer[4];
        for (int i = 0; i < 4; i++) number.places[i] = Obj("Place" + i, number.transform).AddComponent<SpriteRenderer>();
        // Places are filled lowest digit first: 305 puts 5, 0 and 3 in places 0 to 2, and the
        // unused fourth place is deactivated.
        number.SetNumber(305);
        Assert.Equal(new[] { "digit5", "digit0", "digit3" }, System.Array.ConvertAll(number.places[..3], p => p.sprite.name));
        Assert.False(number.places[3].gameObject.activeSelf);

        Press("Jump");
        var sign = Inactive("Sign");
        sign.AddComponent<TextMeshPro>().text = "Press [JUMP] to jump, [PAUSE] to pause";
        sign.AddComponent<ReplaceControlText>();
        sign.SetActive(true);
        // Enabling the sign replaces each bracketed action with its key name.
        Assert.Equal("Press SPACE to jump, ESCAPE to pause", sign.GetComponent<TextMeshPro>().text);

        var map = Inactive("Minimap");
        map.AddComponent<SpriteRenderer>();
        var minimap = map.AddComponent<Minimap>();
        minimap.tilemap = Obj("Tilemap").AddComponent<STETilemap>();
        minimap.tilemap.SetTile(0, 0, new Tile());
        minimap.tilemap.SetTile(2, 1, new Tile());
        minimap.screenLight = Obj("ScreenLight", map.transform).AddComponent<SpriteRenderer>();
        map.SetActive(true);
        Frame();
        var tex = map.GetComponent<SpriteRenderer>().sprite.texture;
        Assert.Equal(minimap.tileColor, tex.GetPixel(0, 0));
        Assert.Equal(minimap.tileColor, tex.GetPixel(2, 1));
        // Tiles at (0, 0) and (2, 1) get the tile color, and the pixel at (1, 1) gets the screen
        // color.
        Assert.Equal(minimap.screenColor, tex.GetPixel(1, 1));

        var far = Obj("FarCrate").AddComponent<CameraShake>();
        far.transform.position = new Vector3(30, 0, 0);
        var near = Obj("NearCrate").AddComponent<CameraShake>();
        var cam = TargetCamera.instance.transform;
        Frame();
        var still = cam.position;
        far.Shake();
        Frame(5);
        // The crate at x 30 shakes without moving the camera for five frames; the crate at the
        // origin moves it on the next frame.
        Assert.Equal(still, cam.position);
        near.Shake();
        Frame();
        Assert.NotEqual(still, cam.position);
    }
}
