/*
 * Chooses one of several dialogue paths from save-data conditions and uses it both to place this
 * object and to supply its conversation. Paths are tried in array order and the first whose
 * conditions pass wins. Placement runs at Start and again through ForceUpdatePosition, while
 * GetDialogue re-evaluates on each call, so the two can pick different paths if save data changes
 * in between. Each DialogueConditional reads one save value, through special-cased keys or generic
 * getters, and compares it with its stored operand.
 */
using Selmenex.UI;
using System.Linq;
using System;
using UnityEngine;

namespace Selmenex
{
    public class DialogueSwitcher : MonoBehaviour
    {
        /// <summary>
        /// Array order is priority order; earlier paths shadow later ones whose conditions also
        /// pass.
        /// </summary>
        public DialoguePath[] paths;
        DialogueSprites sprites;
        void Start()
        {
            SetPositionBySaveData();
        }

        public void ForceUpdatePosition()
        {
            SetPositionBySaveData();
        }

        void SetPositionBySaveData()
        {
            // Iterate through the array of DialoguePath objects
            foreach (var path in paths)
            {
                // With or set, one passing condition is enough, otherwise all must pass; an empty
                // conditions array makes an AND path always match and an OR path never match.
                bool matchesCondition = path.or ? path.conditions.Any(c => c.Evaluate()) : path.conditions.All(c => c.Evaluate());
                if (matchesCondition)
                {
                    // Set the position of this gameObject to the position specified in the path
                    if (path.position != null)
                    {
                        transform.position = path.position.position;

                        // Also copy the rotation from the position unless this gameObject has an NPC script
                        if (transform.TryGetComponent(out NPC npc))
                        {
                            // An NPC gets only a flag for whether the target rotation is identity,
                            // not the rotation itself.
                            npc.SetFacing(path.position.rotation == Quaternion.identity);
                        }
                        else
                        {
                            transform.rotation = path.position.rotation;
                        }
                    }
                    // Stops at the first match even when that path has no position, so later paths
                    // are not tried and the object stays where it is.
                    break;
                }
            }
        }

