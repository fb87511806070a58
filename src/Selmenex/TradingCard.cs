/*
 * A collectable card whose ownership is stored as enum-name strings in the active save slot's
 * TradingCard list. Collecting it puts the character's name into its dialog text, uses the card ID
 * as the save ID, sets the hub flag and also grants the Doug card. After a spawner instantiates
 * the card, SetID assigns its ID and pushes it away from the player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Selmenex
{
    public class TradingCard : SpecialCollectable
    {
        public TradingCardID cardID = TradingCardID.none;



        /// <summary>
        /// Returns true only if the active slot's TradingCard list contains the card's enum name,
        /// and false when there is no slot. As a side effect, a missing list is created and the
        /// save is written.
        /// </summary>
        public static bool HasCard(TradingCardID cardID)
        {
            SaveSlotData save = SaveGameManager.activeSlot;

            if (save != null)
            {
                if (!save.specialCollectables.ContainsKey(SpecialCollectableType.TradingCard))
                {
                    save.specialCollectables[SpecialCollectableType.TradingCard] = new List<string>();
                    SaveGameManager.instance.Save(false);
                }
                if (save.specialCollectables[SpecialCollectableType.TradingCard].Contains(cardID.ToString()))
                    return true;
            }

            return false;
        }


        void Awake()
        {
            alwaysShowMessage = true;
        }


        protected override System.Collections.IEnumerator Start()
        {
            // Waits for the base Start coroutine to finish before checking ownership.
            yield return StartCoroutine(base.Start());

            // The card removes itself if it has no ID or is already owned. It also removes itself
            // if it is any card but SELMENEX while SELMENEX is not yet owned, because SELMENEX must come
            // first.
            if (cardID == TradingCardID.none || HasCard(cardID) || (cardID != TradingCardID.SELMENEX && !HasCard(TradingCardID.SELMENEX)))
                Destroy(gameObject);
        }


        protected override void OnCollected()
        {
            if (_dialogHelper)
            {
                string text = _dialogHelper.config.text;

                text = text.Replace("{CARD_ID}", TradingCardConfig.NPCNames[cardID]);

                _dialogHelper.config.text = text;
            }

            _saveID = cardID.ToString();

            SaveGameManager.SetBool("Hub.NeedsToSeeDoug", true);

            base.OnCollected();

            // Tell the level controller we have a card
            if (LevelController.instance)
                LevelController.instance.OnTradingCardCollected();

            // Any collected card also adds the Doug ID to the list for this collectable's type,
            // creating that list if needed, and then saves.
            if (!HasCard(TradingCardID.Doug))
            {
                SaveSlotData save = SaveGameManager.activeSlot;
                if (save != null)
                {
                    if (!save.specialCollectables.TryGetValue(type, out _))
                        save.specialCollectables[type] = new List<string>();
                    if (!save.specialCollectables[type].Contains(TradingCardID.Doug.ToString()))
                        save.specialCollectables[type].Add(TradingCardID.Doug.ToString());

                    SaveGameManager.instance.Save(false);
                }
            }
        }


        public void SetID(TradingCardID newID)
        {
            cardID = newID;

            Rigidbody2D rb2d = GetComponent<Rigidbody2D>();
            // Needs Player.instance. It applies an impulse of 2 up and 2 sideways, away from the
            // player.
            if (rb2d)
                rb2d.AddForce(
                    new Vector2(Mathf.Sign(transform.position.x - Player.instance.transform.position.x) * 2f, 2f),
                    ForceMode2D.Impulse
                );
        }
    }
}
