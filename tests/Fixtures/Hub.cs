// Fixtures of the hub and door jobs (J20-J23): the hub scene, level doors, camera zones, speech bubbles, NPCs and their dialogue.
using System;
using System.Linq;
using Selmenex;
using Selmenex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Hub
{
    public static readonly string[] ReturnPoints = { "Return1", "Return2", "Return3", "Return4", "ArmsFail", "ArmsPass" };

    /// <summary>The hub level as its scene holds it: HubManager with six return points 10 apart and the dump chute, one camera zone.</summary>
    public static Level Scene(Action<Transform> content = null, string levelId = "Hub")
    {
        return Scenes.Level(levelId, root =>
        {
            root.GetComponent<Level>().isHub = true;
            root.GetComponent<Level>().noIntro = true;
            var hub = root.gameObject.AddComponent<HubManager>();
            hub.chapterReturnPoints = new HubEntryPoint[6];
            for (int i = 0; i < 6; i++) hub.chapterReturnPoints[i] = At<HubEntryPoint>(root, ReturnPoints[i], 10 * (i + 1));
            hub.dumpChute = At<HubEntryPoint>(root, "DumpChute", -10);
            Zone(root, "HubZone", 0, 100);
            content?.Invoke(root);
        });
    }

    public static T At<T>(Transform parent, string name, float x, float y = 0) where T : Component
    {
        var g = Scenes.Child(name, parent);
        g.transform.position = new Vector3(x, y, 0);
        return g.AddComponent<T>();
    }

    /// <summary>An empty marker at (x, y).</summary>
    public static Transform Spot(Transform parent, string name, float x, float y = 0)
    {
        var t = Scenes.Child(name, parent).transform;
        t.position = new Vector3(x, y, 0);
        return t;
    }

    public static CameraZone Zone(Transform parent, string name, float x, float width)
    {
        var z = At<CameraZone>(parent, name, x, 2);
        var box = z.gameObject.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(width, 10);
        return z;
    }

    /// <summary>A hub door to a level scene: chip count text first, name and best time, a bubble, two exit points, collectible icons.</summary>
    public static LevelEntrance Door(Transform parent, string level, int chips, float x)
    {
        var g = Scenes.Child(level, parent);
        g.transform.position = new Vector3(x, 0, 0);
        g.AddComponent<BoxCollider2D>().isTrigger = true;
        g.AddComponent<PlayerTrigger>();
        g.AddComponent<Animator>();
        Scenes.Child("Chips", g.transform).AddComponent<TextMeshPro>();
        var door = g.AddComponent<LevelEntrance>();
        door.level = level;
        door.requiredChips = chips;
        door.levelText = Scenes.Child("Name", g.transform).AddComponent<TextMeshPro>();
        door.timeText = Scenes.Child("Time", g.transform).AddComponent<TextMeshPro>();
        door.speechBubble = Bubble(g.transform);
        door.exitPoints = new[] { Scenes.Child("Exit1", g.transform).transform, Scenes.Child("Exit2", g.transform).transform };
        door.exitPoints[0].localPosition = new Vector3(0, 2, 0);
        door.exitPoints[1].localPosition = new Vector3(3, 2, 0);
        door.collectiblesContainer = Scenes.Child("Collectibles", g.transform).transform;
        foreach (var n in new[] { "techunit", "medal", "disc", "blueprint" }) Scenes.Child(n, door.collectiblesContainer).AddComponent<SpriteRenderer>();
        return door;
    }

    /// <summary>A door with its trigger (PlayerTrigger comes with it) and bubble (Door, not a level entrance).</summary>
    public static Door Doorway(Transform parent, string name, float x)
    {
        var door = At<Door>(parent, name, x);
        door.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        door.speechBubble = Bubble(door.transform);
        return door;
    }

    /// <summary>A tube of n pieces tagged "Tube" (each with its collider), 1 apart from x along y, walls on the Static layer.</summary>
    public static Tube Tube(Transform parent, int n, float x, float y)
    {
        var tube = At<Tube>(parent, "Tube", 0);
        tube.blockingLayers = LayerMask.GetMask("Static");
        for (int i = 0; i < n; i++)
        {
            var p = Scenes.Child("Piece" + i, tube.transform);
            p.tag = "Tube";
            p.transform.position = new Vector3(x + i, y, 0);
            p.AddComponent<BoxCollider2D>();
        }
        return tube;
    }

    public static BoxCollider2D Wall(Transform parent, float x, float y)
    {
        var w = At<BoxCollider2D>(parent, "Wall", x, y);
        w.gameObject.layer = LayerMask.NameToLayer("Static");
        return w;
    }

    public static SpeechBubble Bubble(Transform parent)
    {
        var g = Scenes.Child("SpeechBubble", parent);
        g.AddComponent<Animator>();
        return g.AddComponent<SpeechBubble>();
    }

    /// <summary>An NPC of type T with its talk zone, bubble, sprite and style; set fills the inspector fields before it wakes.</summary>
    public static T Npc<T>(Transform parent, string name, float x, Action<T> set = null) where T : NPC
    {
        var g = Scenes.Inactive(name, parent);
        g.transform.position = new Vector3(x, 0, 0);
        g.AddComponent<BoxCollider2D>().isTrigger = true;
        g.AddComponent<PlayerTrigger>();
        var npc = g.AddComponent<T>();
        npc.speechBubble = Bubble(g.transform);
        npc.sprite = Scenes.Child("Sprite", g.transform).AddComponent<SpriteRenderer>();
        npc.dialogueStyle = new DialogConfig { text = null };
        npc.dialogueSprites = new DialogueSprites { neutral = Scenes.Blank(name) };
        set?.Invoke(npc);
        g.SetActive(true);
        return npc;
    }

    public static DialogueSequence Sequence(Component owner, string name, params DialogConfig[] messages)
    {
        var s = Scenes.Child(name, owner.transform).AddComponent<DialogueSequence>();
        s.messages = messages;
        return s;
    }

    /// <summary>What the NPC says whatever the save holds (a switcher with one catch-all path).</summary>
    public static DialogueSequence Says(NPC npc, DialogueSequence seq)
    {
        npc.gameObject.AddComponent<DialogueSwitcher>().paths = new[] { new DialoguePath { conditions = new DialogueConditional[0], sequence = seq } };
        return seq;
    }

    public static DialogOption Option(string text, UnityEngine.Events.UnityAction chosen = null)
    {
        var o = new DialogOption { text = text, isDecline = chosen == null };
        if (chosen != null) o.onChosen.AddListener(chosen);
        return o;
    }

    /// <summary>The player walks up to the NPC and presses Interact; the line is typed out.</summary>
    public static void Talk(NPC npc)
    {
        Player.instance.transform.position = new Vector3(npc.transform.position.x - 1.5f, 0, 0);
        Stay(npc, 2);
        Press(npc, "Interact");
        EngineHost.Run(2f);
    }

    /// <summary>The player stays in the trigger for some frames, as Unity's physics reports it each step.</summary>
    public static void Stay(Component trigger, int frames = 1)
    {
        for (int i = 0; i < frames; i++) { InLevel.Touch(trigger, "OnTriggerStay2D"); EngineHost.Frame(); }
    }

    /// <summary>Presses an action for one frame while standing in the trigger.</summary>
    public static void Press(Component trigger, string action)
    {
        var pad = Rewired.ReInput.players.GetSystemPlayer();
        pad.Press(action);
        Stay(trigger);
        pad.Release(action);
    }

    /// <summary>The HUD hint line, or null when hidden.</summary>
    public static string Hint()
    {
        var t = (Selmenex.UI.HUD.TutorialText)Field(UIManager.instance.HUD, "_tutorialText");
        return t.showing ? ((Text)Field(t, "_prefixText")).text : null;
    }

    /// <summary>The active object of that name, or the child of that name.</summary>
    public static Transform Named(string name) => Object.FindObjectsOfType<Transform>().First(t => t.name == name);

    public static Transform Named(Transform parent, string name) => parent.Cast<Transform>().First(t => t.name == name);

    static object Field(object o, string name) =>
        o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    /// <summary>The dialog text on show (null when the panel is closed).</summary>
    public static string Said() => UIManager.instance.dialogPanel.showing ? ((Text)Field(UIManager.instance.dialogPanel, "_displayText")).text : null;

    /// <summary>Moves the options arrow by steps (down is positive) and submits.</summary>
    public static void Choose(int steps)
    {
        var pad = Rewired.ReInput.players.GetSystemPlayer();
        for (int i = 0; i < steps; i++) { pad.SetAxis("Vertical", -1); EngineHost.Frame(); pad.SetAxis("Vertical", 0); EngineHost.Frame(); }
        pad.Press("Submit");
        EngineHost.Frame();
        pad.Release("Submit");
        EngineHost.Run(2f);
    }

    /// <summary>The texts of the options on show in the dialog panel.</summary>
    public static string[] Options() => UIManager.instance.dialogPanel.optionsPanel.optionsContainer.Cast<Transform>()
        .Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Text>().text).ToArray();
}
