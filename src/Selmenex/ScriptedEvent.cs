/*
 * Describes one cutscene step as a tagged record. type selects which nested info block
 * CutsceneController.HandleEvent reads, and the other blocks are ignored. Every block is created
 * up front, so each one holds its field defaults whatever the type.
 */
using System;
using Selmenex.UI;
using Selmenex.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    [Serializable]
    public class ScriptedEvent
    {

        public enum CameraActionType
        {
            Focus,
            Shake,
            Transition,
            Letterbox,
            Zoom,
            HUD
        }

        public enum NPCActionType
        {
            Speak,
            Emote,
            Move,
            AnimatorTrigger,
            Teleport,
            SetFacing
        }

        public enum PlayerActionType
        {
            Move,
            Jump,
            Face,
            AnimatorTrigger
        }

        public enum AudioActionType
        {
            PlaySFX,
            PlayMusic,
            StopMusic
        }

        [Serializable]
        public class WaitInfo
        {
            /// <summary>
            /// Measured in unscaled seconds.
            /// </summary>
            public float waitTime = 1.0f;
        }

        [Serializable]
        public class CameraInfo
        {
            public CameraActionType actionType;
            /// <summary>
            /// When set, this overrides targetVector. If it is the player's transform, the camera
            /// follows the player instead.
            /// </summary>
            public Transform targetTransform;
            public Vector2 targetVector;
            public bool follow;
            /// <summary>
            /// Seconds for the camera to ease to its focus target.
            /// </summary>
            public float focusTime = 1.0f;
            public float shakeStrength = 0.25f;
            public float shakeDuration = 0.50f;
            public TransitionType transitionType;
            public bool fadeIn;
            public bool allowLoadingAnim;
            public bool showHUD;
            /// <summary>
            /// Used by the Letterbox action: true applies the letterbox and false releases it.
            /// </summary>
            public bool letterbox = true;
            public float zoomLevel = 1.0f;
            public float zoomTime = 1.0f;
        }

        [Serializable]
        public class NPCInfo
        {
            public NPCActionType actionType;
            public NPC target;
            /// <summary>
            /// Zero leaves dismissal to the player. Above zero, the dialog is hidden that many
            /// unscaled seconds after its text finishes.
            /// </summary>
            public float autoDismissTime = 0.0f;
            public DialogConfig[] dialogue;

            public NPCEmotion emotion;
            /// <summary>
            /// Passed to the NPC's Move as given, and used only when moveTarget is null.
            /// </summary>
            public Vector2 moveVector;
            public Transform moveTarget;
            public Vector2 teleportVector;

            /// <summary>
            /// When false, Speak and Move go on without waiting for the dialog or the move to end.
            /// </summary>
            public bool waitForFinish = true;
            public float moveSpeed = 1.0f;
            public string animTrigger = "";
            public bool facingRight = true;

        }

        [Serializable]
        public class PlayerInfo
        {
            public PlayerActionType actionType;
            /// <summary>
            /// An offset from the player's position at the moment the event runs. It is ignored
            /// when moveTarget is set.
            /// </summary>
            public Vector2 moveVector;
            public Transform moveTarget;
            public Vector2 jumpVector;
            public bool faceRight;
            public bool waitForFinish = true;
            public float moveSpeed = 1.0f;
            /// <summary>
            /// The name "ForceJump" calls Player.ForceJump instead of setting an animator trigger.
            /// </summary>
            public string animTrigger = "";
        }

        [Serializable]
        public class UnityEventInfo
        {
            public UnityEvent unityEvent;
        }

        [Serializable]
        public class AudioInfo
        {
            public AudioActionType audioAction;
            public AudioClip soundEffect;
            public float volume = 1.0f;

            public MusicTrack track;
            /// <summary>
            /// Used only when fade is off, because fading to a track passes no loop flag.
            /// </summary>
            public bool loop = true;
            /// <summary>
            /// For StopMusic, this chooses a fade-out rather than an immediate stop.
            /// </summary>
            public bool fade = true;
        }

        [Serializable]
        public class SceneInfo
        {
            /// <summary>
            /// Name of the scene to load asynchronously. Loading it also stops all of the
            /// controller's coroutines.
            /// </summary>
            public string targetScene = "";
        }

        [Serializable]
        public class TimeScaleInfo
        {
            /// <summary>
            /// Written directly to Time.timeScale.
            /// </summary>
            public float newTimeScale = 1.0f;
        }

        public ScriptedEventType type;
        public WaitInfo waitInfo = new WaitInfo();
        public CameraInfo cameraInfo = new CameraInfo();
        public NPCInfo npcInfo = new NPCInfo();
        public PlayerInfo playerInfo = new PlayerInfo();
        public UnityEventInfo unityEventInfo = new UnityEventInfo();
        public AudioInfo audioInfo = new AudioInfo();
        public SceneInfo sceneInfo = new SceneInfo();
        public TimeScaleInfo timeScaleInfo = new TimeScaleInfo();
    }
}
