/*
 * An interactable character that shows a speech bubble while the player is in its interaction
 * zone. It opens dialogue panels through UIManager and animates talking, facing and walking. Awake
 * wires the zone's enter and exit events and the interact event to TryStartSpeech, picks either a
 * SimpleAnimatorIndexed or an Animator, and records the default facing. StartDialogue shows
 * messages[messageIndex] or falls back to dialogueStyle, then sets _talking. OnSpeechDismissed
 * advances messageIndex until the array runs out, then resets it to 0. Update polls the dialog
 * panel each frame to drive the talking animation while _talking is set, and to re-show the bubble
 * otherwise.
 */
using UnityEngine;
using Selmenex.UI;
using System.Collections;
using System;
using Rewired;
using System.Collections.Generic;

namespace Selmenex
{
	[SelectionBase]
	public class NPC : Interactable
	{
		public DialogConfig dialogueStyle;
		public DialogConfig[] messages;
		public SpriteRenderer sprite;
		public SpeechBubble speechBubble;
		public bool resetFacing;
		public bool offersPurchases;
		public DialogueSprites dialogueSprites;
		public bool needAlert;

		/// <summary>
		/// Rich-text colour tag and its closing tag; a string wrapped between gColor and colorClose
		/// renders grey.
		/// </summary>
		public const string gColor = "<color=#777777ff>";
		public const string colorClose = "</color>";

		protected Animator _anim;
		protected SimpleAnimatorIndexed _simpleAnim;
		[SerializeField]
		protected NPCGenericAnimationSet _simpleAnimations;
		public NPCGenericAnimationSet simpleAnimations
		{
			get { return _simpleAnimations; }
			// The setter re-applies idle at once when a SimpleAnimatorIndexed exists, so a swapped
			// set takes effect without waiting for a talk transition.
			set
			{
				_simpleAnimations = value;
				if (_simpleAnim)
					_simpleAnim.SetAnimation(_simpleAnimations.idle);
			}
		}
		protected bool _talking;
		/// <summary>
		/// Last value passed to SetAnimatorTalking, so that method only acts on transitions.
		/// </summary>
		protected bool _animatorTalking;
		public bool facePlayer = true;

		/// <summary>
		/// Set in Awake from the sprite's scale sign and flipX; ResetFacing returns to it.
		/// </summary>
		protected bool _defaultFaceRight = true;

		/// <summary>
		/// Index of the line being shown; the StartDialogue and Speak variants reset it to 0 and
		/// OnSpeechDismissed increments it.
		/// </summary>
		private int messageIndex;
		
		private Rewired.Player _controller;

		/// <summary>
		/// Ensures the bubble is shown once per entry and hidden once per exit.
		/// </summary>
		protected bool _playerPresent;
		
		protected override void Awake()
		{
			base.Awake();
			
			_controller = Rewired.ReInput.players.GetSystemPlayer();
			
			// The zone events and interaction are wired only when both a zone and a bubble exist;
			// without them the NPC is driven only through its public dialogue methods.
			if (_interactionZone && speechBubble)
			{
				_interactionZone.OnPlayerEnter += OnPlayerEnter;
				_interactionZone.OnPlayerExit += OnPlayerExit;
				_interactionZone.priority = 1;
				onInteract.AddListener(() =>
				{
					TryStartSpeech();
				});

				requireGrounded = true;
			}

			// A SimpleAnimatorIndexed takes precedence; an Animator is searched for only when none
			// is found and _anim is not already set.
			_simpleAnim = GetComponentInChildren<SimpleAnimatorIndexed>();
			if (_simpleAnim)
				_simpleAnim.SetAnimation(_simpleAnimations.idle);
			else if(!_anim)
				_anim = GetComponentInChildren<Animator>();
			
			if (sprite)
			{
				// Example: scale.x of -1 gives false, and flipX true turns it back to true, so the
				// two flips cancel to facing right.
				_defaultFaceRight = sprite.transform.localScale.x > 0;
				if (sprite.flipX)
				{
					_defaultFaceRight = !_defaultFaceRight;
				}
			}

			if(_anim)
				_anim.logWarnings = false;

			var switcher = GetComponent<DialogueSwitcher>();

			// Scans every path, stage and player option and stops at the first option whose cost
			// is above zero. The scan is skipped when offersPurchases is already ticked.
			if (switcher && !offersPurchases)
			{
				foreach (var path in switcher.paths)
				{
					foreach (var seqStage in path.sequence.messages)
					{
						foreach (var o in seqStage.playerOptions)
						{
							if (o.cost > 0)
							{
								offersPurchases = true;
								break;
							}
						}
						if (offersPurchases)
							break;
					}
					if (offersPurchases)
						break;
				}
			}

			// dialogueStyle is read unconditionally here, so it must be assigned.
			SetEmotion(dialogueStyle.emotion);

			CheckForNotification();
		}

