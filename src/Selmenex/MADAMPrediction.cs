/*
 * Picks hint lines from save progress and loads them into the sibling DialogueSequence as plain
 * Auto-positioned configs. MatchFuture works through progress checks in priority order and
 * otherwise falls to the per-level hint table for the slot's next level; MatchLevel skips the
 * checks and uses a level it is given. Both then hook the last message's onDismiss so closing it
 * starts the outro sequence on madam. sequence is cached in Awake, so either Match method depends
 * on Awake having run first.
 */
using System.Collections.Generic;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.Events;
namespace Selmenex
{
    /// <summary>
    /// Guarantees the DialogueSequence that Awake fetches and both Match methods overwrite.
    /// </summary>
    [RequireComponent(typeof(DialogueSequence))]
    public class MADAMPrediction : MonoBehaviour
    {
        /// <summary>
        /// madam receives outro when the last hint line is dismissed; both need to be assigned for
        /// that listener to run.
        /// </summary>
        public NPC madam;
        public DialogueSequence outro;

        public DialogueSequence sequence { get; private set; }

        void Awake()
        {
            // Cached once; MatchFuture and MatchLevel use it without checking for null.
            sequence = GetComponent<DialogueSequence>();
        }

        /// <summary>
        /// Checks run in priority order: Hub.HasEnteredLevel1 still false, then
        /// shouldVisitEngineer, then inFetchQuest, and otherwise a hint for the slot's next level;
        /// the first that holds decides the lines.
        /// </summary>
        public void MatchFuture()
        {
            List<string> lines = null;

            if (!SaveGameManager.GetBool("Hub.HasEnteredLevel1"))
            {
                lines = new List<string>
                {
                    "I see... a long corridor. A series of tubes. Somewhere... down-left-ish.",
                    "If I were you, I'd use my cool robo-legs to walk over and check out the Factory transport hall."
                };
            }
            else if (shouldVisitEngineer())
            {
                // Reached only once Hub.HasEnteredLevel1 is set, and it takes priority over the
                // fetch quest even when rocket boost is also unlocked.
                lines = new List<string>
                {
                    "I see... lots of trees. An unusual vehicle. And... an old friend.",
                    "Reconnecting with someone from your past will lead to newfound strength."
                };
            }
            else if (inFetchQuest())
            {
                // The three flags are checked in order and the first one still false picks the
                // lines; the bean and juice branches show the same text.
                bool beanFound = SaveGameManager.GetBool("Hub.HasMetBOSS");
                bool hatFound = SaveGameManager.GetBool("Hub.HasLuckyHat");
                bool juiceFound = SaveGameManager.GetBool("Hub.HasRocketFuel");

                if (!beanFound)
                {
                    lines = new List<string>
                    {
                        "I see... a hidden passage in a familiar place. A secret tune will lead the way.",
                        "Your lucky numbers are: C-5"
                    };
                } 
                else if(!hatFound)
                {
                    lines = new List<string>
                    {
                        "I see... a favorite belonging lost long ago in a game of wit.",
                        "Seek the deliverer of inordinate pun-ishment."
                    };
                }
                else if (!juiceFound)
                {
                    // juiceFound reads the same flag that inFetchQuest requires to be false, so
                    // once bean and hat are found this branch is the one taken.
                    lines = new List<string>
                    {
                        "I see... a hidden passage in a familiar place. A secret tune will lead the way.",
                        "Your lucky numbers are: C-5"
                    };
                }
            }
            else
            {
                // The same next-level value that the NextLevel dialogue condition compares
                // against.
                string level = SaveGameManager.activeSlot.NextLevel();
                Debug.Log("MADAM will predict based on level " + level);

                lines = GetLevelHint(level);
            }

            // Fallback
            if (lines == null)
            {
                // Gives the loop below and the last-index access at least one message to work
                // with.
                lines = new List<string>
                {
                    "I see... not much. The stars are probably misaligned or something.",
                    "Maybe tell the developers that I'm broken? I'd really appreciate it."
                };
            }

            // Each line becomes its own config with only text and position set; the sequence
            // getter fills the rest from its template.
            var configs = new List<DialogConfig>();

            for (int i = 0; i < lines.Count; i++)
            {
                configs.Add(new DialogConfig { text = lines[i], position = DialogPosition.Auto });
            }

            // The setter stores this array directly, and the getter then builds a merged copy
            // whose last element's onDismiss receives the listener. Every list reaching here has
            // at least one line, so the last index is never -1.
            sequence.messages = configs.ToArray();
            sequence.messages[sequence.messages.Length - 1].onDismiss.AddListener(() =>
            {
                // The lambda reads madam and outro from this component when it runs, so values
                // assigned before the dismissal are the ones used.
                madam.StartDialogue(outro);
            });
        }

