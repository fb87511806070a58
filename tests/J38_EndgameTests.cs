/*
 * Runs the endgame and its follow-ups through the real managers: the final boss and credits, New
 * Game Plus, the bad ending, hub re-entry, the Ascent tempo, the buddy bot scanner and the
 * chase-end jump. Most tests build their scene in code, or register a builder with EngineHost and
 * load it. They then step time and check the active slot, achievements, render-plane animations,
 * the active scene and the written save file.
 */
using Selmenex;
using Selmenex.Achievements;
using Selmenex.Enemies;
using Selmenex.UI;
using Selmenex.Utilities;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using static Stage;

public class J38_EndgameTests : GameTest
{
    /// <summary>
    /// Read on each call, so it follows a slot replaced by NewGame or New Game Plus.
    /// </summary>
    static SaveSlotData Slot() => SaveGameManager.activeSlot;

    /// <summary>
    /// Built inactive and activated last, so KentFinalForm wakes with all its references set.
    /// manualDestruction keeps the Enemy alive, and onDeath is routed to KentFinalForm.OnDeath,
    /// which drives the ending.
    /// </summary>
    static Enemy FinalForm(Transform level)
    {
        var g = Inactive("KentFinalForm", level);
        g.transform.position = new Vector3(0, 4, 0);
        g.AddComponent<BoxCollider2D>().size = new Vector2(4, 4);
        var enemy = g.AddComponent<Enemy>();
        enemy.health = 3;
        enemy.manualDestruction = true;
        var kent = g.AddComponent<KentFinalForm>();
        kent.targetAnimator = Obj("Hands", g.transform).AddComponent<Animator>();
        kent.target = Obj("HandTarget", g.transform).transform;
        kent.explosions = Inactive("Explosions", g.transform).AddComponent<Explosions>();
        kent.explosions.gameObject.AddComponent<BoxCollider2D>();
        kent.explosions.time = 2;
        kent.explosions.amount = 4;
        kent.explosions.explosion = Inactive("Boom");
        kent.leftEye = Obj("LeftEye", g.transform).transform;
        kent.rightEye = Obj("RightEye", g.transform).transform;
        kent.pupilFollow = Obj("Pupil", kent.leftEye).AddComponent<FollowPlayer>();
        kent.eyeLasers = new ProjectileStats { team = ProjectileSource.Enemy };
        kent.puffs = new[] { Inactive("Puff", g.transform).AddComponent<ParticleSystem>() };
        enemy.onDeath.AddListener(kent.OnDeath);
        g.SetActive(true);
        return enemy;
    }

    [Fact]
    public void BeatingKentsFinalFormSavesTheWinAndRollsTheCredits()
    {
        Enemy kent = null;
        Enter("5-4", level => kent = FinalForm(level));
        var slot = Slot();
        Run(3.5f);
        // Three 1-point hits use up health 3; the win, the achievement and the white-out are all
        // in place right after the last hit, with no frame between.
        for (int i = 0; i < 3; i++) kent.Damage(1, DamageType.Generic);
        Assert.True(slot.gameBeaten);
        Assert.Contains(AchievementID.YouWin, SaveGameManager.instance.saveFileData.achievements);
        Assert.True(Plays(RenderCamera.instance.renderPlane, "WhiteOut"));
        // The scene is still Level_5-4 at 8.3 s and is EndCredits by 8.6 s.
        Run(4.8f);
        Assert.Equal("Level_5-4", SceneManager.GetActiveScene().name);
        Run(0.3f);
        Assert.Equal("EndCredits", SceneManager.GetActiveScene().name);
        Run(5f);
        WaitForSave();
        Assert.Contains("\"gameBeaten\":true", SaveFixture.Read("SaveFileSlot0"));
    }

