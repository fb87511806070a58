/*
 * Moves the player through a door, either to a target door in the same scene or into another
 * scene. Player interaction fires onInteract, which starts TeleportSequence. That coroutine
 * freezes the player, fades the screen, and then either loads a scene or places the player at the
 * target door and hands control back. In the loaded scene, PlayerExitOnSceneLoad runs ExitSequence
 * on the arriving door, which places the player there and fades in. The static TransitioningDoorID
 * carries the entering door's uniqueID across the load.
 */
using System.Collections;
using System.Collections.Generic;
using Selmenex.Achievements;
using Selmenex.UI;
using Selmenex.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
	public class Door : Interactable, ILevelEntrance
	{
		/// <summary>
		/// Static, so the value set just before LoadSceneAsync remains readable after the scene
		/// change.
		/// </summary>
		public static string TransitioningDoorID = "";

		public MusicTrack musicOnEnter = MusicTrack.None;
		public Door target;
		public string loadSceneOnEnter;
		[Tooltip("The unique identifier is used for doors between scenes. Both doors\' ids should match.")]
		public string uniqueID;
		public CameraZone newCameraZone;
		public SpeechBubble speechBubble;
		public PlayerTrigger playerTrigger;
		public bool requireInput = true;
		public float fadeDelay = 1f;
		public bool preservePhysics;
		public float enterDelay;
		public bool showHealth;
		public bool showScrap;
		public bool showChips;
		public bool levelExit;
		public Vector3 exitWalkVector = Vector3.zero;
		public Vector3 exitJumpVector = Vector3.zero;
		public float exitDelay = 0.5f;
		public bool preventUserInput;
		public UnityEvent onEnter;
		public UnityEvent onExit;
		/// <summary>
		/// Set while TeleportSequence runs, so repeated interactions cannot start a second
		/// sequence; both exit paths of the coroutine clear it.
		/// </summary>
		private bool _transitioning;

		bool ILevelEntrance.isActiveAndEnabled => base.isActiveAndEnabled;

		private void Start()
		{
			if (!playerTrigger)
			{
				playerTrigger = GetComponent<PlayerTrigger>();
				if (!playerTrigger)
				{
					Debug.LogError("Door component requires an assigned PlayerTrigger component");
				}
			}
			playerTrigger.OnPlayerEnter += OnPlayerEnter;
			playerTrigger.OnPlayerExit += OnPlayerExit;
			// Routing entry through onInteract means both button input and the automatic Interact
			// call in OnPlayerEnter pass through Enter's checks.
			onInteract.AddListener(delegate
			{
				Enter();
			});
		}

		private void Enter()
		{
			// A zero timeScale means the game is paused, and the player must still be inside the
			// trigger when the interaction arrives.
			if (Time.timeScale != 0f && !_transitioning && playerTrigger.playerIsPresent)
			{
				StartCoroutine(TeleportSequence());
				_transitioning = true;
			}
		}

		private void OnPlayerEnter()
		{
			if (Time.timeScale != 0f && speechBubble && requireInput)
			{
				speechBubble.Show();
			}
			else if (Time.timeScale != 0f && !requireInput)
			{
				Interact();
			}
		}

		private void OnPlayerExit()
		{
			if (speechBubble && requireInput)
			{
				speechBubble.Hide();
			}
		}

		private IEnumerator TeleportSequence()
		{
			if (onEnter != null)
			{
				onEnter.Invoke();
			}
			if (speechBubble && requireInput)
			{
				speechBubble.Hide();
			}
			// Music is chosen in order: this door's own track; otherwise the previous track when
			// the target door has its own track; otherwise a fade-out when a scene will load.
			if (musicOnEnter != MusicManager.instance.currentTrack)
			{
				if (musicOnEnter != MusicTrack.None)
				{
					MusicManager.FadeToTrack(musicOnEnter);
				}
				else if (target && target.musicOnEnter != MusicTrack.None)
				{
					MusicManager.PlayPrevious();
				}
				else if (!string.IsNullOrEmpty(loadSceneOnEnter))
				{
					MusicManager.FadeOut();
				}
			}
			if (LevelController.instance != null && LevelController.instance.currentLevel != null && LevelController.instance.currentLevel.isHub)
			{
				UIManager.ShowHUD(show: false, force: true);
			}
			Player.instance.DisableInput();
			if (LevelController.instance)
			{
				LevelController.instance.paused = true;
			}
			if (!preservePhysics)
			{
				Player.instance.DisablePhysics();
				// The player walks onto the door, and the sprite is hidden once the walk
				// completes.
				Player.instance.ScriptedWalk(base.transform.position, 1f, delegate
				{
					Player.instance.DisableSprite();
				}, enterDelay);
			}
			// The screen goes dark after enterDelay plus fadeDelay, which is 0 + 1 = 1 second with
			// the default values.
			yield return new WaitForSeconds(enterDelay);
			RenderCamera.FadeOut();
			yield return new WaitForSeconds(fadeDelay);
			if (!string.IsNullOrEmpty(loadSceneOnEnter))
			{
				if (levelExit)
				{
					LevelController.instance.LevelComplete(donePreLoading: true);
				}
				TransitioningDoorID = uniqueID;
				UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(loadSceneOnEnter);
				_transitioning = false;
				yield break;
			}
			Vector3 position = target.transform.position;
			// Only x and y come from the target, so the player keeps its own depth.
			position.z = Player.instance.transform.position.z;
			Player.instance.transform.position = position;
			TargetCamera.instance.SetCameraBounds(target.newCameraZone.bounds);
			RenderCamera.FadeIn();
			yield return new WaitForSeconds(0.5f);
			Player.instance.EnableSprite();
			// With an exit walk, input, physics and unpausing are restored in the walk's callback.
			// Without one, they are restored after this door's exitDelay.
			if (target.exitWalkVector != Vector3.zero)
			{
				Player.instance.ScriptedWalk(target.transform.position + target.exitWalkVector, 1f, delegate
				{
					Player.instance.EnableInput();
					Player.instance.EnablePhysics();
					LevelController.instance.paused = false;
				});
			}
			else
			{
				yield return new WaitForSeconds(exitDelay);
				Player.instance.EnableInput();
				Player.instance.EnablePhysics();
				LevelController.instance.paused = false;
			}
			if (target && target.onExit != null)
			{
				target.onExit.Invoke();
				// In a hub level, the HUD counters follow the target door's show flags.
				if (LevelController.instance.currentLevel.isHub)
				{
					UIManager.instance.HUD.ShowChipCounter(target.showChips, force: true);
					UIManager.instance.HUD.ShowHealthBar(target.showHealth, force: true);
					UIManager.instance.HUD.ShowScrapCounter(target.showScrap, force: true);
				}
			}
			_transitioning = false;
		}

		public void PlayerExitOnSceneLoad()
		{
			StartCoroutine(ExitSequence());
		}

		private IEnumerator ExitSequence()
		{
			Player.instance.DisableInput();
			Player.instance.DisablePhysics(leaveColliderActive: false);
			Player.instance.DisableSprite();
			Vector3 position = base.transform.position;
			position.z = Player.instance.transform.position.z;
			Player.instance.transform.position = position;
			if (newCameraZone != null)
			{
				// A constant curve with zero time switches the camera zone at once, with no
				// visible pan.
				TargetCamera.instance.SetCameraZone(new CameraTransition
				{
					newZone = newCameraZone,
					transition = AnimationCurve.Constant(0f, 0f, 1f),
					time = 0f
				});
			}
			RenderCamera.FadeIn();
			yield return new WaitForSeconds(0.5f);
			if (onExit != null)
			{
				onExit.Invoke();
			}
			Player.instance.EnableSprite();
			if (exitWalkVector != Vector3.zero)
			{
				Player.instance.ScriptedWalk(base.transform.position + exitWalkVector, 1f, delegate
				{
					Player.instance.EnableInput();
					Player.instance.EnablePhysics();
					LevelController.instance.paused = false;
				});
			}
			else
			{
				// A jump needs physics, so physics is enabled before ScriptedJump. Input is
				// restored after exitDelay unless preventUserInput is set.
				if (exitJumpVector != Vector3.zero)
				{
					Player.instance.EnablePhysics();
					Player.instance.ScriptedJump(exitJumpVector);
				}
				yield return new WaitForSeconds(exitDelay);
				if (!preventUserInput)
				{
					Player.instance.EnableInput();
				}
				Player.instance.EnablePhysics();
				LevelController.instance.paused = false;
			}
		}
	}
}