        /// <summary>
        /// True when any ability is still off while its paired level has an entry in levelResults:
        /// allowDoubleJump with 1-B, allowGroundPound with 2-B, allowSideDash with 3-B,
        /// allowRocketBoost with 4-B. Example: a result for 2-B with allowGroundPound false gives
        /// true whatever the other pairs hold.
        /// </summary>
        bool shouldVisitEngineer()
        {
            bool needABC = !SaveGameManager.activeSlot.allowDoubleJump && SaveGameManager.activeSlot.levelResults.ContainsKey("1-B");
            bool needJump = !SaveGameManager.activeSlot.allowGroundPound && SaveGameManager.activeSlot.levelResults.ContainsKey("2-B");
            bool needDash = !SaveGameManager.activeSlot.allowSideDash && SaveGameManager.activeSlot.levelResults.ContainsKey("3-B");
            bool needAltDash = !SaveGameManager.activeSlot.allowRocketBoost && SaveGameManager.activeSlot.levelResults.ContainsKey("4-B");
            return needABC || needJump || needDash || needAltDash;
        }

        bool inFetchQuest()
        {
            // True once rocket boost is unlocked while the Hub.HasRocketFuel flag is still false;
            // MatchFuture consults it only after the engineer check fails.
            return SaveGameManager.activeSlot.allowRocketBoost && !SaveGameManager.GetBool("Hub.HasRocketFuel");
        }

        /// <summary>
        /// Builds the same messages-plus-outro setup as MatchFuture, but for a caller-chosen level
        /// and without any progress checks.
        /// </summary>
        public void MatchLevel(string level)
        {
            List<string> lines = null;
            Debug.Log("MADAM will predict based on level " + level);

            lines = GetLevelHint(level);

             var configs = new List<DialogConfig>();

            for (int i = 0; i < lines.Count; i++)
            {
                configs.Add(new DialogConfig { text = lines[i], position = DialogPosition.Auto });
            }

            sequence.messages = configs.ToArray();
            sequence.messages[sequence.messages.Length - 1].onDismiss.AddListener(() =>
            {
                madam.StartDialogue(outro);
            });
        }

