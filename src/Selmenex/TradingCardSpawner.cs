/*
 * Decides whether a trading card drops at this object's position, and which one. Start builds the
 * candidate list once: either the override alone or the unowned entries of the shared table. Spawn
 * needs a save slot with a result for level 1-1 and no card already taken in this level. It then
 * rolls one random number for all candidates. An entry qualifies when its chance is at least that
 * roll, its conditions hold and no card with its ID is in the scene, and one qualifying card is
 * instantiated at random.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Selmenex
{
    public class TradingCardSpawner : MonoBehaviour
    {
        public GameObject tradingCardPrefab;

        public TradingCardSpawnConfig spawnOverride;


        #region Default Config
        /// <summary>
        /// These thresholds are compared against the single roll in Spawn. A roll of 0.02 passes
        /// common and uncommon entries but not rare ones.
        /// </summary>
        static float common = 0.2f;
        static float uncommon = 0.03f;
        static float rare = 0.01f;

        /// <summary>
        /// The default spawn table. Every entry except SELMENEX can only appear after SELMENEX is owned.
        /// Conditional entries also need their DialogueConditional keys to hold true.
        /// </summary>
        static List<TradingCardSpawnConfig> defaultSpawninigConfigs = new List<TradingCardSpawnConfig>
        {
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.SELMENEX,
                spawnChance = common
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.HAL,
                spawnChance = uncommon
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.Doc,
                spawnChance = uncommon
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.MADAM,
                spawnChance = uncommon
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.SARGE,
                spawnChance = uncommon
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.AARONandWENDI,
                spawnChance = uncommon
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.ARPA,
                spawnChance = uncommon
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.BaRT,
                spawnChance = uncommon
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.CRAIG,
                spawnChance = uncommon
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.JamesKent,
                spawnChance = rare
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.PHILandSOPhI,
                spawnChance = uncommon,
                spawnConditions = new DialogueConditional[]
                {
                    new DialogueConditional
                    {
                        key = "HasBeaten1-B",
                        boolComparison = true
                    }
                }
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.CHUCK,
                spawnChance = common,
                spawnConditions = new DialogueConditional[]
                {
                    new DialogueConditional
                    {
                        key = "CurrentChapterIs2",
                        boolComparison = true
                    }
                }
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.BIGGS,
                spawnChance = common,
                spawnConditions = new DialogueConditional[]
                {
                    new DialogueConditional
                    {
                        key = "CurrentChapterIs3",
                        boolComparison = true
                    }
                }
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.CHARLOTTE,
                spawnChance = common,
                spawnConditions = new DialogueConditional[]
                {
                    new DialogueConditional
                    {
                        key = "CurrentChapterIs4",
                        boolComparison = true
                    }
                }
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.BLEEM,
                spawnChance = common,
                spawnConditions = new DialogueConditional[]
                {
                    new DialogueConditional
                    {
                        key = "C1L2NPCMet",
                        boolComparison = true
                    }
                }
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.BOB,
                spawnChance = common,
                spawnConditions = new DialogueConditional[]
                {
                    new DialogueConditional
                    {
                        key = "C2L2NPCMet",
                        boolComparison = true
                    }
                }
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.HARV,
                spawnChance = common,
                spawnConditions = new DialogueConditional[]
                {
                    new DialogueConditional
                    {
                        key = "HasMetHarv",
                        boolComparison = true
                    }
                }
            },
            new TradingCardSpawnConfig
            {
                cardID = TradingCardID.FLIP,
                spawnChance = common,
                spawnConditions = new DialogueConditional[]
                {
                    new DialogueConditional
                    {
                        key = "C4L2NPCSaved",
                        boolComparison = true
                    }
                }
            },
       };
        #endregion


        /// <summary>
        /// Starts out as the same list object as the default table, so changes made through it
        /// affect every spawner. Start reads it, so changes must happen before that.
        /// </summary>
        public static List<TradingCardSpawnConfig> PossibleSpawns = defaultSpawninigConfigs;


        /// <summary>
        /// Candidates for this instance, fixed in Start. Spawn depends on Start having filled this
        /// list.
        /// </summary>
        private List<TradingCardSpawnConfig> _possibleSpawns;


        private void Start()
        {
            List<TradingCardSpawnConfig> cards = new List<TradingCardSpawnConfig>();
            // The override is used only if it names a real card the player doesn't own. Otherwise
            // the shared table is used, so an owned override falls back to the defaults instead of
            // spawning nothing.
            if (spawnOverride != null && spawnOverride.cardID != TradingCardID.none && !TradingCard.HasCard(spawnOverride.cardID))
                cards.Add(spawnOverride);
            else
                foreach (TradingCardSpawnConfig config in PossibleSpawns)
                    if (!TradingCard.HasCard(config.cardID))
                        cards.Add(config);

            _possibleSpawns = cards;
        }


        public void Spawn()
        {
            // A disabled spawner spawns nothing, and so does a level that has already yielded a
            // card. The level check is skipped when no LevelController exists.
            if (!this.enabled || (LevelController.instance != null && LevelController.instance.hasCollectedTradingCard))
                return;

            // Cards drop only once the save has a result for level 1-1, and never when Start found
            // no unowned candidates.
            if (SaveGameManager.activeSlot == null || !SaveGameManager.activeSlot.levelResults.ContainsKey("1-1") || _possibleSpawns.Count == 0)
                return;

            // One roll serves every entry, so lower-chance entries qualify only on rolls that also
            // pass every higher-chance entry. With r = 0.1, only the common entries pass.
            float r = Random.value;

            

            // Cards already in the scene are excluded below, so the same ID is not dropped twice.
            TradingCard[] cards = FindObjectsOfType<TradingCard>();
            List<TradingCardID> existingCards = new List<TradingCardID>();
            foreach(TradingCard t in cards){
                existingCards.Add(t.cardID);
            }

            List<TradingCardID> cardsToSpawn = new List<TradingCardID>();
            foreach (TradingCardSpawnConfig config in _possibleSpawns)
            {
                // SELMENEX has to be owned before any other card can spawn. Owned cards are skipped
                // again here, since collection may have happened after Start.
                if ((config.cardID != TradingCardID.SELMENEX && !TradingCard.HasCard(TradingCardID.SELMENEX)) || TradingCard.HasCard(config.cardID)) continue;
                // The none check matters once SELMENEX is owned, because an entry with no ID then
                // gets past the skip above. The comparison is inclusive, so a roll of exactly 0.05
                // passes a 0.05 chance.
                bool passesChance = config.cardID != TradingCardID.none && r <= config.spawnChance;
                // A null array means there are no conditions. With or set, one true condition is
                // enough; otherwise all must be true. An empty array passes All but fails Any.
                bool passesConditions = config.spawnConditions == null ||
                                        (config.or
                                            ? config.spawnConditions.Any(c => c.Evaluate())
                                            : config.spawnConditions.All(c => c.Evaluate()));
                // Qualifying IDs are gathered here, and one is then picked uniformly. With two
                // qualifiers, each drops half the time whatever its chance.
                if (passesChance && passesConditions && !existingCards.Contains(config.cardID))
                    cardsToSpawn.Add(config.cardID);

            }


            // Spawn a random trading card of the above
            if (cardsToSpawn.Count > 0)
                Instantiate(tradingCardPrefab, transform.position + Vector3.up * 0.5f, Quaternion.identity).GetComponent<TradingCard>().SetID(cardsToSpawn[Random.Range(0, cardsToSpawn.Count)]);
        }
    }
}
