/*
 * Runs a hub door that leads into a level. It reads the active save slot to decide whether the
 * door is unlocked or new, what best time to show and which collectible icons are lit, and it
 * refreshes that state whenever the save manager raises its save event. While the player stands in
 * the interaction zone it shows a speech bubble and, if the player has too few chips, a hint
 * giving the shortfall. Interacting runs StartLevel, which jumps the player into the door, pulls
 * them along the exit points, fades out and loads the level; `_coroutineControl` keeps Update from
 * reopening the bubble during that run. ExitSequence places the player at this door and fades the
 * scene in after a scene load.
 */
using System.Collections;

using System.Collections.Generic;

using System.Linq;

using UnityEngine;

using TMPro;

using UnityEngine.Events;

using Selmenex.Utilities;



namespace Selmenex

{

    [RequireComponent(typeof(PlayerTrigger))]

    public class LevelEntrance : Interactable, ILevelEntrance

    {

        /// <summary>
        /// Scene name of the level. It is also turned into a level ID for save lookups and is shown
        /// on levelText with underscores as spaces, in upper case.
        /// </summary>
        public string level;

        /// <summary>
        /// Chip total across the whole save slot that is needed before the door opens; it is
        /// compared against totalChipsCollect.
        /// </summary>
        public int requiredChips;

        public SpeechBubble speechBubble;

        /// <summary>
        /// Visited in array order during the entry animation. When the array is empty the player
        /// just rises for 0.75 s instead.
        /// </summary>
        public Transform[] exitPoints;

        /// <summary>
        /// When true the music keeps playing through the level start instead of fading out.
        /// </summary>
        public bool preserveMusic;

        public TextMeshPro levelText;

        public TextMeshPro timeText;

        /// <summary>
        /// Children named "techunit" or after this level's special collectable types are shown and
        /// tinted by save progress; Awake hides all other children.
        /// </summary>
        public Transform collectiblesContainer;



        private Animator _animator;



        private CameraZone _corridorCameraZone;



        private Rewired.Player _controller;



        private TextMeshPro _text;

        /// <summary>
        /// Set for the whole StartLevel run so that Update does not reshow the bubble or hint while
        /// the player is being pulled in.
        /// </summary>
        private bool _coroutineControl;



        #region Setup

        protected override void Awake()

        {

            base.Awake();



            _controller = Rewired.ReInput.players.GetSystemPlayer();



            // Entering and leaving the trigger zone show and hide the bubble and the chip hint.
            _interactionZone.OnPlayerEnter += OnPlayerEnter;

            _interactionZone.OnPlayerExit += OnPlayerExit;



            _text = GetComponentInChildren<TextMeshPro>();

            _animator = GetComponent<Animator>();



            if (_text)

            {

                // Digit zeros are drawn as the letter O, so a requirement of 10 shows as "1O".
                _text.text = requiredChips.ToString().Replace('0', 'O');

            }



            if (SaveGameManager.instance)

            {

                // Keeps the door's state current whenever the game saves; OnDestroy removes this
                // handler again.
                SaveGameManager.instance.onSave += SyncWithSave;

            }



            if (collectiblesContainer)

            {

                string[] enumStrings = new string[0];

                string levelID = SaveConstants.SceneNameToLevelID(level);

                if (SaveConstants.allCollectablesByLevelID.TryGetValue(levelID, out List<SpecialCollectableType> enumTypes))

                {

                    // Collectable type names are lowercased so they match the child object names.
                    // When the level has no entry, only the techunit child stays visible.
                    enumStrings = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(enumTypes, c => c.ToString().ToLowerInvariant()));

                }



                foreach (Transform child in collectiblesContainer)

                {

                    if (child.name == "techunit" || enumStrings.Contains(child.name))

                    {

                        child.gameObject.SetActive(true);

                    }

                    else

                    {

                        child.gameObject.SetActive(false);

                    }

                }

            }



            // Runs once now so the door is correct even before any save event fires.
            SyncWithSave();





            onInteract.AddListener(OnInteract);



            if (levelText)

