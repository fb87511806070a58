/*
 * Runs the save-file picker. OnEnable refreshes each slot widget against SaveGameManager's
 * saveSlots, whose keys are slot indices. ReadyUpdate moves the selection with horizontal input,
 * outlines the chosen slot and shows the delete hint only when that slot holds data. On Delete,
 * Cancel or Submit it starts deletion, returns to the title screen, or loads or creates a game.
 * Those coroutines clear _enableInput so ReadyUpdate ignores input meanwhile; DeleteSlot restores
 * it itself, and the others leave it off until the next OnEnable.
 */
using Selmenex.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Selmenex.UI
{
    public class FileSelectUI : ScreenState
    {

        /// <summary>
        /// Indexes fileSlotUI and is also the key looked up in saveSlots.
        /// </summary>
        private int _selectedSlot;

        public GameObject titleScreen;
        public AudioClip confirmSound;
        public AudioClip cancelSound;
        public AudioClip optionChangeSound;
        public CanvasGroup deleteHint;
        public GameObject deleteConfirm;
        public FileSlotUI[] fileSlotUI;


        private bool _enableInput;
        /// <summary>
        /// After the first 0.5 s, the n-th repeat waits 0.25 / n: 0.25, 0.125, 0.083 and so on,
        /// floored to 0.0333 from the eighth, where 0.25 / 8 = 0.03125.
        /// </summary>
        private int _holdIncrement = 1;
        private bool _holding;
        private float _holdTimer;
        private float _lastInput;

        public override void OnEnable()
        {
            base.OnEnable();
            _enableInput = true;
            MatchSlots();
        }

        public void MatchSlots()
        {
            for (int i = 0; i < fileSlotUI.Length; i++)
            {
                FileSlotUI ui = fileSlotUI[i];
                bool isSave = false;
                if (SaveGameManager.instance.saveFileData.saveSlots.TryGetValue(i, out SaveSlotData data))
                {
                    ui.MatchSlot(data);
                    isSave = true;
                }
                else
                {
                    ui.MatchEmpty();
                }
                //Show delete if this is the first selected
                if (i == _selectedSlot)
                {
                    deleteHint.gameObject.SetActive(isSave);
                }
            }

        }

        public override void ReadyUpdate()
        {

            if (!_enableInput) return;
            float inputDir = 0f;
            float v = Mathf.Abs(_controller.GetAxis("Vertical"));
            float h = _controller.GetAxis("Horizontal");
            float hA = Mathf.Abs(h);

            // Horizontal input counts only beyond 0.33 and when stronger than vertical, so
            // mostly-vertical diagonals are ignored and release the hold.
            if (hA > 0.33f && hA > v)
            {
                // A new press or a reversal acts immediately and then waits 0.5 s before
                // repeating.
                if (!_holding || Mathf.Sign(h) != Mathf.Sign(_lastInput))
                {
                    inputDir = h;
                    _holding = true;
                    _holdTimer = 0.5f;
                }
                else if (_holdTimer > 0)
                {
                    _holdTimer -= Time.deltaTime;
                }
                else
                {
                    inputDir = h;
                    _holdTimer = 0.25f / _holdIncrement;
                    if (_holdTimer < 0.03333f) _holdTimer = 0.0333f;
                    _holdIncrement ++;
                }
            }
            else
            {
                _holding = false;
                _holdIncrement = 1;
            }

            _lastInput = h;

            // Selection wraps: with three slots, moving right from 2 returns to 0, and moving left
            // from 0 goes to 2.
            if (inputDir > 0)
            {
                _selectedSlot++;
                if (_selectedSlot > fileSlotUI.Length - 1)
                {
                    _selectedSlot = 0;
                }
                AudioManager.PlayClip(optionChangeSound);
            }
            else if (inputDir < 0)
            {
                _selectedSlot--;
                if (_selectedSlot < 0)
                {
                    _selectedSlot = fileSlotUI.Length - 1;
                }
                AudioManager.PlayClip(optionChangeSound);
            }

            for (int i = 0; i < fileSlotUI.Length; i++)
            {
                fileSlotUI[i].outline.enabled = i == _selectedSlot;
            }

            // slotData stays null for an empty slot and later chooses between loading and a new
            // game.
            bool isSave = SaveGameManager.instance.saveFileData.saveSlots.TryGetValue(_selectedSlot, out SaveSlotData slotData);
            deleteHint.gameObject.SetActive(isSave);

            if (deleteHint.gameObject.activeSelf)
            {
                // The hint is forced fully opaque whenever it is shown.
                deleteHint.alpha = 1f;
                if (_controller.GetButtonDown("Delete"))
                {
                    AudioManager.PlayClip(confirmSound);
                    StartCoroutine(DeleteSlot());
                    // Returning skips Cancel and Submit in the frame that opened deletion.
                    return;
                }
            }


            if (_controller.GetButtonDown("Cancel"))
            {
                AudioManager.PlayClip(cancelSound);
                GoToState(titleScreen);
            }

            if (_controller.GetButtonDown("Submit"))
            {
                AudioManager.PlayClip(confirmSound);
                if (slotData != null)
                {
                    StartCoroutine(LoadGame());
                    return;
                }
                StartCoroutine(NewGame());
                return;
            }
        }

        private IEnumerator DeleteSlot()
        {
            _enableInput = false;
            deleteConfirm.gameObject.SetActive(true);
            //wait a frame to clear input
            yield return new WaitForEndOfFrame();
            bool input = false;
            while (!input)
            {
                // Polls once per frame until Cancel keeps the slot or Submit deletes it.
                if (controller.GetButtonDown("Cancel")) input = true;
                else if (controller.GetButtonDown("Submit"))
                {
                    Debug.Log("Deleting Slot: " + _selectedSlot);
                    SaveGameManager.instance.DeleteSlot(_selectedSlot);
                    input = true;
                }
                yield return null;
            }
            deleteConfirm.gameObject.SetActive(false);
            while (SaveGameManager.instance.fileServiceBusy) yield return null;
            _enableInput = true;
            MatchSlots();
        }
        private IEnumerator NewGame()
        {
            // Sequence: stop the music, block input, fade out, hide the title, show loading and
            // wait for Hide before creating the save in the selected slot and loading the intro
            // cutscene.
            MusicManager.Stop();
            _enableInput = false;
            RenderCamera.FadeOut();
            //Clear the last level that might not have been saved
            if (LevelController.instance) LevelController.instance.mostRecentLevel = null;

            UIManager.ShowTitleScreen(false);
            UIManager.ShowLoading(true);
            yield return StartCoroutine(Hide());
            SaveGameManager.instance.NewGame(_selectedSlot);
            //First time, load into Cutscene1
            SceneManager.LoadSceneAsync("Intro_Cutscene1");
            // The scene loads asynchronously, and the picker deactivates right after starting it.
            gameObject.SetActive(false);
        }

        private IEnumerator LoadGame()
        {
            _enableInput = false;
            // The selected slot is recorded before activeSlot is read below.
            SaveGameManager.instance.selectedSaveSlot = _selectedSlot;
            MusicManager.Stop();
            RenderCamera.FadeOut();
            //Clear the last level that might not have been saved
            if (LevelController.instance) LevelController.instance.mostRecentLevel = null;

            UIManager.ShowTitleScreen(false);
            UIManager.ShowLoading(true);
            yield return StartCoroutine(Hide());
            SaveSlotData data = SaveGameManager.activeSlot;
            // No active slot, or one with zero totalChipsCollect, starts at the intro cutscene;
            // otherwise the slot's StartingScene() is loaded.
            if (data == null || data.totalChipsCollect == 0)
            {
                SceneManager.LoadSceneAsync("Intro_Cutscene1");
            }
            else
            {
                SceneManager.LoadSceneAsync(data.StartingScene());
            }
            gameObject.SetActive(false);
        }

    }

}
