// Fixtures of the presentation and ending jobs (J36-J40): a level entered directly, with the player in control, and cutscenes as a scene holds them.
using System;
using Selmenex;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class Stage
{
    /// <summary>Loads scene "Level_&lt;id&gt;": services, save slot 0 chosen unless one is (or debugSlot), and a level without intro card; runs until the player has control.</summary>
    public static Player Enter(string levelId = "1-1", Action<Transform> content = null, bool debugSlot = false)
    {
        EngineHost.RegisterScene("Level_" + levelId, () =>
        {
            if (!UIManager.instance) Scenes.Services();
            if (!debugSlot && SaveGameManager.instance.selectedSaveSlot < 0) SaveGameManager.instance.NewGame(0);
            Scenes.Level(levelId, root => { root.GetComponent<Level>().noIntro = true; content?.Invoke(root); });
        });
        SceneManager.LoadScene("Level_" + levelId);
        EngineHost.Run(0.25f);
        return Player.instance;
    }

    /// <summary>Whether the animator on that object plays the named state.</summary>
    public static bool Plays(Component c, string state) => c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);

    /// <summary>A cutscene object holding these events, with the inspector's defaults.</summary>
    public static Cutscene Scripted(string id, params ScriptedEvent[] events)
    {
        var g = Scenes.Inactive(id);
        var c = g.AddComponent<Cutscene>();
        c.id = id;
        c.events = events;
        g.SetActive(true);
        return c;
    }

    public static ScriptedEvent Wait(float seconds) => new ScriptedEvent { type = ScriptedEventType.Wait, waitInfo = { waitTime = seconds } };

    public static ScriptedEvent Do(UnityAction action)
    {
        var e = new ScriptedEvent { type = ScriptedEventType.UnityEvent, unityEventInfo = { unityEvent = new UnityEvent() } };
        e.unityEventInfo.unityEvent.AddListener(action);
        return e;
    }

    public static ScriptedEvent TimeScale(float scale) => new ScriptedEvent { type = ScriptedEventType.TimeScale, timeScaleInfo = { newTimeScale = scale } };

    public static ScriptedEvent Walk(Vector2 by) => new ScriptedEvent { type = ScriptedEventType.Player, playerInfo = { actionType = ScriptedEvent.PlayerActionType.Move, moveVector = by } };

    public static ScriptedEvent Cam(ScriptedEvent.CameraActionType action) => new ScriptedEvent { type = ScriptedEventType.Camera, cameraInfo = { actionType = action } };

    public static ScriptedEvent LoadScene(string name) => new ScriptedEvent { type = ScriptedEventType.Scene, sceneInfo = { targetScene = name } };
}