            {

                // For example, a level "mine_shaft" is shown as "MINE SHAFT".
                levelText.text = level.Replace('_', ' ').ToUpper();

            }

        }



        /// <summary>
        /// Reads the active slot and sets the door animator, the best-time text and the collectible
        /// tints. With no active slot it changes nothing.
        /// </summary>
        private void SyncWithSave()

        {

            SaveSlotData slot = SaveGameManager.activeSlot;

            string currentLevelKey = SaveConstants.SceneNameToLevelID(level);



            if (slot != null)

            {

                // "Enabled" is set once the slot's chip total reaches requiredChips, e.g. 12
                // collected against 10 required. "New" stays set while the slot has no result
                // stored for this level.
                _animator.SetBool("Enabled", slot.totalChipsCollect >= requiredChips);

                _animator.SetBool("New", !slot.levelResults.ContainsKey(currentLevelKey));

            }



            if (slot == null) return;



            // `result` stays in scope after this if. When the lookup fails it is null, and the
            // techunit check below relies on that.
            if (slot.levelResults.TryGetValue(currentLevelKey, out LevelResults result))

            {

                if (timeText)

                {

                    // A best time of zero or less counts as no finished run: it dims the text to
                    // half alpha and leaves the text unchanged. A positive time is formatted as
                    // minutes and seconds, e.g. 75.4 s shows as 01:15.
                    if (result.bestTime > 0)

                    {

                        System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(result.bestTime);

                        timeText.text = timeSpan.ToString(@"mm\:ss");

                        timeText.color = Color.black;

                    }

                    else

                    {

                        timeText.color = new Color(0, 0, 0, 0.5f);

                    }

                }

            }



            if (collectiblesContainer)

            {

                SaveSlotData slotData = SaveGameManager.activeSlot;

                // Alpha 145 of 255, about 57% opacity, marks a collectible not yet gained.
                Color blank = new Color32(0, 0, 0, 145);



                SaveConstants.allCollectablesByLevelID.TryGetValue(currentLevelKey, out List<SpecialCollectableType> enumTypes);



                foreach (Transform child in collectiblesContainer)

                {

                    // Only children that Awake left active are tinted.
                    if (child.gameObject.activeSelf)

                    {

                        SpriteRenderer renderer = child.GetComponent<SpriteRenderer>();

                        if (child.name == "techunit")

                        {

                            // For level IDs containing "B", the techunit lights once a positive
                            // best time exists. For other levels it lights when chip ID 99 is
                            // recorded for this level.
                            if (currentLevelKey.Contains("B"))

                            {

                                if (result != null && result.bestTime > 0)

                                {

                                    renderer.color = Color.white;

                                }

                                else

                                {

                                    renderer.color = blank;

                                }

                            }

                            else

                            {

                                if (slotData.chipsCollected.TryGetValue(currentLevelKey, out List<int> chipIDs) && chipIDs.Contains(99))

                                {

                                    renderer.color = Color.white;

                                }

                                else

                                {

                                    renderer.color = blank;

                                }

                            }

                        }

                        else

                        {

                            // Names are parsed case-insensitively, so the lowercased names set up
                            // in Awake match. The child lights when the slot lists this level
                            // under that collectable type.
                            System.Enum.TryParse(child.name, true, out SpecialCollectableType enumType);



                            if (slotData.specialCollectables.TryGetValue(enumType, out List<string> levels) && levels.Contains(currentLevelKey))

                            {

                                renderer.color = Color.white;

                            }

                            else

                            {

                                renderer.color = blank;

                            }

                        }

                    }

                }

            }

        }



        private void OnPlayerEnter()

        {

            if (speechBubble)

            {

                speechBubble.Show();

            }



            TryShowHint();

        }



        private void OnPlayerExit()

        {

            if (speechBubble)

            {

                speechBubble.Hide();

            }



            // Hides whatever tutorial text the HUD shows, including a hint set by TryShowHint.
            UI.UIManager.instance.HUD.HideTutorial();

        }



