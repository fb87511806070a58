/*
 * Object that slides by direction times distance over the given time each time Move is called. It
 * records its step count as level state, so a restored state can reposition it instantly.
 */
using System.Collections;
using UnityEngine;

namespace Selmenex
{
	public class IncrementalMover : MonoBehaviour, ILevelStateObject
	{
		public Vector3 direction;
		public float distance;
		public float time;

		public int id { get; set; }

		public int state { get; set; }

		GameObject ILevelStateObject.gameObject => base.gameObject;

		public void Move()
		{
			if (base.enabled)
			{
				StopAllCoroutines();
				StartCoroutine(MoveRoutine());
				// After starting the slide, it records the incremented step count through SetState
				// with record set to true.
				SetState(state + 1);
			}
		}

		/// <summary>
		/// With record true it only stores the state and reports it to LevelController, without
		/// moving. With record false it applies all the steps at once, added to the current
		/// position. For example, state 3 with distance 2 along x moves 6 units.
		/// </summary>
		public void SetState(int state, bool record = true)
		{
			if (record)
			{
				this.state = state;
				LevelController.instance.RecordStateObject(this);
			}
			else
			{
				base.transform.position += direction * distance * state;
			}
		}

		private IEnumerator MoveRoutine()
		{
			float timer = 0f;
			Vector3 originalPosition = base.transform.position;
			Vector3 targetPosition = originalPosition + direction * distance;
			// When time is 0 or less the loop is skipped and the object snaps straight to the
			// target.
			while (timer < time)
			{
				timer += Time.deltaTime;
				float t = timer / time;
				base.transform.position = Vector3.Lerp(originalPosition, targetPosition, t);
				yield return null;
			}
			base.transform.position = targetPosition;
		}
	}
}
