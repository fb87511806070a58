/*
 * Tests the hub's level doors: chip gates, where the player reappears on return, and what a door
 * shows about times and collectibles. EnterHub registers a stub level and two hub scene variants
 * built from the same content, starts a new game, writes chips into 1-1 plus optional slot edits,
 * sets the most recent level, loads a hub and returns the door leading to Level_1-2. Tests then
 * stand the player by a door, press Interact and read the active scene, the door's texts and
 * animator flags, or the player's position.
 */
using System.Collections.Generic;
using System.Linq;
using Selmenex;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class J20_HubEntrancesTests : GameTest
{
    static LevelEntrance EnterHub(int chips, string recent = null, System.Action<SaveSlotData> slot = null, int required = 3, string scene = "Facility_Interior")
    {
        EngineHost.RegisterScene("Level_1-2", () => Scenes.Level("1-2", r => r.GetComponent<Level>().noIntro = true));
        System.Action<Transform> content = r =>
        {
            // The Level_1-2 door needs `required` chips; the MechaKent door needs none.
            Hub.Door(r, "Level_1-2", required, 2);
            Hub.Door(r, "MechaKent_ChaseEnd", 0, -5);
            Hub.At<NewGamePlusGate>(r, "Gate", 5).text = Scenes.Child("Count", r).AddComponent<TextMeshPro>();
        };
        EngineHost.RegisterScene("Facility_Interior", () => Hub.Scene(content));
        EngineHost.RegisterScene("Facility_Interior_Mecha", () => Hub.Scene(content, "HubReentry"));
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        // Chips are indices 0 to chips-1 in 1-1; chips = 5, for example, is five chips against the
        // default requirement of 3.
        SaveGameManager.activeSlot.chipsCollected["1-1"] = Enumerable.Range(0, chips).ToList();
        slot?.Invoke(SaveGameManager.activeSlot);
        // The hub reads this on load to choose where the player appears; the theory test sets it
        // for each return spot.
        LevelController.instance.mostRecentLevel = recent;
        SceneManager.LoadScene(scene);
        Frame();
        Run(0.5f);
        return Object.FindObjectsOfType<LevelEntrance>().First(d => d.level == "Level_1-2");
    }

    [Fact]
    public void AHubDoorTakesThePlayerToItsLevelAndBackToTheChaptersReturnPoint()
    {
        var door = EnterHub(5);
        // The door's number shows its requirement, 3, not the player's chip count.
        Assert.Equal("3", door.GetComponentInChildren<TextMeshPro>().text);
        Assert.Equal("LEVEL 1-2", door.levelText.text);
        Player.instance.transform.position = new Vector3(1.5f, 0, 0);
        Hub.Stay(door, 2);
        Assert.True(door.speechBubble.showing);
        Hub.Press(door, "Interact");
        Run(3.5f);
        Assert.Equal("Level_1-2", SceneManager.GetActiveScene().name);
        Run(0.5f);
        Assert.Equal("1-2", LevelController.instance.mostRecentLevel);
        // BackToHub(0) reloads the interior hub with a hub tube and puts the player at the x of
        // chapter return point 0.
        LevelController.instance.BackToHub(0);
        Run(1f);
        Assert.Equal("Facility_Interior", SceneManager.GetActiveScene().name);
        Assert.True(Object.FindObjectOfType<LevelEnterTube>().hub);
        Assert.Equal(HubManager.instance.chapterReturnPoints[0].transform.position.x, Player.instance.transform.position.x);
    }

    [Fact]
    public void ADoorWithNoExitPointsStillTakesThePlayerToItsLevel()
    {
        var door = EnterHub(5);
        // An empty exit-point array still lets the door load its level.
        door.exitPoints = new Transform[0];
        Player.instance.transform.position = new Vector3(1.5f, 0, 0);
        Hub.Stay(door, 2);
        Hub.Press(door, "Interact");
        Run(3.5f);
        Assert.Equal("Level_1-2", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("2-3", false, "Return2", false, "Facility_Interior")]
    [InlineData("Offices_1", false, "DumpChute", false, "Facility_Interior")]
    [InlineData("RobotArms", true, "ArmsFail", true, "Facility_Interior_Mecha")]
    [InlineData("RobotArms", false, "ArmsPass", false, "Facility_Interior_Mecha")]
    [InlineData("MechaKent_ChaseEnd", false, "MechaKent_ChaseEnd", true, "Facility_Interior_Mecha")]
    public void TheHubPutsThePlayerWhereTheLastLevelLeadsBack(string recent, bool fell, string spot, bool forgetsRecent, string hub)
    {
        // Each case names the spot the player should stand on and whether mostRecentLevel is
        // cleared afterwards; for RobotArms the ReEntryFall flag picks ArmsFail or ArmsPass.
        EnterHub(5, recent, s => s.bools["ReEntryFall"] = fell, scene: hub);
        Assert.Equal(Hub.Named(spot).position.x, Player.instance.transform.position.x);
        Assert.Equal(forgetsRecent, LevelController.instance.mostRecentLevel == null);
    }

    /// <summary>
    /// With a requirement of 3, one chip short uses the singular "chip", two short the plural, and
    /// three chips give no hint and an enabled door.
    /// </summary>
    [Theory]
    [InlineData(1, "You need 2 more chips to enter")]
    [InlineData(2, "You need 1 more chip to enter")]
    [InlineData(3, null)]
    public void ADoorOpensOnlyWithEnoughChips(int chips, string hint)
    {
        var door = EnterHub(chips);
        Player.instance.transform.position = new Vector3(1.5f, 0, 0);
        Hub.Stay(door, 2);
        Assert.Equal(hint, Hub.Hint());
        Assert.Equal(hint == null, door.GetComponent<Animator>().GetBool("Enabled"));
        Hub.Press(door, "Interact");
        Run(3.5f);
        Assert.Equal(hint == null ? "Level_1-2" : "Facility_Interior", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void DoorsShowBestTimesAndCollectiblesAndResyncOnSave()
    {
        // Needs 10 chips: 4 in 1-1 plus the one in 1-2 make 5, and the 5 added to 1-3 later bring
        // the total to 10.
        var door = EnterHub(4, slot: s =>
        {
            s.levelResults["1-2"] = new LevelResults { id = "1-2", bestTime = 125 };
            s.chipsCollected["1-2"] = new List<int> { 99 };
            s.specialCollectables[SpecialCollectableType.Medal] = new List<string> { "1-2" };
        }, required: 10);
        var icons = door.collectiblesContainer;
        // The requirement 10 is expected to be drawn as "1O", with a letter O.
        Assert.Equal("1O", door.GetComponentInChildren<TextMeshPro>().text);
        // A best time of 125 seconds shows as 02:05.
        Assert.Equal("02:05", door.timeText.text);
        Assert.False(door.GetComponent<Animator>().GetBool("New"));
        // Collected kinds (a chip in 1-2, the medal) are white, the disc is tinted, and the
        // blueprint icon is hidden.
        Assert.Equal(Color.white, Hub.Named(icons, "techunit").GetComponent<SpriteRenderer>().color);
        Assert.Equal(Color.white, Hub.Named(icons, "medal").GetComponent<SpriteRenderer>().color);
        Assert.NotEqual(Color.white, Hub.Named(icons, "disc").GetComponent<SpriteRenderer>().color);
        Assert.False(Hub.Named(icons, "blueprint").gameObject.activeSelf);
        // Without new game plus the gate is not present at all.
        Assert.Empty(Object.FindObjectsOfType<NewGamePlusGate>());
        Assert.False(door.GetComponent<Animator>().GetBool("Enabled"));
        SaveGameManager.activeSlot.chipsCollected["1-3"] = new List<int> { 0, 1, 2, 3, 4 };
        // Saving makes the door recount chips on the next frame, with no scene reload.
        SaveGameManager.instance.Save();
        Frame();
        Assert.True(door.GetComponent<Animator>().GetBool("Enabled"));
    }

    [Fact]
    public void TheNewGamePlusGateCountsTheChipsStillMissing()
    {
        // Sixty chips in 1-1 with new game plus leave the gate showing 11.
        EnterHub(60, slot: s => s.newGamePlus = true);
        Assert.Equal("11", Object.FindObjectOfType<NewGamePlusGate>().text.text);
    }
}
