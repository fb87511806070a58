using System;
using System.IO;
using System.Linq;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The title scene started as the splash starts it, and what its menus show.</summary>
public static class TitleFixture
{
    /// <summary>Loads TitleScreen with the host's scenes registered and runs until its panel has faded in.</summary>
    public static TitleScreenPanel Show()
    {
        Scenes.Register();
        SceneManager.LoadScene("TitleScreen");
        EngineHost.Run(4f);
        return UIManager.instance.titleScreenPanel;
    }

    /// <summary>Pushes an axis for one frame and lets it back for one, as a tap of the stick would.</summary>
    public static void Tap(string axis, float value)
    {
        var pad = Rewired.ReInput.players.GetSystemPlayer();
        pad.SetAxis(axis, value);
        EngineHost.Frame();
        pad.SetAxis(axis, 0);
        EngineHost.Frame();
    }

    /// <summary>The option the selector stands beside.</summary>
    public static string Selected(Transform selector, Transform options)
    {
        return options.Cast<Transform>().First(o => Mathf.Approximately(o.position.y, selector.position.y)).name;
    }
}

/// <summary>Collects what Debug.Log writes while it lives.</summary>
public sealed class LogCapture : IDisposable
{
    readonly TextWriter _old = Console.Out;
    readonly StringWriter _log = new StringWriter();

    public LogCapture() { Console.SetOut(TextWriter.Synchronized(_log)); }

    public override string ToString() => _log.ToString();

    public void Dispose() { Console.SetOut(_old); }
}
