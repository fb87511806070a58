/*
 * Drives a final boss made of an animated hand rig, a moving target transform and two laser-firing
 * eyes. Nothing happens for three seconds after Start. After that, Update refreshes the HP bar
 * each frame and slides target toward the player. It also starts the next hand attack after three
 * seconds in the HandsIdle clip, and fires an eye volley every shootInterval seconds. Damage
 * events turn on smoke puffs as health drops. OnDeath runs a sequence that marks the game beaten,
 * saves, and loads the credits scene.
 */
using System.Collections;
using System.Collections.Generic;
using Selmenex.Achievements;
using Selmenex.Enemies;
using Selmenex.UI;
using Selmenex.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Selmenex
{
	public class KentFinalForm : MonoBehaviour
	{
		public Animator targetAnimator;
		public Transform target;
		public Explosions explosions;
		public Transform leftEye;
		public Transform rightEye;
		public FollowPlayer pupilFollow;
		public ProjectileStats eyeLasers;
		public ParticleSystem[] puffs;
		
		public int totalCombatStates = 2;
		public float shootInterval = 3f;
		
		private int _currentCombatState = 0;
		private float _attackTimer = 0f;

		private bool _dead;

		private float _shootTimer;
		private bool _shooting;

		private Enemy _enemy;
		private float _maxHealth;
		private bool _targetingPlayer = true;
		private bool _appeared;

		private void Awake()
		{
			_enemy = GetComponent<Enemy>();
			_enemy.onDamage.AddListener(OnDamage);
			_maxHealth = _enemy.health;
		}

		private IEnumerator Start()
		{
			yield return new WaitForSeconds(3);
			_appeared = true;
			BossHPBar.Show("K.E.N.T.");
		}

		private void OnDamage()
		{
			var hp = _enemy.health / _maxHealth;
			foreach (var puff in puffs)
			{
				// Puffs appear below 5/6 of max health and emit faster as health falls: at half
				// health the rate is (1 - 0.5)·4 = 2 per second.
				puff.gameObject.SetActive(hp < 5f / 6);

				if(puff.gameObject.activeInHierarchy)
				{
					var emit = puff.emission;
					emit.rateOverTime = (1 - hp) * 4;
				}
			}
		}

		void Update()
		{
			if (!Player.instance.enableInput || _dead)
				return;
			if (!_appeared)
				return;

			BossHPBar.UpdateHP(_enemy.health / _maxHealth);

			if (!targetAnimator.IsInTransition(0) && _enemy.health > 0)
			{
				var currentInfo = targetAnimator.GetCurrentAnimatorClipInfo(0);
				if (_targetingPlayer)
				{
					var playerPos = Player.instance.transform.position;
					// The target follows only the player's x, pinned at y = -3, and moves at most
					// 5 units per second.
					playerPos.y = -3;
					target.position = Vector3.MoveTowards(target.position, playerPos, 5 * Time.deltaTime);
				}

				if (currentInfo[0].clip.name == "HandsIdle")
				{
					_attackTimer += Time.deltaTime;
					if (_attackTimer > 3f)
					{
						_attackTimer = 0f;
						// With the default totalCombatStates of 2, attacks alternate 0, 1, 0, 1.
						// Outside HandsIdle the parameter is held at -1 so a finished attack
						// doesn't retrigger.
						targetAnimator.SetInteger("Attack", _currentCombatState);
						_currentCombatState = (_currentCombatState + 1) % totalCombatStates;
					}
				}
				else
				{
					targetAnimator.SetInteger("Attack", -1);
				}
			}

			// The shot timer stands still during a volley, so each volley starts shootInterval
			// seconds after the previous one ends.
			if (!_shooting)
			{
				if (_shootTimer < shootInterval)
				{
					_shootTimer += Time.deltaTime;
				}
				else
				{
					_shootTimer = 0;
					StartCoroutine(Shoot());
				}
			}
		}

		private IEnumerator Shoot()
		{
			_shooting = true;
			pupilFollow.enabled = false;
			// The player position is taken before the 0.25 s delay, so a moving player can step
			// out of the volley.
			var target = Player.instance.transform.position;
			yield return new WaitForSeconds(0.25f);
			for (int i = 0; i < 6; i++)
			{
				var eye = i % 2 == 0 ? rightEye : leftEye;
				var shotTarget = target;
				// Six shots alternate right and left eye, 0.05 s apart. Each aim point is shifted
				// sideways by that eye's local x, so the eyes don't converge on a single spot.
				shotTarget.x += eye.localPosition.x;
				ProjectileManager.instance.Shoot(eyeLasers, eye.position, (shotTarget - eye.position).normalized);
				yield return new WaitForSeconds(0.05f);
			}
			pupilFollow.enabled = true;
			_shooting = false;
		}

		public void OnDeath()
		{
			BossHPBar.Hide();
			StartCoroutine(DeathSequence());
		}
		
		public IEnumerator DeathSequence()
		{
			// Set first so Update stops targeting, attacks and shooting.
			_dead = true;
			MusicManager.Stop();
			RenderCamera.WhiteOut();
			targetAnimator.SetFloat("Attack", -1);
			targetAnimator.Play("HandsIdle");
			targetAnimator.StopPlayback();
			explosions.gameObject.SetActive(true);
			explosions.StartSploding();
			TargetCamera.instance.Shake(5, 0.25f);
			AchievementManager.EarnAchievement(AchievementID.YouWin);
			SaveGameManager.activeSlot.gameBeaten = true;
			SaveGameManager.instance.Save(false);
			yield return new WaitForSeconds(5);
			SceneManager.LoadSceneAsync(Constants.scenes_Credits);
		}

		public void EnableTargeting()
		{
			_targetingPlayer = true;
		}

		public void DisableTargeting()
		{
			_targetingPlayer = false;
		}
	}
}
