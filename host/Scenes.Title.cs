using Selmenex;
using Selmenex.UI;
using UnityEngine;

/// <summary>The title scene: the persistent services (first built here) and the attract demo's manager, which loads Level_1-1 beside it.</summary>
public static partial class Scenes
{
    public static TitleScreenManager TitleScreen()
    {
        if (!UIManager.instance) Services();
        var g = Inactive("TitleScreenManager");
        var manager = g.AddComponent<TitleScreenManager>();
        manager.demoScene = "Level_1-1";
        g.SetActive(true);
        return manager;
    }
}
