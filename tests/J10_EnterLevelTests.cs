/*
 * Checks what entering a level sets up. This covers chip ids, the chapter's visited flag, the
 * intro panel and its counters, and the enter tube that appears about two seconds in. It also
 * covers the chip counter, music and start time once the intro hides, and the player spawn. Enter
 * starts a new game in slot 0 and builds the level through Scenes.Level, handing the Level
 * component to a callback that configures it first. The theory covers levels with noIntro set:
 * control is given at once, and startQuiet keeps whatever music was already playing.
 */
using Selmenex;
using Selmenex.UI;
using Selmenex.UI.HUD;
using UnityEngine;
using Xunit;

public class J10_EnterLevelTests : GameTest
{
    /// <summary>
    /// A chip sits at height 1 with a trigger collider. A secret one is named "SecretChip" and
    /// flagged, and the test below shows it receives id 99 instead of a sequential id.
    /// </summary>
    static TechUnit Chip(Transform level, float x, bool secret = false)
    {
        var g = Obj(secret ? "SecretChip" : "Chip", level);
        g.transform.position = new Vector3(x, 1, 0);
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<BoxCollider2D>().isTrigger = true;
        var chip = g.AddComponent<TechUnit>();
        chip.secret = secret;
        return chip;
    }

    static Level Enter(string id, System.Action<Level> fields)
    {
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        return Scenes.Level(id, l => fields(l.GetComponent<Level>()));
    }

    static ChipCounter Counter => Object.FindObjectOfType<ChipCounter>();

    [Fact]
    public void EnterLevel()
    {
        TechUnit a = null, s = null, b = null;
        var level = Enter("2-B", l =>
        {
            l.music = MusicTrack.Chapter2B;
            a = Chip(l.transform, 3); s = Chip(l.transform, 5, true); b = Chip(l.transform, 7);
        });
        var player = Player.instance;
        Frame(2);
        // The ordinary chips at x 3 and x 7 get ids 0 and 1 and the secret one 99, so chipCount
        // counts only the two ordinary chips.
        Assert.Equal(new[] { 0, 99, 1 }, new[] { a.chipId, s.chipId, b.chipId });
        Assert.Equal(2, level.state.chipCount);
        Assert.True(SaveGameManager.GetBool("Chapter2Visited"));
        Assert.False(SaveGameManager.GetBool("Chapter1Visited"));
        var intro = UIManager.instance.levelIntro;
        Assert.True(intro.gameObject.activeSelf);
        // The first counter shows the numbered sprite for 2, the second shows the boss icon, and
        // the third is hidden.
        Assert.Equal(intro.counters[0].numberedSprites[2], intro.counters[0].sprite.sprite);
        Assert.Equal(intro.bossIcon, intro.counters[1].sprite.sprite);
        Assert.False(intro.counters[2].gameObject.activeSelf);

        // The tube does not exist at 1.9 s but does at 2.1 s. The player stays inactive meanwhile,
        // and the counter's maximum is still 0.
        Run(1.9f);
        Assert.Null(Object.FindObjectOfType<LevelEnterTube>());
        Run(0.2f);
        var tube = Object.FindObjectOfType<LevelEnterTube>();
        Assert.False(player.gameObject.activeSelf);
        Assert.Equal(0, Counter.Max);

        // Hiding the intro is the step that starts the level music, sets the counter to 0 of 2 and
        // records startTime as the current time.
        Call(intro, "Hide");
        Frame();
        Assert.Equal(MusicTrack.Chapter2B, MusicManager.instance.currentTrack);
        Assert.Equal(0, Counter.Current);
        Assert.Equal(2, Counter.Max);
        Assert.Equal(level.state.startTime, Time.time, 2);

        Call(tube, "SpawnSelmenex");
        Assert.True(player.gameObject.activeSelf);
        // Spawning reactivates the player falling at -5 with input still off. Input returns only
        // once FinishHeadphoneSequence runs.
        Assert.Equal(-5f, player.rb.velocity.y);
        Assert.False(player.enableInput);
        player.FinishHeadphoneSequence();
        Assert.True(player.enableInput);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void LevelWithoutIntroGivesControlAtOnceAndAQuietOneKeepsTheMusic(bool quiet)
    {
        // Title music is already playing, so the quiet case can show that it is kept.
        MusicManager.Play(MusicTrack.Title);
        Enter("1-1", l => { l.noIntro = true; l.startQuiet = quiet; l.music = MusicTrack.Chapter1A; });
        Frame(3);
        // Entering 1-1 sets this hub flag even when the level has no intro.
        Assert.True(SaveGameManager.GetBool("Hub.HasEnteredLevel1"));
        Assert.False(UIManager.instance.levelIntro.gameObject.activeSelf);
        Assert.Null(Object.FindObjectOfType<LevelEnterTube>());
        Assert.True(Player.instance.enableInput);
        Assert.Equal(quiet ? MusicTrack.Title : MusicTrack.Chapter1A, MusicManager.instance.currentTrack);
    }
}
