/*
 * Reaches the file select screen from the title menu and checks its three slots. An empty slot
 * shows NEW and offers no delete, and a new game there writes only that slot and starts the first
 * intro scene. Deleting a slot asks first, removes its file and clears the selection, and loading
 * a kept slot opens the scene its StartingScene gives.
 */
using System.Collections.Generic;
using System.IO;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J04_FileSelectTests : GameTest
{
    /// <summary>
    /// The first Submit opens the menu from the prompt and the second picks "file select", the
    /// first option; one more frame lets the title panel turn off.
    /// </summary>
    static FileSelectUI Open()
    {
        var title = TitleFixture.Show();
        Press("Submit");
        Press("Submit");
        Frame();
        Assert.False(title.gameObject.activeSelf);
        return title.fileSelectUI;
    }

    [Fact]
    public void NewGameInAnEmptySlotWritesItAndStartsTheIntro()
    {
        var files = Open();
        Assert.Equal(new[] { "File 1 - NEW", "File 2 - NEW", "File 3 - NEW" }, System.Array.ConvertAll(files.fileSlotUI, s => s.text.text));
        // Delete on an empty slot is not offered and does nothing.
        Assert.False(files.deleteHint.gameObject.activeSelf);
        Press("Delete");
        Frame();
        Assert.False(files.deleteConfirm.activeSelf);

        // A tap right moves the outline from slot 0 to slot 1, so only slot 1's file is written.
        TitleFixture.Tap("Horizontal", 1);
        Assert.True(files.fileSlotUI[1].outline.enabled);
        Assert.False(files.fileSlotUI[0].outline.enabled);
        Press("Submit");
        Run(1f);
        // A new game in a slot starts at Intro_Cutscene1, unlike Load Game on an empty slot 0,
        // which opens Intro_Cutscene2.
        Assert.Equal("Intro_Cutscene1", SceneManager.GetActiveScene().name);
        Assert.Equal(1, SaveGameManager.instance.selectedSaveSlot);
        Assert.True(File.Exists(SaveFixture.Path("SaveFileSlot1")));
        Assert.False(File.Exists(SaveFixture.Path("SaveFileSlot0")));
        Assert.False(UIManager.instance.titleScreenPanel.gameObject.activeSelf);
    }

    [Fact]
    public void DeleteAsksFirstThenLoadResumesASlot()
    {
        Scenes.Services();
        // Slots 0 and 2 get three Tutorial chips and double jump, so slot 0 shows a completion
        // rate, the double jump icon and the delete hint; slot 1 stays empty.
        foreach (var i in new[] { 0, 2 })
        {
            SaveGameManager.instance.NewGame(i);
            SaveGameManager.activeSlot.chipsCollected["Tutorial"] = new List<int> { 0, 1, 2 };
            SaveGameManager.activeSlot.allowDoubleJump = true;
        }
        var first = SaveGameManager.instance.saveFileData.saveSlots[0];
        var kept = SaveGameManager.instance.saveFileData.saveSlots[2];
        var files = Open();
        Assert.Equal("File 1 - " + first.completionRate, files.fileSlotUI[0].text.text);
        Assert.True(files.fileSlotUI[0].doubleJump.gameObject.activeSelf);
        Assert.True(files.deleteHint.gameObject.activeSelf);

        Press("Delete");
        Frame();
        Assert.True(files.deleteConfirm.activeSelf);
        // Cancel closes the confirmation without deleting, and the file select stays open.
        Press("Cancel");
        Run(0.5f);
        Assert.False(files.deleteConfirm.activeSelf);
        Assert.True(files.gameObject.activeSelf);
        Assert.True(File.Exists(SaveFixture.Path("SaveFileSlot0")));

        // The deletion is seen through its log line; the file is checked only after WaitForSave
        // lets any running save thread end.
        using (var log = new LogCapture())
        {
            Press("Delete");
            Frame();
            Press("Submit");
            Run(0.5f);
            Assert.Contains("Deleting Slot: 0", log.ToString());
        }
        WaitForSave();
        Assert.False(File.Exists(SaveFixture.Path("SaveFileSlot0")));
        Assert.Equal("File 1 - NEW", files.fileSlotUI[0].text.text);
        Assert.Equal(-1, SaveGameManager.instance.selectedSaveSlot);

        // Slot 0 is still outlined after the delete, so a tap left wraps to slot 2, the last slot.
        TitleFixture.Tap("Horizontal", -1);
        Assert.True(files.fileSlotUI[2].outline.enabled);
        Press("Submit");
        Run(1f);
        Assert.Equal(2, SaveGameManager.instance.selectedSaveSlot);
        Assert.Equal(kept.StartingScene(), SceneManager.GetActiveScene().name);
        // Both checks hold because the kept slot's three Tutorial chips make StartingScene return
        // Facility_Exterior.
        Assert.Equal("Facility_Exterior", SceneManager.GetActiveScene().name);
    }
}
