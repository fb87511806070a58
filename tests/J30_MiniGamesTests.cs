/*
 * Runs the chase, slide puzzle and prototype car mini-games and checks them through their public
 * fields and the active scene. The chase is built by Arcade.Chase. In the restart case it is also
 * built through a registered scene builder, so scene loads can be counted. The puzzle and the car
 * are built on inactive objects, configured, and only then activated.
 */
using System.Linq;
using Selmenex;
using Selmenex.UI;
using Selmenex.UI.HUD;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J30_MiniGamesTests : GameTest
{
    [Fact]
    public void CarChase()
    {
        Arcade.Services();
        var road = Arcade.Chase();
        Run(2.1f);
        // After 2.1 s the road is at speed 50 and the robot is more than 90 behind.
        Assert.Equal(50, road.velocity, 1);
        Assert.True(road.robotDistance > 90);
        Pad.Press("Fire");
        Run(8f);
        Pad.Release("Fire");
        // Once Fire has been held and then released, the robot closes the gap.
        var gap = road.robotDistance;
        Run(1f);
        Assert.True(road.robotDistance < gap);
        Run(20f);
        // Lasting long enough ends the chase by loading its end scene.
        Assert.Equal("MechaKent_ChaseEnd", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HazardsAtTheCarCostALifeAndTheLastRestartsTheChase()
    {
        Arcade.Services();
        int loads = 0;
        // Counts scene loads, so the restart can be told apart from the first load.
        SceneManager.sceneLoaded += (s, m) => loads++;
        FauxRoad road = null;
        EngineHost.SetBuildOrder("MechaKent_Chase");
        EngineHost.RegisterScene("MechaKent_Chase", () => { Scenes.Level("MechaKent_Chase"); road = Arcade.Chase(); });
        SceneManager.LoadScene("MechaKent_Chase");
        Run(2.1f);
        var health = Get<HealthBar>(UIManager.instance.HUD, "_healthBar");
        Assert.Equal(12, health.Max);
        void Hazard(float x)
        {
            // Each hazard gets a mesh child and an x position. After one frame to start, it is
            // asked to check the car.
            var h = Arcade.Go("Hazard", null).AddComponent<RoadHazard>();
            h.mesh = Arcade.Go("Mesh", h.transform).transform;
            h.transform.position = new Vector3(x, 0);
            Frame();
            h.CheckForDamagePlayer();
        }
        Hazard(5);
        Assert.Equal(12, health.Current);
        Hazard(1);
        // A hazard at x = 5 misses, while one at x = 1 costs 4 of the 12 health. The road then
        // slows to 40 for about a second before returning to 50.
        Assert.Equal(8, health.Current);
        Run(1f);
        Assert.Equal(40, road.velocity, 0);
        Run(1.5f);
        Assert.Equal(50, road.velocity, 1);
        Hazard(-1);
        Hazard(0);
        // Two more hits take health from 8 to 4 and then to 0. Loads is still 1 at this point, and
        // the 2.5 s run that follows brings the reload.
        Assert.Equal(1, loads);
        Run(2.5f);
        Assert.Equal(2, loads);
    }

    [Fact]
    public void SlidePuzzleShiftsWrapAndSolvesOnceThenLocks()
    {
        var root = Scenes.Inactive("Puzzle");
        var puzzle = root.AddComponent<SlidePuzzle>();
        puzzle.width = 3;
        puzzle.height = 2;
        puzzle.pieces = Enumerable.Range(0, 6).Select(i => Arcade.Go("Piece" + i, root.transform).AddComponent<SpriteRenderer>()).ToArray();
        // solveOrder gives the piece each slot holds when the puzzle is solved. The asserted
        // positions fit slot k at x = k % 3 - 1, y = 0.5 - k / 3. So slot 2, holding piece 5, is
        // at (1, 0.5), and slot 5, holding piece 1, is at (1, -0.5).
        puzzle.solveOrder = new[] { 2, 0, 5, 3, 4, 1 };
        puzzle.solveRotation = new[] { 0, 0, 0, 0, 90, 0 };
        int solved = 0;
        puzzle.onSolve.AddListener(() => solved++);
        root.SetActive(true);
        Frame();
        puzzle.ShiftRow(0);
        puzzle.ShiftColumn(2);
        Frame();
        Assert.Equal(0, solved);
        // The puzzle counts as solved only after this rotation plus one second, and onSolve fires
        // once.
        puzzle.Rotate(10);
        Run(1f);
        Assert.Equal(1, solved);
        Assert.Equal(new Vector3(1, 0.5f), puzzle.pieces[5].transform.localPosition);
        Assert.Equal(new Vector3(1, -0.5f), puzzle.pieces[1].transform.localPosition);
        Assert.Equal(90, puzzle.pieces[4].transform.localEulerAngles.z, 1);
        puzzle.ShiftRow(1);
        // Reset returns piece 2 to slot 2 at (1, 0.5) without firing onSolve again.
        puzzle.Reset();
        Run(1f);
        Assert.Equal(1, solved);
        Assert.Equal(new Vector3(1, 0.5f), puzzle.pieces[2].transform.localPosition);
    }

    [Fact]
    public void PrototypeCarAndRoadDrawing()
    {
        var car = Scenes.Inactive("Car");
        var body = car.AddComponent<Rigidbody>();
        car.AddComponent<Animator>();
        car.AddComponent<CarController>();
        var drawn = Scenes.Inactive("Road");
        var canvas = Arcade.Go("Canvas", drawn.transform).AddComponent<UnityEngine.UI.RawImage>();
        var road = drawn.AddComponent<FauxRoadTexture2D>();
        road.canvas = canvas;
        road.roadTexture = new Texture2D(4, 4);
        for (int i = 0; i < 16; i++) road.roadTexture.SetPixel(i % 4, i / 4, Color.red);
        car.SetActive(true);
        drawn.SetActive(true);
        Pad.Press("Jump");
        Run(2f);
        // Holding Jump for 2 s brings the car to speed 4.
        Assert.Equal(4, body.velocity.magnitude, 3);
        Pad.SetAxis("Horizontal", 1);
        Run(1.5f);
        // Steering right turns the car to face +x, and the same speed is carried along the x axis.
        Assert.Equal(90, car.transform.eulerAngles.y, 0);
        Assert.Equal(4, body.velocity.x, 2);
        var image = (Texture2D)canvas.texture;
        // The 4 × 4 red texture is drawn into a 426 × 240 image. The bottom-left pixel and the
        // middle column halfway up are red, while the left edge halfway up and the top row are
        // clear.
        Assert.Equal((426, 240), (image.width, image.height));
        Assert.Equal(Color.red, image.GetPixel(0, 0));
        Assert.Equal(Color.clear, image.GetPixel(0, 119));
        Assert.Equal(Color.red, image.GetPixel(213, 119));
        Assert.Equal(Color.clear, image.GetPixel(213, 239));
    }
}
