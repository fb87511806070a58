/*
 * Plays the Arpanoid brick game through scripted collisions. Levels come from Arcade.Blueprint
 * rows, one letter per brick; the colour lookups show W, K and R as white, black and red bricks.
 * Hit builds a collision against a component's collider at its position. Break repeats Hit until
 * the brick's health reaches zero, and Started takes a game past the title to the first level.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class J26_ArpanoidTests : GameTest
{
    static Collision2D Hit(Component c, Vector2 normal) =>
        new Collision2D { collider = c.GetComponent<Collider2D>(), contacts = new[] { new ContactPoint2D(c.transform.position, normal) } };

    /// <summary>
    /// Callers pass only breakable bricks, since a black brick's health stays at 1.
    /// </summary>
    static void Break(Arpanoid.Arpanoid a, ArpanoidBrick b)
    {
        while (b.health > 0) EngineHost.Send(a.ball.gameObject, "OnCollisionEnter2D", Hit(b, Vector2.down));
    }

    [Fact]
    public void Arpanoid()
    {
        Arcade.Services();
        // One row of black, red and eight white, then twelve rows of ten white: 13 × 10 = 130
        // bricks.
        var rows = new[] { "KRWWWWWWWW" }.Concat(Enumerable.Repeat("WWWWWWWWWW", 12)).ToArray();
        var a = Arcade.Play(t => Arcade.Arpanoid(t, Arcade.Blueprint(rows)));
        Press("Fire");
        Assert.True(a.title.activeSelf);
        // The high score shows as eight zero-padded digits, starting at 10000.
        Assert.Equal("00010000", a.highScoreNumber.text);
        Run(1f);
        Press("Fire");
        Assert.True(a.level.activeSelf);
        Assert.Equal(2, a.lives);
        var bricks = a.GetComponentsInChildren<ArpanoidBrick>();
        Assert.Equal(130, bricks.Length);
        Run(1.6f);
        Assert.Equal(2, a.mans.Count(m => m.activeSelf));
        Assert.Equal(new Vector2(0, -3), a.ball.GetComponent<Rigidbody2D>().velocity);
        // Breaking the 129 non-invincible bricks, 128 white at 200 plus one red at 100, gives
        // 25600 + 100 = 25700; the black brick remains and the level still ends.
        foreach (var b in bricks.Where(b => !b.invincible)) Break(a, b);
        Frame(2);
        Assert.Equal(1, a.currentLevel);
        Assert.Equal(25, a.GetScrapReward());
        Assert.Equal(130, a.GetComponentsInChildren<ArpanoidBrick>().Length);
        Assert.Equal(25700, Arcade.Shown(a.scoreNumber));
        Frame();
        // Passing 25000 added a life, so three icons show.
        Assert.Equal(3, a.mans.Count(m => m.activeSelf));
        var death = Arcade.Tagged(a, "Death");
        // Three deaths use up all three lives and return to the title, where 25700 becomes the
        // stored and shown high score.
        for (int i = 0; i < 3; i++) EngineHost.Send(a.ball.gameObject, "OnTriggerEnter2D", death);
        Assert.True(a.title.activeSelf);
        Assert.False(a.level.activeSelf);
        Assert.Equal(25700, SaveGameManager.GetInt("ArpanoidHS"));
        Assert.Equal("00025700", a.highScoreNumber.text);
    }

    static Arpanoid.Arpanoid Started(params string[] rows)
    {
        Arcade.Services();
        var a = Arcade.Play(t => Arcade.Arpanoid(t, Arcade.Blueprint(rows)));
        Run(1f);
        Press("Fire");
        return a;
    }

    [Fact]
    public void WhiteBricksTakeTwoHitsRedOneAndBlackNoneSoALevelOfBlackIsCleared()
    {
        var a = Started("WKR");
        ArpanoidBrick Brick(Color c) => a.GetComponentsInChildren<ArpanoidBrick>().First(b => b.GetComponent<SpriteRenderer>().color == c);
        var white = Brick(Color.white);
        var black = Brick(Color.black);
        EngineHost.Send(a.ball.gameObject, "OnCollisionEnter2D", Hit(white, Vector2.down));
        // The first hit on white halves its alpha and scores nothing; the breaking hit scores 200.
        Assert.Equal(0.5f, white.GetComponent<SpriteRenderer>().color.a);
        Assert.Equal(0, Arcade.Shown(a.scoreNumber));
        Break(a, white);
        Assert.Equal(200, Arcade.Shown(a.scoreNumber));
        // Black takes hits without effect: health stays 1 and it flashes.
        for (int i = 0; i < 3; i++) EngineHost.Send(a.ball.gameObject, "OnCollisionEnter2D", Hit(black, Vector2.down));
        Assert.Equal(1f, black.health);
        Assert.True(black.GetComponent<Flasher>().flashing);
        Frame(2);
        Assert.Equal(0, a.currentLevel);
        // The red brick scores 100 and ends the level even though black remains.
        Break(a, Brick(Color.red));
        Assert.Equal(300, Arcade.Shown(a.scoreNumber));
        Frame(2);
        Assert.Equal(1, a.currentLevel);
    }

    [Fact]
    public void PaddleMovesPastTheDeadZoneWithinItsLimitsAndSteersTheBall()
    {
        var a = Started("R");
        var paddle = a.player.transform;
        // An axis of 0.15 is inside the dead zone, so the paddle does not move.
        Pad.SetAxis("Horizontal", 0.15f);
        Run(0.5f);
        Assert.Equal(0f, paddle.localPosition.x);
        Pad.SetAxis("Horizontal", 1f);
        Run(0.25f);
        Assert.InRange(paddle.localPosition.x, 0.9f, 1.1f);
        Run(1f);
        // Further movement stops at the limit of 2.2.
        Assert.Equal(2.2f, paddle.localPosition.x, 3);
        var rb = a.ball.GetComponent<Rigidbody2D>();
        // A contact 0.9375 right of centre sends the ball along (2, 1) at speed 3; a wall with a
        // left normal then flips only x.
        EngineHost.Send(a.ball.gameObject, "OnCollisionEnter2D", new Collision2D { collider = paddle.GetComponent<Collider2D>(),
            contacts = new[] { new ContactPoint2D(paddle.position + new Vector3(0.9375f, 0), Vector2.up) } });
        var v = new Vector2(2, 1).normalized * 3;
        Assert.Equal(v, rb.velocity);
        EngineHost.Send(a.ball.gameObject, "OnCollisionEnter2D", Hit(Arcade.Body("Wall", a.level.transform).transform, Vector2.left));
        Assert.Equal(-v.x, rb.velocity.x, 4);
        Assert.Equal(v.y, rb.velocity.y, 4);
    }
}
