/*
 * Plays the in-game HUD through short level runs and checks what each part draws: hearts, chip
 * digits, scrap count, boss bar, letterbox, off-screen alert and tutorial hint. Each test starts a
 * level through InLevel, drives it with Frame, Run and input calls, and reads HUD parts out of
 * GameHUD's named fields through Get. Hearts and Shown turn those parts into sprite names or digit
 * indices, so expected values are plain arrays and numbers. Timed checks depend on the order and
 * length of the Run calls between them.
 */
using System.Linq;
using Selmenex;
using Selmenex.UI;
using Selmenex.UI.HUD;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class J14_HUDTests : GameTest
{
    static GameHUD Hud => UIManager.instance.HUD;
    /// <summary>
    /// Part looks up a HUD piece by the name of the GameHUD field holding it, e.g. "_healthBar" or
    /// "_chipCounter".
    /// </summary>
    static T Part<T>(string field) => Get<T>(Hud, field);

    /// <summary>
    /// Lists the sprite name of each active heart in child order; hidden hearts are left out, so
    /// the array length is the number of hearts on screen, and a name such as "Heart2" tells how
    /// full that heart is drawn.
    /// </summary>
    static string[] Hearts() => Part<HealthBar>("_healthBar").transform.Cast<Transform>()
        .Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Image>().sprite.name).ToArray();

    /// <summary>
    /// Returns the digit a counter shows as the index of its current sprite in numberedSprites,
    /// e.g. 2 when the third sprite is set, and -1 when the counter's object is inactive; a sprite
    /// missing from the array would also give -1.
    /// </summary>
    static int Shown(string counter)
    {
        var c = Get<SpriteCounter>(Part<ChipCounter>("_chipCounter"), counter);
        return c.gameObject.activeSelf ? System.Array.IndexOf(c.numberedSprites, c.sprite.sprite) : -1;
    }

    /// <summary>
    /// Starts a level with two TechUnit chips, so the chip maximum is 2 and collecting both
    /// completes the set.
    /// </summary>
    static Level TwoChips(string id) => InLevel.Start(id, r => { InLevel.Thing<TechUnit>(r, "Chip0", 3); InLevel.Thing<TechUnit>(r, "Chip1", 4); });

    [Fact]
    public void HUDShowsHealthChipsAndTheExitHint()
    {
        var level = TwoChips("1-1");
        var tutorial = Part<TutorialText>("_tutorialText");
        var chips = level.GetComponentsInChildren<TechUnit>();
        // A fresh level shows three full hearts and a 0/2 chip count, the 2 coming from the two
        // chips TwoChips placed.
        Assert.Equal(new[] { "Heart4", "Heart4", "Heart4" }, Hearts());
        Assert.Equal((0, 2), (Shown("_currentCounter1"), Shown("_maxCounter1")));

        // 3 damage takes the last heart from Heart4 to Heart1 while the other two stay full; one
        // chip out of two must not raise the exit hint.
        Player.instance.Damage(3, DamageType.Generic);
        InLevel.Touch(chips[0]);
        Frame();
        Assert.Equal(new[] { "Heart4", "Heart4", "Heart1" }, Hearts());
        Assert.Equal(1, Shown("_currentCounter1"));
        Assert.False(tutorial.showing);

        // The second chip completes the set; 1.5 seconds later the hint is fully shown, and 2
        // seconds after that it is gone.
        InLevel.Touch(chips[1]);
        Run(1.5f);
        Assert.Equal("Find the exit", Get<Text>(tutorial, "_prefixText").text);
        Assert.True(tutorial.showing);
        Assert.True(tutorial.GetComponent<CanvasGroup>().alpha >= 1f);
        Run(2f);
        Assert.False(tutorial.showing);
    }

    [Fact]
    public void AHintThatOpensWithAControlShowsThatControlAndTheRestAfterIt()
    {
        InLevel.Start("1-1");
        var tutorial = Part<TutorialText>("_tutorialText");
        // A hint that starts with a <Control> token puts that control's name on the button, hides
        // the empty prefix and keeps the text after the token, without its leading space, as the
        // suffix.
        Hud.ShowTutorial("<Jump> to climb");
        Assert.Equal("Jump", Get<SetImageForControl>(tutorial, "_button").control);
        Assert.False(Get<Text>(tutorial, "_prefixText").gameObject.activeSelf);
        Assert.Equal("to climb", Get<Text>(tutorial, "_suffixText").text);
    }

    [Fact]
    public void AControlLabelNamesItsBindingAndKeepsItsTextForAnActionWithNone()
    {
        InLevel.Start("1-1");
        // Builds a label object with a Text and a SetTextByControl for the given action; the text
        // is set first so a label whose action has no binding can be seen to keep it.
        SetTextByControl Label(string action, string text)
        {
            var label = Obj(action);
            label.AddComponent<Text>().text = text;
            var control = label.AddComponent<SetTextByControl>();
            control.actionName = action;
            return control;
        }
        var (jump, move) = (Label("Jump", "?"), Label("Horizontal", "Move"));
        // Captures log output for the frame in which the labels update, so an exception thrown
        // there is caught even though both texts come out right.
        using var log = new LogCapture();
        Frame();
        Assert.Equal(("Space", "Move"), (jump.GetComponent<Text>().text, move.GetComponent<Text>().text));
        Assert.DoesNotContain("[Exception]", log.ToString());
    }

    [Fact]
    public void HeartsHoldFourPointsEachAndHealthIsClampedToTheBar()
    {
        // One installed health module gives four hearts, i.e. 16 points at four per heart.
        InLevel.Start("1-1", slot: s => s.healthModulesInstalled = 1);
        var p = Player.instance;
        Assert.Equal(4, Hearts().Length);
        // 6 points fill the first heart, leave 2 in the second and empty the other two.
        p.health = 6; p.UpdateUI(); Frame();
        Assert.Equal(new[] { "Heart4", "Heart2", "Heart0", "Heart0" }, Hearts());
        // After UpdateUI and a frame, health outside 0..16 is clamped: 99 becomes 16 and -2
        // becomes 0, and the hearts follow the clamped value.
        p.health = 99; p.UpdateUI(); Frame();
        Assert.Equal((16f, 4), (p.health, Hearts().Count(h => h == "Heart4")));
        p.health = -2; p.UpdateUI(); Frame();
        Assert.Equal((0f, 4), (p.health, Hearts().Count(h => h == "Heart0")));
    }

    [Fact]
    public void ChipCounterDigitsWidthAndNoExitHintInTheTutorial()
    {
        // In the "Tutorial" level, collecting every chip does not bring up the exit hint.
        var level = TwoChips("Tutorial");
        foreach (var c in level.GetComponentsInChildren<TechUnit>()) InLevel.Touch(c);
        Run(1f);
        Assert.False(Part<TutorialText>("_tutorialText").showing);

        var counter = Part<ChipCounter>("_chipCounter");
        var slash = Get<GameObject>(counter, "_slash");
        // Max 3 with 2 collected shows one digit on each side plus the slash, and the counter is
        // 81 wide.
        Hud.SetChipsMax(3);
        Hud.SetChips(2);
        Assert.Equal((2, 3, true, 81f), (Shown("_currentCounter1"), Shown("_maxCounter1"), slash.activeSelf, counter.GetComponent<RectTransform>().sizeDelta.x));
        // With a two-digit maximum of 15 and 12 collected, the current count uses both digits (1
        // and 2) while the max digit and the slash are hidden, and the counter widens to 111.
        Hud.SetChipsMax(15);
        Hud.SetChips(12);
        Assert.Equal((1, 2, -1, false), (Shown("_currentCounter1"), Shown("_currentCounter2"), Shown("_maxCounter1"), slash.activeSelf));
        Assert.Equal(111f, counter.GetComponent<RectTransform>().sizeDelta.x);
    }

    [Fact]
    public void ScrapCountDrawsZerosAsOAndEachPickupRestartsItsThreeSeconds()
    {
        // The slot starts with 205 scrap while the level state is set to 10, so the two texts
        // below show which total each call reads.
        var level = InLevel.Start("1-1", slot: s => s.scrapCollected = 205);
        var scrap = Part<ScrapCounter>("_scrapCounter");
        var anim = Get<Animator>(scrap, "_anim");
        var text = Get<TextMeshProUGUI>(scrap, "_text");
        level.state.scrapCollected = 10;
        // Each 0 is drawn as the letter O: 10 shows as "1O".
        Hud.ShowScrapCollect();
        Assert.Equal("1O", text.text);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("ShowCollect"));
        // A second pickup 2 seconds in moves the animator to Update; it is still there 2 seconds
        // later and in Hide after 1.1 more, 3.1 seconds after the second pickup, so each pickup
        // restarts the hide timer.
        Run(2f);
        Hud.ShowScrapCollect();
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Update"));
        Run(2f);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Update"));
        Run(1.1f);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Hide"));

        // With level id "1-1R", ShowScrapCounter shows the slot's 205 as "2O5" and is still in
        // Show 4 seconds later.
        level.levelId = "1-1R";
        Hud.ShowScrapCounter();
        Run(4f);
        Assert.Equal("2O5", text.text);
        Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("Show"));
    }

    [Fact]
    public void BossBarAndLetterboxRestoreWhatWasShown()
    {
        TwoChips("1-1");
        Hud.ShowBossHPBar();
        // The name is spaced as each letter and its dot followed by a space, trailing space
        // included; 0.25 health gives an animator speed of 1.75.
        BossHPBar.Show("C.H.U.C.K.");
        BossHPBar.UpdateHP(0.25f);
        var bar = Part<BossHPBar>("_bossHPBar");
        Assert.Equal("C. H. U. C. K. ", bar.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal(1.75f, bar.GetComponent<Animator>().speed);

        var chips = Part<ChipCounter>("_chipCounter").GetComponent<Animator>();
        var scrap = Get<Animator>(Part<ScrapCounter>("_scrapCounter"), "_anim");
        // Letterbox is called twice but one ReleaseLetterbox closes it, so the calls are not
        // counted. While it is shown, the chip counter and boss bar hide; on release the chip
        // counter returns to Show and the scrap counter, not shown before, stays off.
        UIManager.Letterbox();
        UIManager.Letterbox();
        Assert.True(UIManager.instance.letterbox.GetBool("Show"));
        Assert.True(chips.GetCurrentAnimatorStateInfo(0).IsName("Hide"));
        Assert.True(bar.GetComponent<Animator>().GetCurrentAnimatorStateInfo(1).IsName("Hide"));
        UIManager.ReleaseLetterbox();
        Assert.False(UIManager.instance.letterbox.GetBool("Show"));
        Assert.True(chips.GetCurrentAnimatorStateInfo(0).IsName("Show"));
        Assert.False(scrap.GetCurrentAnimatorStateInfo(0).IsName("Show"));

        UIManager.Letterbox();
        // A ShowHUD call made during the letterbox replaces what release restores, so the chip
        // counter stays hidden.
        UIManager.ShowHUD(false, true);
        UIManager.ReleaseLetterbox();
        Assert.True(chips.GetCurrentAnimatorStateInfo(0).IsName("Hide"));
    }

    [Fact]
    public void AlertPointsAtAnOffScreenTargetForThreeSecondsAndZonesShowTheirHint()
    {
        TutorialZone zone = null;
        InLevel.Start("1-1", r => (zone = InLevel.Thing<TutorialZone>(r, "Zone", 0)).Message = "Press <Jump> to jump");
        var alert = UIManager.instance.alert;
        // Show returns false for the target named Near and true for one at x 40; the alert for
        // that one sits at (180, 0) and turns off after 3 seconds.
        Assert.False(alert.Show(Obj("Near", null)));
        var far = Obj("Far");
        far.transform.position = new Vector3(40, 2, 0);
        Assert.True(alert.Show(far));
        Frame();
        Assert.Equal(new Vector2(180, 0), alert.GetComponent<RectTransform>().anchoredPosition);
        Run(3f);
        Assert.False(alert.gameObject.activeSelf);

        var tutorial = Part<TutorialText>("_tutorialText");
        // Touching the zone splits "Press <Jump> to jump" into prefix, control and suffix; the
        // hint fades in to alpha 1 within 1.1 seconds and back to 0 within 1.1 seconds of the exit
        // call.
        InLevel.Touch(zone);
        Assert.Equal(("Press", "to jump", "Jump"), (Get<Text>(tutorial, "_prefixText").text, Get<Text>(tutorial, "_suffixText").text,
            Get<SetImageForControl>(tutorial, "_button").control));
        Run(1.1f);
        Assert.Equal(1f, tutorial.GetComponent<CanvasGroup>().alpha, 2);
        InLevel.Touch(zone, "OnTriggerExit2D");
        Run(1.1f);
        Assert.Equal(0f, tutorial.GetComponent<CanvasGroup>().alpha, 2);
    }
}
