/*
 * Tests pickups in levels started through InLevel: chips, scrap from crates, health, special
 * collectables and hidden collectibles granted through signs. Spawner and Special build configured
 * objects under the level root. Special gives each collectable a 2 s first-collect clip, a 0.5 s
 * repeat clip and an optional DialogHelper message. The tests check which results go to the level
 * state and which go straight to the save slot. A collectable's saveImmediate flag, or the
 * dismissal of a hidden collectible's message, writes to the slot. Scrap in level 1-1R goes
 * directly to the slot.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using Selmenex.UI;
using TMPro;
using UnityEngine;
using Xunit;
using static InLevel;
using SC = SpecialCollectableType;

public class J16_CollectiblesTests : GameTest
{
    static Scrap[] LiveScrap() => Object.FindObjectsOfType<Scrap>().Where(s => s.gameObject.activeInHierarchy).ToArray();
    /// <summary>
    /// The music manager's first private audio source, read through reflection, is the one watched
    /// for music.
    /// </summary>
    static AudioSource Music => Get<AudioSource[]>(MusicManager.instance, "_audioSources")[0];

    /// <summary>
    /// Each spawner is a child named "Crate" at height 1 and releases amount pieces of scrap on
    /// Spawn.
    /// </summary>
    static ScrapSpawner Spawner(Transform r, float x, int amount)
    {
        var s = Scenes.Child("Crate", r).AddComponent<ScrapSpawner>();
        s.transform.position = new Vector3(x, 1, 0);
        s._amount = amount;
        return s;
    }

    static SpecialCollectable Special(Transform r, SpecialCollectableType type, float x, string message = null)
    {
        var c = Thing<SpecialCollectable>(r, type.ToString(), x);
        (c.type, c.firstCollectSound, c.collectSound) = (type, Scenes.Clip("jingle", 2f), Scenes.Clip("ding", 0.5f));
        if (message != null) c.gameObject.AddComponent<DialogHelper>().config.text = message;
        return c;
    }

    [Fact]
    public void PlayerPicksUpAChipScrapHealthAndAMedal()
    {
        TechUnit chip = null; ScrapSpawner crate = null; HealthPickup health = null; SpecialCollectable medal = null;
        var level = InLevel.Start("1-1", r =>
        {
            (chip, crate, health) = (Thing<TechUnit>(r, "Chip", 3), Spawner(r, 4, 3), Thing<HealthPickup>(r, "Health", 5));
            medal = Special(r, SC.Medal, 6, "You found a medal!");
            medal.saveImmediate = true;
        });
        Touch(chip);
        Frame();
        // Touching the chip records id 0 in the level state and destroys the chip.
        Assert.Equal((0, false), (level.state.collectedChips.Single(), (bool)chip));

        crate.Spawn();
        var scrap = LiveScrap();
        Assert.Equal(3, scrap.Length);
        // Each piece of scrap is launched upward at between 3 and 7.
        Assert.All(scrap, s => Assert.InRange(s.rigidbody2D.velocity.y, 3f, 7f));
        Touch(scrap[0]);
        // One touched piece raises the level's scrap to 1 and the HUD counter to "1", leaving two
        // live pieces.
        Assert.Equal((1, 2), (level.state.scrapCollected, LiveScrap().Length));
        Assert.Equal("1", Get<TextMeshProUGUI>(Get<ScrapCounter>(UIManager.instance.HUD, "_scrapCounter"), "_text").text);

        Player.instance.Damage(5, DamageType.Generic);
        Touch(health);
        // 12 - 5 = 7 before the pickup, so reaching 11 means it restored 4.
        Assert.Equal(11f, Player.instance.health);

        Touch(medal);
        Run(1.5f);
        // The medal's message is shown upper-cased after 1.5 s. Because of saveImmediate, the
        // saved slot already lists "1-1" as a medal.
        Assert.Equal("YOU FOUND A MEDAL!", UIManager.instance.dialogPanel.infoText.text);
        Assert.False(Music.isPlaying);
        Assert.Equal("1-1", level.state.specialCollectables[SC.Medal]);
        Assert.Equal(new[] { "1-1" }, Saved().specialCollectables[SC.Medal]);
        Assert.True(Music.isPlaying);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SavedChipsShowGreyASavedSecretChipIsGoneAndANewOneLightsTheGreenChip(bool secretSaved)
    {
        TechUnit[] chips = null;
        // The first two chips are ordinary and the third is secret. The slot holds chip 0, plus
        // the secret id 99 in one case.
        var level = InLevel.Start("1-1", r => (chips = new[] { Thing<TechUnit>(r, "Chip0", 3), Thing<TechUnit>(r, "Chip1", 4), Thing<TechUnit>(r, "Secret", 5) })[2].secret = true,
            s => s.chipsCollected["1-1"] = secretSaved ? new List<int> { 0, 99 } : new List<int> { 0 });
        // A chip already in the slot is drawn grey at half alpha, and an uncollected one stays
        // white. chipCount counts the two ordinary chips, and a saved secret chip is removed at
        // start.
        Assert.Equal((new Color(0.5f, 0.5f, 0.5f, 0.5f), Color.white), (chips[0].GetComponent<SpriteRenderer>().color, chips[1].GetComponent<SpriteRenderer>().color));
        Assert.Equal((2, secretSaved), (level.state.chipCount, !chips[2]));
        if (secretSaved) return;
        Touch(chips[2]);
        // A newly taken secret chip goes into secretChips as 99 without adding to collectedChips.
        // It lights the HUD's green chip and sets its object state to -1.
        Assert.Equal((99, 0), (level.state.secretChips.Single(), level.state.collectedChips.Count));
        Assert.True(Get<GameObject>(UIManager.instance.HUD, "_greenChip").activeSelf);
        Assert.Equal(-1, level.state.objectStates[chips[2].id]);
    }

    [Fact]
    public void ScrapOutsideCoreLevelsGoesToTheSlotAndIsRecycledAfterTenSecondsOfPlayOrOnDeath()
    {
        ScrapSpawner crate = null, flipped = null;
        var level = InLevel.Start("1-1R", r =>
        {
            (crate, flipped) = (Spawner(r, 4, 3), Spawner(r, 20, 1));
            // The second spawner lies inside a GravZone at x 20, so its scrap spawns with gravity
            // scale -1.
            Thing<BoxCollider2D>(r, "GravZone", 20).tag = "GravZone";
        }, s => s.scrapCollected = 7);
        flipped.Spawn();
        Assert.Equal(-1f, LiveScrap().Single().rigidbody2D.gravityScale);
        // Uncollected scrap is gone after 10.2 s.
        Run(10.2f);
        Assert.Empty(LiveScrap());

        crate.Spawn();
        var scrap = LiveScrap();
        Touch(scrap[0]);
        // In this level, touching scrap adds to the slot (7 becomes 8) and leaves the level count
        // at 0.
        Assert.Equal((8, 0), (SaveGameManager.activeSlot.scrapCollected, level.state.scrapCollected));
        var death = Obj("Pit").AddComponent<BoxCollider2D>();
        death.tag = "Death";
        // A "Death"-tagged trigger removes a piece of scrap at once.
        EngineHost.Send(scrap[1].gameObject, "OnTriggerEnter2D", death);
        Assert.Single(LiveScrap());
        var talk = Msg("Hold on.");
        talk.pauseGame = false;
        UIManager.ShowDialog(talk);
        // While a non-pausing dialog is open the recycle timer does not run. 10.5 s pass with the
        // piece still there, and only after the dialog hides does another 10.1 s remove it.
        Run(10.5f);
        Assert.Single(LiveScrap());
        UIManager.instance.dialogPanel.ForceHide();
        Run(10.1f);
        Assert.Empty(LiveScrap());
    }

    [Fact]
    public void OnlyTheFirstOfATypeJinglesAndShowsItsMessageAndAnOwnedOneIsGone()
    {
        SpecialCollectable module = null, medal = null;
        var level = InLevel.Start("1-1", r => { module = Special(r, SC.HealthModule, 3, "A module!"); medal = Special(r, SC.Medal, 4); },
            s => { s.specialCollectables[SC.HealthModule] = new List<string> { "1-2" }; s.specialCollectables[SC.Medal] = new List<string> { "1-1" }; });
        // The slot already owns a module from 1-2 and the 1-1 medal, so that medal is removed at
        // start.
        Frame();
        Assert.False(medal);
        Player.instance.Damage(5, DamageType.Generic);
        Touch(module);
        // A second module of a type plays only its short sound, keeps the music going and shows no
        // message. It still raises health from 7 to 12 and is recorded in the level state, while
        // the slot keeps only "1-2".
        Assert.Equal((true, true, false, 12f), (Music.isPlaying, Get<AudioSource>(AudioManager.instance, "_audioSource").isPlaying,
            UIManager.instance.dialogPanel.showing, Player.instance.health));
        Assert.Equal("1-1", level.state.specialCollectables[SC.HealthModule]);
        Assert.Equal(new[] { "1-2" }, SaveGameManager.activeSlot.specialCollectables[SC.HealthModule]);
    }

    [Fact]
    public void GoldenChipFliesToItsSpotAndCannotBeTakenDuringACutscene()
    {
        GoldenTechUnit gold = null;
        Transform spot = null;
        var level = InLevel.Start("2-3", r =>
        {
            gold = Thing<GoldenTechUnit>(r, "GoldenChip", 10, 3);
            gold.spawnJump = AnimationCurve.EaseInOut(0, 0, 1, 1);
            (spot = Scenes.Child("Spot", r).transform).position = new Vector3(4, 1, 0);
        });
        // Spawn flies the chip from x 10 to the spot's x 4 at its own height 3, even with
        // timeScale 0. It is at x 7 after 1 s and at the spot after 2.1 s.
        gold.Spawn(spot);
        Time.timeScale = 0;
        Run(1f);
        Assert.Equal(7f, gold.transform.position.x, 1);
        Run(1.1f);
        Assert.Equal(new Vector3(4, 3, 0), gold.transform.position);

        // While a cutscene is active, a touch collects nothing.
        CutsceneController.instance.activeCutscene = Inactive("Cutscene").AddComponent<Cutscene>();
        Touch(gold);
        Assert.Empty(level.state.collectedChips);
        CutsceneController.instance.activeCutscene = null;
        // With TriggerCollectedUI hooked to onCollected, a touch followed by EndLevel records chip
        // 0, shows the golden chip animation and writes a 2-3 result to the slot.
        gold.onCollected.AddListener(gold.TriggerCollectedUI);
        Touch(gold);
        gold.EndLevel();
        Assert.Equal(new[] { 0 }, level.state.collectedChips);
        Assert.True(UIManager.instance.goldenChipAnim.activeSelf);
        Assert.Contains("2-3", SaveGameManager.activeSlot.levelResults.Keys);
    }

    [Fact]
    public void AHiddenCollectibleIsGrantedAfterItsSignsLastLineButACardNeedsTheFirstCard()
    {
        Sign disc = null, card = null;
        var level = InLevel.Start("1-1", r =>
        {
            var d = (disc = Sign(r, 2, Msg("A loose panel."))).gameObject.AddComponent<HiddenCollectible>();
            (d.type, d.saveID, d.firstCollectSound, d.collectMessages) = (SC.Disc, "Disc1-1", Scenes.Clip("jingle", 1f), new[] { Msg("Got a disc!") });
            var c = (card = Sign(r, 6, Msg("Behind a crate."))).gameObject.AddComponent<HiddenCollectible>();
            (c.type, c.saveID, c.collectMessages) = (SC.TradingCard, "HAL", new[] { Msg("A card!") });
        });
        var panel = UIManager.instance.dialogPanel;
        var slot = SaveGameManager.activeSlot;
        // Read stands in the sign's trigger, interacts, and advances the dialog with 1.5 s pauses.
        void Read(Sign s) { Touch(s, "OnTriggerStay2D"); Press("Interact"); Run(1.5f); Press("Submit"); Run(1.5f); }
        Read(disc);
        // The disc's message follows the sign's last line. The slot gets the disc under its saveID
        // only after that message is dismissed and three frames pass.
        Assert.Equal("GOT A DISC!", panel.infoText.text);
        Assert.DoesNotContain(SC.Disc, slot.specialCollectables.Keys);
        Press("Submit");
        Frame(3);
        Assert.Equal(new[] { "Disc1-1" }, slot.specialCollectables[SC.Disc]);
        Assert.Equal("Disc1-1", level.state.specialCollectables[SC.Disc]);

        // The card with saveID "HAL" is read without the first card owned. It shows nothing after
        // the sign, leaves an empty card list in the slot, and keeps the hub flag false.
        Read(card);
        Assert.False(panel.showing);
        Assert.Empty(slot.specialCollectables[SC.TradingCard]);
        Assert.False(SaveGameManager.GetBool("Hub.NeedsToSeeDoug"));
    }
}
