/*
 * Plays DonkeyKent by setting pad axes, pressing buttons and faking trigger contacts. Player finds
 * the controlled character. Touch sends it a trigger against the object with a given tag under the
 * same parent, standing in for reaching scrap, the finish or a hazard. Started skips the title and
 * waits 1.6 s for the first level. Other tests build extra level pieces under the player's parent
 * and switch them on.
 */
using System.Linq;
using Selmenex.Achievements;
using UnityEngine;
using Xunit;

public class J28_DonkeyKentTests : GameTest
{
    static DonkeyKentPlayer Player(DonkeyKent dk) => dk.GetComponentInChildren<DonkeyKentPlayer>();

    static void Touch(DonkeyKent dk, string tag) => EngineHost.Send(Player(dk).gameObject, "OnTriggerEnter2D", Arcade.Tagged(Player(dk).transform.parent, tag));

    [Fact]
    public void DonkeyKent()
    {
        Arcade.Services();
        var dk = Arcade.Play(Arcade.DonkeyKent);
        Frame();
        // With no saved score, the high score shows the 10000 floor.
        Assert.Equal(10000, Arcade.Shown(dk.highScoreNumber));
        Press("Submit");
        Assert.True(dk.howHigh.gameObject.activeSelf);
        Assert.Equal(1, dk.howHigh.kents.Count(k => k.activeSelf));
        Run(1.6f);
        var p = Player(dk);
        Assert.True(p.grounded);
        Pad.SetAxis("Horizontal", 1);
        // Holding right for a second moves about one unit.
        Run(1f);
        Pad.SetAxis("Horizontal", 0);
        Assert.InRange(p.transform.position.x, 0.9f, 1.1f);
        Press("Jump");
        Frame(3);
        Assert.False(p.grounded);
        // Scrap touched while airborne scores 100.
        Touch(dk, "Scrap");
        Assert.Equal(100, Arcade.Shown(dk.scoreNumber));
        Run(2f);
        Assert.True(p.grounded);
        // Finishing adds the level bonus, for a score between 5090 and 5100, sets a 25-scrap
        // reward and shows two kents on the how-high screen.
        Touch(dk, "Finish");
        Assert.InRange(Arcade.Shown(dk.scoreNumber), 5090, 5100);
        Assert.Equal(25, dk.GetScrapReward());
        Assert.Equal(2, dk.howHigh.kents.Count(k => k.activeSelf));
        Run(1.6f);
        // The second finish completes one loop; 10080 to 10100 beats the 10000 floor, so it is
        // saved as the high score and earns ArcadeScore1.
        Touch(dk, "Finish");
        Assert.Equal(1, dk.loops);
        var score = Arcade.Shown(dk.scoreNumber);
        Assert.InRange(score, 10080, 10100);
        Assert.Equal(score, SaveGameManager.GetInt("DonkeyKentHS"));
        Assert.Contains(AchievementID.ArcadeScore1, SaveGameManager.instance.saveFileData.achievements);
        // Each death waits out the respawn delay and costs a life, from 2 down to 0; the last one
        // ends on the title with the new high score shown.
        for (int life = 2; life >= 0; life--)
        {
            Run(1.6f);
            Touch(dk, "Death");
            Run(3.6f);
            Assert.Equal(life, dk.lives);
        }
        Assert.True(dk.title.activeSelf);
        Assert.False(dk.howHigh.gameObject.activeSelf);
        Assert.Equal(score, Arcade.Shown(dk.highScoreNumber));
    }

    static DonkeyKent Started()
    {
        Arcade.Services();
        var dk = Arcade.Play(Arcade.DonkeyKent);
        Frame();
        Press("Submit");
        Run(1.6f);
        return dk;
    }

    [Fact]
    public void UpAtALadderClimbsItOntoTheLedgeAndNowhereElse()
    {
        var dk = Started();
        var p = Player(dk).transform;
        // Up with no ladder under the player leaves its height at 0.
        Pad.SetAxis("Vertical", 1);
        Run(0.5f);
        Assert.Equal(0f, p.position.y, 2);
        Pad.SetAxis("Vertical", 0);
        Pad.SetAxis("Horizontal", 1);
        Run(1.5f);
        Pad.SetAxis("Horizontal", 0);
        // After about 1.5 units to the right, Up climbs roughly one unit per second, and the climb
        // ends grounded on the ledge at height 2.
        Pad.SetAxis("Vertical", 1);
        Run(1f);
        Assert.InRange(p.position.y, 0.8f, 1.2f);
        Run(2f);
        Pad.SetAxis("Vertical", 0);
        Run(1f);
        Assert.Equal(2f, p.position.y, 1);
        Assert.True(Player(dk).grounded);
    }

