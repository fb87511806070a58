/*
 * Trading-card album that shows one page per TradingCardID except none, flipped with the
 * horizontal axis. A flip moves _cardID at once, sets an Animator trigger and blocks further flips
 * until _flipping is cleared. Within this class only Start and Show clear it, through
 * UpdateRealPageValues. Page contents come from the config at the page's index, either as full
 * details when the card is owned or as a dimmed hint when it is not. Holding a direction repeats
 * flips at an increasing rate, and Cancel closes the album.
 */
using Selmenex.Utilities;
using Rewired;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Selmenex.UI
{
    /// <summary>
    /// One set of page widgets; the album has a main page and a transition page so both sides of a
    /// flip can show different cards.
    /// </summary>
    [Serializable]
    public class TradingCardsUIPage
    {
        public TextMeshProUGUI name1;
        public TextMeshProUGUI name2;
        public TextMeshProUGUI desc;
        public TextMeshProUGUI pageno;
        public Image card;
        public Image arrowL;
        public Image arrowR;
    }

    public class TradingCardsUI : MonoBehaviour
    {
        /// <summary>
        /// Read by page index in UpdatePageValues, so its order must line up with the TradingCardID
        /// values at the same positions.
        /// </summary>
        public List<TradingCardConfig> tradingCards;
        public DialogueSequence dougFarewell;
        public TradingCardsUIPage mainPage;
        public TradingCardsUIPage transitionPage;

        /// <summary>
        /// Keyed by cardID with none excluded; Add throws if two configs share a cardID.
        /// </summary>
        private Dictionary<TradingCardID, TradingCardConfig> _tradingCards;

        private int _cardID;
        private Animator _anim;
        /// <summary>
        /// True from the moment a flip starts until UpdateRealPageValues runs; while set,
        /// FlipForward and FlipBackward do nothing.
        /// </summary>
        private bool _flipping;
        private int _cardCount;
        private bool _holding;

        private float _holdTimer = 0f;
        private float _lastInput = 0f;

        protected Rewired.Player _controller;

        private Color _disabled = new Color(0, 0, 0, 0.25f);
        /// <summary>
        /// Counts repeats in one hold to shorten the interval; it is reset to 1 when the direction
        /// is released.
        /// </summary>
        private int _holdIncrement = 1;
        static string generalPoolSpawnHint = "Find this card by exploring more of the facility!";

        private void Awake()
        {
            _controller = ReInput.players.GetSystemPlayer();
        }

        private void Start()
        {
            // Page count is the number of enum names minus one, leaving out none.
            _cardCount = Enum.GetNames(typeof(TradingCardID)).Length - 1; // exclude none

            _anim = GetComponent<Animator>();

            GetCollectedCards();
            UpdateRealPageValues();
        }

        private void Update()
        {
            UpdateInput();
        }

        public void UpdateInput()
        {
            float flip = 0; //-1 left, 1 right, 0 neither

            // A horizontal push counts only above 0.33 and when it is stronger than the vertical
            // axis.
            float vert = Mathf.Abs(_controller.GetAxis("Vertical"));
            float horizVal = _controller.GetAxis("Horizontal");
            float horiz = Mathf.Abs(horizVal);

            if (horiz > 0.33f && horiz > vert)
            {
                if (!_holding || Mathf.Sign(horizVal) != Mathf.Sign(_lastInput)) //new direction
                {
                    flip = horizVal;
                    _holding = true;
                    _holdTimer = 0.5f;
                }
                else if (_holdTimer > 0)
                {
                    _holdTimer -= Time.deltaTime;
                }
                else
                {
                    flip = horizVal;
                    // The repeat interval shrinks as 0.25 / n: 0.25 s, 0.125 s, about 0.083 s and
                    // so on, until at n = 8 it would fall below 0.0333 s and is held there.
                    _holdTimer = 0.25f / _holdIncrement;
                    if (_holdTimer < 0.03333f)
                    {
                        _holdTimer = 0.0333f;
                    }
                    _holdIncrement++;
                }
            }
            else
            {
                _holding = false;
                _holdIncrement = 1;
            }

            _lastInput = horizVal;

            // Only the sign of the axis picks the direction; its size does not matter.
            if (flip != 0)
            {
                if (flip > 0)
                {
                    FlipForward();
                }
                else
                {
                    FlipBackward();
                }
            }

            // Cancel is read as held rather than just pressed; Hide deactivates the object, which
            // stops further Update calls.
            if (_controller.GetButton("Cancel"))
            {
                Hide();
            }
        }

        public void Show()
        {
            // Player input is turned off while the album is open, and Hide turns it back on.
            Player.instance.DisableInput();
            gameObject.SetActive(true);
            UpdateRealPageValues();
        }

        public void Hide()
        {
            Player.instance.EnableInput();
            gameObject.SetActive(false);
            // If a farewell dialogue is assigned, it is tried each time the album closes.
            if (dougFarewell)
            {
                dougFarewell.TryStartSequence();
            }
        }

        public void FlipForward()
        {
            // The index is moved before the animation plays, so code that runs during the flip
            // already sees the new page number.
            if (!_flipping && _cardID < _cardCount - 1)
            {
                _flipping = true;
                _cardID++;
                _anim.SetTrigger("FlipForward");
            }
        }

        public void FlipBackward()
        {
            if (!_flipping && _cardID > 0)
            {
                _flipping = true;
                _cardID--;
                _anim.SetTrigger("FlipBackward");
            }
        }

        private void GetCollectedCards()
        {
            _tradingCards = new Dictionary<TradingCardID, TradingCardConfig>();
            string[] ids = Enum.GetNames(typeof(TradingCardID));

            foreach (TradingCardConfig card in tradingCards)
            {
                if (card.cardID != TradingCardID.none)
                {
                    _tradingCards.Add(card.cardID, card);
                }
            }
        }

        private void UpdatePageValues(TradingCardsUIPage page, int newCardID)
        {
            // Page numbers are one-based, e.g. index 2 of 12 cards shows "3/12".
            page.pageno.text = (newCardID + 1).ToString() + "/" + _cardCount.ToString();

            TradingCardID[] ids = (TradingCardID[])Enum.GetValues(typeof(TradingCardID));

            TradingCardID cardId = ids[newCardID];

            bool enabled = hasCard(cardId);

            // The card picture is hidden for cards that are not owned.
            page.card.enabled = enabled;

            TradingCardConfig c = tradingCards[newCardID];

            if(enabled)
            {
                //name1 is the formal name, name2 is the actual name (e.g. Camps & Paras for Camps & Parachutes)
                page.name1.text = "Name: <b>" + TradingCardConfig.NPCNames[c.cardID].Replace("and", "&") + "</b>";
                page.name2.text = c.nameVerbose;
                page.card.sprite = c.cardImage;
                page.desc.text = c.description;
                page.desc.alignment = TextAlignmentOptions.TopLeft;
                page.desc.color = Color.black;
            }
            else
            {
                // Cards not owned show no names, only a dimmed hint three lines down. The general
                // hint is used when the config's hint is null or empty.
                page.name1.text = "";
                page.name2.text = "";
                page.desc.text = "\n\n\n" + (string.IsNullOrEmpty(c.hintText) ? generalPoolSpawnHint : c.hintText);
                page.desc.alignment = TextAlignmentOptions.Top;
                page.desc.color = _disabled;
            }

            // Arrows are dimmed on the first and last pages, where no flip in that direction is
            // possible.
            page.arrowL.color = newCardID > 0 ? Color.white : _disabled;
            page.arrowR.color = newCardID < _cardCount - 1 ? Color.white : _disabled;
        }

        /// <summary>
        /// Redraws the main page for the current index and ends the flip lock.
        /// </summary>
        private void UpdateRealPageValues()
        {
            UpdatePageValues(mainPage, _cardID);

            _flipping = false;
        }

        private bool hasCard(TradingCardID cardID)
        {
            return TradingCard.HasCard(cardID);
        }

        private void UpdateValuesForFlipForward()
        {
            UpdateValuesForFlip(true);
        }

        private void UpdateValuesForFlipBackward()
        {
            UpdateValuesForFlip(false);
        }

        /// <summary>
        /// A forward flip draws the new card on the transition page and leaves the main page as it
        /// was. A backward flip draws the page being left on the transition page and the new one on
        /// the main page; since _cardID was already decremented, the page being left is _cardID +
        /// 1. Both keep _flipping set.
        /// </summary>
        private void UpdateValuesForFlip(bool forward = true)
        {
            if (forward)
            {
                UpdatePageValues(transitionPage, _cardID);
                _flipping = true;
            }
            else
            {
                UpdatePageValues(transitionPage, _cardID + 1);
                UpdatePageValues(mainPage, _cardID);
                _flipping = true;
            }
        }
    }
}