		private void CheckForNotification()
		{
			// Runs on Awake, on player exit and when the sprite comes on-screen, so the "!" bubble
			// returns until Interact or StartDialogue clears needAlert.
			if (needAlert)
			{
				Debug.Log(gameObject.name + " needs to show notification");
                speechBubble.Show("!");
			}	
		}

		private void OnPlayerEnter()
		{
			// Entries are ignored while the component is disabled or input is off; Update shows
			// the bubble later once those conditions clear.
			if(enabled && Player.instance.enableInput && !_playerPresent)
			{
				_playerPresent = true;
				speechBubble.Show();
			}						
		}

		private void OnPlayerExit()
		{
			if (_playerPresent)
			{
				_playerPresent = false;
				speechBubble.Hide();
			}
			// Re-checked after hiding so a pending alert takes the bubble's place.
			CheckForNotification();
		}

		private void OnBecameVisible()
		{
			Debug.Log(gameObject.name + " came on-screen");
			CheckForNotification();
		}
		
		private void TryStartSpeech()
		{
			// Prevents starting dialogue while any panel is already open.
			if (!UIManager.instance.dialogPanel.showing)
				StartDialogue();
		}

		public override bool Interact()
		{
			// Clears the alert before the base class handles the interaction.
			needAlert = false;
            return base.Interact();
        }

		/// <summary>
		/// Tracks sprite visibility between frames so OnBecameVisible runs only on the switch to
		/// visible.
		/// </summary>
		private bool _onScreen;
		protected virtual void Update()
		{
			if (!Player.instance)
				return;
			
			// The talking animation follows the panel: it is on while text is still appearing and
			// the last shown character is spoken, and off otherwise. _talking clears once the
			// panel reports it is finished.
			if (_talking)
			{
				if (UIManager.instance.dialogPanel.IsFinished)
				{
					_talking = false;
				}

				if (UIManager.instance.dialogPanel.showing && !UIManager.instance.dialogPanel.IsFinished && UIManager.instance.dialogPanel.lastCharShownIsSpoken)
				{
					SetAnimatorTalking(true);			
				}
				else
				{
					SetAnimatorTalking(false);
				}
			}
			else if (speechBubble && _interactionZone && Player.instance.enableInput && _interactionZone.playerIsPresent && !UIManager.instance.dialogPanel.showing)
			{
				// Re-shows the bubble after a dialogue closes with the player still in the zone,
				// since no new enter event arrives then.
				if(!speechBubble.showing)
					speechBubble.Show();
			}
			
			if (sprite)
			{
				if (!_onScreen && sprite.isVisible)
				{
					_onScreen = true;
					OnBecameVisible();
				}
				else if (_onScreen && !sprite.isVisible)
				{
					_onScreen = false;
				}
			}
		}

		public void FacePlayer()
		{
			// Mathf.Sign returns 1 for zero, so a player at exactly the same x makes the NPC face
			// right.
			int dir = (int)Mathf.Sign((Player.instance.transform.position.x) - transform.position.x);
			SetFacing(dir > 0);
		}

		public void ResetFacing()
		{
			SetFacing(_defaultFaceRight);
		}

		/// <summary>
		/// With a sprite, facing is the sign of its local X scale; Y and Z are reset to 1, and
		/// flipX is cleared so the two flips don't compound. Without a sprite, the whole transform
		/// is rotated, with the mapping swapped when the default facing is left.
		/// </summary>
		public virtual void SetFacing(bool right)
		{
			if (sprite)
			{
				int newDir = right ? 1 : -1;
				sprite.transform.localScale = new Vector3(newDir, 1f, 1f);
				sprite.flipX = false;
			}
			else
			{
				if (_defaultFaceRight)
				{
					transform.rotation = right ? Quaternion.identity : Constants.flippedFacing;
				}
				else
				{
					transform.rotation = right ? Constants.flippedFacing : Quaternion.identity;
				}
			}
		}

