/*
 * Tests components that read or write the save: objects shown by a save bool, positions and
 * dialogue chosen by conditions, CheckSaveData's list checks, SetSaveData's writes from scene
 * events, and start-up hooks. Flag builds a condition that holds when a bool is true, On wraps an
 * action in a new UnityEvent, and Shown adds a SetActiveBySaveBool for a key. Each test builds a
 * level or hub from these pieces, changes the slot by direct writes, Save or the components' own
 * calls, and then checks activity, positions, dialogue or the saved slot.
 */
using System.Linq;
using Selmenex;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Hub;
using Cond = Selmenex.DialogueConditional;

public class J22_SaveDrivenWorldTests : GameTest
{
    static Cond Flag(string key) => new Cond { key = key, type = Cond.ConditionalType.Bool, boolComparison = true };

    static UnityEvent On(UnityAction a) { var e = new UnityEvent(); e.AddListener(a); return e; }

    /// <summary>
    /// ifTrue false inverts the shown state; awakeOnly true keeps the object from following later
    /// saves, as the fourth test shows.
    /// </summary>
    static GameObject Shown(Transform r, string key, bool ifTrue = true, bool awakeOnly = false)
    {
        var b = Scenes.Child(key, r).AddComponent<SetActiveBySaveBool>();
        (b.key, b.activeIfTrue, b.onAwakeOnly) = (key, ifTrue, awakeOnly);
        return b.gameObject;
    }

    [Fact]
    public void SceneObjectsFollowTheSaveAndASceneEventWritesIt()
    {
        GameObject machine = null;
        Interactable lever = null;
        NPC bob = null;
        InLevel.Start("Hub", r =>
        {
            // Bob is expected at BobSpot, x = 7, because the slot's 1-B level result alone makes
            // HasBeaten1-B hold.
            machine = Shown(r, "Hub.HasMetEngineer");
            bob = Npc<NPC>(r, "Bob", 3);
            bob.gameObject.AddComponent<SetPositionBasedOnSave>().conditionPositions = new[]
                { new ConditionPosition { conditions = new[] { Flag("HasBeaten1-B") }, position = Spot(r, "BobSpot", 7) } };
            lever = At<Interactable>(r, "Lever", 2);
            var set = lever.gameObject.AddComponent<SetSaveData>();
            // The lever writes the flag and saves; the machine is shown on the next frame without
            // a reload.
            lever.onInteract = On(() => { set.SetDataBoolTrue("Hub.HasMetEngineer"); set.Save(); });
        }, s => s.levelResults["1-B"] = new LevelResults { id = "1-B" });
        Assert.False(machine.activeSelf);
        Assert.Equal(7, bob.transform.position.x);
        Player.instance.transform.position = new Vector3(1.5f, 0, 0);
        Stay(lever, 2);
        Hub.Press(lever, "Interact");
        Frame();
        Assert.True(machine.activeSelf);
        Assert.True(InLevel.Saved().bools["Hub.HasMetEngineer"]);
    }

    [Fact]
    public void TheFirstMatchingPathPlacesAnNpcAndTheHubCanReplaceIt()
    {
        NPC npc = null;
        InLevel.Start("Hub", r =>
        {
            r.gameObject.AddComponent<HubManager>();
            var turned = Spot(r, "A", 5);
            turned.rotation = Quaternion.Euler(0, 180, 0);
            // Holds once ChipsCollected exceeds 10, which the test reaches with eleven 1-1 chips.
            var chips = new Cond { key = "ChipsCollected", type = Cond.ConditionalType.Int, numericalComparison = Cond.NumericalComparison.GreaterThan, value = 10 };
            // Paths are tried in order and the first that holds places the NPC; the last has no
            // conditions and serves as the fallback.
            npc = Npc<NPC>(r, "Bleem", 1, n => n.gameObject.AddComponent<DialogueSwitcher>().paths = new[]
            {
                new DialoguePath { conditions = new[] { Flag("HasMetBleem") }, position = turned, sequence = Sequence(n, "Met", InLevel.Msg("hi again")) },
                new DialoguePath { or = true, conditions = new[] { chips, Flag("HasBeaten1-1") }, position = Spot(r, "B", 6), sequence = Sequence(n, "Chips", InLevel.Msg("chips")) },
                new DialoguePath { conditions = new Cond[0], position = Spot(r, "C", 7), sequence = Sequence(n, "Hello", InLevel.Msg("hello")) },
            });
        });
        // Neither earlier path holds yet, so Bleem starts at spot C.
        Assert.Equal(7, npc.transform.position.x);
        SaveGameManager.activeSlot.chipsCollected["1-1"] = Enumerable.Range(0, 11).ToList();
        HubManager.UpdateAllNPCPositions();
        Assert.Equal(6, npc.transform.position.x);
        // Setting C1L2NPCMet makes HasMetBleem hold, so the first path wins over the chips path.
        SaveGameManager.SetBool("C1L2NPCMet", true);
        HubManager.UpdateAllNPCPositions();
        // The spot's 180° y rotation turns into a -1 x scale on the sprite, while the NPC's own
        // rotation stays at identity.
        Assert.Equal((5f, -1f), (npc.transform.position.x, npc.sprite.transform.localScale.x));
        Assert.Equal(Quaternion.identity, npc.transform.rotation);
        Assert.Equal("hi again", npc.GetComponent<DialogueSwitcher>().GetDialogue()[0].text);
    }

