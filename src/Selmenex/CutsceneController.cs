/*
 * Runs cutscenes as coroutines through one scene-wide instance. StartCutscene stops any running
 * cutscene, records the new one as activeCutscene and starts ProcessCutscene. ProcessCutscene
 * applies the pause, input and letterbox flags, then runs each ScriptedEvent to completion through
 * HandleEvent, and finally restores time, camera and input and invokes onComplete. HandleEvent
 * dispatches on the event type to the NPC, Player, camera, UI, audio and scene managers, and
 * yields only where an event is told to wait. activeCutscene stays set until two frames after
 * completion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Selmenex.UI;
using Selmenex.Utilities;
using Rewired;

namespace Selmenex
{
    public class CutsceneController : MonoBehaviour
    {
        public static CutsceneController instance;

        public Cutscene activeCutscene;
        /// <summary>
        /// True from StartCutscene until the last step of ProcessCutscene clears activeCutscene.
        /// </summary>
        public bool showing { get { return activeCutscene != null; } }

        /// <summary>
        /// Inspector switch: when set, it replays activeCutscene once and then clears itself.
        /// </summary>
        public bool test;

        ScriptedEvent[] _eventArray;
        bool _showing;
        /// <summary>
        /// These handles to the cutscene routine and the current event routine are kept so a new
        /// cutscene can stop both.
        /// </summary>
        IEnumerator _mainroutine;
        IEnumerator _subroutine;

        void Awake ()
        {
            // A later duplicate destroys its own object, so the first controller stays registered
            // as the instance.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }

        void Update ()
        {
            if (test && !_showing)
            {
                test = false;
                StartCutscene(activeCutscene);
            }
        }

        public void StartCutscene (Cutscene cutscene)
        {
            // Stopping both routines abandons the old cutscene midway, so its closing steps in
            // ProcessCutscene never run.
            if (_mainroutine != null) StopCoroutine(_mainroutine);
            if (_subroutine != null) StopCoroutine(_subroutine);

            Debug.Log($"Playing cutscene: \"{cutscene.id}\"");

            // The interrupted cutscene would have re-enabled input at its end. Doing it here keeps
            // input from staying off, and the new cutscene may then disable it again.
            if (activeCutscene != null && activeCutscene.enableInputOnFinish)
            {
                Player.instance.EnableInput();
            }

            activeCutscene = cutscene;

            _eventArray = cutscene.events;
            _showing = true;

            _mainroutine = ProcessCutscene();
            StartCoroutine(_mainroutine);
        }

        IEnumerator ProcessCutscene ()
        {
            // The bounds are captured before any event moves the camera, so the camera can return
            // to them when the cutscene sets no bounds of its own.
            Bounds? previousBounds = TargetCamera.instance.activeBounds;

            if (activeCutscene.pauseGame)
            {
                // While time scale is zero, scaled waits stall. That is why Wait events and the
                // dialog countdown below use unscaled time.
                Time.timeScale = 0.0f;
            }

            if (activeCutscene.disableInput)
            {
                Player.instance.DisableInput();
            }

            // Any open speech bubbles are hidden so they don't stay on screen during the cutscene.
            SpeechBubble[] speechBubbles = FindObjectsOfType<SpeechBubble>();
            foreach (var speechBubble in speechBubbles)
            {
                speechBubble.ForceHide();
            }

            if (activeCutscene.letterbox)
            {
                UIManager.Letterbox();
            }

            for (int i = 0; i < _eventArray.Length; i++)
            {
                ScriptedEvent cutsceneEvent = _eventArray[i];

                if (_subroutine != null) StopCoroutine(_subroutine);
                _subroutine = HandleEvent(cutsceneEvent);
                // Yielding on the started coroutine makes each event finish before the next one
                // starts. An event that does not wait still takes one frame.
                yield return StartCoroutine(_subroutine);
            }

            if (activeCutscene.pauseGame)
            {
                // Time scale is set back to 1, not to whatever value it had before the cutscene.
                Time.timeScale = 1.0f;
            }

            if (activeCutscene.letterbox)
            {
                UIManager.ReleaseLetterbox();
            }

            // The first argument is the time and the second the level, as in the Zoom event below,
            // so the zoom eases back to level 1 over one second.
            RenderCamera.Zoom(1.0f, 1.0f);

            // The camera target after the cutscene is chosen in priority order: the cutscene's
            // onCompleteBounds, then the bounds captured at the start, then plain player follow.
            // bypassCameraReset applies the bounds without FollowPlayer. With bypassCameraReset
            // set and no bounds from either source, the camera stays where the events left it.
            if (activeCutscene.onCompleteBounds)
            {
                if (activeCutscene.bypassCameraReset)
                {
                    TargetCamera.instance.SetCameraBounds(activeCutscene.onCompleteBounds.bounds);
                }
                else
                {
                    TargetCamera.instance.FollowPlayer(activeCutscene.onCompleteBounds.bounds);
                }
            }
            else if (previousBounds != null)
            {
                if (activeCutscene.bypassCameraReset)
                {
                    TargetCamera.instance.SetCameraBounds(previousBounds.Value, AnimationCurve.EaseInOut(0, 0, 1, 1));
                }
                else
                {
                    TargetCamera.instance.FollowPlayer(previousBounds.Value);
                }
            }
            else
            {
                if (!activeCutscene.bypassCameraReset)
                {
                    TargetCamera.instance.FollowPlayer();
                }
            }


            Debug.Log("Cutscene on complete");
            if (activeCutscene.onComplete != null)
            {
                activeCutscene.onComplete.Invoke();
            }

            // Input is re-enabled only after the end of the frame in which onComplete runs.
            yield return new WaitForEndOfFrame();

            if (activeCutscene.enableInputOnFinish)
            {
                Player.instance.EnableInput();
            }

            // One more frame passes before activeCutscene clears, so showing stays true through
            // that frame.
            yield return null;

            activeCutscene = null;
        }

        /// <summary>
        /// Runs a single event. It waits only for Wait events and for dialogue or moves flagged
        /// waitForFinish, and every branch ends with one extra frame.
        /// </summary>
        IEnumerator HandleEvent(ScriptedEvent cutsceneEvent)
        {
            ScriptedEvent.CameraInfo camInfo;
            ScriptedEvent.AudioInfo audInfo;

            switch (cutsceneEvent.type)
            {
                case ScriptedEventType.Wait:
                    // Real time is used so the wait still ends while pauseGame holds the time
                    // scale at zero.
                    yield return new WaitForSecondsRealtime(cutsceneEvent.waitInfo.waitTime);
                    break;
                case ScriptedEventType.NPC:
                    ScriptedEvent.NPCInfo npcInfo = cutsceneEvent.npcInfo;
                    switch (npcInfo.actionType)
                    {
                        case ScriptedEvent.NPCActionType.Speak:
                            foreach (var item in npcInfo.dialogue)
                            {
                                // Dialogue started here never pauses the game itself. The player
                                // may dismiss it only when no auto-dismiss time is set.
                                item.pauseGame = false;
                                item.allowDismissal = (npcInfo.autoDismissTime == 0.0f);
                            }
                            // Without a target NPC nothing is spoken, but the loop below still
                            // waits on any dialog panel that is already showing.
                            if (npcInfo.target)
                            {
                                npcInfo.target.Speak(npcInfo.dialogue);
                            }

                            // Example: with autoDismissTime 2, ForceHide is called two unscaled
                            // seconds after the panel reports IsFinished. With 0 the countdown
                            // never runs, so the loop waits for the player to dismiss the panel.
                            float speechTimer = npcInfo.autoDismissTime;
                            while (npcInfo.waitForFinish && UIManager.instance.dialogPanel.showing)
                            {
                                yield return null;

                                // The auto-dismiss countdown starts only after the text has fully
                                // shown, in real time as the cutscene may hold time still.
                                if (UIManager.instance.dialogPanel.IsFinished && speechTimer > 0.0f)
                                {
                                    speechTimer -= Time.unscaledDeltaTime;

                                    if (speechTimer <= 0.0f)
                                    {
                                        speechTimer = npcInfo.autoDismissTime;
                                        UIManager.instance.dialogPanel.ForceHide();
                                    }
                                }
                            }
                            break;
                        case ScriptedEvent.NPCActionType.Emote:
                            npcInfo.target.SetEmotion(npcInfo.emotion);
                            break;
                        case ScriptedEvent.NPCActionType.Move:
                            // The completion callback clears this flag. The loop below waits on it
                            // only when waitForFinish is set.
                            bool moving = true;
                            // A move target takes precedence over moveVector.
                            if (npcInfo.moveTarget)
                            {
                                npcInfo.target.MoveToTarget(npcInfo.moveTarget, npcInfo.moveSpeed, () =>
                                {
                                    moving = false;
                                }, 0.0f);
                            }
                            else
                            {
                                npcInfo.target.Move(npcInfo.moveVector, npcInfo.moveSpeed, () =>
                                {
                                    moving = false;
                                }, 0.0f);
                            }
                            while (npcInfo.waitForFinish && moving) yield return null;
                            break;
                        case ScriptedEvent.NPCActionType.AnimatorTrigger:
                            npcInfo.target.SetTrigger(npcInfo.animTrigger);
                            break;
                        case ScriptedEvent.NPCActionType.Teleport:
                            npcInfo.target.Teleport(npcInfo.teleportVector);
                            break;
                        case ScriptedEvent.NPCActionType.SetFacing:
                            npcInfo.target.SetFacing(npcInfo.facingRight);
                            break;
                        default:
                            break;
                    }
                    break;
                case ScriptedEventType.UnityEvent:
                    cutsceneEvent.unityEventInfo.unityEvent.Invoke();
                    break;

                case ScriptedEventType.Camera:
                    camInfo = cutsceneEvent.cameraInfo;
                    switch (camInfo.actionType)
                    {
                        case ScriptedEvent.CameraActionType.Focus:
                            // Focus is chosen in this order: follow the player if the target is
                            // the player, follow the target if follow is set, otherwise focus on a
                            // fixed point at the target's position. With no target, targetVector
                            // is the point. Every choice eases over focusTime.
                            Vector2 focusPoint = camInfo.targetVector;
                            if (camInfo.targetTransform != null)
                            {
                                if (camInfo.targetTransform == Player.instance.transform)
                                {
                                    TargetCamera.instance.FollowPlayer(AnimationCurve.EaseInOut(0, 0, 1, 1), camInfo.focusTime);
                                    // This break leaves the action switch, skipping the
                                    // fixed-point focus below.
                                    break;
                                }

                                if (camInfo.follow)
                                {
                                    TargetCamera.instance.FollowTarget(camInfo.targetTransform, AnimationCurve.EaseInOut(0, 0, 1, 1), camInfo.focusTime);
                                    break;
                                }
                                else
                                {
                                    focusPoint = camInfo.targetTransform.position;
                                }
                            }

                            TargetCamera.instance.FocusAtPosition(focusPoint, AnimationCurve.EaseInOut(0, 0, 1, 1), camInfo.focusTime);

                            break;
                        case ScriptedEvent.CameraActionType.Shake:
                            TargetCamera.instance.Shake(camInfo.shakeDuration, camInfo.shakeStrength);
                            break;
                        case ScriptedEvent.CameraActionType.Transition:
                            // fadeIn selects the In direction; otherwise the transition runs Out.
                            if (camInfo.fadeIn)
                            {
                                RenderCamera.Transition(camInfo.transitionType, TransitionDirection.In, camInfo.allowLoadingAnim);
                            }
                            else
                            {
                                RenderCamera.Transition(camInfo.transitionType, TransitionDirection.Out, camInfo.allowLoadingAnim);
                            }
                            break;
                        case ScriptedEvent.CameraActionType.Letterbox:
                            if (camInfo.letterbox)
                            {
                                UIManager.Letterbox();
                            }
                            else
                            {
                                UIManager.ReleaseLetterbox();
                            }
                            break;
                        case ScriptedEvent.CameraActionType.Zoom:
                            RenderCamera.Zoom(camInfo.zoomTime, camInfo.zoomLevel);
                            break;
                        case ScriptedEvent.CameraActionType.HUD:
                            UIManager.ShowHUD(camInfo.showHUD, false);
                            break;
                        default:
                            break;
                    }
                    break;
                case ScriptedEventType.Player:
                    ScriptedEvent.PlayerInfo playerInfo = cutsceneEvent.playerInfo;
                    switch (playerInfo.actionType)
                    {
                        case ScriptedEvent.PlayerActionType.Jump:
                            Player.instance.ScriptedJump(playerInfo.jumpVector, true);
                            break;

                        case ScriptedEvent.PlayerActionType.Move:
                            bool moving = true;
                            if (playerInfo.moveTarget)
                            {
                                Player.instance.ScriptedWalk(playerInfo.moveTarget.position, playerInfo.moveSpeed, () =>
                                {
                                    moving = false;
                                }, 0.0f);
                            }
                            else
                            {
                                // Here moveVector is relative to the player. Example: from
                                // position (5, 1), a vector of (2, 0) walks the player to (7, 1).
                                Player.instance.ScriptedWalk(playerInfo.moveVector + (Vector2)Player.instance.transform.position, playerInfo.moveSpeed, () =>
                                {
                                    moving = false;
                                }, 0.0f);
                            }
                            while (playerInfo.waitForFinish && moving)
                            {
                                yield return null;
                            }
                            break;
                        case ScriptedEvent.PlayerActionType.Face:
                            Player.instance.SetFacing(playerInfo.faceRight);
                            break;
                        case ScriptedEvent.PlayerActionType.AnimatorTrigger:
                            // The trigger name "ForceJump" calls ForceJump instead of setting an
                            // animator trigger.
                            if (playerInfo.animTrigger == "ForceJump")
                            {
                                Player.instance.ForceJump();
                            }
                            else
                            {
                                Player.instance.SetAnimTrigger(playerInfo.animTrigger);
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case ScriptedEventType.Audio:
                    audInfo = cutsceneEvent.audioInfo;
                    switch (audInfo.audioAction)
                    {
                        case ScriptedEvent.AudioActionType.PlaySFX:
                            // Plays with fixed volume and pitch arguments of 1.
                            AudioManager.instance.PlayOneShot(audInfo.soundEffect, 1.0f, 1.0f);
                            break;
                        case ScriptedEvent.AudioActionType.PlayMusic:
                            // Without fade the track starts at once and loop is applied. The fade
                            // path passes only the track.
                            if (audInfo.fade)
                            {
                                MusicManager.FadeToTrack(audInfo.track);
                            }
                            else
                            {
                                MusicManager.Play(audInfo.track, audInfo.loop);
                            }
                            break;
                        case ScriptedEvent.AudioActionType.StopMusic:
                            if (audInfo.fade)
                            {
                                MusicManager.FadeOut(true);
                            }
                            else
                            {
                                MusicManager.Stop();
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                case ScriptedEventType.Scene:
                    SceneManager.LoadSceneAsync(cutsceneEvent.sceneInfo.targetScene);
                    // Beyond what the note says, this also ends ProcessCutscene. Everything after
                    // the event loop is then skipped: time scale, letterbox, camera reset,
                    // onComplete and input restoration.
                    StopAllCoroutines(); // This stops the cutsceen from working if not done
                    break;
                case ScriptedEventType.TimeScale:
                    // This value stays in effect after the cutscene, unless pauseGame is set, in
                    // which case the end step sets it back to 1.
                    Time.timeScale = cutsceneEvent.timeScaleInfo.newTimeScale;
                    break;
                default:
                    break;
            }

            // Gives every event a minimum length of one frame.
            yield return null;
        }

        public void OnDestroy ()
        {
            // Only the registered instance clears the static field, so destroying a rejected
            // duplicate leaves it intact.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