    [Fact]
    public void ScrapScoresOnlyInTheAirAndBonusItemsRiseWithTheLevel()
    {
        var dk = Started();
        // Scrap touched on the ground scores nothing.
        Touch(dk, "Scrap");
        Assert.Equal(0, Arcade.Shown(dk.scoreNumber));
        // Builds a trigger bonus item beside the player; on the first level touching it scores
        // 300.
        DKBonusItem Item() { var g = Arcade.Body("Bonus", Player(dk).transform.parent); g.GetComponent<Collider2D>().isTrigger = true; return g.AddComponent<DKBonusItem>(); }
        var item = Item();
        EngineHost.Send(item.gameObject, "OnTriggerStay2D", Player(dk).GetComponent<Collider2D>());
        Assert.Equal(300, Arcade.Shown(dk.scoreNumber));
        Touch(dk, "Finish");
        Run(1.6f);
        item = Item();
        // On level 2, a requireJump item is ignored while grounded, then taken in the air for 500,
        // more than the first level's 300.
        item.requireJump = true;
        EngineHost.Send(item.gameObject, "OnTriggerStay2D", Player(dk).GetComponent<Collider2D>());
        Assert.True(item);
        var score = Arcade.Shown(dk.scoreNumber);
        Press("Jump");
        Frame(3);
        EngineHost.Send(item.gameObject, "OnTriggerStay2D", Player(dk).GetComponent<Collider2D>());
        Frame();
        Assert.False(item);
        Assert.Equal(score + 500, Arcade.Shown(dk.scoreNumber));
    }

    [Fact]
    public void Level4FinaleRunsOncePlayerPullsTheLastRivet()
    {
        var dk = Started();
        var p = Player(dk);
        // Builds an inactive Level4 stage with a disabled Animator, an end point at (2, 2), two
        // 100-point rivets and a Sparky, then switches it on.
        var stage = Arcade.Go("Level4", p.transform.parent, false);
        stage.AddComponent<Animator>().enabled = false;
        var finale = stage.AddComponent<DKLevel4>();
        finale.player = p;
        finale.playerEnd = Arcade.Go("End", stage.transform).transform;
        finale.playerEnd.position = new Vector3(2, 2);
        var rivets = Enumerable.Range(0, 2).Select(i => Arcade.Body("Rivet", stage.transform).AddComponent<DKBonusItem>()).ToArray();
        rivets[0].valueOverride = rivets[1].valueOverride = 100;
        finale.rivets = rivets.Select(r => r.gameObject).ToList();
        var sparky = Arcade.Body("Sparky", stage.transform);
        sparky.AddComponent<Controller2D>();
        sparky.AddComponent<DKSparky>();
        stage.SetActive(true);
        EngineHost.Send(rivets[0].gameObject, "OnTriggerStay2D", p.GetComponent<Collider2D>());
        // With one rivet left, the player stays visible.
        Frame(2);
        Assert.True(p.gameObject.activeSelf);
        EngineHost.Send(rivets[1].gameObject, "OnTriggerStay2D", p.GetComponent<Collider2D>());
        // The last rivet brings the score to 200, hides the player and destroys Sparky; a second
        // later the player reappears at the end point and the Animator is still disabled.
        Frame(2);
        Assert.Equal(200, Arcade.Shown(dk.scoreNumber));
        Assert.False(p.gameObject.activeSelf);
        Assert.False(sparky);
        Run(1f);
        Assert.True(p.gameObject.activeSelf);
        Assert.Equal(new Vector3(2, 2), p.transform.position);
        Assert.False(stage.GetComponent<Animator>().enabled);
    }

    [Fact]
    public void ConveyorsCarryThePlayerFasterEachLoop()
    {
        var dk = Started();
        var p = Player(dk).transform;
        // Deactivates the stage's first child, then lays a 10-wide belt half a unit below the
        // player, colliding on the Default layer.
        p.parent.GetChild(0).gameObject.SetActive(false);
        var belt = Arcade.Go("Belt", p.parent, false);
        belt.transform.localPosition = new Vector3(0, -0.5f);
        belt.AddComponent<BoxCollider2D>().size = new Vector2(10, 1);
        belt.AddComponent<DKConveyor>().collisionMask = LayerMask.GetMask("Default");
        belt.SetActive(true);
        // At loop 0 the belt moves the standing player about one unit per second; with loops set
        // to 3, the next second adds roughly 1.2 to 1.4.
        Run(1f);
        Assert.InRange(p.position.x, 0.95f, 1.05f);
        dk.loops = 3;
        Run(1f);
        Assert.InRange(p.position.x, 2.2f, 2.4f);
    }
}
