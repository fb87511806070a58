/*
 * Defines a captured-fighter enemy: Spawn reparents it under the level, marks it flying and
 * activates it, GetFormationTarget places it at twice the grid's y spacing in mirrored left/right
 * pairs, and GetDivePath builds a four-segment dive that mirrors by index parity.
 */
using UnityEngine;
using System.Collections;

namespace Carlaga
{
	public class CarlagaCapturedFighter : CarlagaEnemy
	{
		public CarlagaEnemyType3 owner;

		public void Release()
		{
			StartCoroutine(ReturnToPlayer());
		}

		public void Spawn(Carlaga carlaga, int index)
		{
			flying = true;
			_carlaga = carlaga;
			transform.parent = _carlaga.level.transform;
			_index = index;
			_formation = _carlaga.formation;
			gameObject.SetActive(true);
		}

		IEnumerator ReturnToPlayer()
		{
			yield return null;
		}

		protected override Vector3 GetFormationTarget()
		{
			Vector3 p = Vector3.zero;
			// pow(-1,(i%2)+1) gives -1 for even and +1 for odd indices, and i/2 steps outward by
			// two grid widths; with gridSize.x = 1, indices 0, 1, 2, 3 get x = -1, 1, -3, 3.
			p.x = (_formation.gridSize.x + _formation.gridSize.x * 2 * (_index / 2)) * Mathf.Pow(-1, (_index % 2) + 1);
			p.y = _formation.gridSize.y * 2;
			return p;
		}

		public override BezierCurve[] GetDivePath()
		{
			Vector3 p = transform.localPosition;
			// The sign flips by parity, so paired fighters take mirror-image paths.
			int dir = _index % 2 == 0 ? 1 : -1;
			BezierCurve[] d = new BezierCurve[4];

			// divein first half of ushape
			d[0] = new BezierCurve();
			d[0].p0 = (Vector2)p;
			d[0].p1 = (Vector2)p;
			d[0].p1.y++;
			d[0].p2 = (Vector2)p;
			d[0].p2.x += dir;
			d[0].p2.y++;
			d[0].p3 = (Vector2)p;
			d[0].p3.x += dir;

			// divein second half of ushape
			d[1] = new BezierCurve();
			d[1].p0 = d[0].p3;
			d[1].p3 = d[0].p3;
			d[1].p3.x -= dir;
			d[1].p3.y--;
			d[1].p1 = d[1].p0;
			d[1].p1.y -= 0.5f;
			d[1].p2 = d[1].p3;
			d[1].p2.x += 0.5f * dir;

			// s shape
			d[2] = new BezierCurve();
			d[2].p0 = d[1].p3;
			d[2].p3 = d[1].p3;
			d[2].p3.y -= 2.5f;
			d[2].p1 = d[2].p0;
			d[2].p1.x -= 1.25f * dir;
			d[2].p2 = d[2].p3;
			d[2].p2.x -= 1.25f * dir;

			// After the swing of +dir then -dir in x and the drops of 1, 2.5 and 2.5 in y, the
			// path ends directly below its start, 6 units lower.
			d[3] = new BezierCurve();
			d[3].p0 = d[2].p3;
			d[3].p3 = d[2].p3;
			d[3].p3.y -= 2.5f;
			d[3].p1 = d[3].p0;
			d[3].p1.x += 1.25f * dir;
			d[3].p2 = d[3].p3;
			d[3].p2.x += 1.25f * dir;
			return d;
		}
	}
}
