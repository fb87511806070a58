/*
 * Exercises trading-card drops and the card album inside a running level. Crate builds a spawner
 * whose card prefab sits under an inactive holder, and Roll seeds Unity's random generator right
 * before each Spawn, so a given seed always gives the same outcome. The first test follows a
 * dropped card from spawn through pickup, the dialog line, the level's state and the save written
 * on level completion. The second checks when a crate drops nothing. The third drives the album
 * with pad input and checks its page text and its cancel path into Doug's farewell.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using Selmenex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static InLevel;
using SC = SpecialCollectableType;

public class J17_TradingCardsTests : GameTest
{
    /// <summary>
    /// Live view of the active slot's trading-card list, so each assertion sees whatever the game
    /// has written to it by that point.
    /// </summary>
    static List<string> Cards => SaveGameManager.activeSlot.specialCollectables[SC.TradingCard];
    /// <summary>
    /// Keeps only cards active in the hierarchy, which leaves out the prefab under the inactive
    /// holder and any card not yet dropped.
    /// </summary>
    static TradingCard[] InScene() => Object.FindObjectsOfType<TradingCard>().Where(c => c.gameObject.activeInHierarchy).ToArray();

    /// <summary>A crate's card spawner and the card prefab it drops (kept under an inactive holder).</summary>
    static TradingCardSpawner Crate(Transform r, float x)
    {
        // The prefab lives under the inactive Prefabs holder so that InScene does not count it as
        // a dropped card.
        var card = Thing<TradingCard>(Scenes.Inactive("Prefabs").transform, "TradingCard", 0);
        card.type = SC.TradingCard;
        card.gameObject.AddComponent<Rigidbody2D>();
        // The {CARD_ID} token is expected to be replaced by the card's display name, colored and
        // upper-cased in the shown dialog text.
        card.gameObject.AddComponent<DialogHelper>().config.text = "You got the {CARD_ID} card!";
        var spawner = Scenes.Child("Crate", r).AddComponent<TradingCardSpawner>();
        spawner.transform.position = new Vector3(x, 0, 0);
        spawner.tradingCardPrefab = card.gameObject;
        return spawner;
    }

    /// <summary>
    /// Seeding just before Spawn makes the roll repeatable: seed 16 yields CHUCK in the first test
    /// and seed 35 yields SELMENEX in the second; one frame passes before the caller inspects the
    /// scene.
    /// </summary>
    static void Roll(TradingCardSpawner s, int seed) { Random.InitState(seed); s.Spawn(); Frame(); }

    [Fact]
    public void ACrateDropsACardThePlayerKeepsWithDoug()
    {
        TradingCardSpawner crate = null;
        // The slot already owns SELMENEX and has a 1-1 result; the second test shows that without
        // a 1-1 result no crate drops a card.
        var level = InLevel.Start("2-1", r => crate = Crate(r, 3), s =>
        {
            s.levelResults["1-1"] = new LevelResults { id = "1-1" };
            s.specialCollectables[SC.TradingCard] = new List<string> { "SELMENEX" };
        });
        Roll(crate, 16);
        var card = InScene().Single();
        Assert.Equal(TradingCardID.CHUCK, card.cardID);
        // The card appears half a unit above the crate at x = 3 and is thrown to the right.
        Assert.Equal(new Vector2(3, 0.5f), (Vector2)card.transform.position);
        Assert.True(card.GetComponent<Rigidbody2D>().velocity.x > 0);

        // After pickup CHUCK is held only in the level's state, while the slot gains "Doug" and
        // the Hub.NeedsToSeeDoug flag at once; CHUCK reaches the saved slot only when
        // LevelComplete saves.
        Touch(card);
        Run(2f);
        Assert.Equal("YOU GOT THE <COLOR=#FF4B45>C.H.U.C.K.</COLOR> CARD!", UIManager.instance.dialogPanel.infoText.text);
        Assert.Equal("CHUCK", level.state.specialCollectables[SC.TradingCard]);
        Assert.Equal(new[] { "SELMENEX", "Doug" }, Cards);
        Assert.True(SaveGameManager.GetBool("Hub.NeedsToSeeDoug"));
        LevelController.instance.LevelComplete(true);
        Assert.Equal(new[] { "SELMENEX", "Doug", "CHUCK" }, Saved().specialCollectables[SC.TradingCard]);

        // Seed 35 drops a card in the second test, but here a card has already dropped in this
        // scene, so nothing appears.
        Roll(crate, 35);
        Assert.Empty(InScene());
    }

    [Fact]
    public void CardsNeedAFirstLevelResultComeAfterTheFirstCardAndDropOnlyOnceInAScene()
    {
        TradingCardSpawner crate = null, halCrate = null;
        TradingCard placed = null;
        InLevel.Start("1-2", r =>
        {
            (crate, halCrate) = (Crate(r, 3), Crate(r, 5));
            halCrate.spawnOverride = new TradingCardSpawnConfig { cardID = TradingCardID.HAL, spawnChance = 1 };
            (placed = Thing<TradingCard>(r, "HalCard", 7)).cardID = TradingCardID.HAL;
        });
        // Unity's bool conversion is false for a destroyed object, so the hand-placed HAL card is
        // expected to be gone once the level has started.
        Assert.False(placed);
        // With no 1-1 result in the slot, even the seed that later drops SELMENEX gives nothing.
        Roll(crate, 35);
        Assert.Empty(InScene());
        SaveGameManager.activeSlot.levelResults["1-1"] = new LevelResults { id = "1-1" };
        // HAL's override has spawnChance 1, yet neither it nor seed 0 on the plain crate drops a
        // card.
        Roll(halCrate, 0);
        Roll(crate, 0);
        Assert.Empty(InScene());
        // Seed 35 now drops SELMENEX, and rolling it again still leaves a single card, so a scene
        // gets at most one drop from this spawner.
        Roll(crate, 35);
        Assert.Equal(TradingCardID.SELMENEX, InScene().Single().cardID);
        Roll(crate, 35);
        Assert.Single(InScene());
    }

    [Fact]
    public void TheAlbumShowsOnePagePerCardWithHintsForMissingOnesAndCancelEndsWithDoug()
    {
        NPC doug = null;
        // The farewell sequence is attached under Doug and handed to the album, which starts it
        // when the album is cancelled.
        InLevel.Start("1-1", r => doug = Npc(r, 2f), s => s.specialCollectables[SC.TradingCard] = new List<string> { "SELMENEX" });
        var farewell = Scenes.Child("Farewell", doug.transform).AddComponent<DialogueSequence>();
        Set(farewell, "_messages", new[] { Msg("See you!") });
        var album = Scenes.Inactive("Album").AddComponent<TradingCardsUI>();
        album.gameObject.AddComponent<Animator>();
        // Builds each page from separate bare text and image components under the album so every
        // page field can be read on its own.
        TradingCardsUIPage Page(string n) => new TradingCardsUIPage
        {
            name1 = Obj(n + "Name", album.transform).AddComponent<TextMeshProUGUI>(), name2 = Obj(n + "Verbose", album.transform).AddComponent<TextMeshProUGUI>(),
            desc = Obj(n + "Desc", album.transform).AddComponent<TextMeshProUGUI>(), pageno = Obj(n + "Page", album.transform).AddComponent<TextMeshProUGUI>(),
            card = Obj(n + "Card", album.transform).AddComponent<Image>(), arrowL = Obj(n + "L", album.transform).AddComponent<Image>(), arrowR = Obj(n + "R", album.transform).AddComponent<Image>()
        };
        (album.mainPage, album.transitionPage, album.dougFarewell) = (Page("Main"), Page("Next"), farewell);
        // One config per card ID except none; HAL alone gets an empty hint and every other card a
        // "Look near" hint.
        album.tradingCards = System.Enum.GetValues(typeof(TradingCardID)).Cast<TradingCardID>().Where(id => id != TradingCardID.none)
            .Select(id => new TradingCardConfig { cardID = id, description = "All about " + id, hintText = id == TradingCardID.HAL ? "" : "Look near " + id }).ToList();

        album.Show();
        Frame();
        var page = album.mainPage;
        Assert.False(Player.instance.enableInput);
        // Page one shows the owned card under its display name with description and image, and its
        // left arrow is drawn at quarter alpha.
        Assert.Equal(("1/24", "Name: <b>C.A.R.L.</b>", "All about SELMENEX", true), (page.pageno.text, page.name1.text, page.desc.text, page.card.enabled));
        Assert.Equal(new Color(0, 0, 0, 0.25f), page.arrowL.color);

        Pad.SetAxis("Horizontal", 1);
        Frame();
        Pad.SetAxis("Horizontal", 0);
        // Called directly so the main page holds the second card's values right after the move.
        Call(album, "UpdateRealPageValues");
        // The second card is not owned, so its name is blank, its image off and its description
        // replaced by a generic line pushed down by three newlines.
        Assert.Equal(("2/24", "", "\n\n\nFind this card by exploring more of the facility!", false), (page.pageno.text, page.name1.text, page.desc.text, page.card.enabled));

        Pad.Press("Cancel");
        Frame();
        Pad.Release("Cancel");
        // Cancel hides the album and returns input to the player; within a second the farewell
        // line is on screen.
        Assert.False(album.gameObject.activeSelf);
        Assert.True(Player.instance.enableInput);
        Run(1f);
        Assert.Equal("SEE YOU!", UIManager.instance.dialogPanel.speechText.text);
    }
}
