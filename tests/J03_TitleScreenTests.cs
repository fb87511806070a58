/*
 * Starts the title scene as the splash would and drives its menus with simulated pad input. The
 * first test follows the prompt, the title music, the demo level's hidden player being moved, the
 * main menu selector and the quit prompt. The second test checks that Load Game switches to slot 0
 * whatever slot was selected, then opens the scene that slot's progress calls for.
 */
using System.Collections.Generic;
using System.IO;
using Selmenex;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J03_TitleScreenTests : GameTest
{
    [Fact]
    public void TitleShowsPromptMusicDemoAndMenu()
    {
        var title = TitleFixture.Show();
        Assert.True(title.gameObject.activeInHierarchy);
        Assert.Equal("Press Any Key", title.enterText.text);
        Assert.Equal(MusicTrack.Title, MusicManager.instance.currentTrack);
        Assert.True(MusicManager.IsPlaying);

        // The demo level loads beside the title; its player is hidden and carried right, then back from a second point.
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
        var player = Player.instance;
        Assert.False(player.gameObject.activeSelf);
        // The demo player's moves are measured from _defaultPos, which is read by reflection from
        // the title manager.
        var home = Get<Vector3>(Object.FindObjectOfType<TitleScreenManager>(), "_defaultPos");
        var x = player.transform.position.x;
        Run(5f);
        // After 5 s the player is 5 units further right, checked to one decimal place.
        Assert.Equal(x + 5f, player.transform.position.x, 1);
        Run(20f);
        // After 25 s in all, the player sits 15 units above the home point and 15 to 25 units to
        // its right.
        Assert.Equal(home.y + 15f, player.transform.position.y, 3);
        Assert.InRange(player.transform.position.x, home.x + 15f, home.x + 25f);

        // Any button opens the menu; the selector wraps over the options; "back" closes it.
        Press("Jump");
        Assert.True(title.menu.activeSelf);
        // The selector starts on "file select". One tap down reaches "load game", and two taps up
        // pass the top and wrap to "back".
        Assert.Equal("file select", TitleFixture.Selected(title.selector, title.optionContainer));
        TitleFixture.Tap("Vertical", -1);
        Assert.Equal("load game", TitleFixture.Selected(title.selector, title.optionContainer));
        TitleFixture.Tap("Vertical", 1);
        TitleFixture.Tap("Vertical", 1);
        Assert.Equal("back", TitleFixture.Selected(title.selector, title.optionContainer));
        Press("Submit");
        Assert.False(title.menu.activeSelf);

        // Cancel at the prompt asks before quitting; Cancel again stays, Submit quits.
        using var log = new LogCapture();
        Press("Cancel");
        Assert.True(title.quitAreYouSure.activeSelf);
        Press("Cancel");
        Assert.False(title.quitAreYouSure.activeSelf);
        // This Cancel opens the prompt again and Submit confirms it; quitting is seen only through
        // the logged line.
        Press("Cancel");
        Press("Submit");
        Assert.Contains("[Log] Quit", log.ToString());
    }

    [Theory]
    [InlineData(0, "Intro_Cutscene2")]
    [InlineData(3, "Facility_Exterior")]
    public void LoadGameAlwaysUsesSlotZero(int chips, string scene)
    {
        var title = TitleFixture.Show();
        if (chips > 0)
        {
            SaveGameManager.instance.NewGame(0);
            // Three Tutorial chips make slot 0 start at Facility_Exterior; without them Load Game
            // opens Intro_Cutscene2.
            SaveGameManager.activeSlot.chipsCollected["Tutorial"] = new List<int> { 0, 1, 2 };
        }
        // Slot 2 is selected first so the test can see Load Game replace it with 0.
        SaveGameManager.instance.selectedSaveSlot = 2;
        Press("Submit");
        TitleFixture.Tap("Vertical", -1);
        Press("Submit");
        Run(1f);
        Assert.Equal(0, SaveGameManager.instance.selectedSaveSlot);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Assert.True(File.Exists(SaveFixture.Path("SaveFileSlot0")));
        Assert.False(title.gameObject.activeInHierarchy);
    }
}
