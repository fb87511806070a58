/*
 * Checks the slot file that the save service writes on a background thread. Key-value setters fill
 * the active slot's bool, int, string and float maps, and onSave handlers run before the write. A
 * forced save writes at once along with the settings file, while an unforced one waits nine
 * seconds. NewGamePlus restarts the slot, keeping upgrades, collectables and some keys, then loads
 * the story's first scene.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static SaveFixture;

public class J07_SaveTests : GameTest
{
    [Fact]
    public void KeyValuesReachTheSlotFileThroughTheSaveThread()
    {
        var m = Manager();
        m.NewGame(1);
        SaveGameManager.SetBool(SaveConstants.HasMetEngineer, true);
        SaveGameManager.SetInt(SaveConstants.WeaponROF, 2);
        // Two increments of a key not yet set give 2, so a missing int starts from 0.
        SaveGameManager.IncrementInt("Deaths");
        SaveGameManager.IncrementInt("Deaths");
        SaveGameManager.SetString(SaveConstants.SelmenexMaterial, "Gold");
        SaveGameManager.SetFloat("BestTime", 1.5f);
        SaveGameManager.activeSlot.levelResults["1-1"] = new LevelResults { id = "1-1" };
        // The handler's value appears in the file, so onSave handlers run before the slot is
        // written; Saved waits for that key.
        m.onSave += () => SaveGameManager.activeSlot.ints["FromOnSave"] = 7;
        m.Save(true);
        Frame();

        var slot = JObject.Parse(Saved("SaveFileSlot1", "FromOnSave"));
        Assert.Equal(1, (int)slot["slot"]);
        Assert.True((bool)slot["bools"][SaveConstants.HasMetEngineer]);
        Assert.Equal(2, (int)slot["ints"]["WeaponROF"]);
        Assert.Equal(2, (int)slot["ints"]["Deaths"]);
        Assert.Equal(7, (int)slot["ints"]["FromOnSave"]);
        Assert.Equal("Gold", (string)slot["strings"]["SelmenexMaterial"]);
        Assert.Equal(1.5f, (float)slot["floats"]["BestTime"]);
        // This reads true because levelResults holds "1-1", though no bool of that name was ever
        // set.
        Assert.True(SaveGameManager.GetBool("#LevelCompleted1-1"));
        Assert.False(SaveGameManager.GetBool("#LevelCompleted1-2"));
    }

    [Fact]
    public void AnUnforcedSaveWaitsNineSecondsAForcedOneDoesNotAndRewritesTheSettings()
    {
        var m = Manager();
        m.NewGame(1);
        File.Delete(Path("SaveFile"));
        // With time scale 0 the nine-second delay still runs out, so it counts unscaled time.
        Time.timeScale = 0;
        SaveGameManager.SetInt("A", 1);
        // At 8.5 s the slot has no A. By 9.1 s it has A=1, but SaveFile, deleted above, is not
        // rewritten by this unforced save.
        Run(8.5f);
        WaitForSave();
        Assert.DoesNotContain("\"A\"", Read("SaveFileSlot1"));
        Run(0.6f);
        Assert.Contains("\"A\":1", Saved("SaveFileSlot1", "\"A\":1"));
        Assert.False(File.Exists(Path("SaveFile")));

        SaveGameManager.SetInt("A", 2);
        // The forced save writes the slot at once and writes SaveFile again.
        m.Save(true);
        Frame();
        Assert.Contains("\"A\":2", Saved("SaveFileSlot1", "\"A\":2"));
        Assert.True(File.Exists(Path("SaveFile")));
    }

    [Fact]
    public void NewGamePlusKeepsUpgradesAndCollectablesAndStartsTheStoryAgain()
    {
        var m = Manager();
        m.NewGame(2);
        var old = SaveGameManager.activeSlot;
        // These upgrades and hmSpnt 3 survive NewGamePlus; alwdj, scrap, chips and level results
        // are reset.
        old.doubleJumpUpgraded = old.chipLocator = old.reinforcedChassis = old.allowDoubleJump = true;
        old.healthModulesInstalled = 3;
        old.scrapCollected = 500;
        old.specialCollectables[SpecialCollectableType.Disc] = new List<string> { "1-3" };
        old.chipsCollected["1-1"] = new List<int> { 0, 1 };
        old.levelResults["1-1"] = new LevelResults { id = "1-1" };
        // WeaponSize, SelmenexMaterial and Rocket survive while Deaths and HasMetEngineer are
        // dropped, so which keys are kept is chosen per key, not per map.
        SaveGameManager.SetInt(SaveConstants.WeaponSize, 2);
        SaveGameManager.SetInt("Deaths", 4);
        SaveGameManager.SetString(SaveConstants.SelmenexMaterial, "Gold");
        SaveGameManager.SetBool("Rocket", true);
        SaveGameManager.SetBool(SaveConstants.HasMetEngineer, true);

        m.NewGamePlus();
        // The slot file is read at once, with no wait for the save thread.
        var s = JObject.Parse(Read("SaveFileSlot2"));
        Assert.True((bool)s["nGPls"]);
        Assert.Equal(2, (int)s["slot"]);
        Assert.True((bool)s["djlvl"] && (bool)s["chpLctr"] && (bool)s["armor"]);
        Assert.Equal(3, (int)s["hmSpnt"]);
        Assert.Equal("1-3", (string)s["spclClct"]["Disc"][0]);
        Assert.Equal(2, (int)s["ints"]["WeaponSize"]);
        Assert.Equal("Gold", (string)s["strings"]["SelmenexMaterial"]);
        Assert.True((bool)s["bools"]["Rocket"]);
        Assert.False((bool)s["alwdj"]);
        Assert.Equal(0, (int)s["scrpCltctd"]);
        Assert.Empty(s["chpsCltctd"]);
        Assert.Empty(s["lvlStats"]);
        Assert.Null(s["ints"]["Deaths"]);
        Assert.Null(s["bools"][SaveConstants.HasMetEngineer]);

        // Two frames later the story starts again at Intro_Cutscene2.
        Frame(2);
        Assert.Equal("Intro_Cutscene2", SceneManager.GetActiveScene().name);
    }
}
