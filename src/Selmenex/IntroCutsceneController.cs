/*
 * Plays the intro as two timed console screens, then marks the intro as seen, saves and loads the
 * next scene. CutsceneSequence writes text into _current on a fixed schedule. Update copies
 * _current to the text panel with a blinking cursor, scrolls off old lines and advances
 * _actionTimer, the clock that every wait compares against. Line delays come from per-line tables
 * indexed by lineCount, and typed command lines are revealed letter by letter at rates from
 * typeSpeeds1. Submit skips to a fade-out once the save file records the intro as seen.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Selmenex.UI;
using Selmenex.Utilities;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Selmenex
{
    public class IntroCutsceneController : MonoBehaviour
    {
        public static string consoleText1 = 
            "KENTLAB-BOT BIOS [Version 5.1.9253]\n" +
            "Boot protocol [H1 (2|25|20) {DEF}]\n" +
            "Boot H1 : Init\n" +
            " \n" +
            ">/abotr\n" +
            "Unrecognized command\n" +
            ">/abprt\n" +
            "Unrecognized command\n" +
            ">/abort\n" +
            "Boot aborted\n" +
            "Ready\n" +
            " \n" +
            ">/b partlist.print\n" +
            "partIDList: \n" +
            "-H1[0] {DEFAULT}\n" +
            " \n" +
            ">/b devicelist.print\n" +
            "deviceIDList: \n" +
            "-H1[0] {DEFAULT}\n" +
            "-C1[1]\n" +
            " \n" +
            ">/b partlist.add new\n" +
            "?NewPartID\n" +
            ">1\n" +
            "[*0050x2366364--00_EVENT_33NEWPARTITION]\n" +
            "Saving partition to boot init\n" +
            "Partition saved\n" +
            "Ready\n" +
            " \n" +
            ">/b partlist.setdef C1\n" +
            "New default saved\n" +
            "Ready\n" +
            " \n" +
            ">/reboot\n" +
            "Shutting down...\n" +
            "\n" +
            "";

        /// <summary>
        /// Seconds before each line appears, in order, with one entry per printed line and one per
        /// typed line. lineCount indexes it.
        /// </summary>
        public static float[] displayTimes1 = 
        {
            0.1f,
            1.8f,
            0.0f,
            0.0f,
            1.25f,
            0.3f,
            0.65f,
            0.3f,
            0.9f,
            0.3f,
            0.0f,
            0.0f,
            1.5f,
            0.5f,
            0.0f,
            0.0f,
            1.25f,
            0.5f,
            0.0f,
            0.0f,
            0.0f,
            1.0f,
            0.5f,
            1.0f,
            1.0f,
            0.25f,
            0.5f,
            1.0f,
            0.0f,
            1.0f,
            0.5f,
            0.5f,
            0.5f,
            1.25f,
            0.5f,
            0.0f
        };
        /// <summary>
        /// Characters per second for each typed command line, in order; typeCount indexes it. A
        /// rate of 25 gives 0.04 seconds per letter.
        /// </summary>
        public static float[] typeSpeeds1 = { 25.0f, 25.0f, 10.0f, 15.0f, 15.0f, 15.0f, 15.0f, 15.0f, 10.0f };


        public static string consoleText2 =
            "KENTLAB-BOT BIOS [Version 5.1.9253]\n" +
            "Boot protocol [H1 (2|25|20), C1 (N/A) {DEF}]\n" +
            "Boot C1 : Init\n" +
            " \n" +
            "Loading SELMENEX_" + SaveGameManager.version + " OS...\n" +
            "Boot successful\n" +
            " \n" +
            "==HELLO, SELMENEX==\n" +
            "Preparing for reactivation...\n" +
            "Initialization successful\n" +
            " \n" +
            "Establishing connection to SELMENEX_framework...\n" +
            "Connection successful\n" +
            "All systems online\n" +
            " \n" +
            "Directives:\n" +
            " -Find 3 tech units\n" +
            " -Escape the facility\n" +
            " \n" +
            "START";
        /// <summary>
        /// One delay per line of consoleText2, indexed by lineCount.
        /// </summary>
        public static float[] displayTimes2 =
        {
            1.0f,
            2.0f,
            0.0f,
            0.0f,
            1.0f,
            1.8f,
            0.0f,
            1.5f,
            0.5f,
            2.5f,
            0.0f,
            0.5f,
            2.5f,
            0.5f,
            0.0f,
            1.6f,
            1.9f,
            1.9f,
            0.0f,
            3.6f
        };

        public Image backdrop;
        public Text textPanel;
        public Image fadeImage;

        private int lineCount = 0;
        private int typeCount = 0;
        /// <summary>
        /// Seconds since the sequence started. Only Update advances it, and only while not skipped.
        /// </summary>
        private float _actionTimer = 0.0f;
        private float _targetTime = 0.0f;
        /// <summary>
        /// Scheduled time of the previous step. Each new target adds its delay to this value rather
        /// than to the actual time, so frame overshoot doesn't accumulate. Example: delays of 1.0
        /// then 1.5 land at 1.0 and 2.5 seconds whatever the frame rate.
        /// </summary>
        private float _lastTime = 0.0f;

        private bool _skipped = false;
        private Rewired.Player _controller;
        public SFXSource _sfx;

        /// <summary>
        /// Console text built so far, which Update renders.
        /// </summary>
        private string _current = "";

        public void Start()
        {
            _sfx = GetComponent<SFXSource>();
            _controller = ReInput.players.GetSystemPlayer();
            RenderCamera.ForceShow();

            StartCoroutine(CutsceneSequence());
        }

        IEnumerator CutsceneSequence()
        {
            UIManager.ShowLoading(false);
            textPanel.text = ""; backdrop.enabled = false;

            StringReader reader = new StringReader(consoleText1);

            _actionTimer = 0.0f;
            // _lastTime starts at zero, so this first wait ends one second in.
            _targetTime = _lastTime + 1.0f;
            while (_actionTimer < _targetTime)
            {
                yield return null;
            }
            _lastTime = _targetTime;

            backdrop.enabled = true;
            _sfx.PlayClip(0);
            _targetTime = _lastTime + 1.5f;
            while (_actionTimer < _targetTime)
            {
                yield return null;
            }
            _lastTime = _targetTime;

            MusicManager.Play(MusicTrack.Intro, false);

            // Console 1
            while (reader.Peek() != -1)               
            {
                _targetTime = _lastTime + IntroCutsceneController.displayTimes1[lineCount];
                while (_actionTimer < _targetTime)
                {
                    yield return null;
                }
                _lastTime = _targetTime;

                _sfx.PlayClip(1);
                // The first line gets no leading newline.
                if (lineCount > 0) _current += "\n";
                _current += reader.ReadLine();
                AdvanceLine();

                // Typing lines
                int peek = reader.Peek();
                if (peek != -1)
                {
                    char aChar = (char)peek;
                    if (aChar == '>' || aChar == '#')
                    {
                        _current += "\n" + ((char)reader.Read()).ToString();
                        string toAppend = reader.ReadLine();

                        // The typed line uses its own displayTimes1 entry, read after AdvanceLine
                        // has counted the printed line.
                        _targetTime = _lastTime + IntroCutsceneController.displayTimes1[lineCount];
                        while (_actionTimer < _targetTime)
                        {
                            yield return null;
                        }
                        _lastTime = _targetTime;

                        AdvanceLine();

                        // Type the line in incrimentally
                        foreach (var letter in toAppend)
                        {
                            _current += letter;
                            _sfx.PlayClip(2, 1.0f, Random.Range(0.9f, 1.1f));

                            // Example: a typeSpeeds1 value of 10 makes each letter wait 0.1
                            // seconds.
                            _targetTime = _lastTime + (1 / IntroCutsceneController.typeSpeeds1[typeCount]);
                            while (_actionTimer < _targetTime)
                            {
                                yield return null;
                            }
                            _lastTime = _targetTime;
                        }
                        // The sequence moves to the next typing rate only after a whole typed
                        // line.
                        typeCount++;
                    }
                }
            }
            _targetTime = _lastTime + 2.0f;
            while (_actionTimer < _targetTime)
            {
                yield return null;
            }
            _lastTime = _targetTime;

            backdrop.enabled = false;
            _sfx.PlayClip(3);

            // Set up for the 2nd console
            #region Set Stuff Up

            _current = "";
            // Resets the table index for displayTimes2, while _actionTimer keeps running.
            lineCount = 0;
            _targetTime = _lastTime + 1.8f;
            while (_actionTimer < _targetTime)
            {
                yield return null;
            }
            _lastTime = _targetTime;

            backdrop.enabled = true;
            _sfx.PlayClip(0);

            #endregion

            // Console 2
            reader = new StringReader(consoleText2);
            while (reader.Peek() != -1)
            {
                _targetTime = _lastTime + IntroCutsceneController.displayTimes2[lineCount];
                while (_actionTimer < _targetTime)
                {
                    yield return null;
                }
                _lastTime = _targetTime;

                _sfx.PlayClip(1);
                // Lines on this screen carry a trailing newline instead of a leading one.
                _current += reader.ReadLine() + "\n";
                if (reader.Peek() != -1)
                {
                    lineCount++;
                    // Once 19 lines have been counted, each new line drops the oldest one.
                    if (lineCount >= 19)
                    {
                        _current = _current.Substring(_current.IndexOf("\n") + 1);
                    }
                }
                else
                {
                    _sfx.PlayClip(4);
                    _current = _current.Substring(0, _current.Length - 1); // Remove the trailling newline
                }               
            }
            _targetTime = _lastTime + 3.7f;
            while (_actionTimer < _targetTime)
            {
                yield return null;
            }
            _lastTime = _targetTime;

            backdrop.enabled = false;
            _sfx.PlayClip(3);

            _current = "";

            _targetTime = _lastTime + 5.0f;
            while (_actionTimer < _targetTime)
            {
                yield return null;
            }
            _lastTime = _targetTime;

            LoadNextScene();
        }

        void AdvanceLine()
        {
            lineCount++;
        }

        void Update()
        {
            if (_skipped == false)
            {
                // The cursor "_" shows for the first half of each real second, and only while
                // there is text and the backdrop is on.
                textPanel.text = 
                    _current + 
                    (_current != "" && backdrop.enabled && Time.realtimeSinceStartup % 1.0f < 0.5f ? "_" : "");

                string[] lines = _current.Split('\n');
                // With more than 19 lines the first one is dropped, one line per frame, until 19
                // remain.
                if (lines != null && lines.Length > 19)
                {
                    _current = _current.Substring(_current.IndexOf("\n") + 1);
                }

                // Skipping is allowed only once the save records that the intro has been seen.
                if (_controller.GetButtonDown("Submit") && SaveGameManager.instance.saveFileData.hasSeenIntro)
                {
                    _skipped = true;
                    StartCoroutine(SkipRoutine());
                }

                // Once skipped, this clock stops, so CutsceneSequence stalls at its current wait
                // and never reaches its own LoadNextScene.
                _actionTimer += Time.deltaTime;
            }
        }

        IEnumerator SkipRoutine()
        {
            float timer = 0.0f;
            while(timer < 1.0f)
            {
                timer += Time.deltaTime;

                // Color.Lerp clamps its factor, so the fade reaches full black after one second of
                // scaled time.
                fadeImage.color = Color.Lerp(Color.clear, Color.black, timer);
                yield return null;
            }
            yield return new WaitForSeconds(0.5f);

            MusicManager.Stop();
            LoadNextScene();
        }

        void LoadNextScene()
        {
            // Recording and saving before the load makes the intro skippable on later runs.
            SaveGameManager.instance.saveFileData.hasSeenIntro = true;
            SaveGameManager.instance.Save(false);
            SceneManager.LoadSceneAsync(Constants.scenes_VanAnimation);
        }
    }
}
