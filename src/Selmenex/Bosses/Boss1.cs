/*
 * Drives a boss fight. After Alert and a one-second wait, Update refreshes the boss HP bar every
 * frame and, whenever no attack is running, picks the next attack from a pool of six values and
 * starts it through SetState. Each attack coroutine sets _busy on entry and clears it, together
 * with _currentRoutine, when it finishes, which lets Update choose again. Movement is fed to
 * Controller2D.Move as per-frame deltas from a ballistic formula, except while the controller is
 * switched off for the flight off-screen. Stop ends the fight by halting every coroutine and
 * hiding the bar.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Selmenex.Bosses
{
	public class Boss1 : MonoBehaviour
	{
		public Animator toolBox, bossBG;
		public Boss1Tool[] toolPrefabs;
		public SpriteRenderer toolRenderer;

		public Enemies.Enemy chomperPrefab;
		public Transform chomperSpawnLeft, chomperSpawnRight;
		public Gate chomperGateLeft, chomperGateRight;

		public SpriteRenderer sprite;
		public ParticleSystem doubleJumpParticles;

		[Header("Audio")]
		public AudioClip jump;
		public AudioClip doubleJump, fall, land, box;

		/// <summary>
		/// Inspector toggles that each force one attack; each is cleared once used.
		/// </summary>
		[Header("Debug")]
		public bool throwTools = false, hopThrow = false, releaseEnemies = false;

		private Enemies.Enemy _enemy;
		private Controller2D _controller2D;
		private Animator _animator;

		/// <summary>
		/// _alert gates all of Update; _busy blocks a new pick while an attack coroutine runs.
		/// </summary>
		private bool _alert = false, _busy = false;
		/// <summary>
		/// The attack last started by SetState, kept so the next SetState can stop it.
		/// </summary>
		private System.Collections.IEnumerator _currentRoutine;

		/// <summary>
		/// Shared by every jump: offset = jumpSpeed·dir·t − ½·gravity·t² downward.
		/// </summary>
		private const float _gravity = 16f, _jumpSpeed = 10f;

		/// <summary>
		/// Chompers from the current release wave; destroyed ones are pruned while the boss waits
		/// for the wave to be cleared.
		/// </summary>
		private System.Collections.Generic.List<Enemies.Enemy> _spawnedChompers = new System.Collections.Generic.List<Enemies.Enemy>();
		/// <summary>
		/// Pool of remaining picks: values 0–2 hop and throw, 3–4 throw from the tool box, and 5
		/// releases enemies.
		/// </summary>
		private System.Collections.Generic.List<int> _actions = new System.Collections.Generic.List<int> {0, 1, 2, 3, 4, 5};

		/// <summary>
		/// Starting health captured in Awake and used as the denominator of the HP bar fraction.
		/// </summary>
		private float _maxHP;

		private void Awake ()
		{
			_enemy = GetComponent<Enemies.Enemy> ();
			_controller2D = GetComponent<Controller2D> ();
			_animator = GetComponent<Animator> ();
			_maxHP = _enemy.health;
		}

		private void Update ()
		{
			if (!_alert)
				return;

			// For example, health 30 of a starting 60 shows 0.5.
			UI.BossHPBar.UpdateHP (_enemy.health / _maxHP);

			if (_busy)
				return;
			
			// After Shuffle, the first entry is used and removed. The pool is rebuilt only once it
			// is empty, so each of the six values is used once per six picks.
			_actions.Shuffle ();
			int action = _actions [0];
			_actions.Remove (action);

			switch (action)
			{
				case 0:
				case 1:
				case 2:
					SetState (HopThrow ());
					break;
				case 3:
				case 4:
					SetState (ThrowFromToolBox (3));
					break;
				case 5:
					SetState (ReleaseEnemies ());
					break;
			}

			if (_actions.Count <= 0)
				_actions = new System.Collections.Generic.List<int> { 0, 1, 2, 3, 4, 5 };

			// Debug toggles are checked after the normal pick in the same frame, and SetState
			// stops that routine, so the forced attack replaces it.
			if (throwTools)
			{
				throwTools = false;
				SetState (ThrowFromToolBox (6));
			}
			if (hopThrow)
			{
				hopThrow = false;
				SetState (HopThrow ());
			}
			if (releaseEnemies)
			{
				releaseEnemies = false;
				SetState (ReleaseEnemies ());
			}
		}

		public void Alert ()
		{
			// Shows the bar with the name looked up for CHUCK, then arms Update one second later.
			UI.BossHPBar.Show (TradingCardConfig.NPCNames.GetValueOrDefault (TradingCardID.CHUCK));
			StartCoroutine (AlertRoutine ());
		}
		
		/// <summary>
		/// StopAllCoroutines also ends nested ThrowTool and SpawnChompers runs started from this
		/// component, and _alert false makes Update do nothing further.
		/// </summary>
		public void Stop ()
		{
			_alert = false;
			_animator.Play ("Death");
			_currentRoutine = null;
			_busy = false;
			UI.BossHPBar.Hide ();
			StopAllCoroutines ();
		}

		/// <summary>
		/// Stops only the routine started by the previous SetState before starting the new one.
		/// </summary>
		public void SetState (System.Collections.IEnumerator state)
		{
			if (_currentRoutine != null)
				StopCoroutine (_currentRoutine);
			
			_currentRoutine = state;
			StartCoroutine (_currentRoutine);
		}

		// 0, 1, 2
		public System.Collections.IEnumerator HopThrow ()
		{
			_busy = true;

			Vector3 dir = FacePlayer ();
			_animator.Play ("Tell");

			// Wind-up of three 0.0833-second steps, 0.25 s in all.
			yield return new WaitForSeconds (0.083333336f * 3f);
			_animator.Play ("Idle");

			float t = 0f, jTime = 0.75f;
			Vector3 origin = transform.position, lastIntended = transform.position;
			// Lerps 88% of the way from facing to up, so facing right gives (0.12, 0.88). At t =
			// 0.75 the offset is 0.9 across and 6.6 − 4.5 = 2.1 up, with the peak near t = 0.55.
			Vector3 jumpDir = Vector3.Lerp (dir, Vector3.up, 0.88f);

			AudioManager.PlayClip (jump);
			while (t < jTime)
			{
				t += Time.deltaTime;
				Vector3 intended = origin + jumpDir * _jumpSpeed * t + Vector3.down * _gravity * 0.5f * t * t;
				intended.z = 0f;
				// Controller2D.Move takes a displacement, so the step between successive ideal
				// positions is passed instead of the position itself.
				Vector3 increment = intended - lastIntended;
				lastIntended = intended;
				_controller2D.Move (increment);

				yield return null;
			}

			// The boss hangs in place while the throw plays out, because no movement runs until
			// ThrowTool returns.
			yield return StartCoroutine (ThrowTool ());

			ParticleSystem.EmissionModule emission = doubleJumpParticles.emission;
			emission.enabled = true;

			AudioManager.PlayClip (doubleJump);
			t = 0f;
			// A second, flatter jump (66% toward up) starts from the current position. It uses the
			// direction from the start of the hop; the FacePlayer call after it only turns the
			// boss and refreshes dir. The jump lasts until the controller reports ground below.
			jumpDir = Vector3.Lerp (dir, Vector3.up, 0.66f);

			dir = FacePlayer ();

			lastIntended = origin = transform.position;
			while (!_controller2D.collisions.below)
			{
				t += Time.deltaTime;
				Vector3 intended = origin + jumpDir * _jumpSpeed * t + Vector3.down * _gravity * 0.5f * t * t;
				intended.z = 0f;
				Vector3 increment = intended - lastIntended;
				lastIntended = intended;
				_controller2D.Move (increment);

				// After a ceiling hit, the upward part of the launch is dropped, so gravity alone
				// shapes the rest of the jump.
				if (_controller2D.collisions.above)
					jumpDir.y = 0f;
				
				yield return null;
			}

			AudioManager.PlayClip (land);
			emission.enabled = false;

			_currentRoutine = null;
			_busy = false;
		}

		// 5
		public System.Collections.IEnumerator ReleaseEnemies ()
		{
			_busy = true;
			
			float t = 0f;
			Vector3 origin = transform.position, lastIntended = transform.position;

			float jTime = 0.75f;
			Vector3 jumpDir = Vector3.up;

			AudioManager.PlayClip (jump);
			while (t < jTime)
			{
				t += Time.deltaTime;
				Vector3 intended = origin + jumpDir * _jumpSpeed * t + Vector3.down * _gravity * 0.5f * t * t;
				intended.z = 0f;
				Vector3 increment = intended - lastIntended;
				lastIntended = intended;
				_controller2D.Move (increment);

				yield return null;
			}

			// Turning the controller off lets the boss rise through geometry. Speed grows 5% per
			// frame until the sprite is no longer rendered by any camera.
			_controller2D.enabled = false;

			ParticleSystem.EmissionModule emission = doubleJumpParticles.emission;
			emission.enabled = true;
			AudioManager.PlayClip (doubleJump);

			float speed = _jumpSpeed;
			while (sprite.isVisible)
			{
				speed = speed * 1.05f;
				transform.position += Vector3.up * speed * Time.deltaTime;

				yield return null;
			}

			emission.enabled = false;
			
			yield return new WaitForSeconds (1f);

			bossBG.Play ("Enter");
			yield return new WaitForSeconds (0.5f);

			// The left wave runs alongside, and the right wave starts 2 s later and is awaited. A
			// wave of five takes about 3.8 s, so both have finished spawning before the clear
			// check.
			StartCoroutine (SpawnChompers (5, chomperSpawnLeft));

			yield return new WaitForSeconds (2f);
			yield return StartCoroutine (SpawnChompers (5, chomperSpawnRight));

			while (_spawnedChompers.Count > 0)
			{
				// Unity's overloaded null check treats destroyed chompers as false, so they drop
				// out, and the loop ends once all are gone.
				_spawnedChompers.RemoveAll (c => !c);
				yield return new WaitForSeconds (0.25f);
			}
			
			yield return new WaitForSeconds (0.5f);

			AudioManager.PlayClip (doubleJump);
			bossBG.Play ("Exit");

			yield return new WaitForSeconds (1f);
			
			speed = 8f;
			// Recentres on the parent's x before dropping back in.
			var localPosition = transform.localPosition;
			localPosition.x = 0f;
			transform.localPosition = localPosition;

			AudioManager.PlayClip (fall);
			// The fall starts at 8 units/s and gains 16 per second until it reaches about 16.
			// Above local y 0 the boss passes through everything; at or below it, the controller
			// is re-enabled and the loop runs until the controller reports ground.
			while (!_controller2D.enabled || !_controller2D.collisions.below)
			{
				if (speed < _gravity)
					speed += _gravity * Time.deltaTime;

				Vector3 increment = Vector3.down * speed * Time.deltaTime;
				
				if (transform.localPosition.y > 0f)
					transform.position += increment;
				else
				{
					_controller2D.enabled = true;
					_controller2D.Move (increment);
				}

				yield return null;
			}

			AudioManager.PlayClip (land);

			_currentRoutine = null;
			_busy = false;
		}

		public System.Collections.IEnumerator SpawnChompers (int quantity, Transform spawn)
		{
			Gate gate;
			// Any spawn other than the left one uses the right lever and gate.
			if (spawn == chomperSpawnLeft)
			{
				bossBG.Play ("LeverLeft");
				gate = chomperGateLeft;
			}
			else
			{
				bossBG.Play ("LeverRight");
				gate = chomperGateRight;
			}

			yield return new WaitForSeconds (0.083333336f);

			gate.Open ();
			yield return new WaitForSeconds (0.75f);
			
			// With 5 chompers, the gate stays open for about 0.75 + 2.5 + 0.5 s.
			for (int i=0; i<quantity; i++)
			{
				Enemies.Enemy chomper = Instantiate (chomperPrefab, spawn.position, spawn.rotation);
				_spawnedChompers.Add (chomper);
				
				yield return new WaitForSeconds (0.5f);
			}

			yield return new WaitForSeconds (0.5f);
			gate.Close ();
		}

		public Vector3 FacePlayer ()
		{
			// Mathf.Sign returns 1 for 0, so a player directly above or below counts as being to
			// the right. The Vector2 widens to a Vector3 with z 0 on return.
			Vector2 dir = Vector2.right * Mathf.Sign ((Player.instance.transform.position - transform.position).x);
			transform.rotation = dir.x > 0f ? Quaternion.identity : Constants.flippedFacing;

			return dir;
		}

		public System.Collections.IEnumerator AlertRoutine ()
		{
			yield return new WaitForSeconds (1f);

			_alert = true;
		}

		public System.Collections.IEnumerator ThrowFromToolBox (int toolCount)
		{
			_busy = true;

			Vector2 dir = Vector2.right * Mathf.Sign (toolBox.transform.position.x - transform.position.x);
			transform.rotation = dir.x > 0f ? Quaternion.identity : Constants.flippedFacing;

			float speed = 5f;
			_animator.Play ("Walk");
			float delta = Mathf.Abs (transform.position.x - toolBox.transform.position.x);
			// Walks at 5 units/s and clamps the last step to the remaining gap so it does not
			// overshoot; it stops within 0.125 of the box's x.
			while (delta > 0.125f)
			{
				Vector2 increment = dir * speed * Time.deltaTime;
				if (Mathf.Abs (increment.x) > delta)
					increment.x = dir.x * delta;
				
				_controller2D.Move (increment);

				delta = Mathf.Abs (transform.position.x - toolBox.transform.position.x);
				yield return null;
			}

			toolBox.SetTrigger ("Open");
			AudioManager.PlayClip (box);

			yield return new WaitForSeconds (0.33f);

			// Each tool takes a 0.75 s scrounge, a 0.125 s idle, the throw, then a 0.167 s pause;
			// Update asks for 3 tools and the debug toggle asks for 6.
			for (int i=0; i<toolCount; i++)
			{
				_animator.Play ("Scrounge");
				yield return new WaitForSeconds (0.083333336f * 9f);

				_animator.Play ("Idle");
				yield return new WaitForSeconds (0.083333336f * 1.5f);

				yield return StartCoroutine (ThrowTool ());
				yield return new WaitForSeconds (0.083333336f * 2f);
			}

			_animator.Play ("Idle");
			_currentRoutine = null;
			_busy = false;
		}

		private System.Collections.IEnumerator ThrowTool ()
		{
			Player player = Player.instance;
			// At player health 4 or less, the last prefab is forced half the time. Otherwise any
			// index, the last included, can come up, because the int overload of Random.Range
			// excludes only the upper bound.
			int index = 0;

			// If the player is near death, we've got dirty tricks!
			if (player.health <= 4f && Random.value < 0.5f)
				index = toolPrefabs.Length - 1;
			else
				index = Random.Range(0, toolPrefabs.Length);

			Boss1Tool chosenTool = toolPrefabs [index];

			toolRenderer.sprite = chosenTool.GetComponentInChildren<SpriteRenderer> ().sprite;

			// The target is captured before the two-step wind-up, so the tool aims where the
			// player was.
			Vector3 playerPos = player.transform.position;

			// Face player
			Vector3 delta = (player.transform.position - transform.position).normalized;
			transform.rotation = Mathf.Sign (delta.x) > 0f ? Quaternion.identity : Constants.flippedFacing;

			_animator.Play ("Throw");
			yield return new WaitForSeconds (0.083333336f * 2f);

			Vector3 toolStart = toolRenderer.transform.position;

			Boss1Tool tool = Instantiate (chosenTool, toolRenderer.transform.position, Quaternion.identity);

			int throwSpeed = 9;

			// When SolveBallisticArc returns more than zero, pos becomes the launch velocity.
			// Otherwise the tool flies horizontally toward the player's side at 9 units/s.
			if (Ballistics.SolveBallisticArc (toolStart, throwSpeed, playerPos, tool.gravity, out Vector3 pos, out Vector3 pos2) > 0)
				tool.SetVelocity (pos);
			else
				tool.SetVelocity (Vector3.right * Mathf.Sign (delta.x) * throwSpeed);
		}
	}
}
