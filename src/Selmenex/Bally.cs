/*
 * Switches a hidden NPC between a standing form and a rolling ball. DangerDetected, or being
 * trapped at Start, plays the hide animation; BallMode then disables the NPC and animator, enables
 * the ball collider and makes the Rigidbody2D dynamic. In ball mode, Update picks sprite frames
 * from ballRotation and, unless trapped, counts _ballTimer down, while each impact resets the
 * timer and pushes the body. When the timer runs out, TransformBack bumps Bally upward, rolls it
 * upright and plays appear. It then waits for Bally to fall back to its target height before
 * restoring the NPC. Liquid callbacks toggle a ConstantForce2D floater.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// Hidden NPC that can form into a ball shape to roll through the map. Usually hides in caves.
	/// </summary>
	public class Bally : MonoBehaviour, ILiquidSensitive
	{
		public Collider2D ballCollider;
		public Rigidbody2D rigidbody2d;
		public NPC npcComponent;
		public SpriteRenderer sprite;
		public SimpleAnimatorIndexed anim;
		public SimpleAnimationIndexed hide;
		public SimpleAnimationIndexed appear;
		public Sprite[] ballSprites;
		/// <summary>
		/// Fraction of a full turn, kept in [0,1) and mapped onto ballSprites frames.
		/// </summary>
		public float ballRotation;
		public bool trapped;

		public bool inLiquid { get => _inLiquid; set => _inLiquid = value; }
		GameObject ILiquidSensitive.gameObject => base.gameObject;

		/// <summary>
		/// Added to ballRotation every frame and decayed toward zero.
		/// </summary>
		float _ballRotationMomentum;
		/// <summary>
		/// Seconds without an impact before Bally reverts.
		/// </summary>
		float _ballTime = 5f;
		bool _ballMode;
		float _ballTimer;
		ConstantForce2D _floater;
		/// <summary>
		/// Set only in Start when trapped; ImpactFromLeft and ImpactFromRight place Bally 2 units
		/// to either side of it.
		/// </summary>
		Vector2 _startPos;
		bool _inLiquid;

		private void Start()
		{
			npcComponent = GetComponent<NPC>();
			sprite = npcComponent.sprite;
			rigidbody2d = GetComponent<Rigidbody2D>();
			// Kinematic while standing so physics does not move the NPC; BallMode makes it
			// dynamic.
			rigidbody2d.isKinematic = true;
			_floater = GetComponent<ConstantForce2D>();

			if (trapped)
			{
				_startPos = transform.position;
				// A trapped Bally starts straight in ball form, and Update does not count down
				// until ReleaseFromTrap.
				DangerDetected();
			}
		}

		private void Update()
		{
			if (_ballMode)
			{
				UpdateRotation();
				if (!trapped)
				{
					_ballTimer -= Time.deltaTime;
					// TransformBack clears _ballMode before its first yield, so later frames do
					// not start a second coroutine.
					if (_ballTimer <= 0)
						StartCoroutine(TransformBack());
				}
				
			}
		}

		public void ReleaseFromTrap()
		{
			// Gives the released ball a full _ballTime before it reverts.
			_ballTimer = _ballTime;
			trapped = false;
		}

		void UpdateRotation()
		{
			ballRotation = (ballRotation + _ballRotationMomentum);
			_ballRotationMomentum = Mathf.Lerp(_ballRotationMomentum, 0f, Time.deltaTime * 3f);

			// Clamp rotation.
			ballRotation = (Mathf.CeilToInt(Mathf.Abs(ballRotation)) + ballRotation) % 1f;
			
			// Adding the ceiling of the absolute value makes the rotation positive before % 1, so
			// -0.3 gives (1 - 0.3) % 1 = 0.7 and 1.25 gives (2 + 1.25) % 1 = 0.25. With 8 sprites,
			// 0.7 selects frame floor(5.6) = 5.
			sprite.sprite = ballSprites[Mathf.FloorToInt(ballSprites.Length * ballRotation)];
		}

		public void DangerDetected()
		{
			if (!_ballMode)
			{
				StartCoroutine(TransformIntoBall());
			}
		}

		public void RandomImpact()
		{
			// A trapped ball ignores random impacts. The point lies up to 1 unit left or right, so
			// the push is purely sideways plus the upward kick.
			if (!trapped)
				Impact((Vector2)transform.position + Vector2.right * UnityEngine.Random.Range(-1f, 1f));
		}

		public void ImpactFromLeft()
		{
			if (_ballMode)
			{
				// Only in ball mode: snaps Bally 2 units left of _startPos, clears velocity, and
				// throws it up and to the right. ImpactFromRight mirrors this.
				transform.position = _startPos + Vector2.left * 2f;
				_ballTimer = _ballTime;
				_ballRotationMomentum = UnityEngine.Random.Range(-0.5f, 0.5f);
				rigidbody2d.velocity *= 0f;
				rigidbody2d.AddForce((Vector2.up * 5f) + (Vector2.right * 5f), ForceMode2D.Impulse);
			}
		}

		public void ImpactFromRight()
		{
			if (_ballMode)
			{
				transform.position = _startPos + Vector2.right * 2f;
				_ballTimer = _ballTime;
				_ballRotationMomentum = UnityEngine.Random.Range(-0.5f, 0.5f);
				rigidbody2d.velocity *= 0f;
				rigidbody2d.AddForce((Vector2.up * 5f) + (Vector2.left * 5f), ForceMode2D.Impulse);
			}
		}

		IEnumerator TransformIntoBall()
		{
			// Dialogue and the interaction zone are shut before the hide animation so the player
			// cannot talk mid-transform.
			npcComponent.EnableSpeaking(false);
			npcComponent.LeaveInteractionZone();

			// An animation plays that shows Bally rolling into a ball.
			npcComponent.enabled = false;   // Disables dialogue and yellow eyes state.
			anim.SetAnimation(hide);
			while (!anim.finished) yield return null;

			BallMode();
		}

		IEnumerator TransformBack()
		{
			if (_ballMode)  // A final tipping force is applied to Bally.
			{
				// Cleared at once so Update stops spinning and counting while the coroutine takes
				// over the rotation.
				_ballMode = false;
				_ballRotationMomentum = 0f;
				var stPos = transform.position.y;
				// Target is 0.1 above the current height; the upward impulse lifts Bally, and the
				// later loop waits for it to fall back below this.
				var targetY = stPos + 0.1f;
				rigidbody2d.AddForce(Vector2.up * 5f, ForceMode2D.Impulse);

				float timer = 0f;
				float rotateTime = 0.6f;
				var startRot = ballRotation;
				while (timer < rotateTime)	// Rolls the ball back to its upright rotation.
				{
					UpdateRotation();
					timer += Time.deltaTime;
					// Overrides the rotation each frame with a lerp toward upright; UpdateRotation
					// has already drawn the previous step's frame, with momentum at zero.
					ballRotation = Mathf.Lerp(startRot, 0f, timer / rotateTime);
					yield return null;
				}

				// Bally reverts back to a humanoid shape.
				anim.SetAnimation(appear);
				anim.enabled = true;

				Debug.Log("Appearing");
				// The body is still dynamic here because BallMode(false) has not run yet, so
				// gravity brings it down.
				while (transform.position.y > targetY) 
					yield return null;	// Wait until Bally falls back down to the target height.
				Debug.Log("Landing");
				// Snaps to the exact target height before the body turns kinematic again.
				transform.position = new Vector2(transform.position.x, targetY);
				BallMode(false);
			}
		}

		void BallMode(bool enable = true)
		{
			if (enable)
			{
				// Entering ball mode again only refreshes the timer.
				if (!_ballMode)
				{
					npcComponent.enabled = false;
					ballCollider.enabled = true;
					anim.enabled = false;
					rigidbody2d.isKinematic = false;
					_ballMode = true;
					npcComponent.EnableSpeaking(false);
				}
				_ballTimer = _ballTime;
			}
			else
			{
				npcComponent.enabled = true;
				ballCollider.enabled = false;
				anim.enabled = true;
				rigidbody2d.isKinematic = true;
				rigidbody2d.velocity = Vector2.zero;
				_ballMode = false;
				npcComponent.EnableSpeaking(true);
				npcComponent.enabled = true;
			}
		}

		void Impact(Vector2 impactPoint)
		{
			// Unit direction from the impact point toward Bally.
			var dir = ((Vector2)transform.position - impactPoint).normalized;
			Debug.Log("Impact! " + dir.ToString());

			if (_ballMode)
			{
				_ballTimer = _ballTime;
				_ballRotationMomentum = UnityEngine.Random.Range(-0.5f, 0.5f);
				// Halves the current velocity, then adds an impulse of 10 upward plus 5 along the
				// impact direction.
				rigidbody2d.velocity *= 0.5f;
				rigidbody2d.AddForce((Vector2.up * 10f) + (dir * 5f), ForceMode2D.Impulse);
			}
		}

		public bool OnEnterLiquid(Water water)
		{
			if (_floater)
				_floater.enabled = true;
			
			// Always accepts the liquid; the floater is enabled only when the component exists.
			return true;
		}

		public void OnExitLiquid()
		{
			if (_floater)
				_floater.enabled = false;
		}
	}
}