        /// <summary>
        /// Only hints when a slot exists and is short of chips. For example, 7 of 10 gives "You
        /// need 3 more chips to enter", and a shortfall of one uses the singular "chip".
        /// </summary>
        private void TryShowHint()

        {

            SaveSlotData slot = SaveGameManager.activeSlot;

            if (slot != null && slot.totalChipsCollect < requiredChips)

            {

                int missingChips = requiredChips - slot.totalChipsCollect;

                string word = missingChips > 1 ? "chips" : "chip";

                UI.UIManager.instance.HUD.ShowTutorial("You need " + missingChips + " more " + word + " to enter");

            }

        }



        #endregion



        #region Update



        [ExecuteInEditMode]

        private void Update()

        {

            if (_coroutineControl) return;



            // Re-shows the bubble and hint on any frame where the player is in the zone, no dialog
            // is open and the bubble is hidden, so both return after a dialog closes. Without a
            // speech bubble, the hint is pushed on every such frame.
            if (_interactionZone && _interactionZone.playerIsPresent && !UI.UIManager.instance.dialogPanel.showing)

            {

                if (!speechBubble || !speechBubble.showing)

                {

                    if (speechBubble)

                    {

                        speechBubble.Show();

                    }

                    TryShowHint();

                }

            }

        }

        #endregion



        #region Opening / Closing



        public void OnInteract()

        {

            // Interaction is ignored while a dialog is open.
            if (UI.UIManager.instance.dialogPanel.showing) return;



            SaveSlotData slot = SaveGameManager.activeSlot;



            // With no active slot there is no chip check, so entry is allowed.
            if (slot == null || slot.totalChipsCollect >= requiredChips)

            {

                StartCoroutine(StartLevel());

                speechBubble.Hide();

            }

        }



        /// <summary>
        /// Entry animation: opens the door, jumps the player into it along a Bezier curve, closes
        /// the door, then pulls the player away and fades out before loading the level.
        /// `_coroutineControl` is only cleared after LoadLevel returns.
        /// </summary>
        public IEnumerator StartLevel()

        {

            _coroutineControl = true;

            Player player = Player.instance;

            UI.UIManager.ShowHUD(false, false);

            // Turns the player to face the door.
            player.SetFacing(player.transform.position.x < transform.position.x);



            player.DisableInput();

            if (!preserveMusic)

            {

                MusicManager.FadeOut(true);

            }



            _animator.SetBool("Open", true);

            // The jump only starts once this wait ends, so the door has had time to open before
            // the player moves.
            yield return new WaitForSeconds(0.6666667f);



            // Control points 1.5 units above the player and 1.5 units above the door make an arc
            // that rises first and then drops onto the door's position.
            BezierCurve fakeJump = new BezierCurve();

            fakeJump.p0 = player.transform.position;

            fakeJump.p1 = fakeJump.p0 + Vector2.up * 1.5f;

            fakeJump.p2 = (Vector2)transform.position + Vector2.up * 1.5f;

            fakeJump.p3 = transform.position;



            player.DisablePhysics();



            SpriteRenderer playerSprite = player.GetComponent<SpriteRenderer>();

            Animator playerAnimator = player.GetComponent<Animator>();

            float t = 0;

            float time = 0.4f;

            player.PlayClipByIndex(0);

            playerAnimator.SetBool("OnGround", false);

            player.SetFacing(transform.position.x > player.transform.position.x);

            while (t < time)

            {

                t += Time.deltaTime;

                Vector2 position = fakeJump.CalculatePoint(TweenTools.SmoothStep(t / time));

                // "Vert" is +1 while the player is above the door and -1 while below it.
                playerAnimator.SetFloat("Vert", Mathf.Sign(position.y - transform.position.y));



                player.transform.position = position;



                // Past 70% of the 0.4 s jump, the sprite moves to the "BehindPlayer" sorting layer
                // with order 1 and stays there for the rest of the sequence.
                if (t / time > 0.7f)

                {

                    playerSprite.sortingLayerName = "BehindPlayer";

                    playerSprite.sortingOrder = 1;

                }



                yield return null;

            }

            playerAnimator.SetFloat("Vert", 0f);

            playerAnimator.SetBool("PauseTransitions", false);



            playerAnimator.SetBool("OnGround", true);

            _animator.SetBool("Open", false);

            // The door closes, and the player waits inside for 0.6 s.
            yield return new WaitForSeconds(0.6f);



            // Faces the last exit point when there is one.
            if (exitPoints.Length != 0)
            {
                player.SetFacing(exitPoints[exitPoints.Length - 1].position.x > player.transform.position.x);
            }

            playerAnimator.SetBool("OnGround", false);

            playerAnimator.SetFloat("Vert", 1f);

            t = 0;

            // The player is raised one unit before being pulled along.
            player.transform.position += Vector3.up * 1;

            // vacSpeed starts at 2 and grows by 20 per second, so after half a second the player
            // moves at 12 units per second.
            float vacSpeed = 2;

            if (exitPoints.Length != 0)

            {

                foreach (Transform point in exitPoints)

                {

                    // MoveTowards never overshoots, so each point is reached exactly; the loop
                    // then ends and the next point begins.
                    while (player.transform.position != point.position)

                    {

                        vacSpeed += 20 * Time.deltaTime;

                        player.transform.position = Vector3.MoveTowards(player.transform.position, point.position, vacSpeed * Time.deltaTime);

                        yield return null;

                    }

                }

            }

            else

            {

                // With no exit points, the player rises for 0.75 s at the same accelerating speed.
                while (t < 0.75)

                {

                    t += Time.deltaTime;

                    vacSpeed += 20 * Time.deltaTime;

                    player.transform.position += Vector3.up * vacSpeed * Time.deltaTime;

                    yield return null;

                }

            }



            // The level loads only after the fade has had a full second to run.
            RenderCamera.FadeOut();

            yield return new WaitForSeconds(1f);



            LevelController.instance.LoadLevel(level);

            _coroutineControl = false;

        }