    [Fact]
    public void NewGamePlusKeepsUpgradesRestartsProgressAndGivesEveryAbility()
    {
        var player = Enter();
        var slot = Slot();
        // The slot is filled with values New Game Plus keeps (double jump, health modules, Burst)
        // and values it resets (gameBeaten, level results, Hub.HasMetEngineer).
        slot.doubleJumpUpgraded = true;
        slot.healthModulesInstalled = 2;
        slot.bools["Burst"] = true;
        slot.bools["Hub.HasMetEngineer"] = true;
        slot.gameBeaten = true;
        slot.levelResults["4-B"] = new LevelResults { id = "4-B" };
        slot.chipsCollected["1-1"] = new System.Collections.Generic.List<int> { 0, 1, 2 };
        Obj("TimeMachine").AddComponent<TimeMachine>().StartNewGamePlus();
        Assert.False(player.enableInput);
        Assert.True(Plays(RenderCamera.instance.renderPlane, "FadeOut"));
        // The old slot object stays active through the first 1.4 s; by 1.7 s Intro_Cutscene2 is
        // loaded with a new slot.
        Run(1.4f);
        Assert.Same(slot, SaveGameManager.activeSlot);
        Run(0.3f);
        Assert.Equal("Intro_Cutscene2", SceneManager.GetActiveScene().name);
        var ngp = SaveGameManager.activeSlot;
        Assert.True(ngp.newGamePlus && ngp.doubleJumpUpgraded && ngp.bools["Burst"]);
        Assert.Equal(2, ngp.healthModulesInstalled);
        Assert.False(ngp.gameBeaten);
        Assert.Empty(ngp.levelResults);
        Assert.False(ngp.bools.ContainsKey("Hub.HasMetEngineer"));
        // The written save stores the New Game Plus flag under nGPls.
        Assert.Contains("\"nGPls\":true", SaveFixture.Read("SaveFileSlot0"));

        TextMeshPro gateText = null;
        player = Enter("1-1", level =>
        {
            var gate = Inactive("NewGamePlusGate", level);
            gateText = gate.AddComponent<TextMeshPro>();
            gate.AddComponent<NewGamePlusGate>().text = gateText;
            gate.SetActive(true);
        });
        // In a level the player has all four movement abilities and maxHealth 20, and the gate's
        // text is shown as 71.
        Assert.True(player.allowDoubleJump && player.allowGroundPound && player.allowSideDash && player.allowRocketBoost);
        Assert.Equal(20f, player.maxHealth);
        Assert.True(gateText.gameObject.activeSelf);
        Assert.Equal("71", gateText.text);
    }

