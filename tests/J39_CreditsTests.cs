/*
 * Drives the end-credits components through registered scenes and simulated time. It checks which
 * infos land in which boxes, how long pages and scrolls last, how wide a box grows and which scene
 * follows the credits. Helpers build an NPCInfo per name and wire up CreditsBox, CreditsSequence
 * and CreditsScroll objects. The tests then advance frames or seconds with Frame and Run and read
 * back text, alpha, activity and the active scene.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class J39_CreditsTests : GameTest
{
    static NPCInfo Info(string acronym)
    {
        // Each name becomes its own NPCInfo whose full name is the acronym plus " Full Name", so
        // tests can check description text such as "BOB Full Name".
        var info = ScriptableObject.CreateInstance<NPCInfo>();
        info.acronym = acronym;
        info.fullname = acronym + " Full Name";
        info.sprite = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero);
        return info;
    }

    static CreditsBox Box(Transform parent)
    {
        // The box is assembled while inactive and only activated at the end, so the CreditsBox
        // component already has its image and text fields assigned when it first runs.
        var g = Inactive("CreditsBox", parent);
        g.AddComponent<RectTransform>().sizeDelta = new Vector2(200, 40);
        g.AddComponent<CanvasGroup>();
        var box = g.AddComponent<CreditsBox>();
        box.sprite = Obj("Sprite", g.transform).AddComponent<Image>();
        box.title = Obj("Title", g.transform).AddComponent<TextMeshProUGUI>();
        box.description = Obj("Description", g.transform).AddComponent<TextMeshProUGUI>();
        g.SetActive(true);
        return box;
    }

    static CreditsSequence Sequence(Transform parent, params string[] names)
    {
        var g = Inactive("Sequence", parent);
        var seq = g.AddComponent<CreditsSequence>();
        seq.sceneObject = Inactive("Scene", g.transform);
        seq.scene = seq.sceneObject.AddComponent<CanvasGroup>();
        // There are two boxes per page, so three names need two pages; the second page holds only
        // C(3) in box 0 while box 1 stays faded out.
        seq.creditsBoxes = new[] { Box(g.transform), Box(g.transform) };
        seq.creditsInfos = names.Select(Info).ToArray();
        // One page takes 0.5 + 1 + 0.5 + 0.5 = 2.5 seconds, and the timings in the first test are
        // built on that figure.
        seq.fadeInTime = 0.5f; seq.postFadeInWait = 1f; seq.fadeOutTime = 0.5f; seq.postFadeOutWait = 0.5f;
        return seq;
    }

    static CreditsScroll Scroll(Transform parent, int boxes, params string[] names)
    {
        var g = Inactive("Scroll", parent);
        g.AddComponent<RectTransform>();
        var layout = g.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset { top = 10, bottom = 10 };
        layout.spacing = 8;
        // The boxes become layout children, which lets the scroll test reach them by index with
        // GetChild.
        for (int i = 0; i < boxes; i++) Box(g.transform);
        var scroll = g.AddComponent<CreditsScroll>();
        scroll.creditsInfos = names.Select(Info).ToArray();
        return scroll;
    }

    [Fact]
    public void CreditsPlayEachSequenceInTurnThenLoadTheTitle()
    {
        CreditsSequence seq = null; CreditsScroll scroll = null;
        EngineHost.RegisterScene("EndCredits", () =>
        {
            var root = Inactive("Credits");
            seq = Sequence(root.transform, "A.I.", "BOB", "C(3)");
            scroll = Scroll(root.transform, 2, "DEV", "QA");
            root.AddComponent<Credits>().creditSequences = new CreditsSequenceBase[] { seq, scroll };
            root.SetActive(true);
        });
        SceneManager.LoadScene("EndCredits");
        Frame();
        // After 1 second the first page shows A.I. and BOB; one 2.5 second page later, at 3.5
        // seconds, the second page shows C(3); at 6 seconds both pages are over and the scroll has
        // taken over.
        Run(1f);
        Assert.True(seq.gameObject.activeSelf);
        Assert.False(scroll.gameObject.activeSelf);
        Assert.Equal(new[] { "A.I.", "BOB" }, seq.creditsBoxes.Select(b => b.title.text));
        Assert.Equal("BOB Full Name", seq.creditsBoxes[1].description.text);
        Run(2.5f);
        Assert.Equal("C(3)", seq.creditsBoxes[0].title.text);
        Assert.Equal(0f, seq.creditsBoxes[1].GetComponent<CanvasGroup>().alpha);
        Run(2.5f);
        Assert.False(seq.gameObject.activeSelf);
        Assert.False(seq.sceneObject.activeSelf);
        Assert.True(scroll.gameObject.activeSelf);
        Assert.Equal(new[] { "DEV", "QA" }, scroll.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.name == "Title").Select(t => t.text));
        // The scroll is still running 7 seconds in, and the title screen loads within the next
        // half second.
        Run(7f);
        Assert.Equal("EndCredits", SceneManager.GetActiveScene().name);
        Run(0.5f);
        Assert.Equal("TitleScreen", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("BOB", 160f)]
    [InlineData("A.B.C.D.E.F.G.H", 224f)]
    [InlineData("(ABCDEFGH)", 192f)]
    public void BoxWidthIsSpritePlusSpacingPlusTitleOfAtLeast120(string acronym, float width)
    {
        // The expected widths imply 40 for sprite plus spacing. BOB's short title is raised to the
        // 120 minimum, giving 160, while the longer acronyms exceed that minimum.
        var box = Box(null);
        box.AssignInfo(Info(acronym));
        Assert.Equal(width, box.GetComponent<RectTransform>().sizeDelta.x);
        Assert.Equal(acronym, box.title.text);
    }

    [Fact]
    public void ScrollRunsOnRealTimeAndHidesBoxesWithoutInfo()
    {
        var scroll = Scroll(null, 3, "DEV", "QA");
        // With time scale at zero, scaled time stands still, so the scroll can only finish if it
        // counts real time; it finishes between 7.9 and 8.1 seconds.
        Time.timeScale = 0;
        scroll.gameObject.SetActive(true);
        Frame();
        // There are three boxes but only two infos, so the third box is deactivated.
        Assert.False(scroll.transform.GetChild(2).gameObject.activeSelf);
        Run(7.9f);
        Assert.False(scroll.finished);
        Run(0.2f);
        Assert.True(scroll.finished);
    }
}