        /// <summary>
        /// Maps a level id such as 1-3, 2-B or Office to its hint lines, returning a new list on
        /// each call; every entry has two lines except 3-B, which has one.
        /// </summary>
        public List<string> GetLevelHint(string level)
        {
            List<string> lines = null;
            // Ids must match exactly, with case, so 1-b falls through to default.
            switch(level)
            {
                case "1-1":
                    lines = new List<string>
                    {
                        "A work bot toils above 4 lights.",
                        "Below waits peril and the key to a reward."
                    };
                    break;
                case "1-2":
                    lines = new List<string>
                    {
                        "What comes down must go up. Above it gears of three.",
                        "Beyond the grinding honor lies."
                    };
                    break;
                case "1-3":
                    lines = new List<string>
                    {
                        "What seems a foe may be a friend, to lift you where you need to be.",
                        "Beneath checkered egress the walls shall move and lo, what games they hide."
                    };
                    break;
                case "1-4":
                    lines = new List<string>
                    {
                        "The floor moves to and fro in a tower of spinning doom.",
                        "Stacked four high, but between them all a wall illusory."
                    };
                    break;
                case "1-B":
                    lines = new List<string>
                    {
                        "Should patience levitate you up one column of light, a treasure you might find.",
                        "But beware the robot hard of head and thick of tread!",
                    };
                    break;
                case "2-1":
                    lines = new List<string>
                    {
                        "Past spear and mass an azure stripe of nothing at all.",
                        "Four leaps over three lying beams. The plate to open the crimson door."
                    };
                    break;
                case "2-2":
                    lines = new List<string>
                    {
                        "A guardian waits before a pulse, protecting a lonesome comfort.",
                        "Yet this gadget is not all it defends. A badge hides through the flatline."
                    };
                    break;
                case "2-3":
                    lines = new List<string>
                    {
                        "When red tables turn they offer passage through blue walls. ",
                        "Three men of bulk, in speedos clad. All eyes on you C.A.R.L."
                    };
                    break;
                case "2-4":
                    lines = new List<string>
                    {
                        "No pain preceeds the emerald gate, but its key lies behind a wall unmarked.",
                        "A trio of windows stand right beyond a portrait of little legs."
                    };
                    break;
                case "2-B":
                    lines = new List<string>
                    {
                        "One arrow full, the other empty. They mark the fall.",
                        "Atop the damoclesian ceiling a ribbon purple waits."
                    };
                    break;
                case "3-1":
                    lines = new List<string>
                    {
                        "Wait beneath the falling stones, right of lightning's glow.",
                        "The hunter will not see you and sweep iron from your path."
                    };
                    break;
                case "3-2":
                    lines = new List<string>
                    {
                        "A man with many arms waits in front phantom bricks.",
                        "In his dwelling a prize waits for you."
                    };
                    break;
                case "3-3":
                    lines = new List<string>
                    {
                        "Leap where stones block darkness and the lights are all the same.",
                        "Two bounties hide this way. Two beast hunt where the walls are off."
                    };
                    break;
                case "3-4":
                    lines = new List<string>
                    {
                        "Five eyes and thirty legs tread a figure eight in the lowest depths.",
                        "Over sage floor a winding passage leads to your reward."
                    };
                    break;
                case "3-B":
                    lines = new List<string>
                    {
                        "On legs of two and legs of eight for you a treahcerous guide awaits.",
                    };
                    break;
                case "4-1":
                    lines = new List<string>
                    {
                        "A mirrored sentry mocks on platforms wide.",
                        "For treasure over hazards, you must collide. "
                    };
                    break;
                case "4-2":
                    lines = new List<string>
                    {
                        "What goes up must not come down. Do not fall up but don't touch the ground.",
                        "Through air you travel, never falling. Over doom a heart is calling."
                    };
                    break;
                case "4-3":
                    lines = new List<string>
                    {
                        "As a puckish man travels east to reach the west...",
                        "So must you fall to reach the reward above."
                    };
                    break;
                case "4-4":
                    lines = new List<string>
                    {
                        "What seems out of reach will soon lie like fruit on the ground.",
                        "Yet trouble rises from the ceiling and swiftness is key."
                    };
                    break;
                case "4-B":
                    lines = new List<string>
                    {
                        "Do not hesitate. Not for a moment.",
                        "You must be an automatic automaton!"
                    };
                    break;
                case "Office":
                    lines = new List<string>
                    {
                        "The time of reckoning is nigh... The future is in your hands!",
                        "Make your way to the neon sign, and show Dr. Kent who's boss!"
                    };
                    break;
                // Null and every unlisted id land here, so callers never receive a null list.
                default:
                    lines = new List<string>
                    {
                        "Perseverance is the key! Your destiny awaits. Seize the moment!",
                        "Sorry, I guess that's not much of a fortune. But that's all I've got!"
                    };
                    break;
            }
            return lines;
        }
    }
}
