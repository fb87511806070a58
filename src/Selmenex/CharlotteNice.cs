/*
 * Friendly Charlotte follows the player with a GravStarAgent each frame and keeps a camera target
 * halfway between herself and the player. An animation event calls StartCharlotteFight, whose
 * coroutine takes over from Update, walks her under the boss, lifts her and plays the Change
 * animation. SwapForCharlotteBoss then hides her and activates the boss. Through ILevelStateObject
 * she either records her state or, when it is restored, jumps to the matching starting position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Selmenex
{
	/* The friendly Charlotte. She follows the player around, and when the fight is started
	 * she walks over to the Charlotte boss and transforms into it.
	 * */
	[ExecuteInEditMode]
	public class CharlotteNice : MonoBehaviour, ILevelStateObject
	{
		public Animator animator;
		public bool halt;
		public Charlotte charlotteBoss;
		public AudioClip transformSound;
		public GameObject red;
		public Transform[] startingPositions;

		/// <summary>
		/// Created in Start under the same parent and handed to TargetCamera, so the camera frames
		/// both Charlotte and the player.
		/// </summary>
		private Transform _newTarget;
		private SpriteRenderer _spriteRenderer;
		private GravStarAgent _gravStarAgent;
		private bool _coroutineControl;
		protected int _state;

		public int id { get; set; }

		public int state
		{
			get
			{
				return _state;
			}
		}

		private void Start()
		{
			_spriteRenderer = GetComponentInChildren<SpriteRenderer>();
			_gravStarAgent = GetComponent<GravStarAgent>();
			_newTarget = new GameObject("Camera Target").transform;
			_newTarget.parent = transform.parent;
			TargetCamera.instance.target = _newTarget;
		}

		private void Update()
		{
			if (_coroutineControl)
			{
				return;
			}
			Vector3 targetPos = Player.instance.transform.position;
			// Midpoint example: Charlotte at x=0 and the player at x=4 put the camera target at
			// x=2.
			_newTarget.position = Vector3.Lerp(transform.position, targetPos, 0.5f);

			// Follow the player around if doNotInterupt is not set and there is a pathfinder
			if (! _gravStarAgent.doNotInterupt && _gravStarAgent.pathFinder)
			{
				// While the pathfinder isn't ready she only asks it to refresh and skips the rest
				// of the frame.
				if (! _gravStarAgent.pathFinder.ready) {
					_gravStarAgent.pathFinder.TryRefresh();
					return;
				}
				// When halted, or when the player is inactive, she stops in place and plays
				// "Help".
				if (halt || !Player.instance.gameObject.activeInHierarchy)
				{
					 _gravStarAgent.Stop();
					animator.Play("Help");
				}
				else
				{
					int dir = Player.instance.GetFacing();
					Vector3 offset = targetPos;
					// The goal is one facing-step behind the player: if GetFacing returns 1 and
					// the player stands at x=10, she heads for x=9.
					offset.x -= dir;
					const float stopDistance = 1;
					// Within one unit of the goal she idles; farther away MoveTo is reissued every
					// frame, and "Help" plays whenever no path is found.
					if (Vector3.Distance(offset, transform.position) > stopDistance)
					{
						_gravStarAgent.MoveTo(offset, 0);
						if (_gravStarAgent.hasPath)
						{
							animator.Play("Walk");
						}
						else
						{
							animator.Play("Help");
						}
					}
					else
					{
						animator.Play("Default");
					}
				}
			}
			else if(! halt && _gravStarAgent.doNotInterupt && ! _gravStarAgent.navigating && _gravStarAgent.hasNavRoutine) // Recovery if pathfinding was lost while doNotInterupt is set
			{
				// Recovery case: doNotInterupt is set, but the agent has a nav routine while not
				// navigating, so its coroutines are stopped and HackFix is called.
				Debug.LogWarning("Good Charlotte lost the plot.");
				_gravStarAgent.StopAllCoroutines();
				_gravStarAgent.HackFix();
			}
		}

		//called by animation
		public void StartCharlotteFight()
		{
			StartCoroutine(StartFightRoutine());
		}

		public void SetCameraTarget()
		{
			TargetCamera.instance.FollowTarget(_newTarget, AnimationCurve.EaseInOut(0, 0, 1, 1));
		}

		private IEnumerator StartFightRoutine()
		{
			MusicManager.FadeOut(true);
			// Setting this makes Update skip both the following logic and the camera-target update
			// for the rest of the routine.
			_coroutineControl = true;
			//move to Charlotte
			_gravStarAgent.Stop();
			_gravStarAgent.MoveTo(charlotteBoss.transform.position + (Vector3.right * 0.5f), 0);
			// Waits until the agent has no path left, which means it arrived near the point half a
			// unit right of the boss or gave up.
			while (_gravStarAgent.hasPath)
			{
				yield return null;
			}
			_gravStarAgent.Stop();
			// With the agent disabled, the final approach moves the transform directly: first
			// horizontally to the boss's x at the agent's max speed.
			_gravStarAgent.enabled = false;
			animator.Play("Walk");
			Vector3 target = transform.position;
			target.x = charlotteBoss.transform.position.x;
			// Distances are compared against 1/32 of a unit rather than zero, because MoveTowards
			// stops exactly on the target.
			const float minDist = 0.03125f;
			float distance = Vector3.Magnitude(transform.position - target);
			while (distance > minDist){
				transform.position = Vector3.MoveTowards(transform.position, target, _gravStarAgent.stats.maxSpeed * Time.deltaTime);
				distance = Vector3.Magnitude(transform.position - target);
                yield return null;
            }
			// Then she rises half a unit at one unit per second, which takes about half a second.
			target = transform.position + Vector3.up * 0.5f;
			distance = Vector3.Magnitude(transform.position - target);
			while (distance > minDist)
			{
				transform.position = Vector3.MoveTowards(transform.position, target, Time.deltaTime);
				distance = Vector3.Magnitude(transform.position - target);
				yield return null;
			}
			TargetCamera.instance.Shake(4f, 0.125f);
			animator.Play("Change");
			red.SetActive(true);
			AudioManager.PlayClip(transformSound);
		}

		public void SwapForCharlotteBoss()
		{
			// The boss's Start runs when its object first becomes active, and it plays the intro
			// if the boss's legs are disabled.
			red.SetActive(false);
			gameObject.SetActive(false);
			charlotteBoss.gameObject.SetActive(true);
		}

		public void SetHalt(bool halt)
		{
			this.halt = halt;
		}

		public void SetStartingPoint(int state)
		{
			// Starting points are only recorded, not applied; with record false, SetState moves
			// her instead of recording.
			SetState(state, true);
		}

		public void SetState(int state, bool record)
		{
			_state = state;

			if (record)
			{
				if (LevelController.instance)
				{
					Debug.Log(name + " recording state: " + _state.ToString());
					LevelController.instance.RecordStateObject(this);
				}
			}
			else
			{
				// States beyond the startingPositions array keep her current position.
				if (_state < startingPositions.Length)
				{
					transform.position = startingPositions[_state].position;
				}
			}
		}

		GameObject ILevelStateObject.gameObject
		{
			get
			{
				return gameObject;
			}
		}
	}
}
