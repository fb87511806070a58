/*
 * Drives the player through the pad in level 1-1, entered without an intro, and checks speeds,
 * jumps, double jump, ground pound, side dash, rocket boost, late ground jumps, pausing and wall
 * contact against exact velocities. Enter lets each test change the active save slot before the
 * level loads. Abilities therefore come from the slot's allow flags or from newGamePlus. Put sets
 * the player's position and fall speed directly instead of simulating a whole jump arc. Tap
 * followed by holding the same direction makes the double tap that starts a side dash.
 */
using System.Linq;
using Selmenex;
using Selmenex.UI;
using UnityEngine;
using Xunit;

public class J11_MovementTests : GameTest
{
    /// <summary>A level entered without the intro, the player standing on its floor with the abilities the save gives.</summary>
    static Player Enter(System.Action<SaveSlotData> save)
    {
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        save(SaveGameManager.activeSlot);
        Scenes.Level("1-1", l => l.GetComponent<Level>().noIntro = true);
        Frame(3);
        return Player.instance;
    }

    static Vector2 V => Player.instance.rb.velocity;

    /// <summary>Where the physics would have carried the player: up in the air (falling at vy) or back on the floor.</summary>
    static void Put(float y, float vy)
    {
        Player.instance.transform.position = new Vector3(0, y, 0);
        Player.instance.rb.velocity = new Vector2(0, vy);
    }

    /// <summary>
    /// The axis is held for one frame and released for one, so setting the same direction again
    /// reads as a second press.
    /// </summary>
    static void Tap(string axis, float value)
    {
        Pad.SetAxis(axis, value);
        Frame();
        Pad.SetAxis(axis, 0);
        Frame();
    }

    /// <summary>
    /// True when any AudioSource on the player is playing a clip with that name; clips are matched
    /// by name alone.
    /// </summary>
    static bool Played(string clip) => Player.instance.GetComponents<AudioSource>().Any(a => a.isPlaying && a.clip.name == clip);

