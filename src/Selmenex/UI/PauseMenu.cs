/*
 * Pause menu that shows weapon levels, unlocked abilities and collectable counts from the active
 * save slot, then scales in and moves a selector over the options. Update reads input only while
 * the menu is shown, not busy, and the settings screen is closed. Pause or Cancel closes the menu,
 * Submit invokes the UnityEvent at the selected index, and the vertical axis moves one option per
 * push, skipping inactive ones. ReturnToDUMP marks the menu busy, which blocks all input until
 * Hide runs.
 */
using Selmenex.Utilities;
using Rewired;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Selmenex.UI
{
    public class PauseMenu : MonoBehaviour
    {
        public Text backToDump;
        public GameObject restartLevel;
        /// <summary>
        /// Index 0 is the colour for a plain ability and index 1 for an upgraded one, so at least
        /// two entries are needed.
        /// </summary>
        public Color[] upgradeColors;
        public Image doubleJump;
        public Image groundPound;
        public Image dash;
        public Image rocketBoost;
        public Image rofLevel;
        public Image shotSpeedLevel;
        public Image shotSizeLevel;
        /// <summary>
        /// Indexed by weapon level modulo its length.
        /// </summary>
        public Sprite[] shotLevelSprites;
        public SettingsScreenState settingsScreen;

        [Header("Collectables")]
        public TextMeshProUGUI techTexts;
        public TextMeshProUGUI medalsTexts;
        public TextMeshProUGUI healthTexts;
        public TextMeshProUGUI discsTexts;
        public TextMeshProUGUI arcadeTexts;
        public TextMeshProUGUI blueprintTexts;

        public Transform panel;

        private Rewired.Player _controller;
        private int _selectIndex;
        /// <summary>
        /// Parallel to _options: the event at an index runs when the option at that same index is
        /// submitted.
        /// </summary>
        [SerializeField] private UnityEvent[] _onSelect;
        [SerializeField] private Transform[] _options;
        [SerializeField] private Transform _selector;
        /// <summary>
        /// Set on every Show; it decides both the return-option label and whether the restart
        /// option is visible.
        /// </summary>
        private bool _canDump;
        /// <summary>
        /// Set by ReturnToDUMP and cleared only in Hide.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Lets the axis move the selection once per push; it is re-armed only when the axis reads
        /// exactly zero.
        /// </summary>
        private bool _allowInput = true;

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
        }

        private void Update()
        {
            // While the settings screen is open this menu ignores input, so the two screens never
            // react to the same press.
            if (settingsScreen.gameObject.activeInHierarchy) return;
            if (Showing && !_busy)
            {
                // Closing takes priority; in a frame with Pause or Cancel, Submit and the axis are
                // not read.
                if (_controller.GetButtonDown("Pause") || _controller.GetButtonDown("Cancel"))
                {
                    Hide();
                }
                else
                {
                    if (_controller.GetButtonDown("Submit"))
                    {
                        _onSelect[_selectIndex].Invoke();
                    }

                    float vert = _controller.GetAxis("Vertical");
                    if (vert != 0)
                    {
                        if (_allowInput == true)
                        {
                            Transform selectedObj = null;
                            while (selectedObj == null || !selectedObj.gameObject.activeInHierarchy)
                            {
                                // Up, a positive axis, lowers the index. For example, with 4
                                // options at index 0, pressing up gives (4 + 0 - 1) % 4 = 3,
                                // wrapping to the last option. The loop keeps stepping past
                                // options that are inactive, such as a hidden restart entry.
                                _selectIndex = (_options.Length + _selectIndex - (int)Mathf.Sign(vert)) % _options.Length;
                                selectedObj = _options[_selectIndex];
                            }

                            // Only the y position follows the option; the selector's x stays where
                            // it is.
                            _selector.position = new Vector2(_selector.position.x, _options[_selectIndex].position.y);
                            _allowInput = false;
                        }
                    }
                    else
                    {
                        _allowInput = true;
                    }
                }
            }
        }

        public void Show()
        {
            // Without a LevelController the level is treated as not core.
            bool isCore = LevelController.instance ? LevelController.instance.currentLevelIsCore : false;
            // Returning to the D.U.M.P. needs both the intro-cutscene flag and a core level;
            // otherwise the option leads back to the title screen.
            _canDump = SaveGameManager.GetBool("Hub.HasSeenIntroCutscene") && isCore;
            backToDump.text = _canDump ? "back to the d.u.m.p." : "back to title";
            restartLevel.SetActive(_canDump);
            if (MusicManager.instance)
            {
                MusicManager.instance.OnPause();
            }

            int rof = SaveGameManager.GetInt("WeaponROF");
            int size = SaveGameManager.GetInt("WeaponSize");
            int speed = SaveGameManager.GetInt("WeaponSpeed");

            // The modulo keeps the index in range, e.g. level 5 with 4 sprites shows sprite 1.
            rofLevel.sprite = shotLevelSprites[rof % shotLevelSprites.Length];
            shotSpeedLevel.sprite = shotLevelSprites[speed % shotLevelSprites.Length];
            shotSizeLevel.sprite = shotLevelSprites[size % shotLevelSprites.Length];



            SaveSlotData data = SaveGameManager.activeSlot;
            // With no active slot the ability icons and counts keep whatever they showed last
            // time.
            if (data != null)
            {
                doubleJump.gameObject.SetActive(data.allowDoubleJump);
                doubleJump.color = upgradeColors[data.doubleJumpUpgraded ? 1 : 0];

                groundPound.gameObject.SetActive(data.allowGroundPound);
                groundPound.color = upgradeColors[data.groundPoundUpgraded ? 1 : 0];

                dash.gameObject.SetActive(data.allowSideDash);
                dash.color = upgradeColors[data.sideDashUpgraded ? 1 : 0];

                rocketBoost.gameObject.SetActive(data.allowRocketBoost);

                // Chips are shown against a fixed total of 71.
                techTexts.text = SaveGameManager.activeSlot.totalChipsCollect.ToString() + "/71";

                // Each total is the number of entries for that type in
                // SaveConstants.allCollectables.
                medalsTexts.text = SaveGameManager.activeSlot.medalsAvailable.ToString() + "/"
                    + SaveConstants.allCollectables[SpecialCollectableType.Medal].Count.ToString();
                arcadeTexts.text = SaveGameManager.activeSlot.arcadeModuleCount.ToString() + "/"
                    + SaveConstants.allCollectables[SpecialCollectableType.Arcade].Count.ToString();
                healthTexts.text = SaveGameManager.activeSlot.healthModulesCount.ToString() + "/"
                    + SaveConstants.allCollectables[SpecialCollectableType.HealthModule].Count.ToString();

                discsTexts.text = SaveGameManager.activeSlot.discsCount.ToString() + "/"
                    + SaveConstants.allCollectables[SpecialCollectableType.Disc].Count.ToString();
                blueprintTexts.text = SaveGameManager.activeSlot.blueprintsAvailable.ToString() + "/"
                    + SaveConstants.allCollectables[SpecialCollectableType.Blueprint].Count.ToString();
            }

            gameObject.SetActive(true);

            StartCoroutine(Appear());
        }

        /// <summary>
        /// Moves the selector to _selectIndex, which is kept from the last time the menu was open.
        /// </summary>
        private IEnumerator WaitSetSelector()
        {
            yield return null; //wait one frame for the canvas to update
            _selector.position = new Vector2(_selector.position.x, _options[_selectIndex].position.y);
        }

        /// <summary>
        /// Same tween as the stats panel but with a 0.2 s first phase. After the scale settles it
        /// aligns the selector, once the canvas has had a frame to update.
        /// </summary>
        public IEnumerator Appear()
        {
            float timer = 0;
            float time = 0.2f;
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
            panel.localScale = Vector3.one;

            yield return StartCoroutine(WaitSetSelector());
        }

        /// <summary>
        /// Closing goes through UIManager. Clearing _busy here is the only place that re-enables
        /// input after ReturnToDUMP.
        /// </summary>
        public void Hide()
        {
            UIManager.ShowPauseMenu(false);
            if (MusicManager.instance)
            {
                MusicManager.instance.OnUnpause();
            }
            _busy = false;
        }

        /// <summary>
        /// The menu is hidden first, so music resumes and input is cleared before the level
        /// restarts.
        /// </summary>
        public void RestartLevel()
        {
            Hide();
            LevelController.instance.RestartLevel();
        }

        /// <summary>
        /// _busy is set first so no further menu input is taken during the transition. In the
        /// D.U.M.P. branch the menu is not hidden here, so it stays busy until UIManager calls
        /// Hide. The other branch stops music and loads the title scene without waiting for it.
        /// </summary>
        public void ReturnToDUMP()
        {
            _busy = true;
            if (_canDump)
            {
                MusicManager.FadeOut(true);
                Player.instance.DisableInput();
                UIManager.ReturnToDump();
            }
            else
            {
                MusicManager.Stop();
                SceneManager.LoadSceneAsync(Constants.scenes_TitleScreen);
                Hide();
            }
        }

        /// <summary>
        /// Opening the settings screen is enough to pause this menu's input, through the check at
        /// the top of Update.
        /// </summary>
        public void SettingsScreen()
        {
            settingsScreen.gameObject.SetActive(true);
        }
    }
}
