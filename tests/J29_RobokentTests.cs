/*
 * Drives the Robokent arcade game by sending collider messages straight to its objects, then
 * checks wave progression, scoring, lives, player movement and the title screen colours. Started
 * opens the game and presses Fire, and every Robokent game here begins with it. Active splits the
 * game's enemies into allies and foes by isAlly. Shoot waits for a laser and then hands it the
 * target's collider, so a fire stick must be held before Shoot is called.
 */
using System.Linq;
using Robokent;
using UnityEngine;
using Xunit;

public class J29_RobokentTests : GameTest
{
    static RobokentEnemy[] Active(Robotkent2084 rk, bool ally) => rk.GetComponentsInChildren<RobokentEnemy>().Where(e => e.isAlly == ally).ToArray();

    static Robotkent2084 Started()
    {
        Arcade.Services();
        var rk = Arcade.Play(Arcade.Robokent);
        Run(1.1f);
        Press("Fire");
        Run(1.1f);
        return rk;
    }

    static void Shoot(Robotkent2084 rk, Component target)
    {
        // Polls one frame at a time until a laser exists under the game. Every caller here sets
        // Horizontal2 first, so a laser appears.
        RobokentLaser l;
        while (!(l = rk.GetComponentInChildren<RobokentLaser>())) EngineHost.Frame();
        // Delivers the hit directly instead of letting the laser fly into the target.
        EngineHost.Send(l.gameObject, "OnTriggerEnter2D", target.GetComponent<Collider2D>());
    }

    [Fact]
    public void Robokent()
    {
        var rk = Started();
        var body = rk.player.GetComponent<Collider2D>();
        Pad.SetAxis("Horizontal2", 1);
        for (int wave = 1; wave <= 4; wave++)
        {
            Assert.Equal(wave, rk.currentLevel);
            // Wave n starts with 4 + 2n foes, so wave 1 has 6 and wave 4 has 12.
            Assert.Equal(4 + 2 * wave, Active(rk, false).Length);
            // Each ally is collected by touching it with the player's body before the foes are
            // cleared.
            foreach (var ally in Active(rk, true)) EngineHost.Send(ally.gameObject, "OnTriggerEnter2D", body);
            foreach (var enemy in Active(rk, false)) Shoot(rk, enemy);
            Run(1.1f);
        }
        // Four cleared waves, with every ally collected, give 11600 points. The same figure is
        // later saved as the high score.
        Assert.Equal(11600, Arcade.Shown(rk.scoreNumber));
        Assert.Equal(40, rk.GetScrapReward());
        Pad.SetAxis("Horizontal2", 0);
        // Each contact costs one life, so 2 - hurt gives 1, 0 and then -1. The 3.1 s wait lets the
        // game recover or end before the next hit.
        for (int hurt = 1; hurt <= 3; hurt++)
        {
            EngineHost.Send(Active(rk, false)[0].gameObject, "OnTriggerEnter2D", body);
            Assert.Equal(2 - hurt, rk.lives);
            Run(3.1f);
        }
        Assert.True(rk.title.activeSelf);
        Assert.False(rk.level.activeSelf);
        Assert.Equal(11600, SaveGameManager.GetInt("RobokentHS"));
    }

    [Fact]
    public void SticksPickOneOfEightDirectionsAndTheArenaStopsThePlayer()
    {
        var rk = Started();
        var p = rk.player.transform;
        Pad.SetAxis("Horizontal", 1);
        Pad.SetAxis("Vertical", 0.3f);
        Run(1f);
        // With full horizontal input, a vertical input of 0.3 leaves y at exactly 0, so the move
        // is purely sideways.
        Assert.Equal(0f, p.localPosition.y);
        Assert.InRange(p.localPosition.x, 0.7f, 0.85f);
        Pad.SetAxis("Vertical", 1);
        // Holding up-right for 10 s pins the player at the arena corner (2.5, 2.375).
        Run(10f);
        Assert.Equal(new Vector3(2.5f, 2.375f), p.localPosition);
        Pad.SetAxis("Horizontal2", -1);
        Frame();
        var shot = rk.GetComponentInChildren<RobokentLaser>().transform;
        var x = shot.localPosition.x;
        Frame(3);
        Assert.True(shot.localPosition.x < x);
        Assert.Equal(p.localPosition.y, shot.localPosition.y);
    }

    [Fact]
    public void AlliesCannotBeShotAndHitsWhileRespawningAreIgnoredWithEnemiesFrozen()
    {
        var rk = Started();
        var ally = Active(rk, true)[0];
        Pad.SetAxis("Horizontal2", 1);
        Shoot(rk, ally);
        Assert.True(ally.gameObject.activeSelf);
        Assert.Equal(0, Arcade.Shown(rk.scoreNumber));
        Pad.SetAxis("Horizontal2", 0);
        var enemies = Active(rk, false);
        EngineHost.Send(enemies[0].gameObject, "OnTriggerEnter2D", rk.player.GetComponent<Collider2D>());
        // Two foe contacts in the same frame cost only one life, taking lives from 2 to 1.
        EngineHost.Send(enemies[1].gameObject, "OnTriggerEnter2D", rk.player.GetComponent<Collider2D>());
        Assert.Equal(1, rk.lives);
        var at = enemies.Select(e => e.transform.localPosition).ToArray();
        // Foes hold their positions for 2.5 s after the hit and move again within one more second.
        Run(2.5f);
        Assert.Equal(at, enemies.Select(e => e.transform.localPosition));
        Run(1f);
        Assert.NotEqual(at, enemies.Select(e => e.transform.localPosition));
    }

    [Fact]
    public void TitleLogosTakeTurningColoursUnderARunningHighlight()
    {
        var title = Scenes.Inactive("Title").AddComponent<RKTitleScreen>();
        title.arpaLogos = Enumerable.Range(0, 3).Select(i => Arcade.Go("Logo" + i, title.transform).AddComponent<SpriteRenderer>()).ToArray();
        title.colors = new Color32[] { Color.red, Color.green, Color.blue };
        title.gameObject.SetActive(true);
        Frame();
        // SetColors steps every logo one colour forward in the list, so red, blue, green becomes
        // green, red, blue.
        title.SetColors();
        Assert.Equal(new[] { Color.red, Color.blue, Color.green }, title.arpaLogos.Select(l => l.color));
        // The white highlight covers logo 0 after three frames. After three more it covers logo 2,
        // and logo 0 shows red again.
        Frame(3);
        Assert.Equal(new[] { Color.white, Color.blue, Color.green }, title.arpaLogos.Select(l => l.color));
        Frame(3);
        Assert.Equal(new[] { Color.red, Color.blue, Color.white }, title.arpaLogos.Select(l => l.color));
        title.SetColors();
        Assert.Equal(new[] { Color.green, Color.red, Color.blue }, title.arpaLogos.Select(l => l.color));
    }
}
