/*
 * Loops forever in a coroutine, alternating idle and walk. Idle waits 2 to 5 seconds; walk moves a
 * random distance between minWalk and maxWalk back toward the starting x, at 0.25 speed while
 * trapped and 1 otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// A simple component for the NPC FLIP. Just wanders around.
	/// </summary>
	[RequireComponent(typeof(NPC))]
	public class FLIP : MonoBehaviour 
	{
		enum FlipState{idle, walk}
		public bool trapped;	// If true, will spawn in sad.
		public float minWalk = 1f;
		public float maxWalk = 3f;

		NPC _npcComponent;
		Vector3 _startPos;
		FlipState _state;

		private void Start() 
		{
			_npcComponent = GetComponent<NPC>();
			if (trapped)
				_npcComponent.SetEmotion(NPCEmotion.Sad);
			
			StartCoroutine(BehaviorLoop());
		}

		IEnumerator BehaviorLoop()
		{
			// The loop ends when the component is disabled.
			while (enabled)
			{
				switch (_state)
				{
					case FlipState.idle:
						float idleTime = UnityEngine.Random.Range(2f, 5f);
						while (idleTime > 0)
						{
							idleTime -= Time.deltaTime;
							yield return null;
						}

						// Records the start position after the first idle. A zero vector means
						// unset, so a FLIP standing at the origin has it recorded again.
						if (_startPos == Vector3.zero)
							_startPos = transform.position;
						
						_state = FlipState.walk;
						break;
					case FlipState.walk:
						// Walks toward the start: at x=3 with the start at 1 the result is -1, so
						// it moves left. Exactly at the start, Mathf.Sign(0) is 1, so it moves
						// left.
						var towards = -(int)Mathf.Sign(transform.position.x - _startPos.x);
						bool finished = false;
						_npcComponent.Move(Vector2.right * towards * UnityEngine.Random.Range(minWalk, maxWalk), 
							trapped ? 0.25f : 1f, () => finished = true);
						while (!finished)
						{
							yield return null;
						}

						_state = FlipState.idle;

						break;
				}
				yield return null;
			}
		}

		public void SetFree()
		{
			trapped = false;
		}
	}
}
