/*
 * Builds small levels through Mechanics.Enter and checks switches, shot targets and wooden crates.
 * It also checks how their states are recorded in the current level's objectStates and restored on
 * a restart from a checkpoint. Thing makes a unit box. MakeSwitch and Level12 assemble the pieces,
 * Touch moves the player into a named object, and GateShut probes the gate's spot. Interactions
 * arrive as trigger and collision messages, and timed effects are waited out.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class J32_SwitchesStateGatesBreakablesTests : GameTest
{
    /// <summary>
    /// Makes one-by-one boxes, which are triggers unless the caller passes false.
    /// </summary>
    static GameObject Thing(string name, Transform parent, float x, float y = 0.5f, bool trigger = true) => Mechanics.Box(name, parent, x, y, 1, 1, trigger);

    static Switch MakeSwitch(Transform parent, float x)
    {
        var g = Thing("Switch", parent, x);
        g.AddComponent<AudioSource>();
        var s = g.AddComponent<Switch>();
        s.testSprite = g.AddComponent<SpriteRenderer>();
        // The switch shows Left before it is touched and Right after, so assertions can check its
        // state by sprite name.
        s.sprites = new[] { Scenes.Blank("Left"), Scenes.Blank("Right") };
        (s.sfx = g.AddComponent<SFXSource>()).soundEffects = new[] { Scenes.Clip("click", 0.2f) };
        s.onTrueState = new UnityEvent();
        s.onFalseState = new UnityEvent();
        return s;
    }

    /// <summary>Level 1-2: a switch that opens a gate, a crate, a checkpoint and a pit.</summary>
    static void Level12(Transform l)
    {
        var s = MakeSwitch(l, 2);
        var gate = Mechanics.Gate(l, 3);
        // The gate opens on the switch's true state and closes on its false state.
        s.onTrueState.AddListener(gate.Open);
        s.onFalseState.AddListener(gate.Close);
        var crate = Thing("Crate", l, 4, 0.5f, false);
        crate.tag = "Breakable";
        crate.AddComponent<Rigidbody2D>();
        crate.AddComponent<SpriteRenderer>();
        crate.AddComponent<Flasher>();
        crate.AddComponent<WoodCrate>();
        var cp = Thing("Checkpoint", l, 6);
        cp.AddComponent<Animator>();
        cp.AddComponent<Checkpoint>().fakeSelmenex = cp.AddComponent<SpriteRenderer>();
        Thing("Pit", l, 8, -2).AddComponent<DeathTrigger>();
    }

    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    static void Touch(string name, float x, float y = 0) => Mechanics.PlayerEnters(Mechanics.Named(name), x, y);

    /// <summary>
    /// True while any Default-layer collider covers the gate's centre at (3, 0.5).
    /// </summary>
    static bool GateShut() => Physics2D.OverlapPoint(new Vector2(3, 0.5f), LayerMask.GetMask("Default"));

    [Fact]
    public void SwitchesSavedLevelStateGatesAndBreakables()
    {
        Mechanics.Enter("1-2", Level12);
        var level = LevelController.instance.currentLevel;
        Assert.True(GateShut());
        Assert.Equal("Left", Find<Switch>().testSprite.sprite.name);

        Touch("Switch", 2.5f, 0);
        Assert.Equal("Right", Find<Switch>().testSprite.sprite.name);
        // The gate needs up to 1.1 s to open after the switch flips.
        Run(1.1f);
        Assert.False(GateShut());
        Press("Fire");
        var shot = Object.FindObjectsOfType<Projectile>().Single(p => p.gameObject.activeSelf);
        EngineHost.Send(shot.gameObject, "OnTriggerEnter2D", Mechanics.Named("Crate").GetComponent<Collider2D>());
        Frame();
        Assert.Null(Mechanics.Named("Crate"));
        // Once the crate is broken, the three objectStates entries hold 1, 1 and -1 in key order.
        Assert.Equal(new[] { 1, 1, -1 }, level.state.objectStates.OrderBy(o => o.Key).Select(o => o.Value));

        Touch("Checkpoint", 6, 0);
        // The checkpoint is touched while the switch is still on, and only then is the switch
        // turned back off.
        Touch("Switch", 1.5f, 0);
        Run(1.1f);
        Assert.True(GateShut());
        Touch("Pit", 8, -2);
        Run(2f);

        // Falling into the pit replaces the level object within 2 s. After another 0.5 s, the
        // switch is on with state 1, the gate is open, the crate is still gone and the player
        // stands at the checkpoint's x = 6.
        Assert.NotEqual(level, LevelController.instance.currentLevel);
        Run(0.5f);
        Assert.Equal("Right", Find<Switch>().testSprite.sprite.name);
        Assert.Equal(1, Find<Switch>().state);
        Assert.False(GateShut());
        Assert.Null(Mechanics.Named("Crate"));
        Assert.Equal(6f, Player.instance.transform.position.x);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ShotSwitchFiresOnceThenCoolsDownOrTurnsOffUntilSwitchedBackOn(bool singleUse)
    {
        ShootTrigger target = null;
        Mechanics.Enter("1-3", l =>
        {
            var g = Thing("Target", l, 3, 1, false);
            g.tag = "Enemy";
            g.AddComponent<SpriteRenderer>();
            target = g.AddComponent<ShootTrigger>();
            target.singleUse = singleUse;
            target.startActive = true;
            target.activeSprite = Scenes.Blank("On");
            target.inactiveSprite = Scenes.Blank("Off");
            target.onDamage = new UnityEvent();
        });
        int fired = 0;
        target.onDamage.AddListener(() => fired++);
        // Even with penetration 3, each shot ends at the target, as the last check in Shoot
        // confirms.
        var stats = new ProjectileStats { team = ProjectileSource.Player, penetration = 3 };
        void Shoot()
        {
            ProjectileManager.instance.Shoot(stats, new Vector3(1, 1), Vector3.right);
            var shot = Object.FindObjectsOfType<Projectile>().Single(p => p.gameObject.activeSelf);
            EngineHost.Send(shot.gameObject, "OnTriggerEnter2D", target.GetComponent<Collider2D>());
            Assert.False(shot.gameObject.activeSelf);
        }
        Shoot();
        // The second shot, fired straight after the first, does not fire onDamage because the
        // target turned Off when hit.
        Shoot();
        var sprite = target.GetComponent<SpriteRenderer>();
        Assert.Equal(1, fired);
        Assert.Equal("Off", sprite.sprite.name);
        Run(2.1f);
        // After 2.1 s a reusable target shows On again, while a single-use one stays Off.
        Assert.Equal(singleUse ? "Off" : "On", sprite.sprite.name);
        Shoot();
        Assert.Equal(singleUse ? 1 : 2, fired);
        // A single-use target records -1. A reusable one records 1 or has no entry, which is read
        // here as the default 1.
        Assert.Equal(singleUse ? -1 : 1, LevelController.instance.currentLevel.state.objectStates.GetValueOrDefault(target.id, 1));
        Run(2.1f);
        target.SetActive(false);
        // Switching the target off and on re-arms it in both modes, so the next shot fires
        // onDamage.
        target.SetActive(true);
        Shoot();
        Assert.Equal(singleUse ? 2 : 3, fired);
    }

    [Fact]
    public void CrateBreaksOnEnoughDamageAFastHitASmasherOrAPlayerDashOrPoundAndFlashesOtherwise()
    {
        var crates = new WoodCrate[5];
        var player = Mechanics.Enter("1-1", l =>
        {
            for (int i = 0; i < 5; i++)
            {
                var g = Thing("Crate", l, 2 + i, 0.5f, false);
                g.AddComponent<Rigidbody2D>();
                g.AddComponent<SpriteRenderer>();
                g.AddComponent<Flasher>();
                (crates[i] = g.AddComponent<WoodCrate>()).breakForce = 3;
            }
        });
        // Builds a collision that carries only the other body's collider.
        Collision2D By(Component c) => new Collision2D { collider = c.GetComponent<Collider2D>() };
        crates[0].Damage(1, DamageType.Generic);
        var sprite = crates[0].GetComponent<SpriteRenderer>();
        // Damage that does not break the crate tints its sprite, and the tint is gone within 0.3
        // s.
        Assert.NotEqual(Color.white, sprite.color);
        Run(0.3f);
        Assert.Equal(Color.white, sprite.color);
        // A further 0.5 damage breaks crate 0.
        crates[0].Damage(0.5f, DamageType.Generic);
        // Crate 1 moves down at 3 for one frame before its velocity is zeroed, and the collision
        // that follows breaks it.
        crates[1].GetComponent<Rigidbody2D>().velocity = new Vector2(0, -3);
        Frame();
        crates[1].GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        EngineHost.Send(crates[1].gameObject, "OnCollisionEnter2D", By(crates[4]));
        var smasher = Thing("Smasher", null, 4, 1);
        smasher.tag = "Smasher";
        // A trigger from a Smasher-tagged object breaks crate 2.
        EngineHost.Send(crates[2].gameObject, "OnTriggerEnter2D", smasher.GetComponent<Collider2D>());
        // A plain player contact leaves crate 3 whole, while the same contact during a ground
        // pound breaks crate 4.
        EngineHost.Send(crates[3].gameObject, "OnCollisionEnter2D", By(player));
        Set(player, "_groundPounding", true);
        EngineHost.Send(crates[4].gameObject, "OnCollisionEnter2D", By(player));
        Frame();
        // Destroyed crates convert to false, so only crate 3 remains. The four broken crates each
        // record -1.
        Assert.Equal(new[] { false, false, false, true, false }, crates.Select(c => (bool)c));
        Assert.Equal(new[] { -1, -1, -1, -1 }, LevelController.instance.currentLevel.state.objectStates.Values);
    }
}
