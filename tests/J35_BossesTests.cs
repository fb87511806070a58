/*
 * Fights three bosses in built-up levels and checks the final form's arm, following health bars,
 * shots, death and what comes after. Boss makes an inactive enemy box so each test can add the
 * boss component and its parts before activating it, and Mechanics.Enter builds the level around
 * that callback. BarName and Shots read the boss bar's shown name and the number of active
 * projectiles, which the tests use to follow each fight. The first test runs from the boss's death
 * through the golden chip and chapter end to the monitor cutscene and music; the second from the
 * final form's death to the credits scene.
 */
using System.Linq;
using Selmenex;
using Selmenex.Achievements;
using Selmenex.Bosses;
using Selmenex.Enemies;
using Selmenex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public class J35_BossesTests : GameTest
{
    /// <summary>
    /// The enemy is created inactive with manualDestruction set, so the caller's components are in
    /// place when it activates and its object stays after death.
    /// </summary>
    static Enemy Boss(string name, Transform parent, float x, float health)
    {
        var g = Mechanics.Box(name, parent, x, 1, 1, 2, false);
        g.layer = LayerMask.NameToLayer("DefaultAndStaticOnly");
        g.tag = "Enemy";
        g.SetActive(false);
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<Animator>();
        var e = g.AddComponent<Enemy>();
        e.health = health;
        e.manualDestruction = true;
        return e;
    }

    /// <summary>
    /// The bar's name text while animator layer 1 is in Show, otherwise null, so a hidden bar reads
    /// as null.
    /// </summary>
    static string BarName() => BossHPBar.instance.GetComponent<Animator>().GetCurrentAnimatorStateInfo(1).IsName("Show")
        ? BossHPBar.instance.GetComponentInChildren<TextMeshProUGUI>().text : null;

    static int Shots() => Object.FindObjectsOfType<Projectile>().Count(p => p.gameObject.activeSelf);

    [Fact]
    public void BossesAndTheChapterEndFlow()
    {
        Boss1 boss = null;
        Transform target = null;
        var player = Mechanics.Enter("1-B", l =>
        {
            // Chuck has 6 health.
            var e = Boss("Chuck", l, 5, 6);
            // The tool asset is active (Boss1 reads its sprite with GetComponentInChildren), kept out of play far below.
            var tool = Mechanics.Box("Wrench", null, 0, -100, 0.5f, 0.5f, false);
            tool.layer = e.gameObject.layer;
            tool.AddComponent<SpriteRenderer>().sprite = Scenes.Blank("Wrench");
            tool.AddComponent<Controller2D>().collisionMask = LayerMask.GetMask("Static");
            e.gameObject.AddComponent<Controller2D>().collisionMask = LayerMask.GetMask("Static");
            boss = e.gameObject.AddComponent<Boss1>();
            boss.toolPrefabs = new[] { tool.AddComponent<Boss1Tool>() };
            boss.toolRenderer = Obj("Hand", e.transform).AddComponent<SpriteRenderer>();
            boss.toolBox = Obj("ToolBox", l).AddComponent<Animator>();
            boss.toolBox.transform.position = new Vector3(8, 0.5f);
            boss.bossBG = Obj("BG", l).AddComponent<Animator>();
            boss.sprite = e.GetComponent<SpriteRenderer>();
            boss.doubleJumpParticles = Obj("Particles", e.transform).AddComponent<ParticleSystem>();
            var chomper = Mechanics.Prefab("Chomper");
            chomper.AddComponent<BoxCollider2D>();
            chomper.layer = e.gameObject.layer;
            boss.chomperPrefab = chomper.AddComponent<Enemy>();
            boss.chomperGateLeft = Mechanics.Gate(l, -8);
            boss.chomperGateRight = Mechanics.Gate(l, 12);
            boss.chomperSpawnLeft = boss.chomperGateLeft.transform;
            boss.chomperSpawnRight = boss.chomperGateRight.transform;
            // The chip spawner on the boss drops a golden chip that moves along spawnJump to the
            // target at (2, 2).
            var spawner = Obj("ChipSpawner", e.transform).AddComponent<BossChipSpawner>();
            spawner.goldTechUnitTarget = Obj("ChipTarget", l).transform;
            (target = spawner.goldTechUnitTarget).position = new Vector3(2, 2);
            var chip = Mechanics.Prefab("GoldenChip");
            chip.AddComponent<SpriteRenderer>();
            chip.AddComponent<BoxCollider2D>().isTrigger = true;
            spawner.goldTechUnitPrefab = chip.AddComponent<GoldenTechUnit>();
            spawner.goldTechUnitPrefab.spawnJump = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            // Stop is added before Spawn, so on death the boss is stopped before the chip is
            // spawned.
            e.onDeath.AddListener(boss.Stop);
            e.onDeath.AddListener(spawner.Spawn);
            e.gameObject.SetActive(true);
        });
        // After the chip is taken, a KentMonitorCamera with these two chapter end cutscenes is
        // expected in the scene.
        var monitor = Mechanics.Prefab("KentMonitor");
        var kmc = monitor.AddComponent<KentMonitorCamera>();
        kmc.chapterEndCutscenes = new[] { "Chapter1End", "Chapter2End" }.Select(n => Obj(n, monitor.transform).AddComponent<Cutscene>()).ToArray();
        kmc.lightPlane = Obj("LightPlane", monitor.transform);
        LevelController.instance.kentMonitorPrefab = monitor;

        boss.Alert();
        Assert.Equal("C. H. U. C. K. ", BarName());
        Run(1.5f);
        var enemy = boss.GetComponent<Enemy>();
        // Each round fires once and lands the shots; at most six rounds are allowed for 6 health,
        // and no projectile may be active at the start of a round.
        for (int hits = 0; enemy.health > 0; hits++)
        {
            Assert.True(hits < 6);
            Assert.Equal(0, Shots());
            Press("Fire");
            Mechanics.ShotsHit(enemy);
            Run(0.4f);
        }
        // The boss object still exists, in its Death state, as manualDestruction keeps it.
        Assert.True(boss);
        Assert.True(boss.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));
        var chip = Object.FindObjectOfType<GoldenTechUnit>();
        chip.onCollected.AddListener(chip.TriggerCollectedUI);
        chip.onCollected.AddListener(chip.EndLevel);
        // 2.1 seconds after death the chip rests within 0.001 of the target and the boss bar is
        // hidden.
        Run(2.1f);
        Assert.True(Vector3.Distance(target.position, chip.transform.position) < 1e-3f);
        Assert.Null(BarName());

        // Taking the chip plays the golden chip animation and marks Chapter1Complete; the monitor
        // appears within 3.1 seconds showing only the first cutscene, and the Intro track plays
        // 1.6 seconds later.
        Mechanics.PlayerEnters(chip.gameObject, 2, 2);
        Assert.True(UIManager.instance.goldenChipAnim.activeSelf);
        Assert.True(SaveGameManager.GetBool("Chapter1Complete"));
        Run(3.1f);
        var shown = Object.FindObjectOfType<KentMonitorCamera>();
        Frame();
        Assert.Equal(new[] { true, false }, shown.chapterEndCutscenes.Select(c => c.gameObject.activeSelf));
        Run(1.6f);
        Assert.Equal(MusicTrack.Intro, MusicManager.instance.currentTrack);
    }

    [Fact]
    public void FinalFormShootsEyeLasersThenItsDeathBeatsTheGameAndRollsTheCredits()
    {
        KentFinalForm kent = null;
        var player = Mechanics.Enter("5-4", l =>
        {
            // KENT sits at (0, 4) with 10 health; its explosions are set to 3 with a time of 1 and
            // start inactive.
            var e = Boss("KENT", l, 0, 10);
            e.transform.position = new Vector3(0, 4);
            kent = e.gameObject.AddComponent<KentFinalForm>();
            kent.targetAnimator = Obj("Hands", l).AddComponent<Animator>();
            kent.target = Obj("HandTarget", l).transform;
            kent.explosions = Mechanics.Box("Explosions", e.transform, 0, 4, 4, 2).AddComponent<Explosions>();
            kent.explosions.explosion = Obj("Boom");
            kent.explosions.amount = 3;
            kent.explosions.time = 1;
            kent.explosions.gameObject.SetActive(false);
            kent.leftEye = Obj("LeftEye", e.transform).transform;
            kent.rightEye = Obj("RightEye", e.transform).transform;
            kent.leftEye.localPosition = new Vector3(-1, 0);
            kent.rightEye.localPosition = new Vector3(1, 0);
            kent.pupilFollow = Obj("Pupils", e.transform).AddComponent<FollowPlayer>();
            kent.eyeLasers = new ProjectileStats { team = ProjectileSource.Enemy, speed = 10 };
            kent.puffs = new ParticleSystem[0];
            e.onDeath.AddListener(kent.OnDeath);
            e.gameObject.SetActive(true);
        });
        kent.targetAnimator.Play("HandsIdle");
        // The bar names KENT after 3.1 seconds, and six eye laser shots are out 3.6 seconds later.
        Run(3.1f);
        Assert.Equal("K. E. N. T. ", BarName());
        Run(3.6f);
        Assert.Equal(6, Shots());
        // Those shots bring the player to 11 health; 10 damage then kills KENT, marking the game
        // beaten and unlocking YouWin.
        Mechanics.ShotsHit(player);
        Assert.Equal(11f, player.health);
        kent.GetComponent<Enemy>().Damage(10, DamageType.Generic);
        Assert.True(SaveGameManager.activeSlot.gameBeaten);
        Assert.Contains(AchievementID.YouWin, SaveGameManager.instance.saveFileData.achievements);
        Run(3f);
        // At least two explosion clones exist 3 seconds after death, and 2.1 seconds later
        // EndCredits is the active scene.
        Assert.True(Object.FindObjectsOfType<Transform>().Count(t => t.name == "Boom(Clone)") >= 2);
        Run(2.1f);
        Assert.Equal("EndCredits", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheFinalFormsArmFollowsItsHandWithBothHalvesMeetingAtTheElbow()
    {
        // The checks take the anchor at the origin; the hand goes to (4, 0) for one frame and then
        // to (0, 4).
        var arm = Obj("Arm").AddComponent<KENTArm>();
        (arm.anchor, arm.elbow, arm.upperArm, arm.lowerArm, arm.hand) = (Obj("Anchor", arm.transform).transform, Obj("Elbow").transform,
            Obj("UpperArm").transform, Obj("LowerArm").transform, Obj("Hand").transform);
        arm.hand.position = new Vector3(4, 0);
        Frame();
        arm.hand.position = new Vector3(0, 4);
        Frame();
        // Worked case: the elbow at (√5, 2) is √(5+4) = 3 from the anchor and 3 from the hand at
        // (0, 4), so both halves are 3 long and the elbow lies on y 2, halfway between them; each
        // half's transform sits at its midpoint.
        Assert.Equal(new Vector3(Mathf.Sqrt(5), 2), arm.elbow.position);
        Assert.Equal(arm.elbow.position / 2, arm.upperArm.position);
        Assert.Equal((arm.elbow.position + arm.hand.position) / 2, arm.lowerArm.position);
    }

    [Fact]
    public void HerbMirrorsThePlayerThenReversesAndAfterTheFirstHitStartsShooting()
    {
        HERB herb = null;
        Mechanics.Enter("5-3", l =>
        {
            // HERB has 20 health, a collider raised by 1 and a rigidbody whose velocity the test
            // reads.
            var e = Boss("HERB", l, 4, 20);
            e.transform.position = new Vector3(4, 0);
            e.GetComponent<BoxCollider2D>().offset = new Vector2(0, 1);
            e.gameObject.AddComponent<Rigidbody2D>();
            herb = e.gameObject.AddComponent<HERB>();
            var weapon = herb.weapon = Obj("Gun", e.transform).AddComponent<ProjectileWeapon>();
            weapon.stats = new ProjectileStats { team = ProjectileSource.Enemy };
            weapon.shootRight = true;
            herb.damageBounds = Obj("DamageBounds", e.transform);
            herb.groundParticles = Obj("Ground", e.transform).AddComponent<ParticleSystem>();
            herb.doubleJumpParticles = Obj("DoubleJump", e.transform).AddComponent<ParticleSystem>();
            herb.sideDashParticles = herb.groundPoundParticles = new ParticleSystem[0];
            herb.dashSource = e.gameObject.AddComponent<AudioSource>();
            herb.groundPoundSource = e.gameObject.AddComponent<AudioSource>();
            e.gameObject.SetActive(true);
        });
        var rb = herb.GetComponent<Rigidbody2D>();
        Assert.Equal("H. E. R. B. ", BarName());
        // Holding right moves HERB right for the first second; 2.5 seconds later it moves left,
        // still without firing.
        Pad.SetAxis("Horizontal", 1);
        Run(1f);
        Assert.True(rb.velocity.x > 0);
        Run(2.5f);
        Assert.True(rb.velocity.x < 0);
        Assert.Equal(0, Shots());

        // One point of damage turns autoFire on and shots appear within 0.3 seconds; 0.3 seconds
        // after that autoFire is off again.
        herb.GetComponent<Enemy>().Damage(1, DamageType.Generic);
        Run(0.3f);
        Assert.True(herb.weapon.autoFire);
        Assert.True(Shots() > 0);
        Run(0.3f);
        Assert.False(herb.weapon.autoFire);
    }
}