    [Fact]
    public void PlayerMovementAndAbilities()
    {
        var p = Enter(s => s.allowDoubleJump = s.allowGroundPound = s.allowSideDash = s.allowRocketBoost = true);
        Assert.True(p.IsGrounded && p.enableInput);

        // Horizontal speed ramps to 0.25 after one frame and to 6 after half a second. It falls
        // back to 0 within 0.35 s of release.
        Pad.SetAxis("Horizontal", 1);
        Frame();
        Assert.Equal(0.25f, V.x, 3);
        Run(0.5f);
        Assert.Equal(6f, V.x, 3);
        Assert.True(p.GetAnimBool("MovingHoriz"));
        Pad.SetAxis("Horizontal", 0);
        Run(0.35f);
        Assert.Equal(0f, V.x);

        // A ground jump sets vertical speed to 9.5. After Put the player is falling at -3, so the
        // next 9.5 comes from the double jump. The third press leaves -3, which shows only one air
        // jump is allowed.
        Press("Jump");
        Assert.Equal(9.5f, V.y);
        Assert.True(Played("Jump"));
        Put(2, -3);
        Run(0.2f);
        Press("Jump");
        Assert.Equal(9.5f, V.y);
        Assert.True(Played("DoubleJump"));
        Put(3, -3);
        Run(0.2f);
        Press("Jump");
        Assert.Equal(-3f, V.y);

        // Holding down in the air starts a ground pound at -12. Being put on the floor at that
        // speed ends it on the next frame and plays Impact2.
        Pad.SetAxis("Vertical", -1);
        Frame();
        Assert.True(p.IsGroundPounding);
        Assert.Equal(-12f, V.y);
        Put(0, -12);
        Frame();
        Pad.SetAxis("Vertical", 0);
        Assert.False(p.IsGroundPounding);
        Assert.True(p.IsGrounded);
        Assert.True(Played("Impact2"));

        // The dash starts at 7.8 and has ended within a second.
        Tap("Horizontal", 1);
        Pad.SetAxis("Horizontal", 1);
        Frame();
        Assert.True(p.sideDashing);
        Assert.Equal(7.8f, V.x, 3);
        Run(1f);
        Assert.False(p.sideDashing);
        Pad.SetAxis("Horizontal", 0);
        Run(0.5f);

        // Holding down on the ground for a second does not boost by itself; the Jump press after
        // the charge launches at 12.
        Pad.SetAxis("Vertical", -1);
        Run(1f);
        Assert.False(p.rocketBoosting);
        Press("Jump");
        Assert.True(p.rocketBoosting);
        Assert.Equal(12f, V.y);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void AbilitiesNeedTheSaveOrNewGamePlus(bool newGamePlus)
    {
        // With no allow flags set, double jump, ground pound and side dash work only when
        // newGamePlus is on.
        var p = Enter(s => s.newGamePlus = newGamePlus);
        Press("Jump");
        Put(2, -3);
        Run(0.2f);
        Press("Jump");
        Assert.Equal(newGamePlus ? 9.5f : -3f, V.y);
        Put(2, -3);
        Pad.SetAxis("Vertical", -1);
        Frame();
        Assert.Equal(newGamePlus, p.IsGroundPounding);
        Put(0, -3);
        Pad.SetAxis("Vertical", 0);
        Run(0.3f);
        Tap("Horizontal", 1);
        Pad.SetAxis("Horizontal", 1);
        Frame();
        Assert.Equal(newGamePlus, p.sideDashing);
    }

    /// <summary>
    /// Jump still works 0.1 s after the player is put in the air, but not after 0.25 s, so the
    /// grace window lies between the two.
    /// </summary>
    [Theory, InlineData(0.1f, true), InlineData(0.25f, false)]
    public void GroundJumpLastsAMomentAfterLeavingTheLedge(float airTime, bool jumps)
    {
        Enter(s => { });
        Put(2, -1);
        Run(airTime);
        Press("Jump");
        Assert.Equal(jumps ? 9.5f : -1f, V.y);
    }

    [Fact]
    public void RocketBoostNeedsTheFullChargeAndPauseNeedsStillness()
    {
        // A 0.2 s hold is too short, and the jump press during it does not jump either. Releasing
        // resets the charge, because 0.4 s of a new hold (0.6 s in total) still fails. The boost
        // only works at 0.6 s into the new hold.
        var p = Enter(s => s.allowRocketBoost = true);
        Pad.SetAxis("Vertical", -1);
        Run(0.2f);
        Press("Jump");
        Assert.False(p.rocketBoosting);
        Assert.Equal(0f, V.y);
        Pad.SetAxis("Vertical", 0);
        Frame();
        Pad.SetAxis("Vertical", -1);
        Run(0.4f);
        Press("Jump");
        Assert.False(p.rocketBoosting);
        Run(0.2f);
        Press("Jump");
        Assert.True(p.rocketBoosting);

        // Pause is refused while the player is moving and accepted after half a second of standing
        // still.
        Put(0, 0);
        Pad.SetAxis("Vertical", 0);
        Pad.SetAxis("Horizontal", 1);
        Frame(2);
        Press("Pause");
        Assert.False(UIManager.instance.pauseMenu.Showing);
        Pad.SetAxis("Horizontal", 0);
        Run(0.5f);
        Press("Pause");
        Assert.True(UIManager.instance.pauseMenu.Showing);
    }

    [Fact]
    public void TouchedWallStopsMotionAwayFromItUnderInputButNotADashBouncingOffIt()
    {
        var p = Enter(s => s.allowSideDash = true);
        // Holding left while moving right at 3 only slows the player to 2.5 in one frame. Holding
        // right while moving left at 3 zeroes the speed at once.
        Mechanics.Box("Wall", null, 0.5f, 1, 0.5f, 2, false);
        Pad.SetAxis("Horizontal", -1);
        p.rb.velocity = new Vector2(3, 0);
        Frame();
        Assert.Equal(2.5f, V.x, 3);
        Pad.SetAxis("Horizontal", 1);
        p.rb.velocity = new Vector2(-3, 0);
        Frame();
        Assert.Equal(0f, V.x);

        Pad.SetAxis("Horizontal", 0);
        Frame();
        Tap("Horizontal", 1);
        Pad.SetAxis("Horizontal", 1);
        Frame();
        Assert.True(p.sideDashing);
        // Zeroing the velocity for three frames stalls the dash against the wall. The dash then
        // ends and throws the player back at -6 with some upward speed, easing to -5 two frames
        // later.
        for (int i = 0; i < 3; i++, Frame()) p.rb.velocity = Vector2.zero;
        Assert.False(p.sideDashing);
        Assert.Equal(-6f, V.x);
        Assert.True(V.y > 0);
        Frame(2);
        Assert.Equal(-5f, V.x, 3);
    }
}
