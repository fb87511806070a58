/*
 * Drives the settings screen from the title menu and from the pause menu. Left and right change a
 * volume in steps of one, shown on a 0 to 10 scale and applied as tenths to the listener or the
 * music source. Submit on the fullscreen row toggles it. Cancel closes the screen and writes the
 * settings file only when something changed.
 */
using System.IO;
using Selmenex;
using Selmenex.UI;
using UnityEngine;
using Xunit;

public class J05_SettingsTests : GameTest
{
    [Fact]
    public void VolumesAndFullscreenChangeAndAreSavedOnCancel()
    {
        var title = TitleFixture.Show();
        Press("Submit");
        // Two taps down from "file select" reach the third option, which opens the settings
        // screen.
        TitleFixture.Tap("Vertical", -1);
        TitleFixture.Tap("Vertical", -1);
        Press("Submit");
        var settings = title.settingsScreen;
        Frame();
        Assert.True(settings.gameObject.activeSelf);
        Assert.False(title.gameObject.activeSelf);
        Assert.Equal("Master Volume: 10", settings.soundVolume.text);
        Assert.Equal("Fullscreen - On", settings.fullScreen.text);

        TitleFixture.Tap("Horizontal", -1);
        TitleFixture.Tap("Horizontal", -1);
        Assert.Equal("Master Volume: 8", settings.soundVolume.text);
        Assert.Equal(0.8f, AudioListener.volume, 3);
        // Three taps right from 8 still show 10, so the volume stops at 10.
        TitleFixture.Tap("Horizontal", 1);
        TitleFixture.Tap("Horizontal", 1);
        TitleFixture.Tap("Horizontal", 1);
        Assert.Equal("Master Volume: 10", settings.soundVolume.text);

        // One tap down moves to the music row, and a tap left takes it from 10 to 9, a source
        // volume of 0.9.
        TitleFixture.Tap("Vertical", -1);
        TitleFixture.Tap("Horizontal", -1);
        Assert.Equal("Music Volume: 9", settings.musicVolume.text);
        Assert.Equal(0.9f, MusicManager.GetAudioSource(0).volume, 3);

        TitleFixture.Tap("Vertical", -1);
        Press("Submit");
        Assert.Equal("Fullscreen - Off", settings.fullScreen.text);
        Assert.True(Cursor.visible);

        // The file is deleted first, so a file seen after Cancel must be a new write; Saved waits
        // until musVol appears and the save thread is done.
        File.Delete(SaveFixture.Path("SaveFile"));
        Press("Cancel");
        Run(0.5f);
        Assert.True(title.gameObject.activeSelf);
        Assert.False(settings.gameObject.activeSelf);
        var json = SaveFixture.Saved("SaveFile", "musVol");
        Assert.Contains("\"musVol\":0.9", json);
        Assert.Contains("\"sndVol\":1.0", json);
        Assert.Contains("\"fScr\":false", json);
    }

    [Fact]
    public void CancelWithoutChangesSavesNothingAndReturnsToPause()
    {
        // The level is built directly with services and slot 0 and paused; one tap down from the
        // first pause option opens settings.
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        Scenes.Level("1-1", root => root.GetComponent<Level>().noIntro = true);
        Run(1f);
        var pause = UIManager.instance.pauseMenu;
        Press("Pause");
        Run(0.5f);
        TitleFixture.Tap("Vertical", -1);
        Press("Submit");
        Frame();
        var settings = pause.settingsScreen;
        Assert.True(settings.gameObject.activeSelf);

        // Nothing changed, so after Cancel and WaitForSave no settings file reappears, and the
        // pause menu, not the title, shows again.
        File.Delete(SaveFixture.Path("SaveFile"));
        Press("Cancel");
        Run(0.5f);
        Assert.False(settings.gameObject.activeSelf);
        Assert.True(pause.Showing);
        Assert.False(UIManager.instance.titleScreenPanel.gameObject.activeSelf);
        WaitForSave();
        Assert.False(File.Exists(SaveFixture.Path("SaveFile")));
    }
}
