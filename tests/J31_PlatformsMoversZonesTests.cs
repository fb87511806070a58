/*
 * Places platforms, a gravity zone, a level wrapper, springs and a double-jump recharge around the
 * player from Mechanics.Enter. It then drives them with elapsed time or with collision and trigger
 * messages sent directly. Body makes an inactive object with a sized box collider and the
 * component under check, and the caller activates it once fields are set. Point supplies waypoint
 * transforms. Hit builds a one-contact Collision2D, so the contact point, normal and relative
 * speed can be chosen exactly.
 */
using Selmenex;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class J31_PlatformsMoversZonesTests : GameTest
{
    static T Body<T>(string name, float x, float y, Vector2 size) where T : Component
    {
        var g = Inactive(name);
        g.transform.position = new Vector3(x, y);
        g.AddComponent<BoxCollider2D>().size = size;
        return g.AddComponent<T>();
    }

    static Transform Point(float x, float y) { var t = Obj("Point").transform; t.position = new Vector3(x, y); return t; }

    static Collision2D Hit(Component by, Vector2 point, Vector2 normal, Vector2 speed = default) =>
        new Collision2D { collider = by.GetComponent<Collider2D>(), relativeVelocity = speed, contacts = new[] { new ContactPoint2D(point, normal) } };

    [Fact]
    public void PlatformsMoversAndPhysicsZones()
    {
        var player = Mechanics.Enter();
        var platform = Body<MovingPlatform>("Platform", 3, 0.875f, new Vector2(2, 0.25f));
        // The platform starts at (3, 0.875) and travels 4 units at speed 2 to (7, 0.875), which
        // takes 2 s. It then heads back to (3, 0.875).
        platform.points = new[] { Point(7, 0.875f), Point(3, 0.875f) };
        platform.speed = 2;
        int halts = 0;
        platform.onHaltStart = new UnityEvent();
        platform.onHaltStart.AddListener(() => halts++);
        // The platform's top face is at 0.875 + 0.125 = 1, so the player starts standing on it.
        player.transform.position = new Vector3(3, 1);
        platform.gameObject.SetActive(true);

        Run(2.05f);
        Assert.Equal(new Vector3(7, 0.875f), platform.transform.position);
        // The player rides along to x = 7 and keeps y = 1. Halting there fires onHaltStart once.
        Assert.Equal(new Vector2(7, 1), (Vector2)player.transform.position);
        Assert.Equal(1, halts);
        Run(0.9f);
        // The platform is still halted 0.9 s later.
        Assert.Equal(7f, platform.transform.position.x);

        var crate = Body<Rigidbody2D>("Crate", 7, 1.5f, Vector2.one);
        crate.gameObject.SetActive(true);
        player.transform.position = new Vector3(0, 0);
        // A crate landing on top at (7, 1) with a downward normal rides the return trip to x = 3.
        // The player, moved off to the origin, is left behind.
        EngineHost.Send(platform.gameObject, "OnCollisionEnter2D", Hit(crate, new Vector2(7, 1), Vector2.down));
        Run(2.2f);
        Assert.Equal(new Vector3(3, 0.875f), platform.transform.position);
        Assert.Equal(3f, crate.transform.position.x, 3);
        Assert.Equal(Vector3.zero, player.transform.position);
        Assert.Equal(2, halts);
    }

    [Fact]
    public void GravityZoneFlipsThePlayerOnEnterAndExitAndOtherBodiesOnlyAtScaleOne()
    {
        var player = Mechanics.Enter();
        var zone = Body<GravFlipZone>("GravZone", 0, 3, new Vector2(4, 6));
        zone.GetComponent<Collider2D>().isTrigger = true;
        zone.gameObject.AddComponent<SpriteRenderer>();
        zone.gameObject.SetActive(true);
        var pc = player.GetComponent<Collider2D>();

        // Entering the zone flips gravity, sets scale y to -1 and moves the player to y = 1.4.
        // Leaving restores y = 0.
        EngineHost.Send(zone.gameObject, "OnTriggerEnter2D", pc);
        Assert.True(player.flippedGravity);
        Assert.Equal(1.4f, player.transform.position.y, 3);
        Assert.Equal(-1f, player.transform.localScale.y);
        EngineHost.Send(zone.gameObject, "OnTriggerExit2D", pc);
        Assert.False(player.flippedGravity);
        Assert.Equal(0f, player.transform.position.y, 3);

        var box = Body<Rigidbody2D>("Box", 1, 1, Vector2.one);
        var heavy = Body<Rigidbody2D>("Heavy", 1, 1, Vector2.one);
        heavy.gravityScale = 2;
        EngineHost.Send(zone.gameObject, "OnTriggerEnter2D", box.GetComponent<Collider2D>());
        EngineHost.Send(zone.gameObject, "OnTriggerEnter2D", heavy.GetComponent<Collider2D>());
        // A body with gravityScale 1 gets -1 on entry, while the one at scale 2 is left unchanged.
        // Exit sets the plain body back to 1.
        Assert.Equal(new[] { -1f, 2f }, new[] { box.gravityScale, heavy.gravityScale });
        EngineHost.Send(zone.gameObject, "OnTriggerExit2D", box.GetComponent<Collider2D>());
        Assert.Equal(1f, box.gravityScale);
    }

    [Fact]
    public void TheLevelWrapsThePlayerOverItsTopAndBottomAndKeepsItThere()
    {
        var player = Mechanics.Enter();
        var wrapper = Inactive("Wrapper").AddComponent<LevelWrapper>();
        wrapper.level = Obj("Level").transform;
        wrapper.camera = TargetCamera.instance;
        wrapper.player = player.transform;
        wrapper.cloneCamera = Obj("CloneCamera").transform;
        wrapper.renderTexture = Obj("RenderTexture").transform;
        wrapper.wrappingTransforms = Obj("Wrapping").transform;
        wrapper.gameObject.SetActive(true);
        player.transform.position = new Vector3(0, 4.5f);
        Frame(2);
        // Above the top, the player is moved down by 7.5, from 4.5 to -3. Below the bottom, it is
        // moved up by the same amount, from -3.5 to 4.
        Assert.Equal(-3f, player.transform.position.y, 3);
        player.transform.position = new Vector3(0, -3.5f);
        Frame(2);
        Assert.Equal(4f, player.transform.position.y, 3);
    }

    [Theory]
    [InlineData(12f, 1.1f, false, 18f)]
    [InlineData(4f, 1.1f, false, 8.5f)]
    [InlineData(12f, 1.1f, true, 31.5f)]
    [InlineData(12f, 0.9f, false, -12f)]
    public void SpringBouncesWhatLandsOnTopByItsLandingSpeed(float speed, float contactY, bool pounding, float expected)
    {
        var player = Mechanics.Enter();
        var spring = Body<Spring>("Spring", 3, 0.5f, Vector2.one);
        spring.gameObject.AddComponent<Animator>();
        spring.gameObject.SetActive(true);
        player.rb.velocity = new Vector2(1, -speed);
        if (pounding) Set(player, "_groundPounding", true);
        var c = Hit(player, new Vector2(3, contactY), Vector2.up, new Vector2(0, -speed));
        c.otherCollider = spring.GetComponent<Collider2D>();
        EngineHost.Send(spring.gameObject, "OnCollisionEnter2D", c);
        Assert.Equal(new Vector2(1, expected), player.rb.velocity);
        // All four cases clear the ground-pound flag, including the one with no bounce.
        Assert.False(player.IsGroundPounding);
    }

    [Fact]
    public void DoubleJumpRechargeGivesBackTheAirJumpThenHidesForItsRechargeTime()
    {
        var player = Mechanics.Enter();
        // Double jumping is enabled on the save slot and passed to the player through
        // SyncWithSave.
        SaveGameManager.activeSlot.allowDoubleJump = true;
        player.SyncWithSave();
        player.transform.position = new Vector3(0, 5);
        var recharge = Body<DoubleJumpRecharge>("Recharge", 0, 5, Vector2.one);
        recharge.GetComponent<Collider2D>().isTrigger = true;
        var sprite = recharge.gameObject.AddComponent<SpriteRenderer>();
        recharge.gameObject.SetActive(true);
        Frame(10);
        Press("Jump");
        // At y = 5 the player is airborne, so this press uses the air jump and sets vertical speed
        // to 9.5. The next press finds the air jump spent.
        Assert.Equal(9.5f, player.rb.velocity.y);
        player.rb.velocity = Vector2.zero;
        Frame(10);
        Press("Jump");
        Assert.Equal(0f, player.rb.velocity.y);

        EngineHost.Send(recharge.gameObject, "OnTriggerEnter2D", player.collider);
        // Collecting the recharge hides its sprite and gives the air jump back.
        Assert.False(sprite.enabled);
        Press("Jump");
        Assert.Equal(9.5f, player.rb.velocity.y);

        player.rb.velocity = Vector2.zero;
        Frame(10);
        // While the recharge is hidden, touching it restores nothing. Its sprite returns after
        // about 3 s.
        EngineHost.Send(recharge.gameObject, "OnTriggerEnter2D", player.collider);
        Press("Jump");
        Assert.Equal(0f, player.rb.velocity.y);
        Run(3.1f);
        Assert.True(sprite.enabled);
    }
}