		public void SortAboveDefault()
		{
			sprite.sortingLayerName = "AboveDefault";
		}

		public void ResetSortingLayer()
		{
			sprite.sortingLayerName = "Characters";
		}

		/// <summary>
		/// The bubble is hidden in both cases; re-enabling the zone doesn't show it, which is left
		/// to Update or the next enter event.
		/// </summary>
		public void EnableSpeaking(bool enable = true)
		{
			if (_interactionZone && speechBubble)
			{
				speechBubble.Hide();
				_interactionZone.enabled = enable;
			}
		}

		/// <summary>
		/// Only transitions reach the animator, so repeated true calls each frame do nothing after
		/// the first. The Animator switches to unscaled time when talking starts, so it animates
		/// even at a time scale of zero; it is not switched back afterwards.
		/// </summary>
		protected void SetAnimatorTalking(bool value)
		{
			if (_anim)
			{
				if (!_animatorTalking && value == true)
				{
					_anim.updateMode = AnimatorUpdateMode.UnscaledTime;
					_anim.SetBool("Talking", value);
					_anim.SetFloat("TalkBlend", value ? 1 : 0);
					
				}
				else if (_animatorTalking && value == false)
				{			
					_anim.SetBool("Talking", value);
					_anim.SetFloat("TalkBlend", value ? 1 : 0);
				}
			}
			else if (_simpleAnim)
			{
				if (!_animatorTalking && value == true)
				{
					_simpleAnim.SetAnimation(_simpleAnimations.talk_active);
				}
				else if (_animatorTalking && value == false)
				{
					_simpleAnim.SetAnimation(_simpleAnimations.talk_idle);
				}
			}

			_animatorTalking = value;
		}

		public void OnSpeechDismissed()
		{
			// Example: with three messages, dismissals move the index 0→1→2. The third dismissal
			// makes it 3, which resets it to 0 and returns to idle without showing a panel.
			messageIndex++;

			if (messages != null && messageIndex < messages.Length)
			{
				UIManager.ShowDialog(messages[messageIndex]);
				if (facePlayer)
				{
					FacePlayer();
				}

				// Keeps talking on for the next line; it is cleared by Update once the panel
				// finishes.
				_talking = true;
			}
			else
			{
				messageIndex = 0;
                if (_simpleAnim)
					_simpleAnim.SetAnimation(_simpleAnimations.idle);
                if (facePlayer && resetFacing)
                    ResetFacing();
            }
		}

		public void SetEmotion(NPCEmotion emotion)
		{
			SetEmotion((int)emotion);
		}

		/// <summary>
		/// The same ID feeds both the integer and the blend float, so emotion values double as
		/// blend positions.
		/// </summary>
		public void SetEmotion(int emotionID)
		{
			if (_anim)
			{
				_anim.SetInteger("Emotion", emotionID);
				_anim.SetFloat("EmoteBlend", emotionID);
			}
		}

		public void SetDialogue(DialogueSequence sequence)
		{
			// Replaces lines without resetting messageIndex or showing anything; if the index is
			// past the new array's end, StartDialogue falls back to dialogueStyle.
			messages = sequence.messages;
		}

		public void StartDialogue(DialogueSequence sequence)
		{
			messageIndex = 0;
			messages = sequence.messages;

			// Passing true skips the DialogueSwitcher, so the supplied lines are not overwritten.
			StartDialogue(true);
		}

		public void StartDialogue(DialogConfig[] messages)
		{
			messageIndex = 0;
			this.messages = messages;

			StartDialogue(true);
		}

		public void SetTrigger(string trigger)
		{
			if(_anim)
				_anim.SetTrigger(trigger);
		}

		/// <summary>
		/// Faces the player before starting; StartDialogue faces again when facePlayer is set.
		/// </summary>
		public void Speak(DialogConfig[] messages)
		{
			messageIndex = 0;
			this.messages = messages;
			if (facePlayer)
			{
				FacePlayer();
			}
			StartDialogue(true);
		}

