using System;
using System.Collections.Generic;
using Selmenex;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.Events;

/// <summary>What the in-level jobs add to Scenes.Level: a saved game in slot 0, pickups and zones, the player's touch.</summary>
public static class InLevel
{
    /// <summary>Services, a new game in slot 0 (set up by <paramref name="slot"/>), then the level with its content, past its
    /// start; with a scene name the level is that scene, loaded.</summary>
    public static Level Start(string levelId, Action<Transform> content = null, Action<SaveSlotData> slot = null, string scene = null)
    {
        if (!SaveGameManager.instance) Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        slot?.Invoke(SaveGameManager.activeSlot);
        Level level = null;
        void Build() => (level = Scenes.Level(levelId, content)).noIntro = true;
        if (scene == null) Build();
        else { EngineHost.RegisterScene(scene, Build); UnityEngine.SceneManagement.SceneManager.LoadScene(scene); }
        EngineHost.Run(0.5f);
        return level;
    }

    /// <summary>An object with a sprite and a trigger collider (a pickup or a zone) at (x, y).</summary>
    public static T Thing<T>(Transform parent, string name, float x, float y = 1f) where T : Component
    {
        var g = Scenes.Child(name, parent);
        g.transform.position = new Vector3(x, y, 0);
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<BoxCollider2D>().isTrigger = true;
        return g.AddComponent<T>();
    }

    /// <summary>The player's body meets the object, as Unity's physics reports it.</summary>
    public static void Touch(Component c, string message = "OnTriggerEnter2D") => EngineHost.Send(c.gameObject, message, Player.instance.collider);

    /// <summary>A dialog line as a scene holds it: its events and option list exist, empty.</summary>
    public static DialogConfig Msg(string text, params DialogOption[] options) => new DialogConfig
    {
        text = text, onShow = new UnityEvent(), onDismiss = new UnityEvent(), onRandomExhausted = new UnityEvent(),
        playerOptions = new List<DialogOption>(options), randomAlts = new string[0], speechSounds = new AudioClip[0]
    };

    /// <summary>A sign: its player zone and messages.</summary>
    public static Sign Sign(Transform parent, float x, params DialogConfig[] messages)
    {
        var sign = Thing<PlayerTrigger>(parent, "Sign", x, 0).gameObject.AddComponent<Sign>();
        sign.messages = messages;
        return sign;
    }

    /// <summary>An NPC: zone, sprite with its animator, speech bubble, portraits and style.</summary>
    public static NPC Npc(Transform parent, float x, params DialogConfig[] messages)
    {
        var g = Thing<PlayerTrigger>(parent, "NPC", x, 0).gameObject;
        var sprite = Scenes.Child("Sprite", g.transform);
        sprite.AddComponent<Animator>();
        var bubble = Scenes.Child("Bubble", g.transform).AddComponent<SpeechBubble>();
        bubble.gameObject.AddComponent<Animator>();
        bubble.buttonImage = Scenes.Child("Button", bubble.transform).AddComponent<SpriteRenderer>();
        var npc = g.AddComponent<NPC>();
        (npc.messages, npc.sprite, npc.speechBubble, npc.dialogueStyle) = (messages, sprite.AddComponent<SpriteRenderer>(), bubble, Msg(null));
        npc.dialogueSprites = new DialogueSprites { neutral = Scenes.Blank("Neutral"), sad = Scenes.Blank("Sad") };
        return npc;
    }

    /// <summary>The slot as its file holds it once the queued save has run (an unforced save waits up to 9 s).</summary>
    public static SaveSlotData Saved()
    {
        var m = SaveGameManager.instance;
        var pending = typeof(SaveGameManager).GetField("_needToSave", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        for (int i = 0; i < 660 && (bool)pending.GetValue(m); i++) EngineHost.Frame();
        do System.Threading.Thread.Sleep(20); while (m.saving);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<SaveSlotData>(SaveFixture.Read(m.SlotFileName(0)));
    }
}
