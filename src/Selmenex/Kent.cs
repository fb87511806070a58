/*
 * Runs a boss that works through a fixed list of attack coroutines one at a time. Between attacks
 * it teleports between marker transforms. Its attacks are laser fans, aimed lasers, fireballs and
 * a ground pound with shock waves, and it bobs while airborne. Update starts the next entry of
 * states whenever _currentState is null, and each attack clears _currentState as its last step, so
 * one attack finishes before the next begins. TeleportToPosition is the shared first step of most
 * attacks: it sets facing, which picks the eye used as _shootOrigin, and decides whether the float
 * bob runs. OnDeath stops every coroutine and lets Land bring the boss to the ground.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selmenex.Achievements;
using Selmenex.Enemies;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Selmenex
{
	public class Kent : MonoBehaviour
	{
		public Transform sprites;
		public Transform rightEye;
		public Transform leftEye;

		public Transform airDownPosition;
		public Transform airLeftPosition;
		public Transform airRightPosition;
		public Transform leftPosition;
		public Transform rightPosition;
		public Transform centerPosition;
		public Transform groundCenterPosition;
		public Transform fireballOrigin;
		public GameObject shockWaveLeft;
		public GameObject shockWaveRight;

		public ProjectileStats laserStats;
		public ProjectileStats fireballStats;
		public LineRenderer laserRenderer;
		public GameObject levitateParticles;

		public Material rightMat;
		public Material leftMat;
		public AudioClip laserSound;
		public AudioClip fireSound;
		public AudioClip landSound;
		public AudioClip teleporInSound;
		public AudioClip teleporOutSound;

		public KentEyeball eyeball;

		/// <summary>
		/// Every child sprite renderer, gathered once in Awake; teleport blinking hides and shows
		/// these together, and SetFacing swaps their material.
		/// </summary>
		private SpriteRenderer[] _spriteRenderers;
		private Animator _animator;
		/// <summary>
		/// The attack coroutine now running; null is the signal for Update to start the next one.
		/// </summary>
		private IEnumerator _currentState;
		/// <summary>
		/// Eye the lasers come from; only SetFacing assigns it, so it changes with facing.
		/// </summary>
		private Transform _shootOrigin;
		private int stateCounter;
		private Func<IEnumerator>[] states;
		
		/// <summary>
		/// When true, Update overwrites the position each frame with a bob around _idlePosition, so
		/// it has to be false before anything else moves the boss.
		/// </summary>
		private bool _float;
		private Vector3 _idlePosition;

		private Enemy _enemy;
		private float _maxHP;

		private void Awake()
		{
			// Must run before the SetFacing call below, which loops over these renderers.
			_spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
			_animator = GetComponent<Animator>();
			// Index 0 is the intro and runs once; the wraparound at the end of Update only
			// revisits indices 1 to 9.
			states = new Func<IEnumerator>[]
			{
				BeginFight, ShootAirDown, ShootAirLeft, ShootAirRight, GroundPound, ShootFireLeft, ShootFireRight,
				() => ShootPlayer(centerPosition.position), () => ShootPlayer(leftPosition.position),
				() => ShootPlayer(rightPosition.position),
			};
			SetFacing(false);
			_enemy = GetComponent<Enemy>();
			// Health at Awake is taken as the maximum for the HP bar ratio.
			_maxHP = _enemy.health;
		}

		public void OnDeath()
		{
			// Stopping coroutines can interrupt a teleport while the renderers are hidden, so they
			// are all re-enabled here.
			StopAllCoroutines();
			foreach (var renderer in _spriteRenderers)
			{
				renderer.enabled = true;
			}

			StartCoroutine(Land());
			BossHPBar.Hide();
			_animator.SetTrigger("Defeat");
			_animator.SetBool("Cocky", false);
			AchievementManager.EarnAchievement(AchievementID.Kent);
		}

		public void Update()
		{
			// While player input is off, no new attack starts, the HP bar is not updated and the
			// bob position is not refreshed.
			if (!Player.instance.enableInput)
				return;

			BossHPBar.UpdateHP(_enemy.health / _maxHP);
			if (_currentState == null)
			{
				_currentState = states[stateCounter]();
				StartCoroutine(_currentState);
				// Wraparound that skips index 0: with 10 states, 0 becomes 1, 8 becomes 9, and 9
				// becomes 1 + (9 % 9) = 1.
				stateCounter = 1 + (stateCounter % (states.Length - 1));
			}

			if (_float)
			{
				// Bob amplitude is 2/32 = 0.0625 units; a sine argument of 8 times the time gives
				// about 1.27 cycles per second.
				transform.position = _idlePosition + Vector3.up * Mathf.Sin(Time.time * 8) * (2f / 32f);
			}
		}

		public IEnumerator BeginFight()
		{
			yield return null;
			BossHPBar.Show(TradingCardConfig.NPCNames.GetValueOrDefault(TradingCardID.JamesKent));
			_animator.SetBool("Cocky", true);
			yield return new WaitForSeconds(0.75f);
			_currentState = null;
		}

		public IEnumerator ShootAirDown()
		{
			yield return StartCoroutine(TeleportToPosition(airDownPosition.position));
			// Seven lines, then seven lasers, spread over 180 degrees centred on straight down, so
			// the fan runs from horizontal on one side to horizontal on the other; 0.1 s per aim
			// line, 0.075 s between shots.
			yield return StartCoroutine(ArcTelegaphDelay(_shootOrigin.position, Vector3.down, 180, 7, .1f));
			yield return StartCoroutine(ArcShootDelay(laserStats, _shootOrigin.position, Vector3.down, 180, 7, .075f));
			yield return new WaitForSeconds(1.25f);
			_currentState = null;
		}

		public IEnumerator ShootAirRight()
		{
			// From the left marker, a 90-degree fan centred on down-right, so the shots span from
			// straight right to straight down.
			yield return StartCoroutine(TeleportToPosition(airLeftPosition.position));
			yield return StartCoroutine(ArcTelegaphDelay(_shootOrigin.position, new Vector3(1, -1).normalized, 90, 7, .1f));
			yield return StartCoroutine(ArcShootDelay(laserStats, _shootOrigin.position, new Vector3(1, -1).normalized, 90, 7, .075f));
			yield return new WaitForSeconds(1.25f);
			_currentState = null;
		}

		public IEnumerator ShootAirLeft()
		{
			// Mirror of ShootAirRight: from the right marker, the fan spans from straight left to
			// straight down.
			yield return StartCoroutine(TeleportToPosition(airRightPosition.position));
			yield return StartCoroutine(ArcTelegaphDelay(_shootOrigin.position, new Vector3(-1, -1).normalized, 90, 7, .1f));
			yield return StartCoroutine(ArcShootDelay(laserStats, _shootOrigin.position, new Vector3(-1, -1).normalized, 90, 7, .075f));
			yield return new WaitForSeconds(1.25f);
			_currentState = null;
		}

		public IEnumerator ShootFireRight()
		{
			yield return StartCoroutine(TeleportToPosition(leftPosition.position));
			yield return new WaitForSeconds(.5f);
			_animator.Play("Fireball");
			yield return new WaitForSeconds(.25f);
			AudioManager.PlayClip(fireSound);
			// Spawn point is moved 0.25 units along the flight direction from fireballOrigin.
			ProjectileManager.instance.Shoot(fireballStats, fireballOrigin.position + Vector3.right * .25f, Vector3.right);
			yield return new WaitForSeconds(1);
			_currentState = null;
		}

		public IEnumerator ShootFireLeft()
		{
			yield return StartCoroutine(TeleportToPosition(rightPosition.position));
			yield return new WaitForSeconds(.5f);
			_animator.Play("Fireball");
			yield return new WaitForSeconds(.25f);
			AudioManager.PlayClip(fireSound);
			ProjectileManager.instance.Shoot(fireballStats, fireballOrigin.position + Vector3.left * .25f, Vector3.left);
			yield return new WaitForSeconds(1);
			_currentState = null;
		}

		public IEnumerator ShootPlayer(Vector3 teleportPosition)
		{
			yield return StartCoroutine(TeleportToPosition(teleportPosition));
			yield return new WaitForSeconds(.5f);
			_animator.SetBool("Shooting", true);
			for (int i = 0; i < 8; i++)
			{
				// Each of the 8 shots re-aims at a point half a unit above the player. Each cycle
				// is 0.25 s of visible aim line, then the shot, then 0.5 s, about 6 s in all.
				var targetDirection = Player.instance.transform.position + Vector3.up * .5f - _shootOrigin.position;
				SetFacing(targetDirection.x > 0);
				laserRenderer.gameObject.SetActive(true);
				var shotDirection = targetDirection.normalized;
				// The aim line runs from the eye to the first hit within 20 units on the Default
				// or Static layers.
				var raycast = Physics2D.Raycast(_shootOrigin.position, shotDirection, 20f, LayerMask.GetMask("Default", "Static"));
				laserRenderer.SetPositions(new[] { _shootOrigin.position, (Vector3)raycast.point });
				yield return new WaitForSeconds(.25f);
				laserRenderer.gameObject.SetActive(false);
				ProjectileManager.instance.Shoot(laserStats, _shootOrigin.position + shotDirection * .25f, shotDirection);
				AudioManager.PlayClip(laserSound);
				yield return new WaitForSeconds(.5f);
			}

			_animator.SetBool("Shooting", false);
			_currentState = null;
		}

		public IEnumerator GroundPound()
		{
			yield return StartCoroutine(TeleportToPosition(airDownPosition.position));

			_float = false;
			var velocity = Vector3.zero;
			// Falls with twice the 2D physics gravity until y is at or below -3, then snaps to the
			// ground marker.
			while (transform.position.y > -3)
			{
				velocity += (Vector3) Physics2D.gravity * 2 * Time.deltaTime;
				transform.position += velocity * Time.deltaTime;
				yield return null;
			}

			transform.position = groundCenterPosition.position;
			levitateParticles.SetActive(false);
			TargetCamera.instance.Shake(.3f, .1f);
			_animator.Play("Ground", 1);
			_animator.SetTrigger("Land");
			AudioManager.PlayClip(landSound);
			// Not yielded, so the shock waves travel while the boss laughs.
			StartCoroutine(ShockWave());

			yield return new WaitForSeconds(.5f);
			yield return StartCoroutine(Laugh());
			yield return new WaitForSeconds(.5f);
			_currentState = null;
		}

		public IEnumerator Land()
		{
			_float = false;
			var velocity = Vector3.zero;
			// Only falls when above the ground marker, accelerating 30 units/s² downward; only y
			// is snapped, so the boss lands at its current x.
			if (transform.position.y > groundCenterPosition.position.y)
			{
				while (transform.position.y > -3)
				{
					velocity += Vector3.down * 30 * Time.deltaTime;
					transform.position += velocity * Time.deltaTime;
					yield return null;
				}

				transform.position = new Vector3(transform.position.x, groundCenterPosition.position.y, transform.position.z);
				TargetCamera.instance.Shake(.3f, .1f);
			}

			levitateParticles.SetActive(false);
			_animator.Play("Ground", 1);
			_animator.SetBool("Shooting", false);
			yield return new WaitForSeconds(.5f);
			_currentState = null;
		}

		public IEnumerator ShockWave()
		{
			shockWaveLeft.transform.position = groundCenterPosition.position;
			shockWaveRight.transform.position = groundCenterPosition.position;
			shockWaveLeft.SetActive(true);
			shockWaveRight.SetActive(true);

			var timer = 0f;
			// Both waves start at the ground marker and move apart; speed drops by 1 per second
			// from 9, so it is about 7 at the end of the 2-second run.
			var speed = 9f;
			while (timer < 2f)
			{
				timer += Time.deltaTime;
				if (speed > 2)
					speed -= Time.deltaTime;

				shockWaveLeft.transform.position += Vector3.left * speed * Time.deltaTime;
				// Scale is 1 - t²: 0.75 at t = 0.5 s and zero at t = 1 s.
				shockWaveLeft.transform.localScale = Vector3.one * (1 - Mathf.Pow(timer, 2));

				shockWaveRight.transform.position += Vector3.right * speed * Time.deltaTime;
				shockWaveRight.transform.localScale = Vector3.one * (1 - Mathf.Pow(timer, 2));
				yield return null;
			}

			shockWaveLeft.SetActive(false);
			shockWaveRight.SetActive(false);
		}

		public IEnumerator ArcTelegaphDelay(Vector3 origin, Vector3 direction, int fireArc, int arcShots, float delay)
		{
			for (int i = 0; i < arcShots; i++)
			{
				// Below 360 degrees the end shots sit on both edges, so spacing is arc/(shots -
				// 1); a full circle uses arc/shots so the first and last shots don't coincide at
				// ±180. With 180 degrees and 7 shots the divisor is 6: i = 0 gives (0 - 1)·90 =
				// -90, i = 3 gives 0 and i = 6 gives +90. Arcs below 360 need arcShots of at least
				// 2 for a non-zero divisor.
				float arcDivisor = fireArc < 360 ? arcShots - 1 : arcShots;
				var shotDirection = (Quaternion.AngleAxis((((i / arcDivisor) * 2f) - 1) * (fireArc / 2f), Vector3.forward) * direction).normalized;
				laserRenderer.gameObject.SetActive(true);
				var raycast = Physics2D.Raycast(origin, shotDirection, 20f, LayerMask.GetMask("Default", "Static"));
				laserRenderer.SetPositions(new[] { origin, (Vector3)raycast.point });
				yield return new WaitForSeconds(delay);
				laserRenderer.gameObject.SetActive(false);
			}
		}

		public IEnumerator ArcShootDelay(ProjectileStats stats, Vector3 origin, Vector3 direction, int fireArc, int arcShots, float delay)
		{
			_animator.SetBool("Shooting", true);
			for (int i = 0; i < arcShots; i++)
			{
				float arcDivisor = fireArc < 360 ? arcShots - 1 : arcShots;
				// Same angle formula as ArcTelegaphDelay, so with matching arguments each
				// projectile follows the line drawn for it.
				var shotDirection = (Quaternion.AngleAxis((((i / arcDivisor) * 2f) - 1) * (fireArc / 2f), Vector3.forward) * direction).normalized;
				ProjectileManager.instance.Shoot(stats, origin + shotDirection * .25f, shotDirection);
				AudioManager.PlayClip(laserSound);
				yield return new WaitForSeconds(delay);
			}

			_animator.SetBool("Shooting", false);
		}

		public IEnumerator TeleportAnim()
		{
			for (int i = 0; i < 3; i++)
			{
				// Keeps the particles' prior on/off state so blinking restores it rather than
				// forcing them on; three 0.2 s blinks take 0.6 s.
				var particles = levitateParticles.activeSelf;
				levitateParticles.SetActive(false);
				foreach (var renderer in _spriteRenderers)
				{
					renderer.enabled = false;
				}

				yield return new WaitForSeconds(.1f);
				levitateParticles.SetActive(particles);
				foreach (var renderer in _spriteRenderers)
				{
					renderer.enabled = true;
				}

				yield return new WaitForSeconds(.1f);
			}
		}

		public IEnumerator TeleportToPosition(Vector3 position)
		{
			// Stops the bob first, otherwise Update would keep pulling the boss back to the old
			// _idlePosition.
			_float = false;
			yield return null;
			AudioManager.PlayClip(teleporOutSound);
			yield return StartCoroutine(TeleportAnim());

			foreach (var renderer in _spriteRenderers)
			{
				renderer.enabled = false;
			}

			levitateParticles.SetActive(false);
			// Moves the bob centre along with the boss so floating resumes around the new spot.
			_idlePosition = position;
			transform.position = position;
			FaceCenter();
			yield return new WaitForSeconds(.25f);

			// Positions above the ground marker count as airborne: bob on, levitation particles
			// on, and the Air animation on layer 1.
			if (position.y > groundCenterPosition.position.y)
			{
				_float = true;
				levitateParticles.SetActive(true);
				_animator.Play("Air", 1);
			}
			else
			{
				levitateParticles.SetActive(false);
				_animator.Play("Ground", 1);
			}

			AudioManager.PlayClip(teleporInSound);

			yield return StartCoroutine(TeleportAnim());
		}

		public IEnumerator Laugh()
		{
			_animator.Play("Kent_laugh");
			yield return null;
			// The one-frame wait lets the animator enter Kent_laugh before polling; the loop then
			// waits until layer 0 leaves that state.
			while (_animator.GetCurrentAnimatorStateInfo(0).IsName("Kent_laugh"))
			{
				yield return null;
			}
		}

		public void FaceCenter()
		{
			// Faces toward world x = 0: at x = 4 the boss faces left, and at x = -4 it faces
			// right.
			var direction = Vector3.zero - transform.position;
			SetFacing(direction.x > 0);
		}

		public void SetFacing(bool right)
		{
			// Facing right mirrors the sprites on x and uses rightMat and leftEye; facing left
			// restores scale 1 with leftMat and rightEye.
			sprites.localScale = !right ? Vector3.one : new Vector3(-1, 1, 1);
			foreach (var renderer in _spriteRenderers)
			{
				renderer.material = right ? rightMat : leftMat;
			}

			_shootOrigin = !right ? rightEye : leftEye;
		}

		public void ThrowEyeball()
		{
			StartCoroutine(ThrowEyeRoutine());
		}

		private IEnumerator ThrowEyeRoutine()
		{
			eyeball.gameObject.SetActive(true);
			// Waits until the end of the frame after activating the eyeball before calling Jump on
			// it.
			yield return new WaitForEndOfFrame();
			eyeball.Jump(new Vector2(3, 2));
		}
	}
}
