using System.Linq;
using Selmenex;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The new-game intro scenes: the boot console (Intro_Cutscene1) and the van (Intro_Cutscene2).</summary>
public static partial class Scenes
{
    /// <summary>Length of the van clip, whose closing event calls VanIntroAnimation.FadeOut.</summary>
    public const float VanClipLength = 8f;

    public static IntroCutsceneController IntroCutscene1()
    {
        if (!UIManager.instance) Services();
        var g = Inactive("IntroCutscene");
        g.AddComponent<AudioSource>();
        g.AddComponent<AudioSource>();
        g.AddComponent<SFXSource>().soundEffects = new[] { "screenOn", "line", "type", "screenOff", "ready" }.Select(n => Clip(n, 0.3f)).ToArray();
        var intro = g.AddComponent<IntroCutsceneController>();
        intro.backdrop = Img("Backdrop", g.transform);
        intro.textPanel = Txt("Console", g.transform);
        intro.fadeImage = Img("Fade", g.transform);
        intro.fadeImage.color = Color.clear;
        g.SetActive(true);
        return intro;
    }

    public static VanIntroAnimation IntroCutscene2()
    {
        if (!UIManager.instance) Services();
        var g = Inactive("VanIntro");
        g.AddComponent<Animator>();
        var van = g.AddComponent<VanIntroAnimation>();
        var clip = g.AddComponent<ClipEvent>();
        clip.message = "FadeOut";
        clip.time = VanClipLength;
        g.SetActive(true);
        return van;
    }
}

/// <summary>The engine's part: an animation clip's event, sent to its object once the clip has played that long.</summary>
public class ClipEvent : MonoBehaviour
{
    public string message;
    public float time;
    float _played;

    void Update()
    {
        if (_played < time && (_played += Time.deltaTime) >= time) EngineHost.Send(gameObject, message);
    }
}