        #endregion



        public void PlayerExitOnSceneLoad()

        {

            StartCoroutine(ExitSequence());

        }



        /// <summary>
        /// Places the player on this door, hidden and frozen, and fades in. It shows the sprite
        /// after 0.5 s, returns control 0.5 s later and then unpauses the level. The nearest
        /// CameraZone by squared distance is found once and cached; the scene needs at least one
        /// CameraZone because the search starts from the first one found.
        /// </summary>
        private IEnumerator ExitSequence()

        {

            if (!_corridorCameraZone)

            {

                CameraZone[] cameraZones = FindObjectsOfType<CameraZone>();

                CameraZone closestCameraZone = cameraZones[0];

                for (int i = 1; i < cameraZones.Length; i++)

                {

                    if (Vector3.SqrMagnitude(cameraZones[i].transform.position - transform.position) < Vector3.SqrMagnitude(closestCameraZone.transform.position - transform.position))

                    {

                        closestCameraZone = cameraZones[i];

                    }

                }

                _corridorCameraZone = closestCameraZone;

            }



            TargetCamera.instance.SetCameraBounds(_corridorCameraZone.bounds);

            Player.instance.DisableInput();

            Player.instance.DisablePhysics();

            Player.instance.DisableSprite();



            Vector3 playerPos = transform.position;

            // Keeps the player's own z, so only x and y come from the door.
            playerPos.z = Player.instance.transform.position.z;

            Player.instance.transform.position = playerPos;

            RenderCamera.FadeIn();

            yield return new WaitForSeconds(0.5f);



            Player.instance.EnableSprite();

            yield return new WaitForSeconds(0.5f);



            Player.instance.EnableInput();

            Player.instance.EnablePhysics();



            LevelController.instance.paused = false;

        }



        /// <summary>
        /// Removes the save callback added in Awake, so a destroyed door is no longer synced.
        /// </summary>
        private void OnDestroy()

        {

            if (SaveGameManager.instance)

            {

                SaveGameManager.instance.onSave -= SyncWithSave;

            }

        }

    }

}
