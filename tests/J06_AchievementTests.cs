/*
 * Earns achievements through AchievementManager with services and a slot in place. A new
 * achievement returns true, shows the pop-up panel, is marked on Steam while Steam is up, and is
 * added to the settings file's list. An achievement already earned returns false and shows
 * nothing. The achievement screen lists every achievement: earned ones in white with their text,
 * locked ones in gray with ??? as description.
 */
using Selmenex.Achievements;
using Selmenex.UI;
using Steamworks;
using UnityEngine;
using Xunit;
using static SaveFixture;

public class J06_AchievementTests : GameTest
{
    [Fact]
    public void AnEarnedAchievementPopsUpIsSavedAndListed()
    {
        Scenes.Services();
        Frame();
        var save = SaveGameManager.instance;
        save.NewGame(1);
        // Steam is up only from here on, so the Steam stat read below shows that the earn reached
        // it.
        SteamManager.Initialized = true;

        Assert.True(AchievementManager.EarnAchievement(AchievementID.Tutorial));
        var panel = UIManager.instance.achievementPanel;
        Assert.True(panel.gameObject.activeSelf && panel.visible);
        Assert.Equal("Clean Boot", panel.titleText.text);
        Assert.Equal("Complete the tutorial", panel.descText.text);
        SteamUserStats.GetAchievement("tutorial", out var onSteam);
        Assert.True(onSteam);

        Assert.True(AchievementManager.EarnAchievement(AchievementID.Chapter1));
        // Right after it is earned, Chapter1 is not yet in the saved list while the first pop-up
        // shows. After 4.1 s its own pop-up takes over, and later the file holds ids 0 and 1.
        Assert.DoesNotContain(AchievementID.Chapter1, save.saveFileData.achievements);
        Run(4.1f);
        Assert.Equal("Built for Success", panel.titleText.text);
        Run(5f);
        Assert.Contains("\"achvs\":[0,1]", Saved("SaveFile", "achvs\":[0"));

        var screen = UIManager.instance.titleScreenPanel.achievementScreen;
        screen.gameObject.SetActive(true);
        Frame();
        // Grid children follow AchievementManager.achievements: child 1 is earned and child 2 is
        // not.
        Assert.Equal(AchievementManager.achievements.Count, screen.grid.childCount);
        var earned = screen.grid.GetChild(1).GetComponent<AchievementBox>();
        var locked = screen.grid.GetChild(2).GetComponent<AchievementBox>();
        Assert.Equal(("Built for Success", "Defeat C.H.U.C.K.", Color.white), (earned.titleText.text, earned.descText.text, earned.titleText.color));
        Assert.Equal(("Heavyweight Champion", "???", Color.gray), (locked.titleText.text, locked.descText.text, locked.titleText.color));
    }

    [Fact]
    public void AnAchievementAlreadyEarnedIsNotAddedOrShownAgain()
    {
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        Assert.True(AchievementManager.EarnAchievement(AchievementID.Kent));
        Run(4.1f);
        // A second earn of the same id returns false, shows no panel and leaves a single entry in
        // the list.
        Assert.False(AchievementManager.EarnAchievement(AchievementID.Kent));
        Assert.False(UIManager.instance.achievementPanel.visible);
        Assert.Single(SaveGameManager.instance.saveFileData.achievements);
    }
}
