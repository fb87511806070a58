/*
 * Builds and shows an end-of-level summary: elapsed time, scrap gained, a secret-chip icon and one
 * icon per special collectable type that the level holds or that has been collected there. Icons
 * are clones of a hidden template child of collectiblesContainer. Each Show destroys the previous
 * clones, fills the texts, then activates the object and runs a three-phase scale tween on panel.
 * While the panel is active, Submit calls Hide and then UIManager.ReturnToDump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI
{
    public class LevelStatsPanel : MonoBehaviour
    {
        public Text time;
        public Text scrap;
        public Text continueText;
        public Transform collectiblesContainer;
        public Transform panel;
        /// <summary>
        /// Indexed by the integer value of SpecialCollectableType, so it needs an element for every
        /// value that can get an icon.
        /// </summary>
        public Sprite[] collectibleSprites;

        /// <summary>
        /// First child of collectiblesContainer, kept inactive; every active child of the container
        /// is a clone made by Show.
        /// </summary>
        private GameObject _collectibleTemplate;
        private Rewired.Player _controller;
        /// <summary>
        /// Half-transparent black used to dim icons that have not been collected.
        /// </summary>
        private Color _disabled = new Color(0, 0, 0, 0.5f);

        /// <summary>
        /// Uses activeInHierarchy, so this is also false when a parent object is inactive.
        /// </summary>
        public bool Showing
        {
            get
            {
                return gameObject.activeInHierarchy;
            }
        }

        private void Awake()
        {
            _controller = ReInput.players.GetSystemPlayer();
            // The container must have at least one child, and the template must be the first.
            // Clones are appended after it, so a second Awake still finds the template at index 0.
            _collectibleTemplate = collectiblesContainer.GetChild(0).gameObject;
            _collectibleTemplate.SetActive(false);
        }

        private void Update()
        {
            if (Showing)
            {
                if (_controller.GetButtonDown("Submit"))
                {
                    Hide();
                    UIManager.ReturnToDump();
                }
            }
        }

        /// <summary>
        /// A null state does nothing, so the panel stays in whatever state it was in.
        /// </summary>
        public void Show(LevelState state)
        {
            if (state != null)
            {
                // Show can run before Unity has called Awake, for example while the object is
                // still inactive, so the template is captured here first.
                if (!_collectibleTemplate)
                {
                    Awake();
                }
                // Only active children are destroyed, which keeps the inactive template. Unity
                // defers Destroy to the end of the frame, so enumerating the children while
                // destroying them is fine.
                foreach (Transform t in collectiblesContainer.transform)
                {
                    if (t.gameObject.activeSelf)
                    {
                        Destroy(t.gameObject);
                    }
                }
                // The difference is in seconds and is formatted as hours, minutes and seconds,
                // e.g. 3725 becomes "01:02:05"; hh is the hours part of the TimeSpan, so whole
                // days are not shown.
                time.text = "time: " + TimeSpan.FromSeconds(state.endTime - state.startTime).ToString(@"hh\:mm\:ss");
                scrap.text = "scrap: +" + state.scrapCollected;

                continueText.text = "press " + GetSubmitText() + " to continue";

                // Level IDs containing "B" get no chip icon.
                if(!state.levelId.Contains("B"))
                {
                    Image chip = Instantiate(_collectibleTemplate, collectiblesContainer).GetComponent<Image>();
                    // The chip counts as collected if any secret chip was picked up this run.
                    // Otherwise the save slot's chip list for this level is checked for entry 99.
                    bool collected = state.secretChips.Count > 0;
                    if(!collected)
                    {
                        List<int> chips;
                        if (SaveGameManager.activeSlot.chipsCollected.TryGetValue(state.levelId, out chips))
                        {
                            collected = chips.Contains(99); //if this is collected
                        }
                    }
                    chip.color = collected ? Color.white : _disabled;
                    // The shadow marks only a chip taken during this run; a chip saved from an
                    // earlier visit is shown white but without a shadow.
                    chip.GetComponent<Shadow>().enabled = state.secretChips.Count > 0;
                    chip.gameObject.SetActive(true);
                }

                List<SpecialCollectableType> collectables;
                // If the level ID has no entry in the table, the types are gathered from the
                // SpecialCollectable components under the current level instead.
                if (!SaveConstants.allCollectablesByLevelID.TryGetValue(state.levelId, out collectables))
                {
                    Debug.LogWarning("Could not find special collectibles for " + state.levelId + " in SaveConstants.allCollectablesByLevelID");
                    collectables = LevelController.instance.currentLevel.GetComponentsInChildren<SpecialCollectable>().Select(c => c.type).ToList();
                }

                // Every enum value is visited except TradingCard; an icon is added only if the
                // type is in the level or has been collected there.
                foreach(SpecialCollectableType type in Enum.GetValues(typeof(SpecialCollectableType)))
                {
                    if (type == SpecialCollectableType.TradingCard) continue;

                    bool isInLevel = false, hasCollected = false;

                    foreach(SpecialCollectableType t in collectables)
                    {
                        if (t == type) isInLevel = true;
                    }

                    List<string> levels;
                    // When the save slot has a list for this type, it alone decides; the run's own
                    // state is consulted only when there is no such entry.
                    if (SaveGameManager.activeSlot.specialCollectables.TryGetValue(type, out levels))
                    {
                        hasCollected = levels.Contains(state.levelId);
                    }
                    else
                    {
                        hasCollected = state.specialCollectables.ContainsKey(type);
                    }
                    
                    if (isInLevel || hasCollected)
                    {
                        Image special = Instantiate(_collectibleTemplate, collectiblesContainer).GetComponent<Image>();
                        special.sprite = collectibleSprites[(int)type];
                        special.color = hasCollected ? Color.white : new Color(0, 0, 0, 0.5f);
                        special.GetComponent<Shadow>().enabled = hasCollected;
                        special.gameObject.SetActive(true);
                    }
                }

                // Scale is set to zero before activation so the panel does not appear at full size
                // for a frame before Appear starts.
                panel.localScale = Vector3.zero;

                // The object must be active before StartCoroutine, because Unity will not start a
                // coroutine on an inactive object.
                gameObject.SetActive(true);

                StartCoroutine(Appear());
            }
        }

        /// <summary>
        /// Returns the name of the button bound to Submit on the last active controller. With no
        /// active controller or no such binding, it falls back to the action's own name, giving
        /// "press SUBMIT to continue".
        /// </summary>
        public string GetSubmitText()
        {
            Controller con = _controller.controllers.GetLastActiveController();
            InputAction act = ReInput.mapping.GetAction("Submit");
            ActionElementMap sBind = con != null ? _controller.controllers.maps.GetFirstButtonMapWithAction(con, act.id, false) : null;
            if (sBind == null)
            {
                return act.name.ToUpperInvariant();
            }

            return sBind.elementIdentifierName.ToUpperInvariant();
        }

        /// <summary>
        /// Three timed phases on unscaled time, so they also run while the game's timeScale is
        /// zero: 0.4 s from zero to 1.05, 0.1 s down to 0.975, then 0.1 s up to 1.
        /// </summary>
        public IEnumerator Appear()
        {
            float timer = 0;
            float time = 0.4f;
            Vector3 overShoot = Vector3.one * 1.05f;
            Vector3 rebound = Vector3.one * 0.975f;

            while (timer < time)
            {
                timer += Time.unscaledDeltaTime;
                float p = TweenTools.SmoothStart(timer / time);
                panel.localScale = Vector3.Lerp(Vector3.zero, overShoot, p);
                yield return null;
            }
            timer = 0;
            time = 0.1f;

            while (timer < time)
            {
                timer += Time.unscaledDeltaTime;
                float p = TweenTools.SmoothStop(timer / time);
                panel.localScale = Vector3.Lerp(overShoot, rebound, p);
                yield return null;
            }

            timer = 0;
            time = 0.1f;

            while (timer < time)
            {
                timer += Time.unscaledDeltaTime;
                float p = TweenTools.SmoothStop(timer / time);
                panel.localScale = Vector3.Lerp(rebound, Vector3.one, p);
                yield return null;
            }

            // The last frame of each loop can pass its duration, so the scale is snapped to
            // exactly one at the end.
            panel.localScale = Vector3.one;
        }

        public void Hide()
        {
            // Hiding goes through UIManager rather than deactivating here.
            UIManager.ShowLevelStats(null, false);
        }
    }
}
