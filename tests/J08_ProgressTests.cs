/*
 * Builds save slots in memory and checks the progress values derived from them. These are the
 * completion percentage and ability icons a FileSlotUI shows, the scene a slot resumes in, and the
 * level it points to next. The Slot helper fills chapter 1-1's chip list, marks each
 * comma-separated id as beaten and can set the engineer flag, so each case states its inputs in
 * one call. The theories feed tables of slot states to StartingScene and NextLevel, and their
 * expected values pin down the order in which those methods pick a result.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using Xunit;

public class J08_ProgressTests : GameTest
{
    /// <summary>
    /// Every chip is stored under "1-1" as ids 0 to chips-1, so Slot(3, ...) gives [0, 1, 2].
    /// </summary>
    static SaveSlotData Slot(int chips, string beaten, bool metEngineer = false)
    {
        var s = new SaveSlotData();
        s.chipsCollected["1-1"] = Enumerable.Range(0, chips).ToList();
        // An empty beaten string splits into one empty piece, which the Where filter drops, so no
        // level results are added.
        foreach (var id in beaten.Split(',').Where(b => b != "")) s.levelResults[id] = new LevelResults { id = id };
        if (metEngineer) s.bools[SaveConstants.HasMetEngineer] = true;
        return s;
    }

    [Fact]
    public void ResumeSceneNextLevelAndCompletionOfASlot()
    {
        var slot = Slot(15, "Tutorial,1-1,1-2,1-3,1-4", true);
        slot.specialCollectables[SpecialCollectableType.HealthModule] = new List<string> { "1-1", "1-2" };
        slot.specialCollectables[SpecialCollectableType.Medal] = new List<string> { "1-2" };
        slot.allowDoubleJump = slot.allowSideDash = slot.allowGroundPound = slot.chipLocator = true;

        // All fields are assigned while the object is inactive, and it is activated only
        // afterwards, so the component has its full set of references before it wakes.
        var root = Inactive("Slot1");
        var ui = root.AddComponent<FileSlotUI>();
        ui.name = "FILE 1";
        ui.text = Obj("Text", root.transform).AddComponent<TextMeshProUGUI>();
        Image Icon(string n) => Obj(n, root.transform).AddComponent<Image>();
        (ui.selmenex, ui.doubleJump, ui.groundPound, ui.dash, ui.rocketBoost) = (Icon("s"), Icon("dj"), Icon("gp"), Icon("d"), Icon("rb"));
        root.SetActive(true);
        ui.MatchSlot(slot);

        // 4 levels + 3 collectables + 4 abilities = 11 of 27 + 74 + 10: 9.9, floored
        Assert.Equal("FILE 1 - 9%", ui.text.text);
        // Rocket boost is the one ability the slot was not given, so its icon must be hidden.
        Assert.False(ui.rocketBoost.gameObject.activeSelf);
        Assert.Equal("Facility_Interior", slot.StartingScene());
        Assert.Equal("1-B", slot.NextLevel());
    }

    /// <summary>
    /// Each row turns off the condition that decided the row before it. A beaten game wins over
    /// everything, zero chips gives the first cutscene, the ascent flag gives the final ascent,
    /// beaten 5-1 and 5-2 give the lair, and a beaten "1-3R" gives the interior. With only 1-1
    /// beaten and the engineer not met, the exterior scene is used.
    /// </summary>
    [Theory]
    [InlineData(true, 0, true, "5-1", "Facility_Interior")]
    [InlineData(false, 0, true, "5-1", "Intro_Cutscene1")]
    [InlineData(false, 5, true, "5-1", "Facility_Exterior_FinalAscent")]
    [InlineData(false, 5, false, "5-1,5-2", "KentsLair_HERB")]
    [InlineData(false, 5, false, "1-3R", "Facility_Interior")]
    [InlineData(false, 5, false, "1-1", "Facility_Exterior", false)]
    public void StartingSceneTakesTheFirstBranchThatMatches(bool beatenGame, int chips, bool ascent, string beaten, string scene, bool metEngineer = true)
    {
        var slot = Slot(chips, beaten, metEngineer);
        slot.gameBeaten = beatenGame;
        slot.bools[SaveConstants.AscentComplete] = ascent;
        Assert.Equal(scene, slot.StartingScene());
    }

    /// <summary>
    /// Chips gate which levels count. With 2 chips only Tutorial opens and 9 chips with nothing
    /// beaten gives 1-3. With 14 chips and 1-1 to 1-4 beaten the result is 1-1, and 15 chips with
    /// 1-B also beaten gives 2-1. A beaten 4-B gives 5-1 even with 3 chips.
    /// </summary>
    [Theory]
    [InlineData(2, "", "Tutorial")]
    [InlineData(3, "4-B", "5-1")]
    [InlineData(9, "", "1-3")]
    [InlineData(8, "1-1", "1-2")]
    [InlineData(15, "1-1,1-2,1-3,1-4,1-B", "2-1")]
    [InlineData(14, "1-1,1-2,1-3,1-4", "1-1")]
    public void NextLevelIsTheLastUnbeatenLevelTheChipsOpen(int chips, string beaten, string level)
    {
        Assert.Equal(level, Slot(chips, beaten).NextLevel());
    }
}
