/*
 * Shows dialog choices and resolves the one picked. Show drops options whose availability
 * conditions fail, spawns a text row with an arrow for each remaining option, greys the ones the
 * active slot cannot afford, and pins the container to a right-hand corner. Update polls the
 * Rewired system player's vertical axis, Submit and Cancel while the panel is active. Submit
 * clears the panel, then fires exactly one of the option's events, spending scrap first for paid
 * options.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Selmenex.UI
{

    public class DialogOptionsPanel : MonoBehaviour
    {

        public Transform optionsContainer;
        public GameObject optionTemplate;

        private Rewired.Player _controller;
        /// <summary>
        /// These three lists run in parallel: index i in each refers to the same shown row, and
        /// options hidden by their conditions are in none of them.
        /// </summary>
        private List<GameObject> _optionTexts;
        private List<GameObject> _optionArrows;
        private List<DialogOption> _options;
        private RectTransform _rectTransform;

        private int _selectedIndex;
        private float _lastInput;
        private float _holdTimer = 0.5f;
        private bool _holding;


        [SerializeField] private bool test;
        [SerializeField] private List<DialogOption> testOptions;

        private void Awake()
        {
            _rectTransform = optionsContainer as RectTransform;
            Reset();
            _controller = ReInput.players.GetSystemPlayer();
        }

        private void Update()
        {
            if (test)
            {
                test = false;
                Show(testOptions, DialogPosition.Bottom);
            }



            float v = _controller.GetAxis("Vertical");
            if (v != 0f)
            {
                // A fresh press or a reversed direction moves at once and restarts the 0.5 s
                // delay, after which holding repeats every 0.0333 s.
                if (!_holding || Mathf.Sign(v) != Mathf.Sign(_lastInput))
                {
                    _holding = true;
                    MoveSelection((int)Mathf.Sign(v));
                    _holdTimer = 0.5f;
                }
                else if (_holdTimer > 0)
                {
                    _holdTimer -= Time.deltaTime;
                }
                else
                {
                    MoveSelection((int)Mathf.Sign(v));
                    _holdTimer = 0.0333f;
                }
            }
            else
            {
                _holding = false;
            }
            _lastInput = v;

            if (_controller.GetButtonDown("Submit"))
            {
                Submit();
            }
            if (_controller.GetButtonDown("Cancel"))
            {
                // Cancel on a decline option submits it; otherwise it only moves the arrow to the
                // first decline option, so a second Cancel confirms, and it does nothing if there
                // is none.
                if (_options[_selectedIndex].isDecline)
                {
                    Submit();
                    return;
                }
                DialogOption decline = _options.FirstOrDefault(o => o.isDecline);
                if (decline != null)
                {
                    _selectedIndex = _options.IndexOf(decline);
                    for (int i = 0; i < _optionArrows.Count; ++i)
                    {
                        _optionArrows[i].SetActive(i == _selectedIndex);
                    }
                }
            }
        }

        public void Show(List<DialogOption> options, DialogPosition dialogPosition)
        {

            // Reset deletes the previous rows and deactivates the panel; it is activated again
            // once the new rows are built.
            Reset();
            int numSkippedOptions = 0;
            for (int i = 0; i < options.Count; ++i)
            {
                DialogOption option = options[i];
                if (option.availableConditions != null)
                {
                    if (option.availableConditions.Length > 0)
                    {
                        // Null or empty condition arrays keep the option; otherwise all conditions
                        // must pass. Skips are counted to keep arrow indices aligned with the
                        // shown rows.
                        if (!option.availableConditions.All(c => c.Evaluate()))
                        {
                            numSkippedOptions++;
                            continue;
                        }
                    }
                }
                Text t = Instantiate(optionTemplate, optionsContainer).GetComponent<Text>();
                SaveSlotData max = SaveGameManager.activeSlot;
                if (option.cost > max.scrapCollected)
                {
                    t.text = "<color=#777777ff>" + options[i].text + "</color>";
                }
                else
                {
                    t.text = options[i].text;
                }
                t.gameObject.SetActive(true);


                GameObject arrow = t.transform.GetChild(0).gameObject;
                // i minus the skip count is the row's position, so after Reset the arrow sits on
                // the first shown row, even when option 0 was hidden.
                arrow.SetActive((i - numSkippedOptions) == _selectedIndex);

                _optionTexts.Add(t.gameObject);
                _optionArrows.Add(arrow);
                _options.Add(options[i]);
            }

            // Bottom anchors and pivots the container at the bottom-right corner (1, 0); any other
            // position uses the top-right (1, 1), and the zero offset pins it there.
            float pos = dialogPosition == DialogPosition.Bottom ? 0 : 1;
            _rectTransform.pivot = new Vector2(1f, pos);
            _rectTransform.anchorMin = new Vector2(1f, pos);
            _rectTransform.anchorMax = new Vector2(1f, pos);
            _rectTransform.anchoredPosition = Vector2.zero;

            gameObject.SetActive(true);


        }

        private void MoveSelection(int direction)
        {
            // A positive direction moves up the list, wrapping: with 3 rows, index 0 and direction
            // 1 give (3+0-1)%3 = 2, the last row.
            _selectedIndex = (_optionTexts.Count + _selectedIndex - direction) % _optionTexts.Count;
            for (int i = 0; i < _optionArrows.Count; ++i)
            {
                _optionArrows[i].SetActive(i == _selectedIndex);
            }
        }

        private void Submit()
        {

            DialogOption selected = _options[_selectedIndex];
            // Hidden before the option runs, so a dialog the option opens stays up.
            Reset();
            UIManager.instance.dialogPanel.ForceHide();
            // Order: locked first, then any failing success condition, then free options; a paid
            // one needs an active slot with enough scrap, which is deducted, refreshed on the HUD
            // if a UIManager exists and saved before onChosen, so 10 scrap at cost 4 leaves 6.
            if (selected.locked)
            {
                selected.onLocked.Invoke();
            }
            else if (selected.successConditions != null && selected.successConditions.Any(o => !o.Evaluate()))
            {
                selected.onFail.Invoke();
            }
            else if (selected.cost <= 0)
            {
                selected.onChosen.Invoke();
            }
            else if (SaveGameManager.activeSlot != null)
            {
                if (SaveGameManager.activeSlot.scrapCollected >= selected.cost)
                {
                    SaveGameManager.activeSlot.scrapCollected -= selected.cost;
                    if (UIManager.instance)
                    {
                        UIManager.instance.HUD.UpdateScrapCount();
                    }
                    SaveGameManager.instance.Save(false);
                    selected.onChosen.Invoke();
                }
                else
                {
                    selected.onFail.Invoke();
                }
            }
            else
            {
                selected.onFail.Invoke();
            }
        }

        private void Reset()
        {
            if (!_rectTransform) gameObject.SetActive(true);
            // Only active children are destroyed, so an inactive child such as the template, if it
            // sits in the container, survives while the spawned rows, activated in Show, are
            // removed.
            optionTemplate.SetActive(false);
            foreach (Transform child in optionsContainer.transform)
            {
                if (child.gameObject.activeSelf) Destroy(child.gameObject);
            }
            _selectedIndex = 0;
            _optionTexts = new List<GameObject>();
            _optionArrows = new List<GameObject>();
            _options = new List<DialogOption>();
            gameObject.SetActive(false);
        }

    }

    [System.Serializable]
    public class DialogOption
    {
        public string text;
        public int cost;
        public bool locked;
        public bool isDecline;
        public DialogueConditional[] availableConditions;
        public DialogueConditional[] successConditions;
        public UnityEvent onChosen;
        public UnityEvent onLocked;
        public UnityEvent onFail;

        /// <summary>
        /// Creating the events here means options built in code never carry null events for Submit
        /// to invoke.
        /// </summary>
        public DialogOption()
        {
            onChosen = new UnityEvent();
            onFail = new UnityEvent();
            onLocked = new UnityEvent();
        }
    }
}