		public void MoveToTarget(Transform target, float speed = 1f, Action callback = null, float delay = 0f)
		{
			// Only horizontal distance is kept: y is zeroed and the Vector2 conversion drops z.
			Vector2 moveVec = target.transform.position - transform.position;
			moveVec.y = 0f;

			StartCoroutine(Walk(moveVec, speed, callback, delay));
		}

		public void Move(Vector2 moveVector, float speed = 1f, Action callback = null, float delay = 0f)
		{
			StartCoroutine(Walk(moveVector, speed, callback, delay));
		}

		public void HideSpeechBubble()
		{
			if (speechBubble)
				speechBubble.Hide();
		}

		/// <summary>
		/// Duration is 0.7 seconds per unit divided by speed, so 2 units at speed 1 takes 1.4
		/// seconds. Facing is set before the delay and the walk animation only after it. Movement
		/// uses unscaled time and stops early once dialogue starts, then still snaps.
		/// </summary>
		IEnumerator Walk(Vector3 moveVector, float speed, Action callback = null, float delay = 0f)
		{
			float timer = 0f;
			float time = 0.7f / speed;
			
			Vector3 start = transform.position;
			Vector3 target = start + moveVector;
			target.z = start.z;
			
			if (_anim)
			{
				_anim.SetFloat("Horiz", 0f);
				_anim.SetBool("Facing", moveVector.normalized.x > 0f);
			}

			if (moveVector.normalized.x != 0f)
			{
				SetFacing(moveVector.normalized.x > 0f);
			}

			yield return new WaitForSeconds(delay);
			
			if(_anim)
			{
				_anim.SetFloat("Horiz", moveVector.normalized.x);
				_anim.SetBool("Walking", true);
			}

			time *= Mathf.Abs(Vector2.Distance(target, start));
			
			while (timer < time && !_talking)
			{
				timer += Time.unscaledDeltaTime;

				// The inner Lerp clamps timer/time to 0..1, so the last frame lands exactly on the
				// target. A zero move vector gives a time of 0, which skips the loop.
				transform.position = Vector3.Lerp(start, target, Mathf.Lerp(0f, 1f, timer / time));

				yield return null;
			}

			if (_anim)
			{
				_anim.SetFloat("Horiz", 0f);
				_anim.SetBool("Walking", false);
			}

			// The callback runs before the snap below, so it sees the unsnapped position.
			if(callback != null)
				callback();

			// Snaps to a 1/32-unit grid, rounding halves away from zero, and forces z to 0. For
			// example, x = 1.23 gives 39.36 grid units, +0.5 truncates to 39, which becomes
			// 1.21875; x = -0.05 gives -1.6, then -2.1, truncated to -2, which becomes -0.0625.
			const double gridSize = 0.03125;
			var currentPos = transform.position;
			double gridX = currentPos.x / gridSize;
			double gridY = currentPos.y / gridSize;
			gridX = (int)(gridX + (gridX >= 0d ? 0.5 : -0.5)) * gridSize;
			gridY = (int)(gridY + (gridY >= 0d ? 0.5 : -0.5)) * gridSize;
			var destPos = new Vector3((float)gridX, (float)gridY, 0f);
			transform.position = destPos;
		}

		public void Teleport(Vector2 location)
		{
			transform.position = location;
		}

		/// <summary>
		/// Unless ignoreSwitcher is true, a DialogueSwitcher on this object supplies the lines. It
		/// shows the line at messageIndex, or dialogueStyle when messages is null or the index is
		/// out of range, passing this NPC to UIManager.
		/// </summary>
		public virtual void StartDialogue(bool ignoreSwitcher = false)
		{
			needAlert = false;
			var switcher = GetComponent<DialogueSwitcher>();

			if(!ignoreSwitcher && switcher != null)
				messages = switcher.GetDialogue();

			UIManager.ShowDialog(messages != null && messages.Length > messageIndex ? messages[messageIndex] : dialogueStyle, this);
			
			if(speechBubble)
				speechBubble.Hide();
			
			if (facePlayer)
			{
				FacePlayer();
			}
			
			_talking = true;
			SetAnimatorTalking(true);
		}
	}
}
