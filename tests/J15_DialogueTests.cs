/*
 * Runs dialogue through the DialogPanel in small levels: NPC and sign talks, option rules,
 * conditions and dialogue paths, typing speed and dismissal, panel placement, trigger priority,
 * and the FollowSelmenex companion walking with a BasePathFinder. Option builds choices whose
 * listeners append to a shared list, so one list records the order of chosen, failed and locked
 * events across several picks. If and Num build DialogueConditional values that are checked
 * against the save slot set up in InLevel.Start. Input goes through Press and Pad, and each check
 * follows a Run or Frame so the panel can type or close.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static InLevel;
using N = Selmenex.DialogueConditional.NumericalComparison;

public class J15_DialogueTests : GameTest
{
    static DialogPanel Panel => UIManager.instance.dialogPanel;
    /// <summary>
    /// Texts of the active option rows in container order; inactive rows are left out, so options
    /// that are not available do not appear.
    /// </summary>
    static string[] Options() => Panel.optionsPanel.optionsContainer.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Text>().text).ToArray();

    static DialogOption Option(string text, int cost, List<string> log, bool decline = false)
    {
        // Each event appends "<text> chosen", "failed" or "locked" to the shared log, so
        // assertions can check which options fired and in what order.
        var o = new DialogOption { text = text, cost = cost, isDecline = decline };
        o.onChosen.AddListener(() => log.Add(text + " chosen"));
        o.onFail.AddListener(() => log.Add(text + " failed"));
        o.onLocked.AddListener(() => log.Add(text + " locked"));
        return o;
    }

    /// <summary>
    /// A bool condition that holds when key reads as value, true by default.
    /// </summary>
    static DialogueConditional If(string key, bool value = true) => new DialogueConditional { key = key, boolComparison = value };

    [Fact]
    public void TalkingToAnNPCTypesItsLineAndBuysAChoiceWithScrap()
    {
        var log = new List<string>();
        NPC npc = null;
        // The NPC offers a 5-scrap option and a decline option, and the slot starts with 8 scrap.
        InLevel.Start("1-1", r => npc = Npc(r, 2f, Msg("Want a gift from Doc?", Option("Buy it", 5, log), Option("No", 0, log, true))),
            s => s.scrapCollected = 8);
        Touch(npc, "OnTriggerStay2D");
        Frame();
        Assert.True(npc.speechBubble.gameObject.activeSelf);

        // Opening the talk pauses the game (time scale 0) and turns the NPC's sprite to an x scale
        // of -1.
        Press("Interact");
        Run(0.2f);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Panel.speechPanel.activeSelf);
        Assert.Equal("Neutral", Panel.speechImage.sprite.name);
        Assert.Equal(-1f, npc.sprite.transform.localScale.x);
        Run(2.5f);
        // Typed text is upper-cased, and "Doc" is wrapped in a color tag that is upper-cased along
        // with it.
        Assert.Equal("WANT A GIFT FROM <COLOR=#FF9500>DOC</COLOR>?", Panel.speechText.text);
        Assert.Equal(new[] { "Buy it", "No" }, Options());

        // Submit takes the first option: its chosen event fires, 8 - 5 leaves 3 scrap, and the
        // panel closes with the time scale back at 1.
        Press("Submit");
        Frame(3);
        Assert.Equal(new[] { "Buy it chosen" }, log);
        Assert.Equal(3, SaveGameManager.activeSlot.scrapCollected);
        Assert.False(Panel.showing);
        Assert.False(Panel.speechPanel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void SignShowsItsMessagesInTurnWithTheBoundButtonName()
    {
        Sign sign = null;
        // The round loop shows the sign starts again at its first message on each interaction;
        // "[JUMP]" is replaced with the bound key name, upper-cased with the rest.
        InLevel.Start("1-1", r => sign = Sign(r, 2f, Msg("Press [JUMP] to jump."), Msg("Bye.")));
        for (int round = 0; round < 2; round++)
        {
            Touch(sign, "OnTriggerStay2D");
            Press("Interact");
            Run(1.5f);
            Assert.Equal("PRESS SPACE TO JUMP.", Panel.infoText.text);
            Assert.True(Panel.continueArrows[0].gameObject.activeSelf);
            Press("Submit");
            Run(1f);
            Assert.Equal("BYE.", Panel.infoText.text);
            Press("Submit");
            Frame(3);
            Assert.False(Panel.infoPanel.activeSelf);
            Assert.Equal(1f, Time.timeScale);
        }
    }

    [Fact]
    public void OptionsHideGreyOutAndCheckLockThenConditionsThenCost()
    {
        // 4 scrap is one short of the 5 that Dear costs.
        InLevel.Start("1-1", slot: s => s.scrapCollected = 4);
        var log = new List<string>();
        var hidden = Option("Hidden", 0, log);
        // Hidden needs GameBeaten, which is unset here, so it is not listed; Check needs
        // HasBeaten1-1, also unset, so choosing it fails.
        hidden.availableConditions = new[] { If("GameBeaten") };
        var locked = Option("Locked", 0, log);
        locked.locked = true;
        var check = Option("Check", 0, log);
        check.successConditions = new[] { If("HasBeaten1-1") };
        var options = new[] { hidden, locked, check, Option("Dear", 5, log), Option("No", 0, log, true) };

        // Reopens the dialog with the same options, steps the selection down by pulsing the
        // vertical axis to -1 and back to 0 once per step, sends the presses, and returns the rows
        // shown before moving.
        string[] Pick(int down, params string[] presses)
        {
            UIManager.ShowDialog(Msg("Well?", options));
            Run(1f);
            var shown = Options();
            for (int i = 0; i < down; i++) { Pad.SetAxis("Vertical", -1); Frame(); Pad.SetAxis("Vertical", 0); Frame(); }
            foreach (var p in presses) Press(p);
            Frame(3);
            return shown;
        }
        // Dear is listed but greyed out because it costs more than the slot holds.
        Assert.Equal(new[] { "Locked", "Check", "<color=#777777ff>Dear</color>", "No" }, Pick(0, "Submit"));
        Pick(1, "Submit");
        Pick(2, "Submit");
        Pick(0, "Cancel", "Cancel");
        // Picks by index: 0 is Locked and only raises onLocked, 1 is Check and fails on its
        // condition, 2 is Dear and fails on cost, and two Cancels end on the decline option No; no
        // scrap is spent.
        Assert.Equal(new[] { "Locked locked", "Check failed", "Dear failed", "No chosen" }, log);
        Assert.Equal(4, SaveGameManager.activeSlot.scrapCollected);
        Assert.False(Panel.showing);
    }

    [Fact]
    public void ConditionsReadTheSlotAndTheSwitcherTakesTheFirstPathThatHolds()
    {
        NPC npc = null;
        // Seq builds a one-line DialogueSequence and Spot a transform at x with a y turn of 0 or
        // 180 degrees; each path moves the NPC to its spot.
        DialogueSequence Seq(Transform r, string line) { var q = Scenes.Child(line, r).AddComponent<DialogueSequence>(); Set(q, "_messages", new[] { Msg(line) }); return q; }
        Transform Spot(Transform r, float x, float turn) { var t = Scenes.Child("Spot", r).transform; t.position = new Vector3(x, 0, 0); t.rotation = Quaternion.Euler(0, turn, 0); return t; }
        InLevel.Start("2-1", r =>
        {
            npc = Npc(r, 2f);
            // Paths are listed in order: the first needs either of its conditions, the second
            // needs both, the third has none.
            npc.gameObject.AddComponent<DialogueSwitcher>().paths = new[]
            {
                new DialoguePath { conditions = new[] { If("HasMetBob"), If("GameBeaten") }, or = true, sequence = Seq(r, "Bob!"), position = Spot(r, 9, 0) },
                new DialoguePath { conditions = new[] { If("HasMetBleem"), If("HasBeaten1-1") }, sequence = Seq(r, "Bleem!"), position = Spot(r, 5, 180) },
                new DialoguePath { conditions = new DialogueConditional[0], sequence = Seq(r, "Hello."), position = Spot(r, 3, 0) },
            };
        }, s =>
        {
            // The slot written here is what the conditions read: a result and three chips for 1-1,
            // 3 deaths, a red hat and double jump allowed.
            s.bools["C1L2NPCMet"] = s.allowDoubleJump = true;
            s.levelResults["1-1"] = new LevelResults { id = "1-1" };
            s.chipsCollected["1-1"] = new List<int> { 0, 1, 2 };
            s.ints["Deaths"] = 3;
            s.strings["Hat"] = "red";
        });
        // The NPC stands at the second path's spot, x 5, and its 180 degree turn shows as x scale
        // -1, so the first path's conditions failed and both of the second's held; its line then
        // types as "BLEEM!".
        Assert.Equal((5f, -1f), (npc.transform.position.x, npc.sprite.transform.localScale.x));
        npc.StartDialogue();
        Run(1f);
        Assert.Equal("BLEEM!", Panel.speechText.text);

        DialogueConditional Num(string key, N c, float v) => new DialogueConditional { key = key, type = DialogueConditional.ConditionalType.Int, numericalComparison = c, value = v };
        // Checked in order: chapter 2 from level 2-1, not chapter 1, double jump allowed, 1-2 not
        // beaten so false matches, 3 chips above 2, deaths equal to 3 but not below 3, and the
        // string Hat equal to red.
        Assert.Equal(new[] { true, false, true, true, true, true, false, true }, new[] { If("CurrentChapterIs2"), If("CurrentChapterIs1"), If("Player.AllowDoubleJump"),
            If("HasBeaten1-2", false), Num("ChipsCollected", N.GreaterThan, 2), Num("Deaths", N.EqualTo, 3), Num("Deaths", N.LessThan, 3),
            new DialogueConditional { key = "Hat", type = DialogueConditional.ConditionalType.String, stringValue = "red" } }.Select(c => c.Evaluate()));
    }

    [Fact]
    public void HoldingSubmitTypesFasterAndOnlyDismissableDialogsClose()
    {
        InLevel.Start("1-1");
        // 60 characters do not finish typing in one second; with pauseGame off the time scale
        // stays 1, and holding Submit for 0.6 seconds finishes the line.
        var line = Msg(new string('A', 60));
        line.pauseGame = false;
        UIManager.ShowDialog(line);
        Run(1f);
        Assert.False(Panel.IsFinished);
        Assert.Equal(1f, Time.timeScale);
        Pad.Press("Submit");
        Run(0.6f);
        Pad.Release("Submit");
        Assert.True(Panel.IsFinished);

        var stuck = Msg(new string('B', 30));
        // With allowDismissal off the game is paused and holding Submit does not finish the 30
        // characters; a later Submit leaves the panel open with no continue arrow, and only
        // ForceHide closes it and sets the time scale back to 1.
        stuck.allowDismissal = false;
        UIManager.ShowDialog(stuck);
        Assert.Equal(0f, Time.timeScale);
        Pad.Press("Submit");
        Run(0.6f);
        Pad.Release("Submit");
        Assert.False(Panel.IsFinished);
        Run(1f);
        Press("Submit");
        Frame(3);
        Assert.True(Panel.showing);
        Assert.False(Panel.continueArrows[0].gameObject.activeSelf);
        Panel.ForceHide();
        Frame(3);
        Assert.Equal((false, 1f), (Panel.showing, Time.timeScale));
    }

    [Fact]
    public void AnAutomaticDialogGoesBelowOrAboveTheCameraEachTimeItShows()
    {
        InLevel.Start("1-1");
        Panel.defaultDialogueStyle.position = DialogPosition.Automatic;
        var line = Msg("Up here or down there?");
        line.position = DialogPosition.Automatic;
        // Moves the camera 5 units below or above the player, shows the line, reads the panel's
        // anchorMin.y (0 is the bottom of its parent, 1 the top), then hides it again.
        float Shown(float cameraY)
        {
            TargetCamera.instance.transform.position = new Vector3(0, Player.instance.transform.position.y + cameraY, -10);
            UIManager.ShowDialog(line);
            var y = Panel.infoPanel.GetComponent<RectTransform>().anchorMin.y;
            Panel.ForceHide();
            Frame(3);
            return y;
        }
        // A camera below the player puts the panel at the bottom and one above puts it at the top;
        // the line's position stays Automatic, so each show chooses again.
        Assert.Equal((0f, 1f), (Shown(-5), Shown(5)));
        Assert.Equal(DialogPosition.Automatic, line.position);
    }

    [Fact]
    public void AHigherPriorityZoneTakesThePlayerAndAZoneLetsGoWithoutStays()
    {
        Sign low = null, high = null, same = null;
        InLevel.Start("1-1", r => { low = Sign(r, 1f); high = Sign(r, 1.2f); same = Sign(r, 1.4f); });
        // Low keeps the default priority while high and same get 1. Stays arrive low, high, same:
        // high takes over from low, but same, with equal priority, does not replace high.
        high.GetComponent<PlayerTrigger>().priority = same.GetComponent<PlayerTrigger>().priority = 1;
        Touch(low, "OnTriggerStay2D");
        Touch(high, "OnTriggerStay2D");
        Touch(same, "OnTriggerStay2D");
        Assert.Equal((false, true, false), (low.playerIsPresent, high.playerIsPresent, same.playerIsPresent));
        Assert.Equal(high, Player.instance.ActiveInteractable);
        // After 0.1 seconds without stays, high lets the player go and no trigger or interactable
        // remains active.
        Run(0.1f);
        Assert.False(high.playerIsPresent);
        Assert.Null(PlayerTrigger.active);
        Assert.False(Player.instance.ActiveInteractable);
    }

    /// <summary>
    /// Builds a level with a 12 by 6 path finder at y finderY, runs content before the companion is
    /// added, and returns the companion at (-3, 0.125) with a GravStarAgent using that finder.
    /// </summary>
    static GameObject Companion(float finderY, System.Action<Transform> content = null)
    {
        GameObject buddy = null;
        InLevel.Start("1-1", r =>
        {
            var finder = Scenes.Child("PathFinder", r).AddComponent<BasePathFinder>();
            finder.transform.position = new Vector3(0, finderY);
            finder.size = new Vector2(12, 6);
            finder.collisionMask = LayerMask.GetMask("Default", "Static");
            content?.Invoke(r);
            buddy = Scenes.Child("FollowSelmenex", r);
            buddy.transform.position = new Vector3(-3, 0.125f);
            buddy.AddComponent<SpriteRenderer>();
            buddy.AddComponent<GravStarAgent>().pathFinder = finder;
            buddy.AddComponent<FollowSelmenex>();
        });
        return buddy;
    }

    [Fact]
    public void CompanionWalksToThePlayerAndJumpsUpTheStepTheyStandOn()
    {
        Collider2D step = null;
        // The player stands at (3, 1) on the step; for 240 frames the companion's position must
        // never fall inside the step's collider, and it ends 1 unit above its start height,
        // between x 1 and 3.
        var buddy = Companion(2.75f, r => step = Mechanics.Box("Step", r, 3, 0.5f, 4, 1, false).GetComponent<Collider2D>());
        Player.instance.transform.position = new Vector3(3, 1);
        for (int i = 0; i < 240; i++)
        {
            Frame();
            Assert.False(step.OverlapPoint(buddy.transform.position));
        }
        Assert.Equal(1.125f, buddy.transform.position.y, 3);
        Assert.InRange(buddy.transform.position.x, 1, 3);
    }

    [Fact]
    public void CompanionWalksOnAFloorJustBelowThePathFindersArea()
    {
        // The companion must keep its 0.125 height on every one of 240 frames while it walks to x
        // 1..3.
        var buddy = Companion(3f);
        Player.instance.transform.position = new Vector3(3, 0);
        for (int i = 0; i < 240; i++)
        {
            Frame();
            Assert.Equal(0.125f, buddy.transform.position.y, 3);
        }
        Assert.InRange(buddy.transform.position.x, 1, 3);
    }
}
