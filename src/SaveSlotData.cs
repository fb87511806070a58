/*
 * Holds one save slot's progress, serialized with Newtonsoft.Json under short property names. The
 * constructor creates every collection, so the getters and methods can index them without null
 * checks, and seeds strings with a default material entry. Count properties read the lists in
 * specialCollectables and chipsCollected; NextLevel, StartingScene and completionRate combine
 * those counts with levelResults and the ability flags to answer progress questions.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class SaveSlotData
{
    #region Properties

    /// <summary>
    /// The PropertyName strings are the keys stored in save files; renaming one means values under
    /// the old key are no longer read into the field.
    /// </summary>
    [JsonProperty(PropertyName = "slot")]
    public int slotNumber;

    [JsonProperty(PropertyName = "strt")]
    public DateTime started;

    [JsonProperty(PropertyName = "spclClct")]
    public Dictionary<SpecialCollectableType, List<string>> specialCollectables;

    [JsonProperty(PropertyName = "rewiredCfg")]
    public Dictionary<string, string> rewiredConfig;

    [JsonProperty(PropertyName = "scrpCltctd")]
    public int scrapCollected;

    [JsonProperty(PropertyName = "chpsCltctd")]
    public Dictionary<string, List<int>> chipsCollected;

    /// <summary>
    /// Presence of a key marks that level as beaten; HasBeatenLevel, NextLevel and completionRate
    /// only test ContainsKey.
    /// </summary>
    [JsonProperty(PropertyName = "lvlStats")]
    public Dictionary<string, LevelResults> levelResults;

    [JsonProperty(PropertyName = "alwgp")]
    public bool allowGroundPound;

    [JsonProperty(PropertyName = "alwdj")]
    public bool allowDoubleJump;

    [JsonProperty(PropertyName = "alwsd")]
    public bool allowSideDash;

    [JsonProperty(PropertyName = "alwrb")]
    public bool allowRocketBoost;

    [JsonProperty(PropertyName = "gplvl")]
    public bool groundPoundUpgraded;

    [JsonProperty(PropertyName = "djlvl")]
    public bool doubleJumpUpgraded;

    [JsonProperty(PropertyName = "sdlvl")]
    public bool sideDashUpgraded;

    [JsonProperty(PropertyName = "chpLctr")]
    public bool chipLocator;

    [JsonProperty(PropertyName = "armor")]
    public bool reinforcedChassis;

    /// <summary>
    /// StartingScene reads the "AscentComplete" and "Hub.HasMetEngineer" entries of this
    /// dictionary.
    /// </summary>
    [JsonProperty(PropertyName = "bools")]
    public Dictionary<string, bool> bools;

    [JsonProperty(PropertyName = "strings")]
    public Dictionary<string, string> strings;

    [JsonProperty(PropertyName = "ints")]
    public Dictionary<string, int> ints;

    [JsonProperty(PropertyName = "floats")]
    public Dictionary<string, float> floats;

    [JsonProperty(PropertyName = "deathS")]
    public int totalDeaths;

    /// <summary>
    /// Set by InstallHealthModules to the collected count; healthModulesAvailable subtracts it.
    /// </summary>
    [JsonProperty(PropertyName = "hmSpnt")]
    public int healthModulesInstalled;

    [JsonProperty(PropertyName = "lDcs")]
    public int lastDiscCountAtBar;

    [JsonProperty(PropertyName = "lArcd")]
    public int lastArcadeCountAtBar;

    [JsonProperty(PropertyName = "lMdls")]
    public int lastMedalCountAtArmory;

    [JsonProperty(PropertyName = "lBP")]
    public int lastBlueprintCountAtHospital;

    [JsonProperty(PropertyName = "lTC")]
    public int lastCardCountAtDougs;

    [JsonProperty(PropertyName = "gameBeaten")]
    public bool gameBeaten;

    [JsonProperty(PropertyName = "nGPls")]
    public bool newGamePlus;

    [JsonProperty(PropertyName = "cWep")]
    public int currentWeaponIndex;

    /// <summary>
    /// Sums list lengths over all levels and skips null lists, e.g. {"1-1":[0,2], "1-2":null,
    /// "1-3":[1]} gives 3.
    /// </summary>
    [JsonIgnore]
    public int totalChipsCollect
    {
        get
        {
            var count = 0;
            foreach(var kv in chipsCollected)
            {
                if (kv.Value == null) continue;
                count += kv.Value.Count;
            }

            return count;
        }
    }

    /// <summary>
    /// Returns 0 when no Disc entry exists instead of throwing; the getters below follow the same
    /// pattern for their types.
    /// </summary>
    public int discsCount
    {
        get
        {
            if (!specialCollectables.ContainsKey(SpecialCollectableType.Disc))
                return 0;

            return specialCollectables[SpecialCollectableType.Disc].Count;
        }
    }

    public int cardCount
    {
        get
        {
            if (!specialCollectables.ContainsKey(SpecialCollectableType.TradingCard))
                return 0;

            return specialCollectables[SpecialCollectableType.TradingCard].Count;
        }
    }

    public int arcadeModuleCount
    {
        get
        {
            if (!specialCollectables.ContainsKey(SpecialCollectableType.Arcade))
                return 0;

            return specialCollectables[SpecialCollectableType.Arcade].Count;
        }
    }

    public int medalsAvailable
    {
        get
        {
            if (!specialCollectables.ContainsKey(SpecialCollectableType.Medal))
                return 0;

            return specialCollectables[SpecialCollectableType.Medal].Count;
        }
    }

    public int blueprintsAvailable
    {
        get
        {
            if (!specialCollectables.ContainsKey(SpecialCollectableType.Blueprint))
                return 0;

            return specialCollectables[SpecialCollectableType.Blueprint].Count;
        }
    }

    public int healthModulesCount
    {
        get
        {
            if (!specialCollectables.ContainsKey(SpecialCollectableType.HealthModule))
                return 0;

            return specialCollectables[SpecialCollectableType.HealthModule].Count;
        }
    }

    /// <summary>
    /// Collected minus installed, e.g. 5 collected and 3 installed gives 2; the result is not
    /// clamped.
    /// </summary>
    public int healthModulesAvailable
    {
        get
        {
            if (!specialCollectables.ContainsKey(SpecialCollectableType.HealthModule))
                return 0;

            return specialCollectables[SpecialCollectableType.HealthModule].Count -
                   healthModulesInstalled;
        }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Newtonsoft.Json calls this constructor before filling fields, so a fresh slot and a loaded
    /// one both start with non-null dictionaries; started records local time.
    /// </summary>
    public SaveSlotData()
    {
        specialCollectables = new Dictionary<SpecialCollectableType, List<string>>();
        rewiredConfig = new Dictionary<string, string>();
        chipsCollected = new Dictionary<string, List<int>>();
        levelResults = new Dictionary<string, LevelResults>();
        bools = new Dictionary<string, bool>();
        strings = new Dictionary<string, string>()
        {
            {SaveConstants.SelmenexMaterial, Constants.selmenexSkinDefault},
        };
        ints = new Dictionary<string, int>();
        floats = new Dictionary<string, float>();
        started = DateTime.Now;
    }

    /// <summary>
    /// Returns false and changes nothing when no health modules were collected; otherwise marks
    /// every collected module as installed, which brings healthModulesAvailable to 0.
    /// </summary>
    public bool InstallHealthModules()
    {
        if (!specialCollectables.ContainsKey(SpecialCollectableType.HealthModule))
            return false;

        healthModulesInstalled = specialCollectables[SpecialCollectableType.HealthModule].Count;
        return true;
    }

    public bool HasBeatenLevel(string levelID)
    {
        return levelResults.ContainsKey(levelID);
    }

    /// <summary>
    /// Under 3 chips gives "Tutorial", and a beaten "4-B" gives "5-1". Otherwise the core levels
    /// are walked from last to first with a chip threshold that starts at 51, and the first
    /// unbeaten level whose threshold is met is returned. With 50 chips the last level (needs 51)
    /// is passed over and the one before it is tested against 48, provided the last ID does not end
    /// in "-1".
    /// </summary>
    public string NextLevel()
    {
        if (totalChipsCollect < 3)
        {
            return "Tutorial";
        }
        else if (levelResults.ContainsKey("4-B"))
        {
            //This means post game content is being shown
            return "5-1";
        }
        else
        {
            var requiredChips = 51;
            for(int i = Constants.coreLevelIDs.Length - 1; i >= 0; i--)
            {
                var id = Constants.coreLevelIDs[i];

                if (totalChipsCollect >= requiredChips)
                {
                    //The first level of a world is only shown once the previous world's boss route has been completed
                    var isSkippable = id.EndsWith("-1");
                    if (isSkippable)
                    {
                        int currentWorld;
                        // Only the first character is read as the world number; "3-1" is skipped
                        // until "2-B" is in levelResults, while world 1 or a non-digit first
                        // character is never skipped.
                        if (int.TryParse(id[0].ToString(), out currentWorld) && currentWorld > 1)
                        {
                            var bossRouteID = string.Format("{0}-B", currentWorld - 1);
                            if (!levelResults.ContainsKey(bossRouteID))
                            {
                                continue;
                            }
                        }
                    }

                    //If the level hasn't been beaten, return this level as the next level
                    if (!levelResults.ContainsKey(id))
                    {
                        return id;
                    }
                }

                // A "-1" level does not lower the threshold, so the entry before it shares its
                // requirement: if the array ended "1-3","2-1","2-2", then "2-2" needs 51 and both
                // "2-1" and "1-3" need 48.
                if (!id.EndsWith("-1"))
                {
                    requiredChips -= 3;
                }
            }
        }

        // Reached when every level meeting its threshold is beaten or skipped, or chips meet no
        // threshold.
        return Constants.coreLevelIDs.First();
    }

    /// <summary>
    /// Checks run in priority order: game beaten, no chips, final ascent done, rocket tunnel
    /// beaten, engineer met, and finally the hub exterior as the default.
    /// </summary>
    public string StartingScene()
    {
        //Game Beaten - Return to Hub
        if (gameBeaten)
        {
            return Constants.scenes_Hub;
        }
        //New Game - Return to start of game intro cutscene
        else if (totalChipsCollect == 0)
        {
            return "Intro_Cutscene1";
        }
        //Game in progress - Load last save point.
        else
        {
            //Final Ascent
            if (bools.TryGetValue("AscentComplete", out var ascentBool) && ascentBool)
            {
                return "Facility_Exterior_FinalAscent";
            }

            //Rocket Tunnel beaten
            if (HasBeatenLevel(SaveConstants.SceneNameToLevelID("Facility_Interior_RocketTunnel")))
            {
                // Returns the first pair, in the collection's enumeration order, whose key scene
                // maps to a beaten level; if none matches, the hub checks below decide.
                foreach (var kv in SaveConstants.IfBeatenGoTo)
                {
                    if (HasBeatenLevel(SaveConstants.SceneNameToLevelID(kv.Key)))
                    {
                        return kv.Value;
                    }
                }
            }

            //Hub
            if (bools.TryGetValue("Hub.HasMetEngineer", out var metEngineerBool) && metEngineerBool)
            {
                return Constants.scenes_Hub;
            }

            //Hub Exterior
            return Constants.scenes_HubExterior;
        }
    }

    /// <summary>
    /// Total is the checklist levels plus every listed collectable plus ten flags; complete counts
    /// what the slot has of each. The ratio is floored, e.g. 45 of 60 gives "75%" and 1 of 3 gives
    /// "33%".
    /// </summary>
    [JsonIgnore]
    public string completionRate
    {
        get
        {
            var complete = 0f;
            var total = 0f;

            var checkForLevels = new List<string>(Constants.coreLevelIDs);
            checkForLevels.Add("KentsLair_HERB");
            checkForLevels.Add("5-1");
            checkForLevels.Add("5-2");
            checkForLevels.Add("5-3");
            checkForLevels.Add("MechaKent_ChaseEnd");
            checkForLevels.Add("2-BR"); //Egg Cadet is Technically not collectable, so rather than maintain a separate array, just add it to this one.
            checkForLevels.Add("4-BR"); //Chip Chase is Technically not collectable, so rather than maintain a separate array, just add it to this one.

            total += checkForLevels.Count;
            // Only keys on the checklist count, so other entries in levelResults do not raise the
            // rate.
            var completedLevels = (from k in levelResults.Keys where checkForLevels.Contains(k) select k).Count();
            complete += completedLevels;

            //Add collectables to total:
            //Chips, Discs, Medals, Blueprints, Health Mods, Cards
            foreach (var kv in SaveConstants.allCollectables)
            {
                total += kv.Value.Count;
                // A type with nothing collected still adds its full count to total.
                if (specialCollectables.TryGetValue(kv.Key, out var collected))
                    complete += collected.Count;
            }

            //Abilities, upgrades and beating the game
            total += 5f + 5f;
            // Ten flags follow, matching the ten points added to total: four abilities, chip
            // locator, armor, three upgrades and game beaten.
            if (allowRocketBoost)
            {
                complete += 1f;
            }
            if (allowDoubleJump)
            {
                complete += 1f;
            }
            if (allowGroundPound)
            {
                complete += 1f;
            }
            if (allowSideDash)
            {
                complete += 1f;
            }
            if (chipLocator)
            {
                complete += 1f;
            }
            if (reinforcedChassis)
            {
                complete += 1f;
            }
            if (doubleJumpUpgraded)
            {
                complete += 1f;
            }
            if (groundPoundUpgraded)
            {
                complete += 1f;
            }
            if (sideDashUpgraded)
            {
                complete += 1f;
            }
            if (gameBeaten)
            {
                complete += 1.0f;
            }

            var rate = Mathf.FloorToInt((complete / total) * 100).ToString() + "%";

            return rate;
        }
    }

    #endregion
}
