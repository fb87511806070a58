/*
 * Keeps in one class the string keys for progress flags, along with fixed tables: chips needed per
 * level ID, which collectables each category or level lists, and which scene follows a beaten
 * scene. SceneNameToLevelID and LevelIDToSceneName translate between scene names and short level
 * IDs. Both methods list the secret and ascent cases explicitly, and ordinary levels fall back to
 * removing or adding the "Level_" prefix. Both return the string "error" for input that matches
 * neither a listed case nor the fallback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SaveConstants //stores all the save key names in one place to avoid typos or duplicated simultaneous work quite as much
{
    public const string SelmenexMaterial = "SelmenexMaterial";

    // Hub
    public const string HasMetEngineer = "Hub.HasMetEngineer";
    /// <summary>
    /// A constant's identifier and its string value need not match; HasMetBleem's key text is
    /// "C1L2NPCMet" and HasMetFlip's is "C4L2NPCSaved", so searching by the key text finds them
    /// under other names.
    /// </summary>
    public const string HasMetArmoryNPC1 = "Hub.HasMetArmoryNPC1";
    public const string HasMetBleem = "C1L2NPCMet";
    public const string HasMetBob = "C2L2NPCMet";
    public const string HasMetHarv = "HasMetHarv";
    public const string HasMetFlip = "C4L2NPCSaved";
    public const string HasMetDuke = "Hub.HasMetDuke";
    public const string HasMetDoug = "Hub.HasMetDoug";
    public const string HasFoundFirstTradingCard = "Hub.HasFoundFirstCard";

    // Player Unlocks
    public const string HealthModulesAvailable = "Player.HealthModulesCollected";
    public const string MedalsCollected = "Player.MedalsCollected";
    public const string DoubleJump = "Player.AllowDoubleJump";
    public const string GroundPound = "Player.AllowGroundPound";
    public const string SideDash = "Player.AllowSideDash";
    public const string RocketBoost = "Player.AllowRocketBoost";

    // Weapon Unlocks
    public const string WeaponSize = "WeaponSize";
    public const string WeaponSpeed = "WeaponSpeed";
    public const string WeaponROF = "WeaponROF";

    /// <summary>
    /// Counts rise by 3 per level within a chapter, and each chapter's first level repeats the
    /// previous boss's count: "1-B" and "2-1" both need 15. Keys are short level IDs with no
    /// entries for the "R" or ascent IDs, so an indexer lookup with those throws
    /// KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<string, int> chipsNeeded = new Dictionary<string, int>() {//number of chips needed for each level
        { "1-1", 3 },
        { "1-2", 6 },
        { "1-3", 9 },
        { "1-4", 12 },
        { "1-B", 15 },
        { "2-1", 15 },
        { "2-2", 18 },
        { "2-3", 21 },
        { "2-4", 24 },
        { "2-B", 27 },
        { "3-1", 27 },
        { "3-2", 30 },
        { "3-3", 33 },
        { "3-4", 36 },
        { "3-B", 39 },
        { "4-1", 39 },
        { "4-2", 42 },
        { "4-3", 45 },
        { "4-4", 48 },
        { "4-B", 51 } };

    // Level Completions
    public const string Chapter1Visited = "Chapter1Visited";
    public const string Chapter1Complete = "Chapter1Complete";
    public const string Chapter2Visited = "Chapter2Visited";
    public const string Chapter2Complete = "Chapter2Complete";
    public const string Chapter3Visited = "Chapter3Visited";
    public const string Chapter3Complete = "Chapter3Complete";
    public const string Chapter4Visited = "Chapter4Visited";
    public const string Chapter4Complete = "Chapter4Complete";

    public const string ReEntryFall = "ReEntryFall";
    public const string NextLevel = "NextLevel";
    public const string HasBeatenLevel = "HasBeaten";
    public const string CurrentChapter = "CurrentChapterIs";


    /// <summary>
    /// Checks the listed secret and ascent scenes first, then strips "Level_" from any other name
    /// starting with it, so "Level_2-3" becomes "2-3". A null name reaches the default branch, and
    /// StartsWith then throws.
    /// </summary>
    public static string SceneNameToLevelID(string sceneName)
    {
        switch (sceneName)
        {
            //secret
            case "Level_4-MechaNode":
                // The digit in the secret IDs does not follow the Mecha number: Level_4-Mecha1
                // gives "4-4R" and Level_2-Mecha1 gives "2-2R". LevelIDToSceneName holds the same
                // pairs reversed, so the two methods round-trip.
                return "4-BR";
            case "Level_4-Mecha2":
                return "4-2R";
            case "Level_4-Mecha1":
                return "4-4R";
            case "Level_3-MechaNode":
                return "3-BR";
            case "Level_3-Mecha2":
                return "3-2R";
            case "Level_3-Mecha1":
                return "3-4R";
            case "Level_2-MechaNode":
                return "2-BR";
            case "Level_2-Mecha2":
                return "2-4R";
            case "Level_2-Mecha1":
                return "2-2R";
            case "Level_1-MechaNode":
                return "1-BR";
            case "Level_1-Mecha2":
                return "1-1R";
            case "Level_1-Mecha1":
                return "1-3R";

            //ascent
            case "Facility_Exterior_Mecha":
                return "RobotArms";
            case "Facility_Interior_Mecha":
                return "HubReentry";
            case "MechaKent_Chase":
                return "MechaKentChase";
            case "KentsLair_HERB":
                return "5-3";
            case "Offices_1":
                return "5-2";
            case "Facility_Interior_RocketTunnel":
                return "5-1";

            // These two names are their own IDs; without this case they would fall to the default
            // branch and, lacking the "Level_" prefix, return "error".
            case "MechaKent_ChaseStart":
            case "MechaKent_ChaseEnd":
                return sceneName;

            default:
                if (sceneName.StartsWith("Level_"))
                {
                    // Replace removes every occurrence of "Level_", not only the leading one.
                    return sceneName.Replace("Level_", string.Empty);
                }
                return "error";
        }
    }
    /// <summary>
    /// Works as the inverse of SceneNameToLevelID: explicit cases first, then any ID whose first
    /// character is a digit gets "Level_" prepended, e.g. "3-B" becomes "Level_3-B".
    /// </summary>
    public static string LevelIDToSceneName(string levelID)
    {
        switch (levelID) //super messy, i know
        {
            //ascent
            case "RobotArms":
                return "Facility_Exterior_Mecha";
            case "HubReentry":
                return "Facility_Interior_Mecha";
            case "MechaKentChase":
                return "MechaKent_Chase";
            case "5-3":
                return "KentsLair_HERB";
            case "5-2":
                return "Offices_1";
            case "5-1":
                return "Facility_Interior_RocketTunnel";

            //secret
            case "4-BR":
                return "Level_4-MechaNode";
            case "4-2R":
                return "Level_4-Mecha2";
            case "4-4R":
                return "Level_4-Mecha1";
            case "3-BR":
                return "Level_3-MechaNode";
            case "3-2R":
                return "Level_3-Mecha2";
            case "3-4R":
                return "Level_3-Mecha1";
            case "2-BR":
                return "Level_2-MechaNode";
            case "2-4R":
                return "Level_2-Mecha2";
            case "2-2R":
                return "Level_2-Mecha1";
            case "1-BR":
                return "Level_1-MechaNode";
            case "1-1R":
                return "Level_1-Mecha2";
            case "1-3R":
                return "Level_1-Mecha1";

            case "MechaKent_ChaseStart":
            case "MechaKent_ChaseEnd":
                return levelID;

            default:
                // Only the first character is tested, so "-1" and "HubExterior" both return
                // "error". An empty string throws IndexOutOfRangeException at levelID[0], and null
                // throws NullReferenceException there.
                if (int.TryParse(levelID[0].ToString(), out _))
                {
                    return "Level_" + levelID;
                }
                return "error";
        }
    }

    public const int SecretChipID = 99;

    /// <summary>
    /// Lists, for each collectable category, the IDs it is tracked under. Most are short level IDs,
    /// while Blueprint also lists other names and Character lists character names. Neither this
    /// table nor allCollectablesByLevelID is built from the other, so an edit to one leaves the
    /// other unchanged.
    /// </summary>
    public static readonly Dictionary<SpecialCollectableType, List<string>> allCollectables = new Dictionary<SpecialCollectableType, List<string>>
    {
        { SpecialCollectableType.HealthModule, new List<string> {
            "1-1",
            "1-2",
            "1-4",
            "1-B",
            "2-1",
            "2-2",
            "2-4",
            "2-B",
            "3-1",
            "3-2",
            "3-4",
            "3-B",
            "4-1"
        } },
        { SpecialCollectableType.Medal, new List<string>() {
            "HubExterior",
            "-1",
            "1-2",
            "2-2",
            "2-B",
            "3-3",
            "4-2"
        } },
        { SpecialCollectableType.Disc, new List<string>() {
            "1-3",
            "2-4",
            "3-4",
            "4-2"
        } },
        { SpecialCollectableType.Arcade, new List<string>() {
            "1-3",
            "2-3",
            "3-3",
            "4-3",
            "4-4"
        } },
        { SpecialCollectableType.Blueprint, new List<string>() {
            "1-1",
            "1-2",
            "2-1",
            "2-3",
            "3-1",
            "3-4",
            "4-2",
            "4-3",
            "Doc",
            "Armory",
            "Madam",
            "HubExterior",
            "Boss1",
            "Boss2",
            "Boss3",
            "Boss4",
            "Office",
            "HubReentry",
            "Credits",
            "HermansLament",
            "HerbsTheme"
        } },
        { SpecialCollectableType.Character, new List<string>()
        {
            "SELMENEX",
            "HAL",
            "Doug",
            "Doc",
            "MADAM",
            "SARGE",
            "AARONandWENDI",
            "DUKE",
            "ARPA",
            "BaRT",
            "PHILandSOPhI",
            "CRAIG",
            "BLEEM",
            "BOB",
            "HARV",
            "FLIP",
            "CHUCK",
            "BIGGS",
            "CHARLOTTE",
            "GAMMA",
            "HERB",
            "HermanBrent",
            "JamesKent",
            "KENT"
        } }
    };
    public const string ChipsCollected = "ChipsCollected";
    public const string AscentComplete = "AscentComplete";
    public const string ArcadeCollected = "ArcadeCollected";
    public const string GameBeaten = "GameBeaten";

    /// <summary>
    /// Keyed by level ID, including "HubExterior", "-1" and "HubReentry"; LevelIDToSceneName turns
    /// "HubReentry" into "Facility_Interior_Mecha", while the other two give "error".
    /// </summary>
    public static readonly Dictionary<string, List<SpecialCollectableType>> allCollectablesByLevelID = new Dictionary<string, List<SpecialCollectableType>>
    {
        {"HubExterior", new List<SpecialCollectableType> { SpecialCollectableType.HealthModule, SpecialCollectableType.Disc } },

        {"-1", new List<SpecialCollectableType> { SpecialCollectableType.HealthModule } },

        {"1-1", new List<SpecialCollectableType> { SpecialCollectableType.Medal, SpecialCollectableType.Disc } },
        {"1-2", new List<SpecialCollectableType> { SpecialCollectableType.Medal, SpecialCollectableType.HealthModule, SpecialCollectableType.Disc } },
        {"1-3", new List<SpecialCollectableType> { SpecialCollectableType.Arcade, SpecialCollectableType.Blueprint } },
        {"1-4", new List<SpecialCollectableType> { SpecialCollectableType.Medal } },
        {"1-B", new List<SpecialCollectableType> {SpecialCollectableType.Medal} },

        {"2-1", new List<SpecialCollectableType> { SpecialCollectableType.Disc, SpecialCollectableType.Medal} },
        {"2-2", new List<SpecialCollectableType> { SpecialCollectableType.HealthModule, SpecialCollectableType.Medal } },
        {"2-3", new List<SpecialCollectableType> { SpecialCollectableType.Blueprint, SpecialCollectableType.Disc } },
        {"2-4", new List<SpecialCollectableType> { SpecialCollectableType.Arcade, SpecialCollectableType.Medal } },
        {"2-B", new List<SpecialCollectableType> { SpecialCollectableType.HealthModule, SpecialCollectableType.Medal } },

        {"3-1", new List<SpecialCollectableType> { SpecialCollectableType.Medal, SpecialCollectableType.Disc } },
        {"3-2", new List<SpecialCollectableType> { SpecialCollectableType.Medal } },
        {"3-3", new List<SpecialCollectableType> { SpecialCollectableType.Blueprint, SpecialCollectableType.HealthModule } },
        {"3-4", new List<SpecialCollectableType> { SpecialCollectableType.Arcade, SpecialCollectableType.Medal, SpecialCollectableType.Disc } },
        {"3-B", new List<SpecialCollectableType> {SpecialCollectableType.Medal} },

        {"4-1", new List<SpecialCollectableType> { SpecialCollectableType.Medal } },
        {"4-2", new List<SpecialCollectableType> { SpecialCollectableType.HealthModule, SpecialCollectableType.Arcade, SpecialCollectableType.Disc } },
        {"4-3", new List<SpecialCollectableType> { SpecialCollectableType.Blueprint, SpecialCollectableType.Disc } },
        {"4-4", new List<SpecialCollectableType> { SpecialCollectableType.Blueprint } },

        {"HubReentry", new List<SpecialCollectableType> { SpecialCollectableType.Disc } }
    };

    /// <summary>
    /// Keyed and valued by scene name rather than level ID. Following entries forms chains, e.g.
    /// Level_1-Mecha1 then Level_1-Mecha2 then Level_1-MechaNode then Facility_Interior_Mecha.
    /// Likewise Facility_Interior_RocketTunnel leads to Offices_1, then KentsLair_HERB, then
    /// MechaKent_RevealCutscene, which has no entry of its own. Ordinary scenes such as "Level_2-3"
    /// are absent, so the indexer throws for them and TryGetValue returns false.
    /// </summary>
    public static readonly Dictionary<string, string> IfBeatenGoTo = new Dictionary<string, string>()
    {
        { "Level_4-MechaNode", "Facility_Interior_Mecha" },
        { "Level_4-Mecha2", "Level_4-MechaNode" },
        { "Level_4-Mecha1", "Level_4-Mecha2" },

        { "Level_3-MechaNode", "Facility_Interior_Mecha" },
        { "Level_3-Mecha2", "Level_3-MechaNode" },
        { "Level_3-Mecha1", "Level_3-Mecha2" },

        { "Facility_Exterior_Mecha", "Facility_Interior_Mecha" },
        { "Level_2-MechaNode", "Facility_Interior_Mecha" },
        { "Level_2-Mecha2", "Level_2-MechaNode" },
        { "Level_2-Mecha1", "Level_2-Mecha2" },

        { "Level_1-MechaNode", "Facility_Interior_Mecha" },
        { "Level_1-Mecha2", "Level_1-MechaNode" },
        { "Level_1-Mecha1", "Level_1-Mecha2" },


        { "MechaKent_ChaseEnd", "Facility_Interior_Mecha" },
        { "MechaKent_ChaseStart", "MechaKent_Chase" },
        { "KentsLair_HERB", "MechaKent_RevealCutscene" },
        { "Offices_1", "KentsLair_HERB" },
        { "Facility_Interior_RocketTunnel", "Offices_1" },

    };

    /// <summary>
    /// As with the Hub keys, the key text uses "ArmoryNPC" where the identifiers use AARON.
    /// </summary>
    public const string AARONFriendshipCounter = "ArmoryNPCFriendshipCounter";
    public const string HasSpokenToAARON = "HasSpokenToArmoryNPC";

    public const string HasSeenIntroCutscene = "Hub.HasSeenIntroCutscene";

    public const string HALMedalTutorial = "HALMedalTutorial";
    public const string HALHealthTutorial = "HALHealthTutorial";
}
