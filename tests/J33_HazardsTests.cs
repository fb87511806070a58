/*
 * Places hazards next to the player from Mechanics.Enter and reads their effect through
 * player.health. It covers a timed lava pour, spikes and shocks against invincibility and ground
 * pounds, a saw that hurts any damageable, two path-finding chaser runs and a bouncing thrown
 * tool. Hazard attaches the component while the object is inactive and re-enables it before
 * returning. Fields the caller sets afterwards are therefore assigned after the component has
 * started.
 */
using Selmenex;
using Selmenex.Enemies;
using UnityEngine;
using Xunit;

public class J33_HazardsTests : GameTest
{
    static T Hazard<T>(string name, float x, float y, float w = 1, float h = 1) where T : Component
    {
        var g = Mechanics.Box(name, null, x, y, w, h);
        g.SetActive(false);
        var c = g.AddComponent<T>();
        g.SetActive(true);
        return c;
    }

    [Fact]
    public void HazardsAndDamageSources()
    {
        var player = Mechanics.Enter();
        var dumper = Mechanics.Box("LavaDumper", null, 0, 3, 1, 1, false);
        dumper.layer = LayerMask.NameToLayer("Decor");
        dumper.SetActive(false);
        dumper.AddComponent<Animator>();
        var sprite = dumper.AddComponent<SpriteRenderer>();
        dumper.AddComponent<Flasher>();
        var lava = Mechanics.Box("Lava", dumper.transform, 0, 3);
        lava.layer = LayerMask.NameToLayer("Triggers");
        // The lava burns 3 health per second while touched, and it starts inactive as a child of
        // the dumper.
        lava.AddComponent<SpriteRenderer>().size = Vector2.one;
        var burn = lava.AddComponent<DamagePlayerTrigger>();
        burn.damageType = DamageType.Lava;
        burn.perSecond = true;
        burn.damage = 3;
        var pour = dumper.AddComponent<LavaDumper>();
        pour.lava = lava;
        dumper.SetActive(true);
        Assert.False(lava.activeSelf);

        // Dump first flashes the dumper within 20 frames while the player is still unhurt.
        pour.Dump();
        bool warned = false;
        for (int i = 0; i < 20; i++, Frame()) warned |= sprite.color != Color.white;
        Assert.True(warned);
        Assert.Equal(12f, player.health);
        Run(0.5f);
        Assert.Equal(Color.white, sprite.color);
        // Within 0.5 s the lava has burnt between 0.1 and 2 health and launched the player upward
        // at 15.
        Assert.InRange(player.health, 10f, 11.9f);
        Assert.Equal(15f, player.rb.velocity.y);
        Run(0.4f);
        // The lava is gone 0.9 s after the pour, and health stays put from then on.
        Assert.False(lava.activeSelf);
        var burnt = player.health;
        Run(0.5f);
        Assert.Equal(burnt, player.health);
    }

    [Fact]
    public void OrdinaryHitsWaitOutInvincibilityButShocksDoNotAndTheLastHitKills()
    {
        var player = Mechanics.Enter();
        var spikes = Hazard<DamagePlayerTrigger>("Spikes", 2, 0.25f);
        spikes.damage = 4;
        var shock = Hazard<DamagePlayerTrigger>("Shock", 4, 0.5f);
        shock.damageType = DamageType.Electric;
        Mechanics.PlayerEnters(spikes.gameObject, 2);
        Mechanics.PlayerEnters(spikes.gameObject, 2);
        // A second spike hit straight after the first is ignored, so 12 drops only to 8.
        Assert.Equal(8f, player.health);
        Mechanics.PlayerEnters(shock.gameObject, 4);
        // A shock gets through invincibility, costs 1 and reverses the controls.
        Assert.Equal(7f, player.health);
        Assert.True(player.reverseControls);
        Run(0.6f);
        Set(player, "_groundPounding", true);
        Mechanics.PlayerEnters(spikes.gameObject, 2);
        // Once 0.6 s have passed, a ground-pounding player takes no spike damage.
        Assert.Equal(7f, player.health);
        Set(player, "_groundPounding", false);
        Mechanics.PlayerEnters(spikes.gameObject, 2);
        Run(0.6f);
        Mechanics.PlayerEnters(spikes.gameObject, 2);
        // Health goes from 7 to 3 and then to 0, not -1, with 0.6 s between the two hits.
        Assert.Equal(0f, player.health);
        Run(0.6f);
        // Death disables the player's collider and starts the level controller's restart routine.
        Assert.False(player.collider.enabled);
        Assert.NotNull(Get<Coroutine>(LevelController.instance, "_restartRoutine"));
    }

