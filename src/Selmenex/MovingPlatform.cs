using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
	/// <summary>
	/// Moves the platform through points in a loop and pauses haltTime seconds at each one. With
	/// one point or none, it never moves.
	/// </summary>
	public class MovingPlatform : BaseMovingPlatform
	{
		public Transform[] points;
		public float speed = 1f;
		public float haltTime = 1f;
		public UnityEvent onHaltStart;
		public UnityEvent onHaltEnd;
		private float _timer;
		private int _nextIndex;
		private bool _moving = true;

		private void Start()
		{
			if (points.Length != 0)
			{
				_moving = true;
			}
		}

		private void Update()
		{
			if (points.Length <= 1)
			{
				return;
			}
			if (_moving)
			{
				Vector3 position = points[_nextIndex].position;
				if (base.transform.position != position)
				{
					// MoveTowards never overshoots, so the platform eventually lands exactly on
					// the point and the else path runs.
					Vector3 pos = Vector3.MoveTowards(base.transform.position, position, speed * Time.deltaTime);
					MoveToPos(pos);
					return;
				}
				MoveToPos(position);
				_moving = false;
				_timer = 0f;
				// The index wraps around; with 3 points, the index after 2 is (2+1)%3 = 0.
				_nextIndex = (_nextIndex + 1) % points.Length;
				return;
			}
			// onHaltStart fires once per halt, on the first frame after arrival while the timer is
			// still 0.
			if (Time.timeScale > 0f && _timer == 0f && onHaltStart != null)
			{
				onHaltStart.Invoke();
			}
			_timer += Time.deltaTime;
			if (_timer >= haltTime)
			{
				_timer = 0f;
				_moving = true;
				if (onHaltEnd != null)
				{
					onHaltEnd.Invoke();
				}
			}
		}

		public void MoveToPos(Vector3 pos)
		{
			Vector3 position = base.transform.position;
			base.transform.position = pos;
			// Passing the frame's displacement lets ApplyPassengerMotion move riders along with
			// the platform.
			ApplyPassengerMotion(pos - position);
		}

		public void SetSpeed(float speed)
		{
			this.speed = speed;
		}
	}
}
