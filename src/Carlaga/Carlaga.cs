/*
 * Runs a fixed-screen shooter minigame: Update starts a game from the title screen on any button,
 * and during play it decides when the level is cleared and when each enemy group sends out a
 * diver. StartLevel spawns five timed waves along the fly-in curves and sets
 * formation.formationComplete once the last spawned enemy stops flying; Update does nothing in
 * play until then. Lasers, explosions, enemies and captured fighters each have a list pool that
 * reuses inactive objects and grows by instantiating prefabs. NewGame and GameOver swap the title
 * and level objects, and NextLevel flies the player off the top before the wave routine runs
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace Carlaga
{
	public class Carlaga : MiniGameLogic
	{
		[Header("Linked Objects")]
		public CarlagaPlayer player;
		public GameObject title;
		public SpriteRenderer level;
		public SpriteNumber scoreNumber;
		public SpriteNumber waveNumber;
		public CarlagaEnemyFormation formation;
		public GameObject[] mans;

		[Header("Prefabs")]
		public CarlagaLaser pLaserPrefab;
		public CarlagaLaser eLaserPrefab;
		public CarlagaSplode splodePrefab;
		public CarlagaEnemy enemy1Prefab;
		public CarlagaEnemy enemy2Prefab;
		public CarlagaEnemy enemy3Prefab;
		public CarlagaCapturedFighter capturedFighterPrefab;

		public BezierCurve[] enemyFlyIn1;
		public BezierCurve[] enemyFlyIn2;
		public BezierCurve[] enemyFlyIn3;
		public BezierCurve[] enemyFlyIn4;

		public readonly Vector2 min = new Vector2(-2.5f, -2.375f);
		public readonly Vector2 max = new Vector2(2.5f, 2.375f);
		/// <summary>
		/// Update shows one "mans" marker per life, and AddPoints awards extra lives only while
		/// this is below 5.
		/// </summary>
		public int lives = 2;

		/// <summary>
		/// In every pool an entry counts as free whenever its GameObject is inactive in the
		/// hierarchy, so deactivating an object returns it to its pool.
		/// </summary>
		List<CarlagaLaser> _pLasers = new List<CarlagaLaser>();
		List<CarlagaLaser> _eLasers = new List<CarlagaLaser>();
		List<CarlagaEnemy> _enemy1s = new List<CarlagaEnemy>();
		List<CarlagaEnemy> _enemy2s = new List<CarlagaEnemy>();
		List<CarlagaEnemy> _enemy3s = new List<CarlagaEnemy>();
		List<CarlagaCapturedFighter> _capturedFighters = new List<CarlagaCapturedFighter>();
		List<CarlagaSplode> _splodes = new List<CarlagaSplode>();
		public int currentLevel { get; private set; } = 1;
		int _maxLevel = 255;

		/// <summary>
		/// Each enemy group has a round-robin cursor for GetDiveEnemy and a countdown reset to
		/// 1/(2*currentLevel) seconds after each dive, e.g. 0.5 s on level 1 and 0.1 s on level 5.
		/// </summary>
		int _e1DiveIndex;
		int _e2DiveIndex;
		int _e3DiveIndex;
		float _e1DiveTimer;
		float _e2DiveTimer;
		float _e3DiveTimer;
		/// <summary>
		/// Blocks NewGame from the title screen for one second after GameOver.
		/// </summary>
		bool _inputWait;
		/// <summary>
		/// True while NextLevelRoutine runs, so Update neither triggers NextLevel again nor starts
		/// dives during the transition.
		/// </summary>
		bool _levelTransition;
		Coroutine _levelRoutine;
		/// <summary>
		/// Added to _scrapReward once per cleared level.
		/// </summary>
		const int _levelReward = 10;

		Rewired.Player _controller;
		public override string highScoreKey { get => "CarlagaHS"; }
		public override int defaultHighScore { get => 10000; }

		protected override void Awake()
		{
			base.Awake();
			_controller = Rewired.ReInput.players.SystemPlayer;
		}

		private void Update()
		{
			for (int i = 0; i < mans.Length; i++)
			{
				// Marker i is visible only while i < lives, so with lives = 2 the first two
				// markers show.
				mans[i].SetActive(i < lives);
			}

			if (title.activeInHierarchy)
			{
				if (!_inputWait && _controller.GetAnyButtonDown())
				{
					NewGame();
				}
			}
			else if (level.gameObject.activeInHierarchy)
			{
				if (_levelTransition) return;
				// No clear check and no dives until StartLevel's last wave settles, so the clear
				// check cannot fire before any enemies have spawned.
				if (!formation.formationComplete)
				{
					return;
				}

				// The level is cleared only when every pooled enemy of all three kinds and every
				// captured fighter is inactive, and the player isn't respawning.
				if (!_enemy1s.Any(e => e.gameObject.activeInHierarchy))
				{
					if (!_enemy2s.Any(e => e.gameObject.activeInHierarchy))
					{
						if (!_enemy3s.Any(e => e.gameObject.activeInHierarchy))
						{
							if (!_capturedFighters.Any(e => e.gameObject.activeInHierarchy) && !player.respawning)
							{
								NextLevel();
								return;
							}
						}
					}
				}
				CarlagaEnemy e = null;
				
				// Each group has at most one diver at a time: its timer counts down only while
				// none of the group is flying, and a new diver is picked when it reaches zero.
				if (!_enemy1s.Any(e => e.flying))
				{
					if (_e1DiveTimer > 0)
						_e1DiveTimer -= Time.deltaTime;
					else
					{
						e = GetDiveEnemy(ref _e1DiveIndex, _enemy1s);
						if (e)
						{
							e.Dive();
							_e1DiveTimer = 1f / (currentLevel * 2);
						}
					}
				}

				if (!_enemy2s.Any(e => e.flying))
				{
					if (_e2DiveTimer > 0)
						_e2DiveTimer -= Time.deltaTime;
					else
					{
						e = GetDiveEnemy(ref _e2DiveIndex, _enemy2s);
						if (e)
						{
							e.Dive();
							_e2DiveTimer = 1f / (currentLevel * 2);
						}
					}
				}

				if (!_enemy3s.Any(e => e.flying))
				{
					if (_e3DiveTimer > 0)
						_e3DiveTimer -= Time.deltaTime;
					else
					{
						e = GetDiveEnemy(ref _e3DiveIndex, _enemy3s);
						if (e)
						{
							e.Dive();
							_e3DiveTimer = 1f / (currentLevel * 2);
						}
					}
				}

				// Unowned captured fighters dive one at a time with no timer; the first active one
				// in the pool is chosen.
				if (!_capturedFighters.Any(f => f.flying))
				{
					CarlagaCapturedFighter captured = _capturedFighters.FirstOrDefault(f => f.gameObject.activeInHierarchy && !f.owner);
					if (captured)
					{
						captured.Dive();
					}
				}
			}
		}

		public bool AllowCapture()
		{
			// Returns false while any active captured fighter still has an owner.
			return !_capturedFighters.Any(f => f.gameObject.activeInHierarchy && f.owner);
		}

		public void WinScreen()
		{

		}

		public override void Reset()
		{
			GameOver();
		}

		public void NextLevel()
		{

			StartCoroutine(NextLevelRoutine());
		}

		IEnumerator NextLevelRoutine()
		{
			// Invincibility and disabled control last for the whole transition and are cleared
			// only after Respawn finishes, not on the WinScreen branch.
			player.invincible = true;
			_scrapReward += _levelReward;
			_levelTransition = true;
			player.disableControl = true;
			yield return StartCoroutine(MovePlayerToCenter());
			float speed = 0;
			Vector3 p;
			// Accelerates upward: speed grows by 3 × player.speed per second and each frame moves
			// the ship toward y = 4 by speed × deltaTime, until it arrives.
			while (player.transform.localPosition.y < 4f)
			{
				p = player.transform.localPosition;
				speed += player.speed * Time.deltaTime * 3;
				p.y = Mathf.MoveTowards(p.y, 4f, speed * Time.deltaTime);
				player.transform.localPosition = p;
				yield return null;
			}

			currentLevel++;
			// Past _maxLevel (255), WinScreen is called and no further level starts.
			if (currentLevel > _maxLevel)
			{
				WinScreen();
				yield break;
			}

			yield return StartCoroutine(player.Respawn());
			player.disableControl = false;
			_levelTransition = false;
			player.invincible = false;
			// Stored so GameOver can stop the wave spawning.
			_levelRoutine = StartCoroutine(StartLevel());
		}

		IEnumerator MovePlayerToCenter()
		{
			// The exact comparison ends because MoveTowards returns the target once it lies within
			// one step.
			while (player.transform.localPosition.x != 0)
			{
				Vector3 p = player.transform.localPosition;
				p.x = Mathf.MoveTowards(p.x, 0, player.speed * Time.deltaTime);
				player.transform.localPosition = p;
				yield return null;
			}
		}

		/// <summary>
		/// Scans from index to the end for an active enemy and leaves index just past it, wrapping
		/// to 0 after the last; if none is found, it falls back to the first active enemy and
		/// points index at it. Example: Count 4, index 3, only 0 and 1 active: the scan finds
		/// nothing, 0 is returned and index becomes 0, so 0 is also found first on the next call.
		/// An empty or all-inactive group returns null and resets index to 0.
		/// </summary>
		public CarlagaEnemy GetDiveEnemy(ref int index, List<CarlagaEnemy> enemyGroup)
		{
			for (int i = index; i < enemyGroup.Count; i++)
			{
				CarlagaEnemy e = enemyGroup[i];
				if (e.gameObject.activeInHierarchy)
				{
					index = (i + 1) % enemyGroup.Count;
					return e;
				}
			}

			CarlagaEnemy diver = enemyGroup.FirstOrDefault(e => e.gameObject.activeInHierarchy);
			if (diver)
			{
				index = enemyGroup.IndexOf(diver);
			}
			else
			{
				index = 0;
			}
			return diver;
		}

		public IEnumerator StartLevel()
		{
			waveNumber.SetNumber(currentLevel);
			formation.formationComplete = false;
			_e1DiveIndex = 0;
			_e2DiveIndex = 0;
			// Spawn slots count up per kind across waves, e.g. group 1 takes 0–3 in wave one, 4–11
			// in wave four and 12–19 in wave five.
			int e1i = 0, e2i = 0, e3i = 0;
			// Deactivating every pooled enemy returns all of them to the pools, so the waves below
			// reuse them before instantiating new ones.
			foreach (CarlagaEnemy e in _enemy1s)
			{
				e.gameObject.SetActive(false);
			}
			foreach (CarlagaEnemy e in _enemy2s)
			{
				e.gameObject.SetActive(false);
			}
			foreach (CarlagaEnemy e in _enemy3s)
			{
				e.gameObject.SetActive(false);
			}
			yield return new WaitForSeconds(1);
			// Five waves, with spawns 0.125 s apart and 4 s between waves.
			for (int i = 0; i < 4; i++)
			{
				GetEnemy1().Spawn(this, e1i++, enemyFlyIn1);
				GetEnemy2().Spawn(this, e2i++, enemyFlyIn2);
				yield return new WaitForSeconds(0.125f);
			}
			yield return new WaitForSeconds(4);
			for (int i = 0; i < 8; i++)
			{
				if (i % 2 == 0)
					GetEnemy3().Spawn(this, e3i++, enemyFlyIn3);
				else
					GetEnemy2().Spawn(this, e2i++, enemyFlyIn3);
					// The if/else has no braces, so this wait runs on every iteration, not only in
					// the else branch.
					yield return new WaitForSeconds(0.125f);
			}
			yield return new WaitForSeconds(4);
			for (int i = 0; i < 8; i++)
			{
				GetEnemy2().Spawn(this, e2i++, enemyFlyIn4);
				yield return new WaitForSeconds(0.125f);
			}
			yield return new WaitForSeconds(4);
			for (int i = 0; i < 8; i++)
			{
				GetEnemy1().Spawn(this, e1i++, enemyFlyIn1);
				yield return new WaitForSeconds(0.125f);
			}
			yield return new WaitForSeconds(4);
			CarlagaEnemy lastEnemy = null;
			for (int i = 0; i < 8; i++)
			{
				lastEnemy = GetEnemy1();
				lastEnemy.Spawn(this, e1i++, enemyFlyIn2);
				yield return new WaitForSeconds(0.125f);
			}
			// Waits for the final enemy of the last wave to land before opening the level to dives
			// and the clear check.
			while (lastEnemy.flying) { yield return null; }
			formation.formationComplete = true;
		}

		/// <summary>
		/// At most three player lasers ever exist, so when all three are active this returns null
		/// and callers must handle that.
		/// </summary>
		public CarlagaLaser GetPlayerLaser()
		{
			CarlagaLaser laser = _pLasers.FirstOrDefault(l => !l.gameObject.activeInHierarchy);
			if (laser == null && _pLasers.Count < 3)
			{
				laser = Instantiate(pLaserPrefab);
				laser.carlaga = this;
				laser.team = 0;
				laser.transform.parent = this.transform;
				laser.gameObject.SetActive(false);
				_pLasers.Add(laser);
			}
			return laser;
		}

		/// <summary>
		/// Unlike the player pool this one has no cap; new instances are parented here and left
		/// inactive.
		/// </summary>
		public CarlagaLaser GetEnemyLaser()
		{
			CarlagaLaser laser = _eLasers.FirstOrDefault(l => !l.gameObject.activeInHierarchy);
			if (laser == null)
			{
				laser = Instantiate(eLaserPrefab);
				laser.carlaga = this;
				laser.team = 1;
				laser.transform.parent = this.transform;
				laser.gameObject.SetActive(false);
				_eLasers.Add(laser);
			}
			return laser;
		}

		public CarlagaSplode GetSplode()
		{
			CarlagaSplode splode = _splodes.FirstOrDefault(l => !l.gameObject.activeInHierarchy);
			if (splode == null)
			{
				splode = Instantiate(splodePrefab);
				splode.transform.parent = this.transform;
				splode.gameObject.SetActive(false);
				_splodes.Add(splode);
			}
			return splode;
		}

		/// <summary>
		/// Same pooling pattern, with one pool per enemy prefab.
		/// </summary>
		public CarlagaEnemy GetEnemy1()
		{
			CarlagaEnemy enemy1 = _enemy1s.FirstOrDefault(e => !e.gameObject.activeInHierarchy);
			if (enemy1 == null)
			{
				enemy1 = Instantiate(enemy1Prefab);
				enemy1.transform.parent = this.transform;
				enemy1.gameObject.SetActive(false);
				_enemy1s.Add(enemy1);
			}
			return enemy1;
		}

		public CarlagaEnemy GetEnemy2()
		{
			CarlagaEnemy enemy2 = _enemy2s.FirstOrDefault(e => !e.gameObject.activeInHierarchy);
			if (enemy2 == null)
			{
				enemy2 = Instantiate(enemy2Prefab);
				enemy2.transform.parent = this.transform;
				enemy2.gameObject.SetActive(false);
				_enemy2s.Add(enemy2);
			}
			return enemy2;
		}

		public CarlagaEnemy GetEnemy3()
		{
			CarlagaEnemy enemy3 = _enemy3s.FirstOrDefault(e => !e.gameObject.activeInHierarchy);
			if (enemy3 == null)
			{
				enemy3 = Instantiate(enemy3Prefab);
				enemy3.transform.parent = this.transform;
				enemy3.gameObject.SetActive(false);
				_enemy3s.Add(enemy3);
			}
			return enemy3;
		}

		/// <summary>
		/// GameOver destroys these and clears their list, unlike the other pools, which it leaves
		/// in place.
		/// </summary>
		public CarlagaCapturedFighter GetCapturedFighter()
		{
			CarlagaCapturedFighter fighter = _capturedFighters.FirstOrDefault(e => !e.gameObject.activeInHierarchy);
			if (fighter == null)
			{
				fighter = Instantiate(capturedFighterPrefab);
				fighter.transform.parent = this.transform;
				fighter.gameObject.SetActive(false);
				_capturedFighters.Add(fighter);
			}
			return fighter;
		}

		public void NewGame()
		{
			currentLevel = 1;
			lives = 2;
			_score = 0;
			scoreNumber.SetNumber(_score);
			title.SetActive(false);
			level.gameObject.SetActive(true);
			_levelRoutine = StartCoroutine(StartLevel());
		}

		public void GameOver()
		{
			// Stopping the stored wave routine keeps waves from spawning after the title returns.
			if (_levelRoutine != null)
			{
				StopCoroutine(_levelRoutine);
				_levelRoutine = null;
			}
			currentLevel = 1;
			foreach (CarlagaLaser l in _pLasers)
			{
				l.gameObject.SetActive(false);
			}
			foreach (CarlagaCapturedFighter c in _capturedFighters)
			{
				// Unity's implicit bool check skips entries that are already destroyed.
				if (c) Destroy(c.gameObject);
			}
			_capturedFighters.Clear();
			title.SetActive(true);
			level.gameObject.SetActive(false);
			StartCoroutine(GameOverInputWait());
			// Compares the final score with the stored high score; the out value is discarded.
			CheckHighScore(out int _);
		}

		IEnumerator GameOverInputWait()
		{
			_inputWait = true;
			yield return new WaitForSeconds(1);
			_inputWait = false;
		}

		public void AddPoints(int amount)
		{
			int scoreOld = _score;
			Score(amount);
			// Integer division counts 25,000-point thresholds: going from 24,900 to 25,100 turns 0
			// into 1 and awards a life while lives < 5, and a jump across two thresholds still
			// adds only one.
			if (_score / 25000 > scoreOld / 25000 && lives < 5)
			{
				lives += 1;
			}
			scoreNumber.SetNumber(_score);
		}

		private void OnDrawGizmos()
		{
			// Editor gizmos draw each fly-in curve set in its own colour, offset by this object's
			// world position.
			foreach (BezierCurve c in enemyFlyIn1)
				c.Draw(transform.position, Color.yellow);
			foreach (BezierCurve c in enemyFlyIn2)
				c.Draw(transform.position, Color.red);
			foreach (BezierCurve c in enemyFlyIn3)
				c.Draw(transform.position, Color.green);
			foreach (BezierCurve c in enemyFlyIn4)
				c.Draw(transform.position, Color.blue);
		}

	}
}