    [Fact]
    public void BadEndingFadesInGivesItsAchievementAndWaitsForAButtonToRestart()
    {
        EngineHost.RegisterScene("BadEnding", () => { Scenes.Services(); Obj("BadEndingManager").AddComponent<BadEndingManager>(); });
        SceneManager.LoadScene("BadEnding");
        Frame(2);
        // Slot 0 is started only after the scene has loaded.
        SaveGameManager.instance.NewGame(0);
        Assert.True(Plays(RenderCamera.instance.renderPlane, "FadeOut"));
        Run(2.1f);
        Assert.True(Plays(RenderCamera.instance.renderPlane, "FadeIn"));
        // The achievement arrives about a second after FadeIn, not with it.
        Assert.DoesNotContain(AchievementID.BadEnding, SaveGameManager.instance.saveFileData.achievements);
        Run(1f);
        Assert.Contains(AchievementID.BadEnding, SaveGameManager.instance.saveFileData.achievements);
        Run(5f);
        // The scene stays on BadEnding until Jump is pressed, then moves to SplashScreens within
        // 1.2 s.
        Assert.Equal("BadEnding", SceneManager.GetActiveScene().name);
        Pad.Press("Jump");
        Run(1.2f);
        Assert.Equal("SplashScreens", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("2-BR", false, 20f)]
    [InlineData("RobotArms", true, 50f)]
    [InlineData("RobotArms", false, 60f)]
    public void ReenteringTheHubStartsAtTheReturnPointOfTheLastBeatenStep(string beaten, bool fell, float x)
    {
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        // Only the named step is beaten. With ReEntryFall, 2-BR gives x 20, and RobotArms gives 50
        // after a fall and 60 otherwise.
        Slot().levelResults[beaten] = new LevelResults { id = beaten };
        Slot().bools["ReEntryFall"] = fell;
        EngineHost.RegisterScene("Facility_Interior_Mecha", () => Hub.Scene(null, "HubReentry"));
        SceneManager.LoadScene("Facility_Interior_Mecha");
        Run(0.5f);
        Assert.Equal(x, Player.instance.transform.position.x);
        Assert.True(Player.instance.enableInput);
    }

    [Fact]
    public void TheAscentsTempoRisesWithThePlayersHeight()
    {
        var player = Enter("Ascent", level =>
        {
            level.GetComponent<Level>().music = MusicTrack.Ascent;
            // Reads the private track list by reflection, indexed by MusicTrack, and appends four
            // more stems to the Ascent entry.
            var stems = Get<System.Collections.Generic.List<ClipList>>(MusicManager.instance, "_tracks")[(int)MusicTrack.Ascent].clips;
            for (int i = 1; i < 5; i++) stems.Add(Scenes.Clip("Ascent" + i, 120f));
            Obj("AscentBPMUpdater", level).AddComponent<AscentBPMUpdater>();
        });
        // The tempo is 130 BPM at height 0, 170 at 13 and 210 at 25, each seen one frame after the
        // move.
        Assert.Equal(130, MusicManager.instance.BPM);
        player.transform.position = new Vector3(0, 13, 0);
        Frame();
        Assert.Equal(170, MusicManager.instance.BPM);
        player.transform.position = new Vector3(0, 25, 0);
        Frame();
        Assert.Equal(210, MusicManager.instance.BPM);
    }

    static BuddyBotScanner BuddyBotLab(out TagEventTrigger zone)
    {
        // Locals carry the built objects out, because a C# lambda cannot use an out parameter.
        BuddyBotScanner scanner = null;
        TagEventTrigger t = null;
        Enter(content: level =>
        {
            // The bot: the player prefab with FakeSELMENEX in Player's place.
            var p = Scenes.LevelPlayer(Inactive("Prefabs", level).transform);
            var bot = p.gameObject.AddComponent<FakeSELMENEX>();
            // Copies the fields GetFields finds on Player from the prefab's Player onto the bot,
            // which must therefore be a Player type, then destroys the original component.
            foreach (var f in typeof(Player).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) f.SetValue(bot, f.GetValue(p));
            Object.DestroyImmediate(p);
            bot.fakeSprite = Obj("Fake", bot.transform).AddComponent<SpriteRenderer>();
            bot.playerSprites = new Sprite[0];
            // The printer at x -3 holds the bot, and the trigger at the scanner, x 2, calls Scan
            // on entry.
            Hub.At<Animator>(level, "Printer", -3).gameObject.AddComponent<BuddyBotPrinter>().buddyBot = bot;
            var s = Hub.At<Animator>(level, "Scanner", 2).gameObject;
            s.AddComponent<SetSaveData>();
            scanner = s.AddComponent<BuddyBotScanner>();
            t = Mechanics.Box("Trigger", s.transform, 2, 0).AddComponent<TagEventTrigger>();
            t.onEnter = new UnityEvent();
            t.onEnter.AddListener(scanner.Scan);
        });
        zone = t;
        return scanner;
    }

    [Fact]
    public void SteppingOnTheBuddyBotScannerScansThePlayerPrintsTheBotAndRemembersIt()
    {
        var scanner = BuddyBotLab(out var zone);
        var player = Player.instance;
        var printer = scanner.printer.GetComponent<Animator>();
        InLevel.Touch(zone);
        // At 4 s the player is locked at x 2 under a scanning animator, with the letterbox up and
        // no print yet. At 9.3 s the bot is printed while input is still off, and at 9.8 s control
        // returns and the skip flag is saved.
        Run(4f);
        Assert.False(player.enableInput || player.enabled || printer.GetBool("Print"));
        Assert.Equal(2f, player.transform.position.x, 2);
        Assert.True(scanner.GetComponent<Animator>().GetBool("Scan") && UIManager.instance.letterboxVisible);
        Run(5.3f);
        Assert.True(printer.GetBool("Print") && scanner.printer.buddyBot.gameObject.activeSelf && !player.enableInput);
        Run(0.5f);
        Assert.True(player.enabled && player.enableInput && !UIManager.instance.letterboxVisible);
        Assert.True(SaveGameManager.GetBool("ShouldSkipBuddyBot"));
    }

    [Fact]
    public void SkippingTheBuddyBotScanPrintsTheBotAndDisarmsTheScanner()
    {
        var scanner = BuddyBotLab(out var zone);
        // Skipping sets the player down at (2, 0.22) at once; touching the zone afterwards starts
        // no scan, while the bot is printed and input is on.
        scanner.SkipScanning();
        Assert.Equal(new Vector3(2, 0.22f, 0), Player.instance.transform.position);
        InLevel.Touch(zone);
        Run(3f);
        Assert.True(scanner.printer.buddyBot.gameObject.activeSelf && Player.instance.enableInput);
        Assert.False(UIManager.instance.letterboxVisible || scanner.GetComponent<Animator>().GetBool("Scan"));
    }

    [Fact]
    public void JumpingAtTheChaseEndFliesTheArcInSlowMotionAndReentersTheHub()
    {
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        MechaKentPostController c = null;
        EngineHost.RegisterScene("Facility_Interior_Mecha", () => { });
        EngineHost.RegisterScene("MechaKent_ChaseEnd", () =>
        {
            // Built before the player, so its Update runs first, as a scene may order them.
            c = Inactive("Chase").AddComponent<MechaKentPostController>();
            var level = Scenes.Level("MechaKent_ChaseEnd", root => root.GetComponent<Level>().noIntro = true).transform;
            c.mechaKent = Hub.At<Animator>(level, "MechaKent", -6);
            c.selmenex = Player.instance;
            c.foreGroundTrees = c.foreGroundTrees2 = c.midTrees = c.backTrees = c.ground = Hub.Spot(level, "Trees", 0);
            (c.selmenexDest, c.bigJumpStart, c.bigJumpEnd, c.van) = (Hub.Spot(level, "Dest", 1), Hub.Spot(level, "P0", 3), Hub.Spot(level, "P3", 8), Hub.Spot(level, "Van", 9));
            c.bigJumpTrigger = Hub.At<PlayerTrigger>(level, "JumpZone", 1);
            c.boom = c.brake = Scenes.Clip("boom", 1);
            c.hermanPanic = Scripted("HermanPanic", Wait(0.5f));
            c.gameObject.SetActive(true);
        });
        SceneManager.LoadScene("MechaKent_ChaseEnd");
        Run(3f);
        var p = Player.instance;
        Assert.True(p.enableInput && p.IsGrounded);
        Assert.Equal(1f, p.transform.position.x, 2);
        EngineHost.Send(c.bigJumpTrigger.gameObject, "OnTriggerStay2D", p.collider);
        Press("Jump");
        // Staying in the zone and pressing Jump starts the arc at time scale 0.75.
        Assert.Equal(0.75f, Time.timeScale);
        var at = p.transform.position;
        // At 240 fps no frame steps over the 0.005-wide phase window.
        for (int i = 0; i < 2000 && Time.timeScale == 0.75f; i++) { at = p.transform.position; EngineHost.Frame(1f / 240); }
        // at is the last position seen at 0.75, so the first phase ends at x 3.
        Assert.Equal(3f, at.x, 2);
        EngineHost.Run(1f, 1f / 240);
        // A second later, time runs at 0.25 or less and the player is airborne past x 3.
        Assert.True(Time.timeScale <= 0.25f && p.transform.position.y > 0.3f && p.transform.position.x > 3);
        // Steps until time stops; the player must have landed within 0.01 of (8, 0).
        for (int i = 0; i < 3000 && Time.timeScale > 0; i++) EngineHost.Frame(1f / 240);
        Assert.True(Vector3.Distance(new Vector3(8, 0, 0), p.transform.position) < 0.01f);
        Run(1.1f);
        // 1.1 s later the hub is active, and the save names MechaKent_ChaseEnd.
        Assert.Equal("Facility_Interior_Mecha", SceneManager.GetActiveScene().name);
        WaitForSave();
        Assert.Contains("MechaKent_ChaseEnd", SaveFixture.Read("SaveFileSlot0"));
    }
}
