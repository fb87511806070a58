/*
 * Plays Carlaga with scripted trigger contacts instead of real flight. ClearWave holds Fire and,
 * each frame, sends the first player-team laser into the first enemy present, stopping after 6000
 * frames or when the wave number changes. FirstWaveFlownIn starts a game and waits seven seconds
 * for the formation to arrive. Lasers carry a team, 0 for the player and 1 for enemies, and
 * contacts only count against the other side.
 */
using System.Linq;
using Carlaga;
using UnityEngine;
using Xunit;

public class J27_CarlagaTests : GameTest
{
    static CarlagaEnemy[] Enemies(Carlaga.Carlaga c) => c.GetComponentsInChildren<CarlagaEnemy>();

    /// <summary>Plays with Fire held, each player shot in flight hitting an enemy in play, until the wave is cleared.</summary>
    static void ClearWave(Carlaga.Carlaga c)
    {
        int wave = c.currentLevel;
        Pad.Press("Fire");
        // The 6000-frame cap ends the loop even if the wave never clears, so the test fails rather
        // than hangs.
        for (int i = 0; i < 6000 && c.currentLevel == wave; i++)
        {
            EngineHost.Frame();
            var shot = c.GetComponentsInChildren<CarlagaLaser>().FirstOrDefault(l => l.team == 0);
            var enemy = Enemies(c).FirstOrDefault();
            if (shot && enemy) EngineHost.Send(shot.gameObject, "OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
        }
        Pad.Release("Fire");
    }

    [Fact]
    public void Carlaga()
    {
        Arcade.Services();
        var c = Arcade.Play(Arcade.Carlaga);
        Run(1.1f);
        Press("Jump");
        Assert.True(c.level.gameObject.activeSelf);
        ClearWave(c);
        // Clearing wave 1 moves to level 2, scores 4000 and sets a 10-scrap reward.
        Assert.Equal(2, c.currentLevel);
        Assert.Equal(4000, Arcade.Shown(c.scoreNumber));
        Assert.Equal(10, c.GetScrapReward());
        Run(4.5f);
        Assert.Equal(2, Arcade.Shown(c.waveNumber));
        // Each enemy contact costs a life, leaving 1, 0, then -1, and the title returns; 4000
        // never beat the 10000 floor.
        for (int hit = 1; hit <= 3; hit++)
        {
            EngineHost.Send(Enemies(c)[0].gameObject, "OnTriggerEnter2D", c.player.GetComponent<Collider2D>());
            Assert.Equal(2 - hit, c.lives);
            Run(3f);
        }
        Assert.True(c.title.activeSelf);
        Assert.Equal(10000, SaveGameManager.GetInt("CarlagaHS"));
    }

    /// <summary>A game started with its first wave flown in.</summary>
    static Carlaga.Carlaga FirstWaveFlownIn()
    {
        Arcade.Services();
        var c = Arcade.Play(Arcade.Carlaga);
        Run(1.1f);
        Press("Jump");
        Run(7f);
        return c;
    }

    [Fact]
    public void ShotsHitOnlyTheOtherSideAndTheBigEnemyTakesTwo()
    {
        var c = FirstWaveFlownIn();
        var big = c.GetComponentInChildren<CarlagaEnemyType3>();
        var body = c.player.GetComponent<Collider2D>();
        var shot = c.GetPlayerLaser();
        // Sets the laser's team, fires it from the origin and sends its trigger contact to the
        // target's collider.
        void Fire(CarlagaLaser l, int team, Component at)
        {
            l.team = team;
            l.Fire(Vector3.zero, Vector3.up);
            EngineHost.Send(l.gameObject, "OnTriggerEnter2D", at.GetComponent<Collider2D>());
        }
        Fire(shot, 0, big);
        Assert.True(big.gameObject.activeSelf);
        // A player shot touching the player does nothing: the shot stays live and lives stay at 2.
        Fire(shot, 0, c.player);
        Assert.True(shot.gameObject.activeSelf);
        Assert.Equal(2, c.lives);
        // The second hit destroys the big enemy for 100 points.
        Fire(shot, 0, big);
        Assert.False(big.gameObject.activeSelf);
        Assert.Equal(100, Arcade.Shown(c.scoreNumber));
        var enemyShot = c.GetEnemyLaser();
        Fire(enemyShot, 1, Enemies(c)[0]);
        Assert.True(enemyShot.gameObject.activeSelf);
        Fire(enemyShot, 1, c.player);
        Assert.Equal(1, c.lives);
        Assert.False(enemyShot.gameObject.activeSelf);
    }

    [Fact]
    public void ACarrierShotDownWhilePullingThePlayerInGivesControlBack()
    {
        var c = FirstWaveFlownIn();
        var big = c.GetComponentInChildren<CarlagaEnemyType3>();
        // Places the player three units below the carrier and starts its private CapturePlayer
        // coroutine through reflection.
        c.player.transform.position = big.transform.position + Vector3.down * 3;
        big.StartCoroutine((System.Collections.IEnumerator)Call(big, "CapturePlayer"));
        Run(0.5f);
        Assert.True(c.player.disableControl);
        // Two damage calls destroy the carrier mid-capture; control and vulnerability return, with
        // the player three units below the carrier.
        big.Damage(1, DamageType.Generic);
        big.Damage(1, DamageType.Generic);
        Frame();
        Assert.False(big.gameObject.activeSelf);
        Assert.Equal((false, false), (c.player.disableControl, c.player.invincible));
        Assert.Equal(big.transform.position.y - 3, c.player.transform.position.y, 3);
    }
}
