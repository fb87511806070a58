/*
 * Checks the arcade cabinet and its game menu. Arcade.Services sets up the shared services, and
 * Arcade.Bar or Arcade.GamePrefab builds an ArcadeSelect holding the given games in order. Arcade
 * entries in the save slot decide which menu slots can be picked. The tests then drive selection,
 * pausing, high scores and lives through button presses and the reflection helpers Set, Call and
 * Get on private members.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class J25_ArcadeTests : GameTest
{
    [Fact]
    public void ArcadeCabinet()
    {
        // Four games in menu order; the Arpanoid layout is a single R brick.
        var cabinet = Arcade.Bar(g => Arcade.Arpanoid(g, Arcade.Blueprint("R")), Arcade.Carlaga, Arcade.DonkeyKent, Arcade.Robokent);
        // Finds 1-3 and 3-3 open the first and third slots, matching the interactable pattern
        // checked below.
        SaveGameManager.activeSlot.specialCollectables[SpecialCollectableType.Arcade] = new List<string> { "1-3", "3-3" };
        MusicManager.Play(MusicTrack.Bar);
        Run(0.5f);
        var player = Player.instance;
        // Fakes the player standing in the trigger so the speech bubble shows and Interact is
        // accepted.
        EngineHost.Send(cabinet.gameObject, "OnTriggerStay2D", player.GetComponent<Collider2D>());
        Assert.True(cabinet.speechBubble.showing);
        Press("Interact");
        Frame();
        var select = cabinet.GetComponentInChildren<ArcadeSelect>();
        Assert.True(cabinet.mainCamera.gameObject.activeSelf);
        Assert.False(player.enabled);
        Assert.Equal(new[] { true, false, true, false }, select.options.Select(o => o.interactable));
        Assert.Equal(new[] { "ARPANOID", "CARLAGA", "DUMMY KENT", "ROBOKENT" }, select.options.Select(o => o.GetComponentInChildren<Text>().text));
        Assert.Equal(select.options[0].gameObject, Object.FindObjectOfType<EventSystem>().currentSelectedGameObject);
        Assert.False(select.underConstruction.activeSelf);
        Run(2f);
        Assert.Equal(MusicTrack.Jaunty, MusicManager.instance.currentTrack);
        select.SelectGame(0);
        var game = (Arpanoid.Arpanoid)select.games[0];
        Assert.False(select.gameSelect.activeSelf);
        Run(1.1f);
        Press("Fire");
        // Every brick gets one downward hit from the ball, clearing the level and setting the
        // 25-scrap reward.
        foreach (var b in game.GetComponentsInChildren<ArpanoidBrick>()) EngineHost.Send(game.ball.gameObject, "OnCollisionEnter2D", new Collision2D { collider = b.GetComponent<Collider2D>(), contacts = new[] { new ContactPoint2D(b.transform.position, Vector2.down) } });
        Frame(2);
        Assert.Equal(25, game.GetScrapReward());
        // The first Pause returns from the game to the menu; the second leaves the cabinet and
        // gives control back to the player.
        Press("Pause");
        Assert.False(game.gameObject.activeSelf);
        Assert.True(select.gameSelect.activeSelf);
        Press("Pause");
        Assert.False(cabinet.mainCamera.gameObject.activeSelf);
        Assert.True(player.enabled);
        Run(7f);
        // Seven seconds on, the menu object is destroyed (Unity's bool check is false), one Scrap
        // object exists per reward point, and the bar music is back.
        Assert.False(select);
        Assert.Equal(25, Object.FindObjectsOfType<Scrap>().Length);
        Assert.Equal(MusicTrack.Bar, MusicManager.instance.currentTrack);
    }

    /// <summary>
    /// The menu holds Carlaga, Robokent and DonkeyKent; the digit before the dash picks a slot, so
    /// 3-3 alone opens the third, and x and 9-3 open none.
    /// </summary>
    [Theory]
    [InlineData(new string[0], new[] { false, false, false })]
    [InlineData(new[] { "x", "9-3", "3-3", "2-3", "1-3", "3-4" }, new[] { true, true, true })]
    [InlineData(new[] { "3-3" }, new[] { false, false, true })]
    public void GamesOpenByTheFirstDigitOfEachArcadeFind(string[] finds, bool[] open)
    {
        Arcade.Services();
        SaveGameManager.activeSlot.specialCollectables[SpecialCollectableType.Arcade] = finds.ToList();
        var select = Object.Instantiate(Arcade.GamePrefab(Arcade.Carlaga, Arcade.Robokent, Arcade.DonkeyKent)).GetComponent<ArcadeSelect>();
        Frame();
        Assert.Equal(open, select.options.Take(3).Select(o => o.interactable));
        // Only three games were given, so the fourth option is hidden.
        Assert.False(select.options[3].gameObject.activeSelf);
        // With no game open, the under-construction panel replaces the select screen.
        Assert.Equal(open.Any(o => o), select.selectScreen.activeSelf);
        Assert.Equal(!open.Any(o => o), select.underConstruction.activeSelf);
    }

    [Fact]
    public void HighScoresStartAt10000AndOnlyABeatenOneIsKept()
    {
        Arcade.Services();
        SaveGameManager.SetInt("DonkeyKentHS", 500);
        SaveGameManager.SetInt("CarlagaHS", 20000);
        var select = Object.Instantiate(Arcade.GamePrefab(Arcade.DonkeyKent, Arcade.Carlaga)).GetComponent<ArcadeSelect>();
        Frame();
        select.SelectGame(1);
        Assert.Equal(20000, SaveGameManager.GetInt("CarlagaHS"));
        Press("Pause");
        select.SelectGame(0);
        var dk = (DonkeyKent)select.games[0];
        // DonkeyKent's saved 500 is below the 10000 floor, so 10000 is shown; Carlaga's 20000 was
        // left as is.
        Assert.Equal(10000, Arcade.Shown(dk.highScoreNumber));
        Set(dk, "_score", 9900);
        // 9900 + 100 only ties 10000 and earns nothing; one more point gives 10001, which is
        // shown, earns ArcadeScore1 and, once saved, is in slot 0's file.
        dk.Score(100);
        Assert.Empty(SaveGameManager.instance.saveFileData.achievements);
        dk.Score(1);
        Assert.Equal(10001, Arcade.Shown(dk.highScoreNumber));
        Assert.Contains(Selmenex.Achievements.AchievementID.ArcadeScore1, SaveGameManager.instance.saveFileData.achievements);
        Run(10f);
        WaitForSave();
        Assert.Contains("\"DonkeyKentHS\":10001", System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "SaveFileSlot0.dat")));
    }

    /// <summary>
    /// Each case adds 200: 24900 to 25100 crosses 25000 and lives go 2 to 3; 25000 to 25200 crosses
    /// no new multiple, so 2 stays; 49900 to 50100 crosses 50000 but 5 lives is the cap.
    /// </summary>
    [Theory]
    [InlineData(24900, 2, 3)]
    [InlineData(25000, 2, 2)]
    [InlineData(49900, 5, 5)]
    public void AnExtraLifeComesAtEach25000PointsUpToFive(int score, int lives, int after)
    {
        Arcade.Services();
        var select = Object.Instantiate(Arcade.GamePrefab(g => Arcade.Arpanoid(g, Arcade.Blueprint("R")), Arcade.Carlaga, Arcade.Robokent)).GetComponent<ArcadeSelect>();
        Frame();
        foreach (var game in select.games)
        {
            game.gameObject.SetActive(true);
            Set(game, "_score", score);
            Set(game, "lives", lives);
            Call(game, "AddPoints", 200);
            Assert.Equal(after, Get<int>(game, "lives"));
        }
    }
}
