/*
 * Tests doors that move the player inside a scene or into another scene, and tubes that carry the
 * player piece by piece. Doors fills the shared static fields door and target, so a test that
 * reads them must build its level with Doors. Ride pushes the pad, fakes a collision with the
 * tube's entry piece, then steps frames at 60 per second and records the index of each piece whose
 * position equals the player's, skipping repeats, so it returns the order of pieces visited.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J21_DoorsAndTubesTests : GameTest
{
    /// <summary>
    /// Static so the level-building lambda can fill them and the test body can read them; each call
    /// to Doors overwrites them.
    /// </summary>
    static Door door, target;

    static void Doors(Transform r)
    {
        door = Hub.Doorway(r, "DoorA", 2);
        target = Hub.Doorway(r, "DoorB", 30);
        door.target = target;
        // Only the target has a camera zone, so arriving through it switches the camera's bounds.
        target.newCameraZone = Hub.Zone(r, "ZoneB", 30, 12);
        // After exiting, the player walks right and ends near x = 31.
        target.exitWalkVector = Vector3.right;
        // Both events are created here because the tests add listeners to them.
        door.onEnter = new UnityEngine.Events.UnityEvent();
        target.onExit = new UnityEngine.Events.UnityEvent();
    }

    [Fact]
    public void ADoorWalksThePlayerInAndOutOfItsTargetDoor()
    {
        InLevel.Start("1-1", Doors);
        bool entered = false, exited = false;
        door.onEnter.AddListener(() => entered = true);
        target.onExit.AddListener(() => exited = true);
        var player = Player.instance;
        player.transform.position = new Vector3(1.5f, 0, 0);
        Hub.Stay(door, 2);
        Assert.True(door.speechBubble.showing);
        Hub.Press(door, "Interact");
        Assert.True(entered);
        Assert.False(player.enableInput);
        // By 0.8 s the player stands at the door's x and is hidden, by 1.3 s is at the target, and
        // by 2.8 s is visible again with input back and the game not paused.
        Run(0.8f);
        Assert.Equal(2, player.transform.position.x, 3);
        Assert.False(player.GetComponent<SpriteRenderer>().enabled);
        Run(0.5f);
        Assert.Equal(30, player.transform.position.x);
        Assert.Equal(target.newCameraZone.bounds, TargetCamera.instance.activeBounds);
        Run(1.5f);
        Assert.True(exited);
        Assert.True(player.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(31, player.transform.position.x, 2);
        Assert.True(player.enableInput);
        Assert.False(LevelController.instance.paused);
    }

    [Fact]
    public void ADoorToAnotherSceneHandsThePlayerToTheDoorWithItsId()
    {
        EngineHost.RegisterScene("Level_1-3", () => Scenes.Level("1-3", r =>
        {
            r.GetComponent<Level>().noIntro = true;
            var exit = Hub.Doorway(r, "Pipe", 20);
            // The matching uniqueID on both sides picks the door in the new scene that receives
            // the player; the static transition ID is null again once the exit is done.
            exit.uniqueID = "pipe";
            exit.exitJumpVector = new Vector3(0, 5, 0);
        }));
        InLevel.Start("1-1", r =>
        {
            var d = Hub.Doorway(r, "Pipe", 2);
            d.loadSceneOnEnter = "Level_1-3";
            d.uniqueID = "pipe";
            // With requireInput off, standing at the door is enough to use it.
            d.requireInput = false;
        });
        Player.instance.transform.position = new Vector3(1.5f, 0, 0);
        Hub.Stay(Object.FindObjectOfType<Door>());
        Run(1.5f);
        Assert.Equal("Level_1-3", SceneManager.GetActiveScene().name);
        var player = Player.instance;
        Assert.Equal(20, player.transform.position.x);
        Assert.False(player.GetComponent<SpriteRenderer>().enabled);
        Run(1.5f);
        Assert.True(player.GetComponent<SpriteRenderer>().enabled);
        Assert.True(player.enableInput);
        Assert.Null(Door.TransitioningDoorID);
    }

    static List<int> Ride(Tube tube, float horiz, float seconds)
    {
        var pieces = tube.tubePieces;
        var seen = new List<int>();
        Pad.SetAxis("Horizontal", horiz);
        Frame();
        // The entry piece is the first one when moving right and the last one when moving left.
        var mouth = pieces[horiz > 0 ? 0 : pieces.Length - 1].GetComponent<Collider2D>();
        EngineHost.Send(Player.instance.gameObject, "OnCollisionStay2D", new Collision2D { collider = mouth, otherCollider = Player.instance.collider });
        Pad.SetAxis("Horizontal", 0);
        for (float t = 0; t < seconds; t += 1f / 60)
        {
            Frame();
            // Positions are compared as Vector2, so only a piece the player sits exactly on
            // counts.
            int i = System.Array.FindIndex(pieces, p => (Vector2)p.position == (Vector2)Player.instance.transform.position);
            // Consecutive repeats are dropped, so frames on 0, 0, 1 record 0, 1.
            if (i >= 0 && (seen.Count == 0 || seen[seen.Count - 1] != i)) seen.Add(i);
        }
        return seen;
    }

    static Tube TubeLevel(int pieces, System.Action<Transform> more = null)
    {
        Tube tube = null;
        InLevel.Start("1-1", r => { tube = Hub.Tube(r, pieces, 1, 0.7f); more?.Invoke(r); });
        return tube;
    }

    [Fact]
    public void ATubeCarriesThePlayerPieceByPieceAndLaunchesThemOut()
    {
        var tube = TubeLevel(5);
        // At speed 2 the exit velocity is expected to be (10, 0), captured when the forward exit
        // event fires.
        tube.speed = 2;
        Vector2 launch = default;
        tube.tubeExitForward = new UnityEngine.Events.UnityEvent();
        tube.tubeExitForward.AddListener(() => launch = Player.instance.rb.velocity);
        Assert.Equal(new List<int> { 0, 1, 2, 3, 4 }, Ride(tube, 1, 1f));
        Assert.Equal(new Vector2(10, 0), launch);
        Assert.True(Player.instance.enableInput);
    }

    [Fact]
    public void ABlockedExitSendsThePlayerBackTheWayTheyCame()
    {
        var tube = TubeLevel(5, r => Hub.Wall(r, 6.5f, 0.7f));
        // A wall at x = 6.5 past the last piece turns the player back through every piece to 0,
        // leaving on the entry side below x = 1.
        Assert.Equal(new List<int> { 0, 1, 2, 3, 4, 3, 2, 1, 0 }, Ride(tube, 1, 2.5f));
        Assert.True(Player.instance.transform.position.x < 1);
    }

    [Fact]
    public void ABlockedMouthOrAProhibitedWayKeepsThePlayerOut()
    {
        // A wall at the entry at x = -0.5 keeps the player from reaching any piece, and input
        // stays on.
        var tube = TubeLevel(5, r => Hub.Wall(r, -0.5f, 1.2f));
        Assert.Empty(Ride(tube, 1, 0.5f));
        Assert.True(Player.instance.enableInput);
        bool refused = false;
        tube.prohibitEnterBackward = true;
        tube.onProhibitBackward = new UnityEngine.Events.UnityEvent();
        tube.onProhibitBackward.AddListener(() => refused = true);
        // From x = 6 pushing left tries the far end; with prohibitEnterBackward set the tube
        // refuses and fires onProhibitBackward.
        Player.instance.transform.position = new Vector3(6, 0, 0);
        Assert.Empty(Ride(tube, -1, 0.5f));
        Assert.True(refused);
    }

    [Fact]
    public void QuickTravelFadesPastTheMiddleOfALongTube()
    {
        var tube = TubeLevel(30);
        tube.quickTravel = true;
        var seen = Ride(tube, 1, 4f);
        // In a 30-piece tube with quickTravel the player is seen on pieces 0 to 9 and then 26 to
        // 29, skipping the sixteen pieces between.
        Assert.Equal(Enumerable.Range(0, 10).Concat(Enumerable.Range(26, 4)), seen);
    }
}
