// Fixtures of the arcade jobs (J24-J30): the services they call, the cabinet's game prefab and each minigame as its prefab holds it.
using System;
using System.Linq;
using Selmenex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Arcade
{
    /// <summary>
    /// Cached holder; the Unity truth test on an Object reads false once it is destroyed, so
    /// Prefabs builds a fresh holder after the old one is gone.
    /// </summary>
    static GameObject _prefabs;

    /// <summary>Inactive holder of prefabs: what lies under it wakes only in its instances.</summary>
    public static Transform Prefabs => (_prefabs ? _prefabs : _prefabs = Scenes.Inactive("Prefabs")).transform;

    /// <summary>
    /// The activity is set before parenting, and parenting with worldPositionStays false keeps the
    /// new object's zero local position, identity rotation and unit scale under any parent, where
    /// true would recompute them against a moved or scaled parent; a null parent leaves the object
    /// at the root.
    /// </summary>
    public static GameObject Go(string name, Transform parent, bool active = true)
    {
        var g = new GameObject(name);
        g.SetActive(active);
        if (parent) g.transform.SetParent(parent, false);
        return g;
    }

    /// <summary>The persistent services with save slot 0 chosen (so scores land in a slot, not the shared debug slot) and the bar's event system.</summary>
    public static void Services()
    {
        Scenes.Services();
        SaveGameManager.instance.selectedSaveSlot = 0;
        Go("EventSystem", null).AddComponent<EventSystem>();
    }

    /// <summary>Gives every track three 8 s stems (Ascent five, its clips for 130 to 210 BPM), as the music manager's list holds them.</summary>
    public static void Stems(float loopPoint = 0)
    {
        // Enum values below zero are skipped, so only real tracks get stems; each clip is named by
        // its track and index, for example "Ascent 4" for the last of Ascent's five, and every
        // list shares the same loop point.
        var tracks = Enum.GetValues(typeof(MusicTrack)).Cast<MusicTrack>().Where(t => t >= 0).Select(t => new ClipList
        {
            loopPoint = loopPoint,
            clips = Enumerable.Range(0, t == MusicTrack.Ascent ? 5 : 3).Select(i => AudioClip.Create(t + " " + i, 8f, 1000)).ToList()
        }).ToList();
        // The list goes to Scenes.Set with the manager and the field name "_tracks", and replaces
        // whatever list that field held.
        Scenes.Set(MusicManager.instance, "_tracks", tracks);
    }

    /// <summary>The jukebox panel (closed): letter and number buttons named by their key, page options, disc row, texts.</summary>
    public static JukeBoxUI Jukebox()
    {
        // Built inactive at the root, so the panel starts closed and, by Unity's rules, JukeBoxUI
        // does not wake until it is activated, after every field below is set.
        var j = Go("JukeBox", null, false).AddComponent<JukeBoxUI>();
        var t = j.transform;
        j.discChangeSound = AudioClip.Create("discChange", 1f);
        j.collectedDisc = Scenes.Blank("collected");
        j.missingDisc = Scenes.Blank("missing");
        j.discGroup = Go("Discs", t).AddComponent<HorizontalLayoutGroup>();
        j.discTemplate = Go("Disc", j.discGroup.transform).AddComponent<Image>();
        j.nowPlayingText = Go("NowPlaying", t).AddComponent<Text>();
        j.collectedText = Go("Collected", t).AddComponent<Text>();
        // Each key is a Button with a child Image named Face, and its object is named by its
        // character, so a key can be found by its letter or digit.
        Button Key(string name)
        {
            var b = Go(name, t).AddComponent<Button>();
            Go("Face", b.transform).AddComponent<Image>();
            return b;
        }
        j.prevPage = Key("Prev");
        j.nextPage = Key("Next");
        j.playButton = Key("Play");
        // Four letter and eight number buttons; the enabled and disabled sprite arrays below are
        // built from the same strings in the same order, so index i of a button array pairs with
        // index i of its sprites.
        j.letterButtons = "ABCD".Select(c => Key(c.ToString())).ToArray();
        j.numberButtons = "12345678".Select(c => Key(c.ToString())).ToArray();
        j.enabledLetters = "ABCD".Select(c => Scenes.Blank(c + " on")).ToArray();
        j.disabledLetters = "ABCD".Select(c => Scenes.Blank(c + " off")).ToArray();
        j.enabledNumbers = "12345678".Select(c => Scenes.Blank(c + " on")).ToArray();
        j.disabledNumbers = "12345678".Select(c => Scenes.Blank(c + " off")).ToArray();
        // Eight options named Option1 to Option8 (counted from one, unlike the menu's Option0 to
        // Option3), each an Image with a TextMeshProUGUI label child.
        j.currentPageOptions = Enumerable.Range(1, 8).Select(i =>
        {
            var o = Go("Option" + i, t).AddComponent<Image>();
            Go("Label", o.transform).AddComponent<TextMeshProUGUI>();
            return o;
        }).ToArray();
        return j;
    }

    /// <summary>
    /// The ten digit sprites are named "0" to "9" in index order and the places are SpriteRenderers
    /// Place0 upward under the number; Shown reads the value back through those sprite names.
    /// </summary>
    public static SpriteNumber Number(string name, Transform parent, int places = 8)
    {
        var n = Go(name, parent).AddComponent<SpriteNumber>();
        n.digits = Enumerable.Range(0, 10).Select(Digit).ToArray();
        n.places = Enumerable.Range(0, places).Select(i => Go("Place" + i, n.transform).AddComponent<SpriteRenderer>()).ToArray();
        return n;
    }

    /// <summary>
    /// A blank 1×1 sprite: only its name tells the digits apart.
    /// </summary>
    static Sprite Digit(int i)
    {
        var s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        s.name = i.ToString();
        return s;
    }

    /// <summary>The number a SpriteNumber shows, read from its visible digits.</summary>
    public static int Shown(SpriteNumber n) => int.Parse(string.Concat(n.places.Reverse().Where(p => p.gameObject.activeSelf).Select(p => p.sprite.name)));

    /// <summary>
    /// Five active objects Man0 to Man4 under the parent, returned in that order.
    /// </summary>
    public static GameObject[] Mans(Transform parent) => Enumerable.Range(0, 5).Select(i => Go("Man" + i, parent)).ToArray();

    /// <summary>An object with a sprite and a box collider, the shape of every minigame actor.</summary>
    public static GameObject Body(string name, Transform parent, string tag = "Untagged")
    {
        var g = Go(name, parent);
        g.tag = tag;
        g.AddComponent<SpriteRenderer>();
        // The stub's BoxCollider2D is one unit square by default, so each body's bounds are 1×1
        // around its position until a caller resizes it.
        g.AddComponent<BoxCollider2D>();
        return g;
    }

    /// <summary>
    /// Same body, returning the component of type T added to it.
    /// </summary>
    public static T Body<T>(string name, Transform parent, string tag = "Untagged") where T : Component => Body(name, parent, tag).AddComponent<T>();

    /// <summary>A pooled explosion: its component and a three-frame animation at 20 fps that plays once.</summary>
    public static T Splode<T>(string name) where T : Component
    {
        // Built under the inactive Prefabs holder, so the explosion does not wake until it is
        // instanced.
        var s = Body<T>(name, Prefabs);
        var anim = s.gameObject.AddComponent<SimpleAnimator>();
        // CreateInstance runs the animation asset's Awake and OnEnable at once, before fps and
        // sprites are set below; the three sprite slots are left empty.
        anim.simpleAnimation = ScriptableObject.CreateInstance<SimpleAnimation>();
        anim.simpleAnimation.fps = 20;
        anim.simpleAnimation.sprites = new Sprite[3];
        anim.loop = false;
        return s;
    }

    /// <summary>The collider of the first object under root with that tag (a wall, a death zone, a goal).</summary>
    public static Collider2D Tagged(Component root, string tag) =>
        root.GetComponentsInChildren<Collider2D>(true).First(c => c.CompareTag(tag));

    /// <summary>The prefab a cabinet instances: the select menu (camera, buttons with a label) and the games, inactive.</summary>
    public static GameObject GamePrefab(params Func<Transform, MiniGameLogic>[] games)
    {
        // Made under Prefabs, so the whole menu and its games stay asleep until the prefab is
        // instanced.
        var root = Go("ArcadeGame", Prefabs);
        var sel = root.AddComponent<ArcadeSelect>();
        sel.camera = Go("SelectCamera", root.transform);
        sel.gameSelect = Go("GameSelect", root.transform);
        sel.selectScreen = Go("SelectScreen", sel.gameSelect.transform);
        sel.underConstruction = Go("UnderConstruction", sel.gameSelect.transform);
        // Four option buttons Option0 to Option3 under the select screen, each with a Text label
        // child.
        sel.options = Enumerable.Range(0, 4).Select(i =>
        {
            var b = Go("Option" + i, sel.selectScreen.transform).AddComponent<Button>();
            Go("Label", b.transform).AddComponent<Text>();
            return b;
        }).ToList();
        // Each builder gets the prefab root as parent and the results keep the builders' order, so
        // games[i] is the game the i-th builder made and SelectGame(i) picks it.
        sel.games = games.Select(g => g(root.transform)).ToArray();
        return root;
    }

    /// <summary>The bar: a floor, the cabinet (a player zone, its camera off, a coin slot, a prompt bubble, the game prefab) beside
    /// the player, who stands ready as after the hub's entry.</summary>
    public static ArcadeMachine Bar(params Func<Transform, MiniGameLogic>[] games)
    {
        Services();
        // The bar is built inactive and only activated once the floor, cabinet and player are in
        // place.
        var bar = Scenes.Inactive("Bar");
        var floor = Go("Floor", bar.transform);
        floor.layer = LayerMask.NameToLayer("Static");
        // A 20×1 box centred at y -0.5 spans y -1 to 0, so the floor's top is at y 0 and the
        // player stands on it.
        floor.transform.position = new Vector3(0, -0.5f);
        floor.AddComponent<BoxCollider2D>().size = new Vector2(20, 1);
        var g = Go("ArcadeMachine", bar.transform);
        g.transform.position = new Vector3(3, 0);
        // A 1×1 trigger box at x 3 covering x 2.5 to 3.5 and y -0.5 to 0.5, the zone the player
        // enters at the cabinet.
        g.AddComponent<BoxCollider2D>().isTrigger = true;
        var m = g.AddComponent<ArcadeMachine>();
        m.mainCamera = Go("ArcadeCamera", g.transform, false).transform;
        m.coinSlot = Go("CoinSlot", g.transform).transform;
        m.coinSound = AudioClip.Create("coin", 0.2f);
        m.speechBubble = Go("SpeechBubble", g.transform).AddComponent<SpeechBubble>();
        m.game = GamePrefab(games);
        // The player is activated before the bar, and its physics and input are enabled only after
        // the bar is active.
        var p = Scenes.LevelPlayer(Prefabs);
        p.gameObject.SetActive(true);
        bar.SetActive(true);
        p.EnablePhysics();
        p.EnableInput();
        return m;
    }

    /// <summary>Instances a game prefab holding that one game, lets the menu start and picks the game, as its button does.</summary>
    public static T Play<T>(Func<Transform, T> build) where T : MiniGameLogic
    {
        // Instantiate copies the prefab out of the inactive holder to the root, where the copy is
        // active; one frame lets the menu start before the game is picked, and the cast returns
        // the copy's game, not the prefab's.
        var sel = Object.Instantiate(GamePrefab(build)).GetComponent<ArcadeSelect>();
        EngineHost.Frame();
        sel.SelectGame(0);
        return (T)sel.games[0];
    }

    public static Arpanoid.Arpanoid Arpanoid(Transform parent, params Texture2D[] blueprints)
    {
        // The game root and its level start inactive, as the menu keeps them until a game is
        // chosen.
        var root = Go("Arpanoid", parent, false);
        var a = root.AddComponent<Arpanoid.Arpanoid>();
        a.titleString = "ARPANOID";
        a.title = Go("Title", root.transform);
        a.highScoreNumber = Go("HighScore", a.title.transform).AddComponent<TextMeshPro>();
        a.level = Go("Level", root.transform, false);
        a.levelBG = Go("BG", a.level.transform).AddComponent<SpriteRenderer>();
        a.levelBGs = new Sprite[2];
        a.levelBlueprints = blueprints;
        a.scoreNumber = Number("Score", root.transform);
        a.mans = Mans(root.transform);
        // The paddle sits 2.25 units below the level's origin and moves at speed 4.
        a.player = Body<Arpanoid.ArpanoidPlayer>("Paddle", a.level.transform);
        a.player.transform.localPosition = new Vector3(0, -2.25f);
        a.player.arpanoid = a;
        a.player.speed = 4;
        a.ball = Body<Arpanoid.ArpanoidBall>("Ball", a.level.transform);
        a.ball.gameObject.AddComponent<Rigidbody2D>();
        a.ball.arpanoid = a;
        // The death zone is an untyped body tagged Death and made a trigger, so the ball passes
        // into it rather than bouncing.
        Body("Death", a.level.transform, "Death").GetComponent<Collider2D>().isTrigger = true;
        // The brick prefab, with a Flasher, lives under Prefabs so it stays asleep until
        // instanced.
        a.brickPrefab = Body<ArpanoidBrick>("Brick", Prefabs);
        a.brickPrefab.gameObject.AddComponent<Flasher>();
        return a;
    }

    /// <summary>A blueprint from rows of letters, top row first: W white, K black, R red, '.' clear.</summary>
    public static Texture2D Blueprint(params string[] rows)
    {
        // The width comes from the first row; a longer row wraps around in this Texture2D and
        // overwrites pixels from the left.
        var t = new Texture2D(rows[0].Length, rows.Length);
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[y].Length; x++)
                t.SetPixel(x, rows.Length - 1 - y, rows[y][x] switch { 'W' => Color.white, 'K' => Color.black, 'R' => Color.red, _ => Color.clear });
        return t;
    }

    public static Robokent.Robotkent2084 Robokent(Transform parent)
    {
        var root = Go("Robokent", parent, false);
        var rk = root.AddComponent<Robokent.Robotkent2084>();
        rk.titleString = "ROBOKENT";
        rk.title = Go("Title", root.transform);
        rk.level = Go("Level", root.transform);
        rk.transition = Go("Transition", root.transform, false);
        rk.scoreNumber = Number("Score", root.transform);
        rk.mans = Mans(root.transform);
        // The player is tagged Player and built with a SimpleAnimator through Actor.
        rk.player = Actor<Robokent.RobokentPlayer>("Player", rk.level.transform, "Player");
        rk.player.robokent2084 = rk;
        rk.laserPrefab = Go("Laser", Prefabs).AddComponent<Robokent.RobokentLaser>();
        rk.laserPrefab.gameObject.AddComponent<BoxCollider2D>();
        rk.enemyPrefab = Actor<Robokent.RobokentEnemy>("Enemy", Prefabs, "Enemy");
        rk.allyPrefab = Actor<Robokent.RobokentEnemy>("Ally", Prefabs);
        // The ally shares the enemy component, flagged as an ally, moving at random and left
        // untagged, unlike the Enemy-tagged enemy prefab.
        rk.allyPrefab.isAlly = true;
        // global:: is needed because in this expression the name Robokent would find this class's
        // method of that name, not the namespace.
        rk.allyPrefab.moveMode = global::Robokent.RobokentMoveMode.Random;
        rk.splodePrefab = Splode<RKSplode>("Splode");
        rk.allySplodePrefab = Splode<RKSplode>("AllySplode");
        // The chained assignment gives both explosion prefabs the same seven-entry array, so
        // writing into one's colors changes the other's.
        rk.splodePrefab.colors = rk.allySplodePrefab.colors = new Color32[7];
        return rk;
    }

    static T Actor<T>(string name, Transform parent, string tag = "Untagged") where T : Component
    {
        var g = Body(name, parent, tag);
        // The animator is added first, so it is already on the object when T is added.
        g.AddComponent<SimpleAnimator>();
        return g.AddComponent<T>();
    }

    public static Carlaga.Carlaga Carlaga(Transform parent)
    {
        var root = Go("Carlaga", parent, false);
        var c = root.AddComponent<Carlaga.Carlaga>();
        c.titleString = "CARLAGA";
        c.title = Go("Title", root.transform);
        c.level = Go("Level", root.transform).AddComponent<SpriteRenderer>();
        c.scoreNumber = Number("Score", root.transform);
        c.waveNumber = Number("Wave", root.transform, 3);
        c.mans = Mans(root.transform);
        c.player = Body<Carlaga.CarlagaPlayer>("Player", c.level.transform, "Player");
        c.player.carlaga = c;
        // The player sits 2.25 units below the level's origin, the formation 1.5 above it.
        c.player.transform.localPosition = new Vector3(0, -2.25f);
        c.formation = Go("Formation", c.level.transform).AddComponent<Carlaga.CarlagaEnemyFormation>();
        c.formation.transform.localPosition = new Vector3(0, 1.5f);
        // Sets the formation's private grid spacing, by field name, to 0.3125 units on each axis.
        Scenes.Set(c.formation, "_gridSize", new Vector2(0.3125f, 0.3125f));
        c.pLaserPrefab = Body<Carlaga.CarlagaLaser>("PlayerLaser", Prefabs);
        // Player lasers move at speed 8, enemy lasers at 4.
        c.pLaserPrefab.speed = 8;
        c.eLaserPrefab = Body<Carlaga.CarlagaLaser>("EnemyLaser", Prefabs);
        c.eLaserPrefab.speed = 4;
        c.splodePrefab = Splode<Carlaga.CarlagaSplode>("Splode");
        c.enemy1Prefab = Body<Carlaga.CarlagaEnemy>("Enemy1", Prefabs, "Enemy");
        c.enemy2Prefab = Body<Carlaga.CarlagaEnemyType2>("Enemy2", Prefabs, "Enemy");
        var boss = Body<Carlaga.CarlagaEnemyType3>("Enemy3", Prefabs, "Enemy");
        // The boss holds an inactive TractorBeam child.
        boss.tractorBeam = Go("TractorBeam", boss.transform, false);
        c.enemy3Prefab = boss;
        c.capturedFighterPrefab = Body<Carlaga.CarlagaCapturedFighter>("Captured", Prefabs, "Enemy");
        // One cubic Bezier from (x, 3) down through (x, 1) and (0, 1) to (0, 0.5), so the four
        // fly-ins start at x -2, 2, -1 and 1 and all end at the same point.
        BezierCurve[] Path(float x) => new[] { new BezierCurve { p0 = new Vector2(x, 3), p1 = new Vector2(x, 1), p2 = new Vector2(0, 1), p3 = new Vector2(0, 0.5f) } };
        c.enemyFlyIn1 = Path(-2);
        c.enemyFlyIn2 = Path(2);
        c.enemyFlyIn3 = Path(-1);
        c.enemyFlyIn4 = Path(1);
        return c;
    }

    public static DonkeyKent DonkeyKent(Transform parent)
    {
        var root = Go("DonkeyKent", parent, false);
        var dk = root.AddComponent<DonkeyKent>();
        dk.titleString = "DUMMY KENT";
        dk.title = Go("Title", root.transform);
        dk.music = root.AddComponent<AudioSource>();
        // The lives show one digit, the bonus four, a score popup three and the scores eight.
        dk.livesNumber = Number("Lives", root.transform, 1);
        dk.scoreNumber = Number("Score", root.transform);
        dk.highScoreNumber = Number("HighScore", root.transform);
        dk.bonusObject = Go("Bonus", root.transform, false);
        dk.bonusNumber = Number("BonusNumber", dk.bonusObject.transform, 4);
        dk.scorePrefab = Number("ScorePopup", Prefabs, 3);
        // The "how high" screen starts inactive and keeps the first four of the five Mans as its
        // kents.
        dk.howHigh = Go("HowHigh", root.transform, false).AddComponent<DKHowHigh>();
        dk.howHigh.donkeyKent = dk;
        dk.howHigh.jingle = AudioClip.Create("jingle", 1f);
        dk.howHigh.kents = Mans(dk.howHigh.transform).Take(4).ToArray();
        // Two levels built the same way, both under Prefabs.
        dk.levels = new[] { DKLevel("DKLevel1"), DKLevel("DKLevel2") };
        return dk;
    }

    /// <summary>A level: a floor, a ladder (pivot at its centre) up to a ledge at y 2, the player at (0,0), scrap over the floor, a hazard and the goal.</summary>
    static GameObject DKLevel(string name)
    {
        var level = Go(name, Prefabs);
        Go("Floor", level.transform).AddComponent<BoxCollider2D>().size = new Vector2(8, 1);
        // GetChild(0) is the floor, the first child added; an 8×1 box at y -0.5 puts its top at y
        // 0.
        level.transform.GetChild(0).localPosition = new Vector3(0, -0.5f);
        // The stub edge's default points run from -0.5 to 0.5, so the ledge spans x 1.5 to 2.5 at
        // y 2.
        Go("Ledge", level.transform).AddComponent<EdgeCollider2D>().transform.localPosition = new Vector3(2, 2);
        var ladder = Go("Ladder", level.transform);
        ladder.layer = LayerMask.NameToLayer("Climbable");
        ladder.transform.localPosition = new Vector3(1.5f, 1);
        ladder.AddComponent<SpriteRenderer>();
        ladder.AddComponent<BoxCollider2D>().isTrigger = true;
        // On the Climbable layer, which the player's collision mask leaves out; the climb area is
        // 0.25 wide and 2 tall around its centre at y 1, so it reaches from the floor at y 0 up to
        // the ledge at y 2.
        ladder.AddComponent<Climbable>().size = new Vector2(0.25f, 2);
        var p = Body("Player", level.transform, "Player");
        p.GetComponent<BoxCollider2D>().size = new Vector2(0.25f, 0.5f);
        // A 0.25×0.5 box raised by 0.25, so the player's collider runs from its feet at y 0 to y
        // 0.5.
        p.GetComponent<BoxCollider2D>().offset = new Vector2(0, 0.25f);
        p.AddComponent<Animator>();
        // Only the Default layer blocks the player, which holds the floor and ledge, as Go sets no
        // layer.
        p.AddComponent<Controller2D>().collisionMask = LayerMask.GetMask("Default");
        var player = p.AddComponent<DonkeyKentPlayer>();
        player.walk = p.AddComponent<AudioSource>();
        player.moveSpeed = 1;
        player.climbSpeed = 1;
        player.jumpSpeed = 2.5f;
        player.climbableLayer = LayerMask.GetMask("Climbable");
        // Each trigger is named by its tag; a 1×1 body at y 0.5 spans y 0 to 1, so it rests on the
        // floor, with scrap at x -1, the hazard at x -3 and the goal at x 3.
        foreach (var (tag, x) in new[] { ("Scrap", -1f), ("Death", -3f), ("Finish", 3f) })
        {
            var g = Body(tag, level.transform, tag);
            g.GetComponent<Collider2D>().isTrigger = true;
            g.transform.localPosition = new Vector3(x, 0.5f);
        }
        return level;
    }

    /// <summary>The car chase (after Scenes.Services): the road camera, the car, the van's laser under the mech's target, the mech
    /// (a renderer and its engine sound) under the robot camera, a boost prefab and a flat straight road.</summary>
    public static FauxRoad Chase()
    {
        // Built inactive and activated last, so by Unity's rules FauxRoad wakes only once every
        // field below is set.
        var road = Go("FauxRoad", null, false).AddComponent<FauxRoad>();
        var t = road.transform;
        // Both cameras sit at the root, not under the road; orthographic size 3.75 shows 7.5 units
        // of height.
        road.camera = Go("RoadCamera", null).AddComponent<Camera>();
        road.camera.orthographicSize = 3.75f;
        road.robotCamera = Go("RobotCamera", null).AddComponent<Camera>();
        road.robotMinOrhto = 1;
        road.robotMaxOrhto = 4;
        road.roadSprites = Enumerable.Range(0, 4).Select(i => Scenes.Blank("road" + i)).ToArray();
        road.whiteSprite = Scenes.Blank("white");
        road.treeSprite = Scenes.Blank("tree");
        road.clouds = Go("Clouds", t).transform;
        // Flat zero curves over 0 to 1 keep the road straight and level, while the perspective
        // curve runs linearly from 1 down to 0.
        road.xCurve = AnimationCurve.Linear(0, 0, 1, 0);
        road.elevation = AnimationCurve.Linear(0, 0, 1, 0);
        road.perspectiveCurve = AnimationCurve.Linear(0, 1, 1, 0);
        road.carAnimator = Go("Car", t).AddComponent<Animator>();
        road.carAnimator.gameObject.AddComponent<Flasher>();
        road.carAnimator.transform.position = new Vector3(0, -3);
        road.carEngine = road.carAnimator.gameObject.AddComponent<AudioSource>();
        road.vanSprite = road.carAnimator.gameObject.AddComponent<SpriteRenderer>();
        // The van's sprite is on the car's own object, beside its animator, flasher and engine
        // sound.
        road.vanSprite.sprite = Scenes.Blank("van_sheet_2");
        // The laser starts inactive, at y -2 below the mech's target at y 2.
        road.laser = Go("Laser", t, false).AddComponent<LineRenderer>();
        road.laser.transform.position = new Vector3(0, -2);
        road.mechaKent = Go("MechaKent", t).AddComponent<Animator>();
        road.mechaKent.gameObject.AddComponent<AudioSource>();
        Go("Body", road.mechaKent.transform).AddComponent<SpriteRenderer>();
        road.mechaTarget = Go("Target", t).AddComponent<BoxCollider2D>();
        road.mechaTarget.transform.position = new Vector3(0, 2);
        road.boostPrefab = Go("Boost", Prefabs);
        road.boostPrefab.AddComponent<SpriteRenderer>();
        // The robot starts 90 units away, and the car accelerates on its own.
        road.robotDistance = 90;
        road.autoAccelerate = true;
        road.gameObject.SetActive(true);
        return road;
    }
}
