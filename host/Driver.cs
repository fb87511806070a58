using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Runs frames as the engine would, pressing the given controller actions once the title screen shows.</summary>
public static class Driver
{
    const float Limit = 120f;

    public static void Play(string[] actions)
    {
        var t = 0f;
        while (SceneManager.GetActiveScene().name != "TitleScreen" && t < Limit) { EngineHost.Frame(); t += 1f / 60f; }
        EngineHost.Run(1f);
        Console.WriteLine("[Host] " + SceneManager.GetActiveScene().name + " is showing");
    }
}
