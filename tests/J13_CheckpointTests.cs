/*
 * Tests checkpoints in level 1-2, entered through its full intro sequence. Touches are delivered
 * by sending OnTriggerEnter2D with the player's collider. Chips sorts the live chips by id, so
 * index 0 is the lowest id still in the level. Dying after the checkpoint keeps what was collected
 * before it. Restarting from the pause menu clears everything, and a dead player cannot activate
 * the checkpoint.
 */
using System.Linq;
using Selmenex;
using Selmenex.UI;
using Selmenex.UI.HUD;
using UnityEngine;
using Xunit;

public class J13_CheckpointTests : GameTest
{
    /// <summary>Level 1-2: a chip, a checkpoint at x 6, a chip; entered through its intro and tube (animation events called).</summary>
    static Player Enter()
    {
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        Scenes.LoadLevel("1-2", l =>
        {
            Chip(l, 3);
            var g = Obj("Checkpoint", l);
            g.transform.position = new Vector3(6, 0, 0);
            g.AddComponent<Animator>();
            g.AddComponent<BoxCollider2D>().isTrigger = true;
            g.AddComponent<Checkpoint>().fakeSelmenex = Obj("FakeSelmenex", g.transform).AddComponent<SpriteRenderer>();
            Chip(l, 9);
        });
        // 2.1 s lets the tube appear before its spawn step runs. Finishing the headphone sequence
        // then gives the player input.
        Run(2.1f);
        Call(UIManager.instance.levelIntro, "Hide");
        Frame();
        Call(Object.FindObjectOfType<LevelEnterTube>(), "SpawnSelmenex");
        Player.instance.FinishHeadphoneSequence();
        return Player.instance;
    }

    static void Chip(Transform level, float x)
    {
        var g = Obj("Chip", level);
        g.transform.position = new Vector3(x, 1, 0);
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<BoxCollider2D>().isTrigger = true;
        g.AddComponent<TechUnit>();
    }

    static TechUnit[] Chips => Object.FindObjectsOfType<TechUnit>().OrderBy(c => c.chipId).ToArray();
    static Checkpoint Point => Object.FindObjectOfType<Checkpoint>();
    static LevelState State => LevelController.instance.currentState;

    static void Touch(Component c) => EngineHost.Send(c.gameObject, "OnTriggerEnter2D", Player.instance.collider);

    [Fact]
    public void CheckpointRespawnRestoresItsProgress()
    {
        var p = Enter();
        Touch(Chips[0]);
        Touch(Point);
        Assert.True(Point.GetComponent<Animator>().GetBool("Activated"));
        Assert.True(AudioManager.instance.checkPointSound.isPlaying);
        Touch(Chips[1]);
        Frame();
        Assert.Equal(new[] { 0, 1 }, State.collectedChips);
        float start = State.startTime;

        // 100 damage kills at once, and 2.2 s covers death and respawn. Chip 1, taken after the
        // checkpoint, is back in the level and uncollected, and chip 0 stays collected. The level
        // timer keeps its original start time.
        p.Damage(100, DamageType.Generic);
        Run(2.2f);
        Assert.True(p == null);
        p = Player.instance;
        Assert.Equal(new[] { 0 }, State.collectedChips);
        Assert.Equal(new[] { 1 }, Chips.Select(c => c.chipId));
        Assert.Equal(1, Object.FindObjectOfType<ChipCounter>().Current);
        Assert.Equal(start, State.startTime);
        Assert.False(UIManager.instance.levelIntro.gameObject.activeSelf);
        Assert.True(Point.activated);
        // The new player stands at the checkpoint's x 6 but stays inactive until the checkpoint's
        // PlayerJump runs. The intro is not shown again.
        Assert.Equal(6, p.transform.position.x);
        Assert.False(p.gameObject.activeSelf);
        Call(Point, "PlayerJump");
        Assert.True(p.gameObject.activeSelf);
    }

    [Fact]
    public void RestartStartsTheLevelAfreshAndADeadPlayerTriggersNoCheckpoint()
    {
        var p = Enter();
        Touch(Chips[0]);
        Touch(Point);
        Run(1f);
        // RestartLevel brings back both chips, deactivates the checkpoint, shows the intro again
        // and puts the player at x 0.
        UIManager.instance.pauseMenu.RestartLevel();
        Run(1.6f);
        Assert.Empty(State.collectedChips);
        Assert.Equal(2, Chips.Length);
        Assert.False(Point.activated);
        Assert.True(UIManager.instance.levelIntro.gameObject.activeSelf);
        Assert.Equal(0, Player.instance.transform.position.x);

        // With health at 0, touching the checkpoint does not activate it.
        Player.instance.health = 0;
        Touch(Point);
        Assert.False(Point.activated);
    }
}
