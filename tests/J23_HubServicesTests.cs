/*
 * Drives the hub's service characters through hand-built scenes and checks what each visit writes
 * to the save slot. DocScene and the inline InLevel.Start calls create a level with one keeper
 * whose dialogue sequences are wired directly, then run a callback that seeds the save slot. Tests
 * open a conversation with Talk, read the current line with Said and menu entries with Options,
 * and pick with Choose. Results are read from SaveGameManager.activeSlot or InLevel.Saved. Between
 * visits a test presses Submit and advances time, so the old conversation has ended before the
 * next Talk.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using UnityEngine;
using Xunit;
using static Hub;

public class J23_HubServicesTests : GameTest
{
    /// <summary>
    /// Builds the Hub level with a keeper called Doc, wires its module menu, both refusals,
    /// success, a Nevermind option and a success clip, lets the callback seed the slot, and returns
    /// the Doc component found under the level.
    /// </summary>
    static Doc DocScene(System.Action<SaveSlotData> slot) => (Doc)InLevel.Start("Hub", r => Npc<Doc>(r, "Doc", 3, d =>
    {
        d.moduleOptionsSequence = Says(d, Sequence(d, "Modules", InLevel.Msg("What can I install?")));
        d.notEnoughScrap = Sequence(d, "NoScrap", InLevel.Msg("Not enough scrap"));
        d.notEnoughBlueprints = Sequence(d, "NoBlueprints", InLevel.Msg("Not enough blueprints"));
        d.success = Sequence(d, "Success", InLevel.Msg(""));
        (d.nevermindOption, d.onSuccessClip) = (Option("Nevermind"), Scenes.Clip("success", 0.5f));
    }), slot).GetComponentInChildren<Doc>();

    /// <summary>
    /// Replaces the list for type t with n distinct ids, L0 to L(n-1); n of 0 gives an empty list,
    /// not a missing entry.
    /// </summary>
    static void Has(SaveSlotData s, SpecialCollectableType t, int n) => s.specialCollectables[t] = Enumerable.Range(0, n).Select(i => "L" + i).ToList();

    /// <summary>
    /// Shared Doc seed: ground pound allowed, two blueprints and two HealthModule collectables.
    /// </summary>
    static void Bp2(SaveSlotData s) { s.allowGroundPound = true; Has(s, SpecialCollectableType.Blueprint, 2); Has(s, SpecialCollectableType.HealthModule, 2); }

    [Fact]
    public void DocSellsAModuleForScrapAndBlueprints()
    {
        // 500 scrap covers either paid item; with two blueprints the fourth entry is shown locked
        // at three.
        var doc = DocScene(s => { s.scrapCollected = 500; Bp2(s); });
        Talk(doc);
        Assert.Equal("WHAT CAN I INSTALL?", Said());
        Assert.Equal(new[] { "Install 2 health modules (Free)", "Tech Unit Locator (200 Scrap)", "Reinforced Chassis (300 Scrap)",
            "<color=#777777ff>Power Pound</color> <color=#dcc200ff>(Unlocks at 3 Blueprints)</color>", "Nevermind" }, Options());
        Choose(1);
        Assert.Equal(new[] { "Install (200 Scrap)", "No Thanks" }, Options());
        // Index 1 was the locator and index 0 here is Install; paying takes 200 of the 500 scrap,
        // leaving the 300 checked below.
        Choose(0);
        Assert.StartsWith("THERE YOU GO! TO USE THE TECH UNIT LOCATOR", Said());
        var saved = InLevel.Saved();
        Assert.True(saved.chipLocator);
        Assert.Equal(300, saved.scrapCollected);
    }

    [Fact]
    public void DocInstallsFreeModulesRefusesLockedOrUnaffordableOnesAndSaysWhenNothingIsLeft()
    {
        // Only 100 scrap, so both paid items come back wrapped in markup, unlike the affordable
        // ones in the previous test.
        var doc = DocScene(s => { s.scrapCollected = 100; Bp2(s); });
        // Closes the line, waits a second for the conversation to end, then talks again so the
        // menu is rebuilt from the updated slot.
        void Again() { Press("Submit"); Run(1f); Talk(doc); }
        Talk(doc);
        Assert.Equal(new[] { "<color=#777777ff>Tech Unit Locator (200 Scrap)</color>", "<color=#777777ff>Reinforced Chassis (300 Scrap)</color>" }, Options().Skip(1).Take(2));
        // The free top entry installs both modules in one choice.
        Choose(0);
        Assert.Equal("THERE YOU GO! 2 SHINY NEW HEALTH MODULES!", Said());
        Assert.Equal(20, Player.instance.maxHealth);
        Again();
        // With the free entry gone, the first entry is a paid item and the second Choose(0)
        // confirms Install; it is refused and the 100 scrap is untouched.
        Choose(0);
        Choose(0);
        Assert.Equal("NOT ENOUGH SCRAP", Said());
        Assert.Equal(100, SaveGameManager.activeSlot.scrapCollected);
        Again();
        // Third entry is the ground pound upgrade, still locked at two of three blueprints, so the
        // blueprint refusal plays instead.
        Choose(2);
        Assert.Equal("NOT ENOUGH BLUEPRINTS", Said());
        Assert.Equal(2, InLevel.Saved().healthModulesInstalled);
        // Marking every paid item as owned leaves nothing for sale, so the next visit reaches the
        // empty-stock line with no menu.
        SaveGameManager.activeSlot.chipLocator = SaveGameManager.activeSlot.reinforcedChassis = SaveGameManager.activeSlot.groundPoundUpgraded = true;
        Again();
        Run(2f);
        Assert.Contains("ANYTHING I CAN INSTALL AT THE MOMENT", Said());
        Assert.Empty(Options());
    }

    [Fact]
    public void TheArmorySellsWeaponLevelsForScrapAndMedals()
    {
        // Seed: 300 scrap, three medals, weapon levels ROF 1, Speed 2 and Size 5; the expected
        // menu has no Size entry.
        var sarge = InLevel.Start("Hub", r => Npc<ArmoryNPC>(r, "Sarge", 3, a =>
        {
            a.weaponOptionsSequence = Says(a, Sequence(a, "Weapons", InLevel.Msg("Pick one")));
            a.notEnoughScrap = Sequence(a, "NoScrap", InLevel.Msg("Not enough scrap"));
            a.notEnoughMedals = Sequence(a, "NoMedals", InLevel.Msg("Not enough medals"));
            (a.successCutscene, a.nevermindOption) = (Stage.Scripted("Upgrade", Stage.Wait(0.1f)), Option("Nevermind"));
        }), s => { s.scrapCollected = 300; Has(s, SpecialCollectableType.Medal, 3); (s.ints["WeaponROF"], s.ints["WeaponSpeed"], s.ints["WeaponSize"]) = (1, 2, 5); })
            .GetComponentInChildren<ArmoryNPC>();
        Talk(sarge);
        Assert.EndsWith("MEDALS: 3</COLOR>", Said());
        // ROF level 2 costs 225 scrap; Speed level 3 stays locked because three medals are fewer
        // than the six it needs.
        Assert.Equal(new[] { "Rate of Fire Lvl 2 (225 scrap)", "<color=#777777ff>Shot Speed Lvl 3</color> <color=#dcc200ff>(Unlocks at 6 medals)</color>", "Nevermind" }, Options());
        Choose(0);
        var saved = InLevel.Saved();
        // ROF goes from 1 to 2 and 300 - 225 leaves 75 scrap.
        Assert.Equal((2, 75), (saved.ints["WeaponROF"], saved.scrapCollected));
        Run(1f);
        Talk(sarge);
        // Exactly one MEDALS: marker in the repeat greeting, so the count is not added twice.
        Assert.Single(Said().Split("MEDALS:").Skip(1));
        Assert.Contains("Rate of Fire Lvl 3</color> <color=#dcc200ff>(Unlocks at 6 medals)", Options()[0]);
    }

    [Fact]
    public void TheEngineerInstallsOneAbilityPerVisitAndHarvGivesWeaponsOnlyWhereHeBelongs()
    {
        var played = new List<string>();
        var level = InLevel.Start("3-2", r =>
        {
            var e = Npc<NPC>(r, "Engineer", 3).gameObject.AddComponent<Engineer>();
            foreach (var f in new[] { "installDoubleJump", "installGroundPound", "installSideDash", "installRocketBoost" })
                Set(e, f, Stage.Scripted(f, Stage.Do(() => played.Add(f))));
            Npc<HARV>(r, "Harv", 6, h => h.onSuccessClip = Scenes.Clip("success", 0.5f));
        }, s => { s.levelResults["1-B"] = new LevelResults(); s.levelResults["2-B"] = new LevelResults(); });
        var install = level.GetComponentInChildren<Engineer>();
        // The first check turns on double jump in both the save slot and the live player; ground
        // pound stays off.
        install.CheckForInstallModule();
        Run(0.2f);
        Assert.True(SaveGameManager.activeSlot.allowDoubleJump && Player.instance.allowDoubleJump);
        Assert.False(SaveGameManager.activeSlot.allowGroundPound);
        // Two checks in a row add only installGroundPound to played and side dash stays off: at
        // most one new ability per visit.
        install.CheckForInstallModule();
        install.CheckForInstallModule();
        Run(0.2f);
        Assert.Equal(new[] { "installDoubleJump", "installGroundPound" }, played);
        Assert.False(SaveGameManager.activeSlot.allowSideDash);
        Object.FindObjectOfType<HARV>().GiveGrenadeLauncher();
        Assert.True(InLevel.Saved().bools["Grenade"]);
        // Once HasMetHarv is set, reloading Level_3-2 and placing Harv again leaves no HARV after
        // 0.2 s.
        SaveGameManager.SetBool("HasMetHarv", true);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Level_3-2");
        Frame();
        Scenes.Level("3-2", r => Npc<HARV>(r, "Harv", 6));
        Run(0.2f);
        Assert.Null(Object.FindObjectOfType<HARV>());
    }

    /// <summary>The building's outline pulses and its keeper is flagged until the keeper is talked to.</summary>
    static void LitUntilVisited(SpriteRenderer building, NPC keeper)
    {
        Assert.True(keeper.needAlert);
        Assert.NotEqual(Color.clear, building.material.GetColor("_OutlineColor"));
        Talk(keeper);
        Assert.False(keeper.needAlert);
        Assert.Equal(Color.clear, building.material.GetColor("_OutlineColor"));
    }

    [Fact]
    public void TheBarLightsUpForANewDiscUntilItsKeeperIsVisited()
    {
        // Assigned inside the setup callback so the test can reach the controller's wired fields
        // afterwards.
        HUBAlertController alerts = null;
        InLevel.Start("Hub", r =>
        {
            alerts = At<HUBAlertController>(r, "Alerts", 0);
            // Disc1 is a Disc saved under Boss1; with 1-B completed it is collected on arrival, as
            // the message checked below shows.
            var disc = alerts.boss1Disc = At<HiddenCollectible>(r, "Disc1", 0);
            (disc.type, disc.saveID, disc.collectMessages, disc.firstCollectSound) =
                (SpecialCollectableType.Disc, "Boss1", new[] { InLevel.Msg("You got a disc!") }, Scenes.Clip("jingle", 0.5f));
            (alerts.robobar, alerts.duke, alerts.arpa) = (At<SpriteRenderer>(r, "Robobar", 0), Npc<NPC>(r, "Duke", 3), Npc<NPC>(r, "Arpa", 8));
        }, s => s.levelResults["1-B"] = new LevelResults());
        Run(1f);
        Assert.Equal("YOU GOT A DISC!", Said());
        Press("Submit");
        Run(1f);
        Assert.Contains("Boss1", SaveGameManager.activeSlot.specialCollectables[SpecialCollectableType.Disc]);
        // Only the bar is lit for a disc; Arpa is not flagged.
        Assert.False(alerts.arpa.needAlert);
        LitUntilVisited(alerts.robobar, alerts.duke);
        // Talking to Duke records one disc as the count last seen at the bar.
        Assert.Equal(1, InLevel.Saved().lastDiscCountAtBar);
    }

    [Fact]
    public void TheHospitalLightsUpForANewBlueprintUntilDocIsVisited()
    {
        HUBAlertController alerts = null;
        InLevel.Start("Hub", r =>
        {
            alerts = At<HUBAlertController>(r, "Alerts", 0);
            (alerts.hospital, alerts.doc) = (At<SpriteRenderer>(r, "Hospital", 0), Npc<NPC>(r, "Doc", 3));
        }, s => { Has(s, SpecialCollectableType.Blueprint, 3); s.lastBlueprintCountAtHospital = 2; });
        Run(1f);
        LitUntilVisited(alerts.hospital, alerts.doc);
        Assert.Equal(3, InLevel.Saved().lastBlueprintCountAtHospital);
    }

    [Fact]
    public void MadamOffersChaptersByAbilityAndLevelsByChipsThenReadsTheFuture()
    {
        // Advice runs ChooseAdvice, the Look option runs RevealPrediction, and the Prediction
        // child carries its own DialogueSequence whose outro belongs to the Madam NPC.
        var npc = InLevel.Start("Hub", r => Npc<NPC>(r, "Madam", 3, n =>
        {
            var madam = n.gameObject.AddComponent<MADAM>();
            Says(n, Sequence(n, "Hello", InLevel.Msg("Hello", Option("Advice", madam.ChooseAdvice))));
            (madam.where, madam.howFar) = (Sequence(n, "Where"), Sequence(n, "HowFar"));
            madam.accept = Sequence(n, "Accept", InLevel.Msg("Look into the orb", Option("Look", madam.RevealPrediction)));
            var p = Scenes.Child("Prediction", n.transform);
            p.AddComponent<DialogueSequence>();
            var prediction = p.AddComponent<MADAMPrediction>();
            (prediction.madam, prediction.outro) = (n, Sequence(n, "Outro", InLevel.Msg("Farewell")));
        }), s => { s.allowDoubleJump = true; s.chipsCollected["1-1"] = Enumerable.Range(0, 16).ToList(); }).GetComponentInChildren<NPC>();
        // With double jump allowed and sixteen chips in 1-1, two chapters are offered and the
        // second lists only Level 2-1.
        Talk(npc);
        Choose(0);
        Assert.Equal(new[] { "The Factory Floor", "The Training Grounds" }, Options());
        Choose(1);
        Assert.Equal(new[] { "Level 2-1" }, Options());
        // The first Choose picks the level, the second takes Look from the accept sequence.
        Choose(0);
        Choose(0);
        Run(1f);
        Assert.Equal("PAST SPEAR AND MASS AN AZURE STRIPE OF NOTHING AT ALL.", Said());
        // The prediction plays line by line: each Submit plus a wait reaches the next line, and
        // the outro follows the last.
        Press("Submit");
        Run(4f);
        Assert.StartsWith("FOUR LEAPS OVER THREE LYING BEAMS.", Said());
        Press("Submit");
        Run(2f);
        Assert.Equal("FAREWELL", Said());
    }

    [Fact]
    public void BossOffersHintsOnlyForSecretsStillMissing()
    {
        var npc = InLevel.Start("Hub", r => Npc<NPC>(r, "BOSS", 3, n =>
        {
            var boss = n.gameObject.AddComponent<BOSSHintHelper>();
            BOSSHintHelper.BOSSHint Hint(SpecialCollectableType t, string id, string say) => new BOSSHintHelper.BOSSHint { collectibleType = t, collectibleID = id, hintDialogue = new[] { InLevel.Msg(say) } };
            // One hint for medal 1-1 and one for disc 2-1; the slot already holds medal 1-1, so
            // only the disc hint is still due.
            boss.hints = new[] { Hint(SpecialCollectableType.Medal, "1-1", "Look up"), Hint(SpecialCollectableType.Disc, "2-1", "Dig down") };
            Says(n, Sequence(n, "Hello", InLevel.Msg("Hi", Option("A hint?", boss.TryOfferHint))));
            boss.offerHints = Sequence(n, "Offer", InLevel.Msg("Want one?", Option("Yes", boss.TryGiveHint)));
            boss.noMoreHints = Sequence(n, "None", InLevel.Msg("No more hints"));
        }), s => s.specialCollectables[SpecialCollectableType.Medal] = new List<string> { "1-1" }).GetComponentInChildren<NPC>();
        Talk(npc);
        Choose(0);
        Assert.Equal("WANT ONE?", Said());
        Choose(0);
        Assert.Equal("DIG DOWN", Said());
        // Recording the disc leaves no missing secret, so the next request falls to noMoreHints.
        SaveGameManager.activeSlot.specialCollectables[SpecialCollectableType.Disc] = new List<string> { "2-1" };
        Press("Submit");
        Run(1f);
        Talk(npc);
        Choose(0);
        Assert.Equal("NO MORE HINTS", Said());
    }
}
