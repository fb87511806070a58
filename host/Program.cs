using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: registers what the first scenes hold, loads the first scene, runs frames and prints scene loads
/// and log lines. Arguments are Rewired actions (Submit, Cancel, Delete...; an axis as Vertical+ or Horizontal-), pressed
/// one after another once the title screen shows; what the menu shows is printed after each.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        EngineHost.Reset(DataFolder());
        EngineHost.SceneLoading += name => Console.WriteLine("[Scene] " + name);
        Scenes.Register();
        SceneManager.LoadScene(Scenes.First);
        EngineHost.Frame();
        Driver.Play(args);
        return 0;
    }

    /// <summary>The save folder: host/data beside this project.</summary>
    static string DataFolder()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Host.csproj"))) dir = dir.Parent;
        var path = Path.Combine(dir?.FullName ?? Environment.CurrentDirectory, "data");
        Directory.CreateDirectory(path);
        return path;
    }
}
