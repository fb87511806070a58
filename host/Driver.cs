using System;
using System.Linq;
using Rewired;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Object = UnityEngine.Object;

/// <summary>
/// Runs frames as the engine would, pressing the given controller actions once the title screen shows, and prints
/// what the visible menu shows after each press. "Vertical+" / "Vertical-" (any axis) push that axis for one frame.
/// </summary>
public static class Driver
{
    const float Limit = 120f, Settle = 2f, Quiet = 80f;

    public static void Play(string[] actions)
    {
        var waited = 0f;
        var shown = new System.Collections.Generic.HashSet<VideoPlayer>();
        while (!TitleShowing() && waited < Limit)
        {
            EngineHost.Frame();
            waited += 1f / 60f;
            // The engine shows a playing video: say so once for each.
            foreach (var video in Object.FindObjectsOfType<VideoPlayer>())
                if (video.isPlaying && shown.Add(video)) Console.WriteLine("[Video] " + video.name + " plays");
        }
        EngineHost.Run(3.5f);
        Console.WriteLine("[Menu] " + Describe());
        if (actions.Length == 0) return;
        var scene = SceneManager.GetActiveScene().name;
        foreach (var action in actions)
        {
            Press(action);
            EngineHost.Run(Settle);
            Console.WriteLine("[Press] " + action + " -> " + Describe());
            if (EngineHost.HasQuit) return;
        }
        // Lets what the last press started play out (cutscenes, loads) until no scene has loaded for a while.
        for (float quiet = 0; quiet < Quiet && !EngineHost.HasQuit; quiet += 1f)
        {
            EngineHost.Run(1f);
            if (SceneManager.GetActiveScene().name != scene) { scene = SceneManager.GetActiveScene().name; quiet = 0; }
        }
        Console.WriteLine("[Menu] " + Describe());
    }

    static bool TitleShowing()
    {
        return UIManager.instance && UIManager.instance.titleScreenPanel.gameObject.activeInHierarchy;
    }

    static void Press(string action)
    {
        var pad = ReInput.players.GetSystemPlayer();
        var axis = action.TrimEnd('+', '-');
        if (axis != action)
        {
            pad.SetAxis(axis, action.EndsWith("+") ? 1f : -1f);
            EngineHost.Frame();
            pad.SetAxis(axis, 0f);
            return;
        }
        pad.Press(action);
        EngineHost.Frame();
        pad.Release(action);
    }

    /// <summary>What the screen shows: the open menu with its selected option, or the scene.</summary>
    static string Describe()
    {
        if (EngineHost.HasQuit) return "the game has quit";
        var title = Object.FindObjectOfType<TitleScreenPanel>();
        if (title)
        {
            if (title.quitAreYouSure.activeInHierarchy) return "title: quit? (Submit quits, Cancel stays)";
            if (!title.menu.activeInHierarchy) return "title: \"" + title.enterText.text + "\"";
            return "title menu:" + Options(title.optionContainer.Cast<Transform>().ToArray(), title.selector, t => t.name);
        }
        var files = Object.FindObjectOfType<FileSelectUI>();
        if (files)
        {
            var slots = string.Join(" |", files.fileSlotUI.Select(s => (s.outline.enabled ? " > " : " ") + s.text.text));
            return "file select:" + slots + (files.deleteConfirm.activeSelf ? " (delete? Submit deletes, Cancel keeps)"
                : files.deleteHint.gameObject.activeSelf ? " (Delete erases)" : "");
        }
        var settings = Object.FindObjectOfType<SettingsScreenState>();
        if (settings) return "settings:" + Options(settings.menuOptions.options, settings.menuOptions.selector, t => t.GetComponent<UnityEngine.UI.Text>().text);
        var achievements = Object.FindObjectOfType<AchievementScreen>();
        if (achievements)
        {
            var boxes = achievements.grid.GetComponentsInChildren<AchievementBox>();
            return "achievements: " + boxes.Length + " listed, " + boxes.Count(b => b.titleText.color == Color.white) + " unlocked";
        }
        return "scene " + SceneManager.GetActiveScene().name;
    }

    static string Options(Transform[] options, Transform selector, Func<Transform, string> label)
    {
        return string.Join(" |", options.Where(o => o.gameObject.activeInHierarchy)
            .Select(o => (Mathf.Approximately(o.position.y, selector.position.y) ? " > " : " ") + label(o)));
    }
}
