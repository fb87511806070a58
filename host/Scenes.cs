using System;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// What the scene files would hold (they are not part of the scripts): the objects of each scene the host can build,
/// with the field values a scene gives them. Tests build their scenes through the same methods.
/// </summary>
public static partial class Scenes
{
    public const string First = "SplashScreens";

    public static readonly string[] BuildOrder = { "SplashScreens", "TitleScreen", "Intro_Cutscene1", "Intro_Cutscene2", "Intro_Tutorial", "Level_1-1" };

    public static void Register()
    {
        EngineHost.SetBuildOrder(BuildOrder);
        EngineHost.RegisterScene("SplashScreens", () => SplashScreens());
        EngineHost.RegisterScene("TitleScreen", () => TitleScreen());
        EngineHost.RegisterScene("Level_1-1", () => Level("1-1"));
        EngineHost.RegisterScene("Intro_Cutscene1", () => IntroCutscene1());
        EngineHost.RegisterScene("Intro_Cutscene2", () => IntroCutscene2());
        EngineHost.RegisterScene("Intro_Tutorial", () => Level("Tutorial"));
    }

    /// <summary>The first scene: the splash component with its two videos and the engine's logo object.</summary>
    public static SplashScreens SplashScreens()
    {
        var root = Inactive("SplashScreens");
        var splash = root.AddComponent<SplashScreens>();
        splash.fenrorel = Video("fenrorel", root.transform, 3f);
        splash.morningstar = Video("morningstar", root.transform, 2.5f);
        splash.madeWithUnity = Inactive("madeWithUnity", root.transform);
        root.SetActive(true);
        return splash;
    }

    static VideoPlayer Video(string name, Transform parent, double length)
    {
        var g = Inactive(name, parent);
        var video = g.AddComponent<VideoPlayer>();
        video.clip = new VideoClip { name = name, length = length };
        return video;
    }

    /// <summary>A new object left inactive, so its components get their fields before Awake, as in a scene load.</summary>
    public static GameObject Inactive(string name, Transform parent = null)
    {
        var g = new GameObject(name);
        g.SetActive(false);
        if (parent) g.transform.SetParent(parent, false);
        return g;
    }
}
