/*
 * Tests the pause menu: the progress it shows from the slot, the options it offers in each level,
 * how the selector moves and when toggling is refused. Play starts a level with a fixed slot and
 * waits half a second before returning the menu. Stick pushes the vertical axis for one frame and
 * releases it, moving the selection one step. Private fields are read through Get so a test can
 * compare the selector's height with an option's.
 */
using System.Collections.Generic;
using Selmenex;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J19_PauseMenuTests : GameTest
{
    static PauseMenu Play(string levelId, bool seenIntro = true)
    {
        InLevel.Start(levelId, slot: s =>
        {
            s.bools["Hub.HasSeenIntroCutscene"] = seenIntro;
            // Three 1-1 chips and two medals give the expected "3/71" and "2/<medal total>" lines,
            // and WeaponROF 2 selects the third ROF sprite.
            s.chipsCollected["1-1"] = new List<int> { 0, 1, 2 };
            s.specialCollectables[SpecialCollectableType.Medal] = new List<string> { "1-1", "1-2" };
            s.allowDoubleJump = s.doubleJumpUpgraded = true;
            s.ints["WeaponROF"] = 2;
        });
        Run(0.5f);
        return UIManager.instance.pauseMenu;
    }

    /// <summary>
    /// The axis goes back to zero for a frame so that consecutive calls count as separate pushes
    /// rather than one held input.
    /// </summary>
    static void Stick(float v) { Pad.SetAxis("Vertical", v); Frame(); Pad.SetAxis("Vertical", 0); Frame(); }

    static Transform[] Options(PauseMenu p) => Get<Transform[]>(p, "_options");

    [Fact]
    public void PauseShowsProgressAndGoesBackToTheDump()
    {
        var pause = Play("1-1");
        Press("Pause");
        Assert.True(pause.Showing);
        // Pausing stops time; leaving through the menu later restores timeScale to 1.
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("3/71", pause.techTexts.text);
        Assert.Equal("2/" + SaveConstants.allCollectables[SpecialCollectableType.Medal].Count, pause.medalsTexts.text);
        Assert.Equal(pause.shotLevelSprites[2], pause.rofLevel.sprite);
        Assert.True(pause.doubleJump.gameObject.activeSelf);
        Assert.False(pause.dash.gameObject.activeSelf);
        Assert.Equal(pause.upgradeColors[1], pause.doubleJump.color);
        Assert.Equal("back to the d.u.m.p.", pause.backToDump.text);
        Assert.True(pause.restartLevel.activeSelf);
        // The menu is given half a second before input; one push of 1 and Submit then take the
        // player to the hub.
        Run(0.5f);
        Stick(1);
        Press("Submit");
        Run(1.5f);
        Assert.Equal("Facility_Interior", SceneManager.GetActiveScene().name);
        Assert.False(pause.Showing);
        Assert.Equal(1, Time.timeScale);
    }

    [Theory]
    [InlineData("1-1", true, true)]
    [InlineData("1-1", false, false)]
    [InlineData("Tutorial", true, false)]
    public void TheDumpIsOfferedOnlyInCoreLevelsAfterTheIntro(string level, bool seenIntro, bool dump)
    {
        var pause = Play(level, seenIntro);
        Press("Pause");
        // The Tutorial, or a slot that has not seen the intro, shows back to title and hides the
        // restart option.
        Assert.Equal(dump ? "back to the d.u.m.p." : "back to title", pause.backToDump.text);
        Assert.Equal(dump, pause.restartLevel.activeSelf);
    }

    [Fact]
    public void BackToTitleSkipsTheHiddenRestartOption()
    {
        var pause = Play("Tutorial");
        Press("Pause");
        Run(0.5f);
        // One push up lands on option 2; two pushes down end on option 4, whose Submit loads the
        // title screen.
        Stick(-1);
        Assert.Equal(Options(pause)[2].position.y, Get<Transform>(pause, "_selector").position.y);
        Stick(1);
        Stick(1);
        Assert.Equal(Options(pause)[4].position.y, Get<Transform>(pause, "_selector").position.y);
        Press("Submit");
        Frame(2);
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void TogglingWaitsAFifthOfASecondAndNeverPausesOverAnEnterTube()
    {
        var pause = Play("1-1");
        Press("Pause");
        Run(0.5f);
        // Cancel closes the menu, and Pause pressed right after does nothing; 0.3 s later Pause
        // opens it again.
        Press("Cancel");
        Assert.False(pause.Showing);
        Press("Pause");
        Assert.False(pause.Showing);
        Run(0.3f);
        Press("Pause");
        Assert.True(pause.Showing);
        Press("Pause");
        Run(0.3f);
        // While a hub enter tube's spawn sequence runs, Pause is refused; once OnFinish has run,
        // Pause works again.
        var tube = Object.Instantiate(LevelController.instance.levelEnterTubePrefab).GetComponent<LevelEnterTube>();
        tube.hub = true;
        Frame();
        Call(tube, "SpawnSelmenex");
        Player.instance.transform.position = Vector3.zero;
        Run(1f);
        Press("Pause");
        Assert.False(pause.Showing);
        Call(tube, "OnFinish");
        Frame();
        Press("Pause");
        Assert.True(pause.Showing);
    }
}