        public DialogConfig[] GetDialogue()
        {
            foreach (var path in paths)
            {
                bool matchesCondition = path.or ? path.conditions.Any(c => c.Evaluate()) : path.conditions.All(c => c.Evaluate());
                if (matchesCondition)
                {
                    // Returns the merged array built by DialogueSequence.messages; when no path
                    // matches the method returns null, so callers need to handle that.
                    return path.sequence.messages;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One candidate: its conditions select it, its sequence supplies the dialogue, and its
    /// position, when set, moves the switcher's object.
    /// </summary>
    [Serializable]
    public class DialoguePath
    {
        public DialogueConditional[] conditions;
        public DialogueSequence sequence;
        public Transform position;
        /// <summary>
        /// Switches matching from AND to OR over conditions.
        /// </summary>
        public bool or = false;
    }

    [Serializable]
    public class DialogueConditional
    {
        public string key;
        public ConditionalType type;
        public float value;

        public string stringValue;
        public StringComparison stringComparison;

        public NumericalComparison numericalComparison;

        public bool boolComparison;

        /// <summary>
        /// Each branch compares the value read for key with the operand for its type: stringValue
        /// for String, boolComparison for Bool, value for Int and Float; an unknown type or
        /// comparison yields false.
        /// </summary>
        public bool Evaluate()
        {
            switch (type)
            {
                case ConditionalType.String:
                    string str;
                    switch(key)
                    {
                        case "NextLevel":
                            // NextLevel is computed from the active slot rather than read as a
                            // stored string.
                            str = SaveGameManager.activeSlot.NextLevel();
                            break;
                        default:
                            str = SaveGameManager.GetString(key);
                            break;
                    }
                    switch (stringComparison)
                    {
                        case StringComparison.EqualTo:
                            return str == stringValue;
                        case StringComparison.NotEqualTo:
                            return str != stringValue;
                    }
                    break;
                case ConditionalType.Bool:
                    if (key.StartsWith("HasBeaten"))
                    {
                        // The rest of the key names the level, e.g. HasBeaten2-3 asks
                        // HasBeatenLevel about 2-3.
                        return SaveGameManager.activeSlot.HasBeatenLevel(key.Substring("HasBeaten".Length)) == boolComparison;
                    }
                    else if (key.StartsWith("CurrentChapterIs"))
                    {
                        // Without a LevelController the chapter test is false, so a condition with
                        // boolComparison false then passes.
                        return ((LevelController.instance) && LevelController.instance.currentChapter.ToString() == key.Substring("CurrentChapterIs".Length)) == boolComparison;
                    }
                    else if (key.StartsWith("HasMet"))
                    {
                        switch(key)
                        {
                            // These aliases read save flags stored under other names; any other
                            // HasMet key reads the key itself.
                            case "HasMetBleem":
                                return SaveGameManager.GetBool("C1L2NPCMet") == boolComparison;
                            case "HasMetBob":
                                return SaveGameManager.GetBool("C2L2NPCMet") == boolComparison;
                            case "HasMetHarv":
                                return SaveGameManager.GetBool("HasMetHarv") == boolComparison;
                            case "HasMetFlip":
                                return SaveGameManager.GetBool("C4L2NPCSaved") == boolComparison;
                            default:
                                return SaveGameManager.GetBool(key) == boolComparison;
                        }
                    }
                    else
                    {
                        switch (key)
                        {
                            case "Player.AllowDoubleJump":
                                return SaveGameManager.activeSlot.allowDoubleJump == boolComparison;
                            case "Player.AllowGroundPound":
                                return SaveGameManager.activeSlot.allowGroundPound == boolComparison;
                            case "Player.AllowSideDash":
                                return SaveGameManager.activeSlot.allowSideDash == boolComparison;
                            case "Player.AllowRocketBoost":
                                return SaveGameManager.activeSlot.allowRocketBoost == boolComparison;
                            case "GameBeaten":
                                return SaveGameManager.activeSlot.gameBeaten == boolComparison;
                            default:
                                return SaveGameManager.GetBool(key) == boolComparison;
                        }
                    }
                case ConditionalType.Int:
                case ConditionalType.Float:
                    float saved;
                    switch (key)
                    {
                        case "ArcadeCollected":
                            saved = SaveGameManager.activeSlot.arcadeModuleCount;
                            break;
                        case "Player.HealthModulesCollected":
                            saved = SaveGameManager.activeSlot.healthModulesAvailable;
                            break;
                        case "Player.MedalsCollected":
                            saved = SaveGameManager.activeSlot.medalsAvailable;
                            break;
                        case "ChipsCollected":
                            saved = SaveGameManager.activeSlot.totalChipsCollect;
                            break;
                        default:
                            // An Int key is read as an int and widened to float before comparing.
                            saved = type == ConditionalType.Float ? SaveGameManager.GetFloat(key) : SaveGameManager.GetInt(key);
                            break;
                    }
                    switch (numericalComparison)
                    {
                        case NumericalComparison.EqualTo:
                            // Whole numbers compare exactly once widened, e.g. ChipsCollected 5
                            // with GreaterThan and value 3 gives true.
                            return saved == value;
                        case NumericalComparison.NotEqualTo:
                            return saved != value;
                        case NumericalComparison.LessThan:
                            return saved < value;
                        case NumericalComparison.GreaterThan:
                            return saved > value;
                        default:
                            return false;
                    }
                default:
                    return false;
            }
            // Reached only when a String condition has a stringComparison outside the two handled
            // cases.
            return false;
        }

        /// <summary>
        /// Unity serializes these enums by integer value, so reordering or inserting members
        /// changes the meaning of conditions already saved in scenes or prefabs.
        /// </summary>
        public enum ConditionalType
        {
            Bool, Int, Float, String
        }
        public enum NumericalComparison
        {
            LessThan, GreaterThan, EqualTo, NotEqualTo
        }
        public enum StringComparison
        {
            EqualTo, NotEqualTo
        }
    }
}