    [Fact]
    public void DamageAnyTriggerHurtsEveryDamageableButAnIgnoredPlayerAndPerSecondOnlyWhileStaying()
    {
        var player = Mechanics.Enter();
        var enemy = Hazard<Enemy>("Enemy", 3, 0.5f);
        var saw = Hazard<DamageAnyTrigger>("Saw", 3, 0.5f);
        saw.damage = 2;
        // ignorePlayer spares the player, and destroyScrap removes scrap that touches the saw.
        saw.ignorePlayer = true;
        saw.destroyScrap = true;
        var scrap = Hazard<Scrap>("Scrap", 3, 0.5f);
        EngineHost.Send(saw.gameObject, "OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
        EngineHost.Send(saw.gameObject, "OnTriggerEnter2D", player.collider);
        EngineHost.Send(saw.gameObject, "OnTriggerEnter2D", scrap.GetComponent<Collider2D>());
        Frame();
        Assert.Equal(3f, enemy.health);
        Assert.Equal(12f, player.health);
        // By the next frame the enemy has taken the hit, the player still has 12 and the scrap is
        // destroyed.
        Assert.False(scrap);

        saw.ignorePlayer = false;
        saw.perSecond = true;
        EngineHost.Send(saw.gameObject, "OnTriggerEnter2D", player.collider);
        // In per-second mode, entering does no damage, while 50 stay messages together remove
        // exactly 2.
        Assert.Equal(12f, player.health);
        for (int i = 0; i < 50; i++) EngineHost.Send(saw.gameObject, "OnTriggerStay2D", player.collider);
        Assert.Equal(10f, player.health, 3);
    }

    [Fact]
    public void MiniChaserWaitsForThePlayerThenFlysToThemOnceTheBlockerIsGone()
    {
        var player = Mechanics.Enter();
        var finder = Obj("PathFinder").AddComponent<BasePathFinder>();
        finder.transform.position = new Vector3(0, 2);
        finder.size = new Vector2(10, 4);
        finder.collisionMask = LayerMask.GetMask("Default", "Static");
        // The 0.5-wide blocker at x = -2 spans -2.25 to -1.75, between the chaser and the player.
        var gate = Hazard<PathBlocker>("Gate", -2, 2, 0.5f, 4);
        var chaser = Inactive("MiniChaser");
        chaser.transform.position = new Vector3(-4, 2);
        chaser.AddComponent<GridStarAgent>().pathFinder = finder;
        chaser.AddComponent<MiniChaser>();
        chaser.SetActive(true);
        Run(1f);
        // With the player away, the chaser has not moved after 1 s.
        Assert.Equal(new Vector3(-4, 2), chaser.transform.position);

        player.transform.position = new Vector3(-4, 0);
        // One frame beside the chaser is enough, and it keeps chasing after the player moves away.
        Frame();
        player.transform.position = Vector3.zero;
        Run(1f);
        // The chaser stays left of the blocker's edge at -2.25. Once the blocker is destroyed, it
        // gets within 3 units of the player.
        Assert.True(chaser.transform.position.x < -2.25f);
        Object.Destroy(gate.gameObject);
        Run(2f);
        Assert.True(Vector3.Distance(chaser.transform.position, player.transform.position) < 3f);
    }

    [Fact]
    public void MiniChaserFlysOverAWallAroundAForbiddenGapAndReachesThePlayer()
    {
        var player = Mechanics.Enter();
        var finder = Obj("PathFinder").AddComponent<BasePathFinder>();
        finder.transform.position = new Vector3(0, 3);
        finder.size = new Vector2(10, 6);
        finder.collisionMask = LayerMask.GetMask("Default", "Static");
        // The wall covers x -2.25 to -1.75 from y = 1 to 4, and the forbidden gap fills y = 0 to 1
        // beneath it.
        var wall = Mechanics.Box("Wall", null, -2, 2.5f, 0.5f, 3, false).GetComponent<Collider2D>();
        var gap = Hazard<PathForbidden>("Gap", -2, 0.5f).GetComponent<Collider2D>();
        var chaser = Inactive("MiniChaser");
        chaser.transform.position = new Vector3(-4, 2);
        chaser.AddComponent<GridStarAgent>().pathFinder = finder;
        chaser.AddComponent<MiniChaser>();
        chaser.SetActive(true);
        player.transform.position = new Vector3(-4, 0);
        Frame();
        player.transform.position = Vector3.zero;
        float top = 0, closest = 99;
        for (int i = 0; i < 240; i++)
        {
            Frame();
            Vector2 at = chaser.transform.position;
            // On every frame the chaser must be outside both the wall and the gap.
            Assert.False(wall.OverlapPoint(at) || gap.OverlapPoint(at));
            top = Mathf.Max(top, at.y);
            closest = Mathf.Min(closest, Vector2.Distance(at, player.transform.position));
        }
        // A peak above 4 shows the chaser went over the wall, and it ends within 0.5 of the
        // player.
        Assert.True(top > 4);
        Assert.True(closest < 0.5f);
    }

    [Fact]
    public void ThrownToolBouncesLowerOnEachLandingAndIsGoneAfterItsLimit()
    {
        Mechanics.Enter();
        var g = Mechanics.Box("Wrench", null, 0, 3, 0.5f, 0.5f, false);
        g.SetActive(false);
        g.AddComponent<Controller2D>().collisionMask = LayerMask.GetMask("Static");
        // The tool collides only with Static colliders and is set moving right at 2 from y = 3.
        var tool = g.AddComponent<Boss1Tool>();
        g.SetActive(true);
        tool.SetVelocity(new Vector3(2, 0));
        float top = 3, peak = 0, last = 3;
        int landings = 0;
        // Ends after 600 frames or as soon as the tool is destroyed.
        for (int i = 0; i < 600 && g; i++)
        {
            Frame();
            if (!g) break;
            float y = g.transform.position.y;
            // The box is 0.5 tall, so its bottom may dip below y = 0 only within the small
            // tolerance.
            Assert.True(y >= 0.25f - 1e-3f);
            // Rising frames raise the running peak, and the first falling frame after a rise
            // closes a bounce. That peak must sit below the previous one, starting from the drop
            // height of 3. The first fall has no peak yet, so it is not counted.
            if (y > last) peak = Mathf.Max(peak, y);
            else if (peak > 0) { Assert.True(peak < top); top = peak; peak = 0; landings++; }
            last = y;
        }
        Assert.False(g);
        // The tool is destroyed after exactly four bounces.
        Assert.Equal(4, landings);
    }
}
