/*
 * Checks how a level ends: the win platform, the results screen, what gets saved, boss-level
 * chapter completion and the tutorial's exit. Platform builds a win platform with a collider, an
 * audio source and a two-clip sound source, and Land fakes the player's collision by sending
 * OnCollisionEnter2D straight to the platform. Each test starts a level, drives it with frames,
 * presses or direct LevelComplete calls, then reads the saved slot, the results UI, the platform's
 * audio and the active scene.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using Selmenex.Achievements;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static InLevel;
using SC = SpecialCollectableType;

public class J18_FinishLevelTests : GameTest
{
    static WinPlatform Platform(Transform r, float x, float y = -0.5f)
    {
        var g = Scenes.Child("WinPlatform", r);
        g.transform.position = new Vector3(x, y, 0);
        g.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
        g.AddComponent<AudioSource>();
        var sfx = g.AddComponent<SFXSource>();
        // The clip named denied is the one expected to play when the player lands without enough
        // chips.
        sfx.soundEffects = new[] { Scenes.Clip("denied", 0.5f), Scenes.Clip("win", 2f) };
        var w = g.AddComponent<WinPlatform>();
        Set(w, "_sfxSource", sfx);
        return w;
    }

    /// <summary>
    /// The collision is built by hand with the player's collider as the other body, so the platform
    /// reacts without physics carrying the player onto it.
    /// </summary>
    static void Land(WinPlatform w) =>
        EngineHost.Send(w.gameObject, "OnCollisionEnter2D", new Collision2D { collider = Player.instance.collider, otherCollider = w.GetComponent<Collider2D>() });

    [Fact]
    public void LandingOnTheWinPlatformSavesTheRunShowsResultsAndGoesBackToTheDump()
    {
        TechUnit chip = null; WinPlatform win = null;
        // The slot starts with 10 scrap; picking up 4 more gives the expected saved total of 14
        // and the results line "scrap: +4".
        var level = InLevel.Start("1-2", r => (chip, win) = (Thing<TechUnit>(r, "Chip", 3), Platform(r, 5)), s => s.scrapCollected = 10, "Level_1-2");
        Touch(chip);
        ScrapManager.instance.SpawnScrap(new Vector3(4, 1, 0), false, 4);
        Touch(Object.FindObjectsOfType<Scrap>().First(s => s.gameObject.activeInHierarchy));
        // The jump plus the two seconds after it make up the run, so the saved best time is
        // expected to round to 2.5 at one decimal place and to show as 00:00:02.
        Press("Jump");
        Run(2f);
        // Landing saves at once, before any results appear: the player is parented to the platform
        // and the slot already holds the time, chip index 0 and the scrap.
        Land(win);
        Assert.True(Player.instance.winning);
        Assert.Equal(win.transform, Player.instance.transform.parent);
        var saved = Saved();
        Assert.Equal(2.5f, saved.levelResults["1-2"].bestTime, 1);
        Assert.Equal(new[] { 0 }, saved.chipsCollected["1-2"]);
        Assert.Equal(14, saved.scrapCollected);

        // After 3.5 more seconds the results are showing and the platform has risen above y = 3
        // from its start at -0.5.
        Run(3.5f);
        var stats = UIManager.instance.levelStats;
        Assert.True(stats.Showing);
        Assert.Equal(("time: 00:00:02", "scrap: +4", "press RETURN to continue"), (stats.time.text, stats.scrap.text, stats.continueText.text));
        Assert.True(win.transform.position.y > 3f);
        // Submit closes the results immediately; the hub scene is active about a second later.
        Press("Submit");
        Assert.False(stats.Showing);
        Run(1.2f);
        Assert.Equal("Facility_Interior", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheResultsNameTheSubmitActionWhileNoControllerHasBeenUsed()
    {
        InLevel.Start("1-2", scene: "Level_1-2");
        // With all controllers cleared, the continue prompt names SUBMIT instead of RETURN.
        Pad.controllers.ClearAllControllers();
        LevelController.instance.LevelComplete();
        Run(3.5f);
        var stats = UIManager.instance.levelStats;
        Assert.True(stats.Showing);
        Assert.Equal("press SUBMIT to continue", stats.continueText.text);
    }

    [Fact]
    public void TooFewChipsFlashTheCounterAndASeamlessFinishShowsNoResults()
    {
        WinPlatform win = null, high = null;
        // The chip at x = 3 is never picked up; one platform sits at the default height and one is
        // raised to y = 2.
        var level = InLevel.Start("1-3", r => { Thing<TechUnit>(r, "Chip", 3); (win, high) = (Platform(r, 5), Platform(r, 8, 2)); });
        var chip = UIManager.instance.HUD.GetComponentInChildren<Selmenex.UI.HUD.ChipCounter>().chip;
        // Landing on the raised platform does not start the lower platform's audio.
        Land(high);
        Assert.False(win.GetComponent<AudioSource>().isPlaying);
        // With the chip still in the level the platform refuses: the HUD chip turns light red, the
        // denied clip plays, the player is not winning and nothing is saved.
        Land(win);
        Frame();
        Assert.Equal(new Color(1f, 0.5f, 0.5f), chip.color);
        Assert.Equal(("denied", true), (win.GetComponent<AudioSource>().clip.name, win.GetComponent<AudioSource>().isPlaying));
        Assert.False(Player.instance.winning);
        Assert.Empty(SaveGameManager.activeSlot.levelResults);

        // Calling LevelComplete(true) directly still records the level, but shows no results and
        // leaves the music playing.
        level.LevelComplete(true);
        Run(3.5f);
        Assert.Contains("1-3", SaveGameManager.activeSlot.levelResults.Keys);
        Assert.False(UIManager.instance.levelStats.Showing);
        Assert.True(MusicManager.IsPlaying);
    }

    /// <summary>
    /// A stored 0 is replaced as if there were no time, a stored 0.2 beats this run and is kept,
    /// and a stored 9 gives way to the run's expected 0.3 to 0.7 seconds.
    /// </summary>
    [Theory]
    [InlineData(0f, false)]
    [InlineData(0.2f, true)]
    [InlineData(9f, false)]
    public void ABossLevelKeepsTheBestTimeMergesWithoutDuplicatesAndEndsTheChapter(float best, bool kept)
    {
        // After the level ends a clone of this bare object, carrying Unity's (Clone) suffix, is
        // expected in the scene.
        var monitor = Scenes.Child("KentMonitor", Scenes.Inactive("Prefabs").transform);
        var level = InLevel.Start("1-B", r => (Thing<TechUnit>(r, "Secret", 3).secret) = true, s =>
        {
            s.levelResults["1-B"] = new LevelResults { id = "1-B", bestTime = best };
            s.chipsCollected["1-B"] = new List<int> { 0 };
            s.specialCollectables[SC.Medal] = new List<string> { "1-B" };
            s.bools["HasSpokenToArmoryNPC"] = true;
        });
        LevelController.instance.kentMonitorPrefab = monitor;
        // The state adds chips 0 and 1 to the slot's 0, and the touched secret chip is saved as
        // 99, so the merge keeps each index once: 0, 1, 99.
        level.state.collectedChips.AddRange(new[] { 0, 1 });
        // Medal 1-B is already in the slot and must not appear twice; the disc is new.
        level.state.specialCollectables[SC.Medal] = "1-B";
        level.state.specialCollectables[SC.Disc] = "1-B";
        Touch(level.GetComponentInChildren<TechUnit>());
        LevelController.instance.LevelComplete();

        var slot = Saved();
        Assert.InRange(slot.levelResults["1-B"].bestTime, kept ? 0.2f : 0.3f, kept ? 0.2f : 0.7f);
        Assert.Equal(new[] { 0, 1, 99 }, slot.chipsCollected["1-B"]);
        Assert.Equal(new[] { "1-B" }, slot.specialCollectables[SC.Medal]);
        Assert.Equal(new[] { "1-B" }, slot.specialCollectables[SC.Disc]);
        // Finishing 1-B marks chapter 1 complete, awards Speedrun1, clears the armory NPC's spoken
        // flag and sets its friendship counter to 1.
        Assert.True(slot.bools["Chapter1Complete"]);
        Assert.Contains(AchievementID.Speedrun1, SaveGameManager.instance.saveFileData.achievements);
        Assert.Equal((false, 1), (SaveGameManager.GetBool("HasSpokenToArmoryNPC"), SaveGameManager.GetInt("ArmoryNPCFriendshipCounter")));
        Run(3.2f);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name == "KentMonitor(Clone)");
        Assert.False(UIManager.instance.levelStats.Showing);
    }

    [Fact]
    public void TheTutorialEndsOutsideTheFacilityWithItsAchievementAndANewController()
    {
        // After completion the tutorial stays in its own scene for over five seconds, then loads
        // the facility exterior, and the old LevelController is destroyed.
        InLevel.Start("Tutorial", scene: "Intro_Tutorial");
        var controller = LevelController.instance;
        controller.LevelComplete();
        Assert.Contains(AchievementID.Tutorial, SaveGameManager.instance.saveFileData.achievements);
        Assert.DoesNotContain(AchievementID.Speedrun1, SaveGameManager.instance.saveFileData.achievements);
        Run(5.2f);
        Assert.Equal("Intro_Tutorial", SceneManager.GetActiveScene().name);
        Run(0.5f);
        Assert.False(controller);
        Assert.Equal("Facility_Exterior", SceneManager.GetActiveScene().name);
    }
}
