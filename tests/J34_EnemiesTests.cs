/*
 * Drives enemy components through the game loop and checks what they leave behind. Each test
 * builds its content in code, often on a deactivated object so every field is set before the
 * components wake. It then advances time with Run or Frame and asserts on health, scrap,
 * projectiles, positions, animator flags and save data. Where a test needs trigger messages, it
 * sends them by hand.
 */
using System.Linq;
using Selmenex;
using Selmenex.Enemies;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class J34_EnemiesTests : GameTest
{
    /// <summary>
    /// Gives every enemy the same box collider of w by h at (x, y), on the DefaultAndStaticOnly
    /// layer, tagged Enemy and carrying a SpriteRenderer. The tests place bodies at half their
    /// height, as 0.7 for 1.4 or 0.25 for 0.5.
    /// </summary>
    static GameObject Body(string name, Transform parent, float x, float y, float w = 0.5f, float h = 0.5f)
    {
        var g = Mechanics.Box(name, parent, x, y, w, h, false);
        g.layer = LayerMask.NameToLayer("DefaultAndStaticOnly");
        g.tag = "Enemy";
        g.AddComponent<SpriteRenderer>();
        return g;
    }

    [Fact]
    public void CommonEnemies()
    {
        // Assigned inside the level callback, so it can only be used after Enter returns.
        Enemy enemy = null;
        Mechanics.Enter("1-1", l =>
        {
            var boom = Inactive("Explosion", l);
            var g = Body("Tank", l, 3, 0.7f, 1, 1.4f);
            g.AddComponent<ScrapSpawner>()._amount = 5;
            enemy = g.AddComponent<Enemy>();
            enemy.health = 3;
            enemy.spawnOnDeath = boom;
        });
        int deaths = 0;
        enemy.onDeath.AddListener(() => deaths++);
        int killed = SaveGameManager.instance.saveFileData.enemiesKilled;
        // With health 3 the first two hits leave it alive, so deaths is still 0 at each check; the
        // third hit kills it.
        for (int i = 0; i < 3; i++)
        {
            Run(0.5f);
            Press("Fire");
            // Exactly one active projectile per press: the previous shot was used up by its hit.
            Assert.Single(Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeSelf);
            Assert.Equal(0, deaths);
            Mechanics.ShotsHit(enemy);
        }
        // One frame after the last hit the death is expected to be fully applied.
        Frame();
        Assert.Equal(1, deaths);
        // A destroyed Unity object compares false, so this asserts the enemy is gone.
        Assert.False(enemy);
        Assert.Equal(5, Object.FindObjectsOfType<Scrap>().Count(s => s.gameObject.activeInHierarchy));
        Assert.Equal(1, Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("Explosion") && t.gameObject.activeSelf));
        // The counter is compared against its value before the fight, so kills from other tests
        // don't matter.
        Assert.Equal(killed + 1, SaveGameManager.instance.saveFileData.enemiesKilled);
        // After the kill, the first entry of the level's object states reads -1.
        Assert.Equal(-1, LevelController.instance.currentLevel.state.objectStates[0]);
    }

    [Fact]
    public void TwoKillingHitsInOneFrameKillTheEnemyOnce()
    {
        Enemy enemy = null;
        Mechanics.Enter("1-1", l =>
        {
            var g = Body("Tank", l, 3, 0.7f);
            g.AddComponent<ScrapSpawner>()._amount = 5;
            enemy = g.AddComponent<Enemy>();
            enemy.health = 1;
        });
        int deaths = 0;
        enemy.onDeath.AddListener(() => deaths++);
        int killed = SaveGameManager.instance.saveFileData.enemiesKilled;
        // Health 1, so the first hit kills; the second lands in the same frame on a dead enemy and
        // must not fire onDeath, drop scrap or count a kill again.
        enemy.Damage(1, DamageType.Generic);
        enemy.Damage(1, DamageType.Generic);
        Frame();
        Assert.Equal(1, deaths);
        Assert.Equal(5, Object.FindObjectsOfType<Scrap>().Count(s => s.gameObject.activeInHierarchy));
        Assert.Equal(killed + 1, SaveGameManager.instance.saveFileData.enemiesKilled);
    }

    [Fact]
    public void DisabledEnemiesIgnoreHitsManualOnesLeaveDropsToTheirListenersAndNotesRouteByNumber()
    {
        Mechanics.Enter();
        // Health is left unset, so the check below expects a starting value of 5.
        var g = Body("Boss", null, 3, 1);
        g.AddComponent<ScrapSpawner>();
        var enemy = g.AddComponent<Enemy>();
        enemy.manualDestruction = true;
        int notes = 0;
        enemy.onEnemyNote03.AddListener(() => notes++);
        // Only note 3 has a listener, so note 5 leaves the count at 1.
        enemy.EnemyNote(3);
        enemy.EnemyNote(5);
        Assert.Equal(1, notes);
        // While the component is disabled, a 10-point hit leaves health at 5.
        enemy.enabled = false;
        enemy.Damage(10, DamageType.Generic);
        Assert.Equal(5f, enemy.health);
        enemy.enabled = true;
        // The first hit takes health from 5 to -5 and the second is ignored, so health stays -5
        // and state is -1. With manualDestruction the object survives and drops nothing.
        enemy.Damage(10, DamageType.Generic);
        enemy.Damage(10, DamageType.Generic);
        Frame();
        Assert.True(enemy);
        Assert.Equal(-5f, enemy.health);
        Assert.Equal(-1, enemy.state);
        Assert.DoesNotContain(Object.FindObjectsOfType<Scrap>(), s => s.gameObject.activeInHierarchy);
        // ScriptedDeath finishes the kill; the spawner, left at its default amount, yields the 15
        // active scrap pieces asserted next.
        enemy.ScriptedDeath();
        Frame();
        Assert.False(enemy);
        Assert.Equal(15, Object.FindObjectsOfType<Scrap>().Count(s => s.gameObject.activeInHierarchy));
    }

    [Fact]
    public void CrabotHopsOntoThePlayersHeadReversesTheControlsAndDiesAgainstACeiling()
    {
        var player = Mechanics.Enter();
        Mechanics.Box("Ceiling", null, -6, 2.5f, 2, 2, false).layer = LayerMask.NameToLayer("Static");
        var g = Body("Crabot", null, 3, 0.25f);
        // Kept inactive while its components are added, so each of them sees its assigned fields
        // when the object is activated.
        g.SetActive(false);
        g.AddComponent<Controller2D>().collisionMask = LayerMask.GetMask("Default", "Static");
        var enemy = g.AddComponent<Enemy>();
        g.AddComponent<SimpleAnimator>().simpleAnimation = Mechanics.Anim("Idle");
        var crab = g.AddComponent<Crabot>();
        crab.idle = Mechanics.Anim("Idle");
        crab.jump = Mechanics.Anim("Jump");
        crab.latch = Mechanics.Anim("Latch");
        g.SetActive(true);
        // The bridge is on PlayerOnly, outside the crab's Default and Static mask, so only the
        // player stands on it.
        Mechanics.Box("Bridge", null, 0, 0.75f, 1, 0.5f, false).layer = LayerMask.NameToLayer("PlayerOnly");
        player.transform.position = new Vector3(0, 1);
        Pad.SetAxis("Horizontal", 1);
        Run(0.9f);
        // After 0.9 s the crab has still not left its spawn point.
        Assert.Equal(new Vector3(3, 0.25f), g.transform.position);
        Run(1.5f);
        // Once it has hopped on, the crab sits on the head point with its Enemy disabled.
        // Horizontal reads -1 while the stick holds +1, and jump is bound to Fire.
        Assert.Equal(player.headPoint, g.transform.position);
        Assert.False(enemy.enabled);
        Assert.Equal(-1f, player.horiz);
        Assert.Equal("Fire", player.jumpString);

        // Under the ceiling box centered at (-6, 2.5), the riding crab is destroyed within 0.5 s
        // and horizontal input reads +1 again.
        player.transform.position = new Vector3(-6, 0);
        Run(0.5f);
        Assert.False(g);
        Assert.Equal(1f, player.horiz);
    }

    [Fact]
    public void FishSurfacesFromItsWaterButAStrandedOneDiesOnItsWayDownAndDropsToTheFloor()
    {
        Mechanics.Enter();
        // A 4 by 2 box centered at (-5, 1), whose top edge at y 2 is the line the loop below uses.
        var water = Mechanics.Box("Water", null, -5, 1, 4, 2).AddComponent<Water>();
        Piranha Fish(float x, bool flopped)
        {
            var g = Body("Piranha", null, x, 1);
            g.SetActive(false);
            g.AddComponent<Animator>();
            g.AddComponent<Controller2D>().collisionMask = LayerMask.GetMask("Static");
            var p = g.AddComponent<Piranha>();
            p.autoJump = true;
            p.jumpHeight = 3;
            p.startFlopped = flopped;
            // The curve rises from 0 to 1 and back, scaled by jumpHeight 3, so a fish jumping from
            // y 1 peaks at 4.
            p.jumpCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            p.onSurface = new UnityEvent();
            g.SetActive(true);
            return p;
        }
        var fish = Fish(-5, false);
        var stranded = Fish(6, true);
        int surfaced = 0;
        fish.onSurface.AddListener(() => surfaced++);
        // Marks the first fish as in liquid before it jumps; the stranded one at x 6 starts
        // flopped outside the water.
        EngineHost.Send(water.gameObject, "OnTriggerEnter2D", fish.GetComponent<Collider2D>());
        Assert.True(fish.inLiquid);
        Frame();
        fish.Jump();
        stranded.Jump();
        float top = 0, shockedAt = 0;
        var anim = stranded.GetComponent<Animator>();
        for (int i = 0; i < 240; i++)
        {
            Frame();
            // Records the stranded fish's height on the first frame Shocked turns on; it is
            // expected between 3.8 and 4, just past the peak.
            if (shockedAt == 0 && anim.GetBool("Shocked")) shockedAt = stranded.transform.position.y;
            var inside = fish.transform.position.y < 2;
            // Replays enter or exit whenever the fish crosses y 2, so it leaves and re-enters the
            // water once and onSurface fires exactly once.
            if (inside != fish.inLiquid) EngineHost.Send(water.gameObject, inside ? "OnTriggerEnter2D" : "OnTriggerExit2D", fish.GetComponent<Collider2D>());
            top = Mathf.Max(top, fish.transform.position.y);
        }
        Assert.Equal(1, surfaced);
        Assert.Equal(4f, top, 1);
        Assert.True(fish.inLiquid);
        Assert.InRange(shockedAt, 3.8f, 4f);
        Assert.True(anim.GetBool("Flop"));
        // The stranded fish ends flopped at 0.25, half its 0.5 height.
        Assert.Equal(0.25f, stranded.transform.position.y, 2);
    }

    [Fact]
    public void ModuleMimicWakesNearThePlayerThenPongsBetweenWallsAndCeiling()
    {
        Mechanics.Enter();
        // Walls 1 wide centered at x -3 and 3 have inner faces at -2.5 and 2.5, and the ceiling's
        // underside is at 3.
        foreach (var (x, y, w, h) in new[] { (-3f, 2f, 1f, 4f), (3f, 2f, 1f, 4f), (0f, 3.5f, 7f, 1f) })
            Mechanics.Box("Wall", null, x, y, w, h, false).layer = LayerMask.NameToLayer("Static");
        var g = Body("Mimic", null, 1, 0.5f);
        g.SetActive(false);
        g.AddComponent<Controller2D>().collisionMask = LayerMask.GetMask("Static");
        g.AddComponent<SimpleAnimator>().simpleAnimation = Mechanics.Anim("Hidden");
        // The ponger starts disabled; the mimic is expected to start moving only after it wakes.
        g.AddComponent<NewPongerBehavior>().enabled = false;
        var mimic = g.AddComponent<ModuleMimic>();
        mimic.appear = Mechanics.Anim("Appear");
        mimic.move = Mechanics.Anim("Move");
        mimic.light = Obj("Light", g.transform).AddComponent<SpriteRenderer>();
        g.SetActive(true);
        // After 0.6 s the light is red, but the mimic has not yet left (1, 0.5).
        Run(0.6f);
        Assert.Equal(Color.red, mimic.light.color);
        Assert.Equal(new Vector3(1, 0.5f), g.transform.position);
        float minX = 9, maxX = -9, minY = 9, maxY = -9;
        for (int i = 0; i < 600; i++)
        {
            Frame();
            var p = g.transform.position;
            minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x); minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
        }
        // Values are rounded to hundredths. A 0.5 body touching each face gives x -2.5 + 0.25 =
        // -2.25 and 2.25, y 3 - 0.25 = 2.75, and a lowest y of 0.25.
        Assert.Equal(new[] { -2.25f, 2.25f, 0.25f, 2.75f }, new[] { minX, maxX, minY, maxY }.Select(v => Mathf.Round(v * 100) / 100));
    }

    [Fact]
    public void DropTikisTakeTurnsRisingOnTheirMoversAndFiringFourShotsAtThePlayer()
    {
        Mechanics.Enter();
        // Each tiki rides a kinematic platform from y -1 to 1. At speed 4 the 2-unit rise takes
        // 0.5 s, so each Run(0.6f) covers one move.
        DropTiki Tiki(float x)
        {
            var lift = Inactive("Mover");
            var mover = lift.AddComponent<TriggeredPlatform>();
            lift.AddComponent<Rigidbody2D>().isKinematic = true;
            mover.points = new[] { Obj("Down").transform, Obj("Up").transform };
            mover.points[0].position = lift.transform.position = new Vector3(x, -1);
            mover.points[1].position = new Vector3(x, 1);
            mover.speed = 4;
            // A child of the lift, so it travels with it.
            var g = Body("DropTiki", lift.transform, x, -1);
            g.AddComponent<Enemy>();
            g.AddComponent<SimpleAnimator>().simpleAnimation = Mechanics.Anim("Idle");
            var tiki = g.AddComponent<DropTiki>();
            tiki.mover = mover;
            tiki.shoot = Mechanics.Anim("Shoot");
            tiki.tear = Obj("Tear", g.transform).AddComponent<SpriteRenderer>();
            tiki.shootPoint = g.transform;
            tiki.stats = new ProjectileStats { team = ProjectileSource.Enemy };
            lift.SetActive(true);
            return tiki;
        }
        var tikis = new[] { Tiki(3), Tiki(5) };
        var totem = Obj("Totem").AddComponent<DropTikiController>();
        totem.tikis = tikis.ToList();
        // After the first advance only the tiki at x 3 is exposed.
        totem.AdvanceTikis();
        Run(0.6f);
        Assert.Equal(new[] { true, false }, tikis.Select(t => t.exposed));
        totem.AdvanceTikis();
        Run(0.6f);
        // After the second advance four enemy shots are live, all already left of x 3.
        var shots = Object.FindObjectsOfType<Projectile>().Where(p => p.gameObject.activeSelf).ToArray();
        Assert.Equal(4, shots.Length);
        Assert.All(shots, p => Assert.True(p.transform.position.x < 3));
        // After the third advance the first tiki is down and the one at x 5 is up.
        totem.AdvanceTikis();
        Run(0.6f);
        Assert.Equal(new[] { false, true }, tikis.Select(t => t.exposed));
    }
}
