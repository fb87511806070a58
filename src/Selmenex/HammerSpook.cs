/*
 * Ambush enemy that pops up while it is on screen and idle, once the player is within 13 units
 * with no Default or Static collider in between. It throws a hammer on a ballistic arc toward the
 * player's position and then hides. The _busy flag stays set for the whole SurpriseMF sequence, so
 * Update cannot start overlapping ambushes.
 */
using System.Collections;
using UnityEngine;

namespace Selmenex
{
	public class HammerSpook : MonoBehaviour
	{
		public Transform throwPoint;
		public Boss1Tool hammer;
		public bool throwTrigger;
		public SpriteRenderer spriteRenderer;

		private Animator _animator;

		private BoxCollider2D _boxCollider2D;

		private bool _busy;

		private LayerMask _losMask;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
			_boxCollider2D = GetComponent<BoxCollider2D>();
			_losMask = LayerMask.GetMask("Default", "Static");
		}

		private void Update()
		{
			if (!_busy && spriteRenderer.isVisible)
			{
				Vector3 vector = Player.instance.transform.position - base.transform.position;
				float magnitude = vector.magnitude;
				// A raycast hit on the mask means geometry blocks the line of sight, so no ambush
				// starts.
				if (magnitude < 13f && !Physics2D.Raycast(base.transform.position, vector.normalized, magnitude, _losMask))
				{
					StartCoroutine(SurpriseMF());
				}
			}
		}

		/// <summary>
		/// Timeline: appear at 0 s, start the throw at 0.5 s, hide at 1.0 s, and become ready again
		/// at 3.0 s. ThrowTool adds its own 1/6 s before the hammer spawns.
		/// </summary>
		private IEnumerator SurpriseMF()
		{
			_busy = true;
			FacePlayer();
			_animator.Play("Appear");
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(ThrowTool());
			yield return new WaitForSeconds(0.5f);
			_animator.Play("Hide");
			yield return new WaitForSeconds(2f);
			_busy = false;
		}

		public void FacePlayer()
		{
			Vector3 normalized = (Player.instance.transform.position - base.transform.position).normalized;
			base.transform.rotation = ((Mathf.Sign(normalized.x) > 0f) ? Quaternion.identity : Constants.flippedFacing);
		}

		private IEnumerator ThrowTool(int index = -1)
		{
			// The target is captured before the delay, so the hammer aims where the player stood
			// when the throw began.
			Vector3 playerPos = Player.instance.transform.position;
			Vector3 normalized = (Player.instance.transform.position - base.transform.position).normalized;
			base.transform.rotation = ((Mathf.Sign(normalized.x) > 0f) ? Quaternion.identity : Constants.flippedFacing);
			yield return new WaitForSeconds(0.16666667f);
			Boss1Tool boss1Tool = Object.Instantiate(hammer, throwPoint.position, Quaternion.identity, base.transform.parent);
			int throwSpeed = 9;
			Vector3 velocity;
			// When the solver does not report a positive result at speed 9, the hammer is thrown
			// flat, sideways toward the player.
			if (Ballistics.SolveBallisticArc(throwPoint.position, throwSpeed, playerPos, boss1Tool.gravity, out var output, out var _) > 0)
			{
				velocity = output;
			}
			else
			{
				velocity = Vector3.right * Mathf.Sign(normalized.x) * throwSpeed;
			}
			boss1Tool.SetVelocity(velocity);
		}
	}
}