    /// <summary>
    /// The slot has A true and B false; a key listed in mustBeTrue or mustBeFalse has to have that
    /// value, an any list passes when one listed key has it ("B,A" passes, "B" alone fails), and
    /// all lists empty counts as positive.
    /// </summary>
    [Theory]
    [InlineData("A", "", "", "", true)]
    [InlineData("B", "", "", "", false)]
    [InlineData("", "A", "", "", false)]
    [InlineData("", "", "B,A", "", true)]
    [InlineData("", "", "B", "", false)]
    [InlineData("", "", "", "A", false)]
    [InlineData("", "", "B", "B", true)]
    [InlineData("", "", "", "", true)]
    public void CheckSaveDataRunsThePositiveActionOnlyWhenItsListsHold(string mustTrue, string mustFalse, string anyTrue, string anyFalse, bool positive)
    {
        // RemoveEmptyEntries turns an empty case string into an empty list.
        string[] L(string s) => s.Split(',', System.StringSplitOptions.RemoveEmptyEntries);
        bool? result = null;
        InLevel.Start("1-1", r =>
        {
            var c = Scenes.Child("Check", r).AddComponent<CheckSaveData>();
            (c.mustBeTrue, c.mustBeFalse, c.anyAreTrue, c.anyAreFalse) = (L(mustTrue), L(mustFalse), L(anyTrue), L(anyFalse));
            (c.positiveAction, c.negativeAction) = (On(() => result = true), On(() => result = false));
        }, s => { s.bools["A"] = true; s.bools["B"] = false; });
        // result stays null unless one action ran, so this also checks that the check ran while
        // the level started.
        Assert.Equal(positive, result);
    }

    [Fact]
    public void AbilityKeysReadTheSlotAndOnlySubscribedObjectsResyncOnSave()
    {
        GameObject dash = null, noJump = null, once = null;
        // The Player keys read the slot's ability fields and GameBeaten reads gameBeaten, not the
        // bools dictionary.
        InLevel.Start("1-1", r => (dash, noJump, once) = (Shown(r, "Player.AllowSideDash"), Shown(r, "Player.AllowDoubleJump", false), Shown(r, "GameBeaten", true, true)),
            s => s.allowSideDash = true);
        Assert.Equal((true, true, false), (dash.activeSelf, noJump.activeSelf, once.activeSelf));
        var slot = SaveGameManager.activeSlot;
        (slot.allowDoubleJump, slot.gameBeaten, slot.allowSideDash) = (true, true, false);
        // After Save each object follows the new values except the awake-only one, which stays off
        // though gameBeaten is now true.
        SaveGameManager.instance.Save();
        Frame();
        Assert.Equal((false, false, false), (dash.activeSelf, noJump.activeSelf, once.activeSelf));
        // The inverted double-jump object comes back once the field is false again.
        slot.allowDoubleJump = false;
        SaveGameManager.instance.Save();
        Frame();
        Assert.True(noJump.activeSelf);
    }

    [Fact]
    public void SceneEventsSetNumbersOnlyThroughATarget()
    {
        // Each write uses up the target: SetInt 5 has none and writes nothing, Coins gets 3, the
        // following relative add has no target, and the re-targeted add brings Coins to 5; Speed
        // goes from absent to 1.5.
        var set = InLevel.Start("1-1").gameObject.AddComponent<SetSaveData>();
        set.SetInt(5);
        set.SetTarget("Coins");
        set.SetInt(3);
        set.SetIntRelative(2);
        set.SetTarget("Coins");
        set.SetIntRelative(2);
        set.SetTarget("Speed");
        set.SetFloatRelative(1.5f);
        set.SetDataBoolFalse("Hub.HasSeenIntroCutscene");
        set.Save();
        var saved = InLevel.Saved();
        Assert.Equal((5, 1.5f, false), (saved.ints["Coins"], saved.floats["Speed"], saved.bools["Hub.HasSeenIntroCutscene"]));
    }

    /// <summary>
    /// The flags set both HasBeatenDrKent and Hub.HasMetDoug; GameBeaten stays false, so the
    /// ExecuteOnStart event runs only with flags and or both set, and the engineer trigger stays
    /// active only while double jump is not allowed.
    /// </summary>
    [Theory]
    [InlineData(true, false, false, "skip", true, false)]
    [InlineData(true, true, true, "skip", false, true)]
    [InlineData(false, true, false, "intro", true, false)]
    public void StartHooksActOnTheirConditions(bool flags, bool or, bool executes, string cutscene, bool engineerShown, bool doubleJump)
    {
        string played = null;
        bool ran = false;
        GameObject engineer = null;
        KENTSceneManager kent = null;
        InLevel.Start("Hub", r =>
        {
            kent = r.gameObject.AddComponent<KENTSceneManager>();
            kent.KentIntro = Stage.Scripted("KentIntro", Stage.Do(() => played = "intro"));
            kent.KentIntroSkip = Stage.Scripted("KentIntroSkip", Stage.Do(() => played = "skip"));
            var exec = At<ExecuteOnStart>(r, "Exec", 0);
            (exec.or, exec.executeConditions, exec.eventToExecute) = (or, new[] { Flag("Hub.HasMetDoug"), Flag("GameBeaten") }, On(() => ran = true));
            engineer = At<EngineerCutsceneTrigger>(r, "Engineer", 2).gameObject;
        }, s => { s.bools["HasBeatenDrKent"] = s.bools["Hub.HasMetDoug"] = flags; s.allowDoubleJump = doubleJump; s.levelResults["1-B"] = new LevelResults(); });
        // Called directly: with the flags set the skip cutscene plays, otherwise the intro.
        kent.PlayAppropriateCutscene();
        Run(0.2f);
        Assert.Equal((cutscene, executes, engineerShown), (played, ran, engineer.activeSelf));
    }
}
