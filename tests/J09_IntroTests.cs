/*
 * Runs the intro cutscene scene from start to end on the test scenes and services. It checks the
 * boot console text, the intro music, the move to the van scene and then to the tutorial. It also
 * checks that Submit skips the cutscene only when the save says it was already seen. Start begins
 * a new game in slot 0 and sets hasSeenIntro before the scene loads.
 */
using System.Collections.Generic;
using Selmenex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J09_IntroTests : GameTest
{
    /// <summary>
    /// The Frame after LoadScene lets the load complete, so the controller can be found.
    /// </summary>
    static IntroCutsceneController Start(bool seenIntro)
    {
        Scenes.Register();
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        SaveGameManager.instance.saveFileData.hasSeenIntro = seenIntro;
        SceneManager.LoadScene("Intro_Cutscene1");
        Frame();
        return Object.FindObjectOfType<IntroCutsceneController>();
    }

    [Fact]
    public void BootConsolesThenVanThenTutorial()
    {
        var intro = Start(false);
        Run(5f);
        Assert.True(intro.backdrop.enabled);
        Assert.StartsWith("KENTLAB-BOT BIOS [Version 5.1.9253]\nBoot protocol", intro.textPanel.text);
        Assert.Equal(MusicTrack.Intro, MusicManager.instance.currentTrack);

        // Submit can't skip a first viewing.
        Press("Submit");
        var seen = new List<string>();
        // Steps one second at a time for at most 70 s and stops as soon as the active scene
        // changes. The step count then bounds the cutscene's length to between 50 and 69 s.
        for (int i = 0; i < 70 && SceneManager.GetActiveScene().name == "Intro_Cutscene1"; i++)
        {
            Run(1f);
            // Once its scene unloads, intro compares equal to null in Unity, so an empty string is
            // recorded for that step.
            seen.Add(intro ? intro.textPanel.text : "");
        }
        Assert.Contains(seen, t => t.Contains("Unrecognized command\n>/abort\nBoot aborted"));
        Assert.Contains(seen, t => t.Contains("Loading SELMENEX_1.0.0.0 OS..."));
        // No captured screen of console text may exceed 19 lines.
        Assert.All(seen, t => Assert.True(t.Split('\n').Length <= 19));
        Assert.InRange(seen.Count, 50, 69);
        Assert.Equal("Intro_Cutscene2", SceneManager.GetActiveScene().name);
        Assert.True(SaveGameManager.instance.saveFileData.hasSeenIntro);

        // The van clip's closing event fades out, and 1.5 s later the tutorial loads.
        Run(Scenes.VanClipLength + 1f);
        Assert.Equal("Intro_Cutscene2", SceneManager.GetActiveScene().name);
        Run(1f);
        Assert.Equal("Intro_Tutorial", SceneManager.GetActiveScene().name);
        Assert.Equal("Tutorial", LevelController.instance.currentLevelID);
    }

    [Fact]
    public void SubmitSkipsOnceTheIntroWasSeen()
    {
        var intro = Start(true);
        Run(4f);
        Assert.True(MusicManager.IsPlaying);
        Press("Submit");
        // 1.2 s after Submit the fade is fully black but the scene has not changed yet. Another
        // 0.5 s loads the van scene with the music stopped.
        Run(1.2f);
        Assert.Equal(Color.black, intro.fadeImage.color);
        Assert.Equal("Intro_Cutscene1", SceneManager.GetActiveScene().name);
        Run(0.5f);
        Assert.Equal("Intro_Cutscene2", SceneManager.GetActiveScene().name);
        Assert.False(MusicManager.IsPlaying);
    }
}
