/*
 * Title screen with two modes: a prompt with the Animator playing, and a menu of options taken
 * from the children of optionContainer. In prompt mode, Cancel opens a quit confirmation, where
 * Submit quits and Cancel closes it, and any other button opens the menu. In menu mode the
 * vertical axis moves the selector with hold-to-repeat, Submit acts on the option by its object
 * name, and Cancel returns to the prompt. Disabling the panel resets the menu, and enabling it
 * shows the prompt again.
 */
using Selmenex.Utilities;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Selmenex.UI
{
    public class TitleScreenPanel : MonoBehaviour
    {
        public GameObject menu;
        public Text enterText;
        public RectTransform selector;
        public RectTransform optionContainer;
        public Rewired.Player controller;
        public GameObject quitAreYouSure;
        public GameObject versionText;
        public SettingsScreenState settingsScreen;
        public FileSelectUI fileSelectUI;
        public AchievementScreen achievementScreen;

        /// <summary>
        /// Delay before a held direction starts repeating; after that it is reset to about 0.033 s
        /// between repeats.
        /// </summary>
        private float _holdTimer = 0.5f;
        /// <summary>
        /// Built on the first menu open and set back to null in OnDisable, so the option list is
        /// rebuilt each time the panel is enabled.
        /// </summary>
        private Transform[] _options;
        private Animator _anim;
        private SFXSource _sfx;
        private int _selected;
        /// <summary>
        /// Cleared when a load starts so no more input is read; OnEnable turns it back on.
        /// </summary>
        private bool _enableInput = true;
        /// <summary>
        /// Previous frame's vertical axis, used to spot a change of direction while held.
        /// </summary>
        private float _lastInput;
        private bool _holding;

        private void Awake()
        {
            _anim = GetComponent<Animator>();
            _sfx = GetComponent<SFXSource>();
            controller = ReInput.players.GetSystemPlayer();
        }

        private void Start()
        {
            SetEnterText();
            UIManager.ShowHUD(false, true);
        }

        private void OnEnable()
        {
            // Runs each time the panel is enabled again, including on return from the settings or
            // achievements screens, so those always land back on the prompt.
            RenderCamera.FadeIn();
            _enableInput = true;
            menu.SetActive(false);
            _anim.enabled = true;
            SetEnterText();
        }

        private void InitializeMenu()
        {
            _selected = 0;

            if (_options == null)
            {
                List<Transform> opts = new List<Transform>();
                // Child order is menu order; index 0 is the first child.
                foreach (Transform t in optionContainer)
                {
                    opts.Add(t);
                }
                _options = opts.ToArray();
            }

            UpdateSelector();
        }

        /// <summary>
        /// Changes the text only while no controller has been active yet. It shows "Press Any
        /// Button" when joystick 0 exists and "Press Any Key" otherwise.
        /// </summary>
        public void SetEnterText()
        {
            if (controller.controllers.GetLastActiveController() == null)
            {
                Joystick j = controller.controllers.GetController<Joystick>(0);
                enterText.text = "Press Any Button";
                if (j == null)
                {
                    Keyboard k = controller.controllers.GetController<Keyboard>(0);
                    enterText.text = "Press Any Key";
                }
            }
        }

        private void Update()
        {
            if (_enableInput == false) return;

            if (!menu.activeInHierarchy)
            {
                if (quitAreYouSure.activeInHierarchy)
                {
                    if (controller.GetButtonDown("Submit"))
                    {
                        Debug.Log("Quit");
                        Application.Quit();
                    }
                    else if (controller.GetButtonDown("Cancel"))
                    {
                        Debug.Log("Cancel Quit");
                        quitAreYouSure.SetActive(false);
                    }
                }
                else
                {
                    // Cancel is tested before the any-button check, so Cancel opens the quit
                    // prompt instead of the menu.
                    if (controller.GetButtonDown("Cancel"))
                    {
                        Debug.Log("Prompt Quit");
                        quitAreYouSure.SetActive(true);
                    }
                    else if (controller.GetAnyButtonDown())
                    {
                        // The prompt text is hidden by making it clear. The Animator is stopped
                        // while the menu is up and started again when going back.
                        enterText.color = Color.clear;
                        menu.SetActive(true);
                        InitializeMenu();
                        _anim.enabled = false;
                    }
                }
            }
            else
            {
                float vert = controller.GetAxis("Vertical");
                if (vert != 0)
                {
                    // The first frame of a push, or a reversal, moves once and starts the 0.5 s
                    // delay. If the direction is held past that, the selection moves again about
                    // every 0.033 s until the axis returns to zero.
                    if (!_holding || Mathf.Sign(vert) != Mathf.Sign(_lastInput))
                    {
                        _holding = true;
                        MoveSelection((int)Mathf.Sign(vert));
                        _holdTimer = 0.5f;
                    }
                    else if (_holdTimer > 0)
                    {
                        _holdTimer -= Time.deltaTime;
                    }
                    else
                    {
                        MoveSelection((int)Mathf.Sign(vert));
                        _holdTimer = 0.0333f;
                    }
                }
                else
                {
                    _holding = false;
                }

                _lastInput = vert;

                // Submit and Cancel are both read in the same frame, Submit first.
                if (GetSubmitDown())
                {
                    Submit();
                }

                if (controller.GetButtonDown("Cancel"))
                {
                    SetEnterText();
                    menu.SetActive(false);
                    _anim.enabled = true;
                }
            }
        }

        private void UpdateSelector()
        {
            Vector3 newpos = selector.transform.position;
            newpos.y = _options[_selected].position.y;
            selector.position = newpos;
            Debug.Log(string.Format("Setting selector to {0}'s position ({1})", _options[_selected].name, newpos.y));
        }

        private void MoveSelection(int direction)
        {
            // Same wrap rule as the pause menu: with 5 options at index 0, direction +1 gives (5 +
            // 0 - 1) % 5 = 4. Options that are inactive are skipped by the loop.
            _selected = (_options.Length + _selected - direction) % _options.Length;
            while (!_options[_selected].gameObject.activeInHierarchy)
            {
                _selected = (_options.Length + _selected - direction) % _options.Length;
            }
            _sfx.PlayClip(0);
            UpdateSelector();
        }

        private void Submit()
        {
            // Matched on the option object's lower-cased name, so renaming a menu child changes
            // what it does. Unknown names play clip 2 and log a message.
            switch (_options[_selected].name.ToLowerInvariant())
            {
                case "file select":
                    OnNewGame();
                    break;

                case "back":
                    SetEnterText();
                    menu.SetActive(false);
                    _anim.enabled = true; // play the title screen panel idle
                    break;

                case "load game":
                    StartCoroutine(LoadGame());
                    break;

                case "settings":
                    // Disabling this panel first runs OnDisable, which resets the menu, before the
                    // other screen opens.
                    gameObject.SetActive(false);
                    settingsScreen.gameObject.SetActive(true);
                    break;


                case "achievements":
                    gameObject.SetActive(false);
                    achievementScreen.gameObject.SetActive(true);
                    break;

                default:
                    _sfx.PlayClip(2);
                    Debug.Log("Not yet implemented");
                    break;
            }
        }

        /// <summary>
        /// Switches to the file-select screen instead of starting a game directly.
        /// </summary>
        public void OnNewGame()
        {
            gameObject.SetActive(false);
            fileSelectUI.gameObject.SetActive(true);
        }

        public bool GetSubmitDown()
        {
            return controller.GetButtonDown("Submit");
        }

        /// <summary>
        /// Stops music, blocks input, fades out and clears mostRecentLevel. After a 0.5 s
        /// scaled-time wait it shows loading, starts a new game in slot 0, hides the title screen
        /// and loads the first intro cutscene.
        /// </summary>
        private IEnumerator NewGame()
        {
            MusicManager.Stop();
            _enableInput = false;
            _sfx.PlayClip(1);
            RenderCamera.FadeOut();
            if (LevelController.instance)
            {
                LevelController.instance.mostRecentLevel = null;
            }
            yield return new WaitForSeconds(0.5f);
            UIManager.ShowLoading(true);
            SaveGameManager.instance.NewGame(0);
            UIManager.ShowTitleScreen(false);
            SceneManager.LoadSceneAsync("Intro_Cutscene1");
        }

        /// <summary>
        /// Same lead-in as NewGame, then it selects slot 0 and reads the active slot. A missing
        /// slot or one with no chips loads the second intro cutscene; otherwise it loads the slot's
        /// starting scene.
        /// </summary>
        private IEnumerator LoadGame()
        {
            MusicManager.Stop();
            _enableInput = false;
            _sfx.PlayClip(1);
            RenderCamera.FadeOut();
            if (LevelController.instance)
            {
                LevelController.instance.mostRecentLevel = null;
            }
            yield return new WaitForSeconds(0.5f);
            SaveGameManager.instance.selectedSaveSlot = 0;
            UIManager.ShowTitleScreen(false);
            SaveSlotData data = SaveGameManager.activeSlot;

            if (data == null || data.totalChipsCollect == 0)
            {
                SceneManager.LoadSceneAsync("Intro_Cutscene2");
            }
            else
            {
                SceneManager.LoadSceneAsync(data.StartingScene());
            }
        }

        /// <summary>
        /// Closes the menu and forgets the options, so the next enable starts from a fresh list at
        /// index 0.
        /// </summary>
        private void OnDisable()
        {
            menu.SetActive(false);
            _selected = 0;
            _options = null;
        }
    }
}
