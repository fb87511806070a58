/*
 * Runs a boss fight. Once StartFight has been called, Update chooses one move at a time and plays
 * it as a coroutine, and OnDeath breaks the boss apart. Each frame Update feeds the health bar.
 * While no move is running, it turns the boss toward the player, counts down a cooldown and picks
 * the next move. Every move sets _busy so Update stays out until the move ends. Larger moves are
 * built from smaller ones: a lift pattern calls Lift, which may call DashToPoint. The inner calls
 * pass fromUpdate false, so only the outermost coroutine sets and clears _busy. OnDeath stops the
 * running coroutines, resets both platforms and scatters the body sprites.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selmenex.UI;
using Selmenex.Enemies;

namespace Selmenex {
    public class BIGGS : MonoBehaviour {

        public Cutscene introCutscene;
        public Transform leftPoint;
        public Transform centerPoint;
        public Transform rightPoint;
        public TriggeredPlatform leftPlatform;
        public TriggeredPlatform rightPlatform;
        /// <summary>
        /// In OnDeath this is moved under the boss's parent and activated, so it stays in the scene
        /// while the body is taken apart.
        /// </summary>
        public Transform lilBiggs;
        /// <summary>
        /// During Lift the chosen handle is held just above this hand while the platform moves,
        /// then eased back to where it started.
        /// </summary>
        public Transform hand;
        public Transform rightHandle;
        public Transform leftHandle;
        /// <summary>
        /// Emission on these is switched on only while HopOnPlayer drops back to the ground, and
        /// switched off again on impact.
        /// </summary>
        public ParticleSystem[] groundPoundParticles;

        [Header("Sounds")]
        public AudioClip landSound;
        public AudioClip jumpSound;
        public AudioClip dashSound;
        public AudioClip spinSound;
        public AudioClip strainSound;
        public AudioClip pullStrainSound;

        private Enemy _enemy;
        private Flasher _flasher;
        /// <summary>
        /// True while a move owns the boss. Update returns before facing and cooldown logic while
        /// it is set, so a cooldown assigned when a move starts only counts down after the move
        /// ends.
        /// </summary>
        private bool _busy = false;
        /// <summary>
        /// Counts ordinary moves since the last big one. At 3, the next choice is a full-screen
        /// dash or a lift pattern, and the count resets to 0.
        /// </summary>
        private int _actionCount;
        private float _actionTimer;
        /// <summary>
        /// Sampled in Update only while idle; HopOnPlayer aims at this copy rather than reading the
        /// player again.
        /// </summary>
        private Vector3 _playerPos;
        private Animator _animator;
        private bool _introComplete;
        /// <summary>
        /// Health taken at Awake, used as the denominator for both the bar fraction and the
        /// cooldown factor.
        /// </summary>
        private float _maxHealth;

        private void Awake() {
            _flasher = GetComponent<Flasher>();
            _animator = GetComponentInChildren<Animator>();
            _enemy = GetComponent<Enemy>();
            _enemy.onDeath.AddListener(OnDeath);
            _maxHealth = _enemy.health;
            _actionTimer = 3;
        }

        void Update() {
            // Before StartFight nothing runs here, not even the health bar update.
            if (!_introComplete)
                return;

            BossHPBar.UpdateHP(_enemy.health / _maxHealth);

            if (_busy)
                return;

            _playerPos = Player.instance.transform.position;
            float dirX = Mathf.Sign(_playerPos.x - transform.position.x);

            // Identity rotation faces a player to the right, the shared flipped rotation faces
            // left. Mathf.Sign gives 1 for zero, so a player at the same x counts as on the right.
            transform.rotation = (dirX > 0) ? Quaternion.identity : Constants.flippedFacing;

            if (_actionTimer > 0) {
                _actionTimer -= Time.deltaTime;
                return;
            }

            float hp = _enemy.health / _maxHealth;
            // fm shrinks cooldowns as health drops: 1 at full health, 0.5 at zero. At half health
            // fm is 0.75, so the big-move cooldown becomes 3 × 0.75 = 2.25 s.
            float fm = Mathf.Lerp(0.5f, 1f, hp);

            float distanceFromPlayerX = Mathf.Abs(_playerPos.x - transform.position.x);

            // After three ordinary moves the boss does a big one. It dashes across the arena only
            // when the player is over 6 units away and a coin flip passes; otherwise it runs two
            // rounds of platform lifts.
            if(_actionCount >= 3) {
                if (distanceFromPlayerX > 6f && Random.value > 0.5f) {
                    Debug.Log("FullScreenDash");
                    StartCoroutine(FullScreenDash());
                } else {
                    Debug.Log("LiftPattern");
                    StartCoroutine(LiftPattern(2));
                }
                _actionTimer = 3 * fm;
                _actionCount = 0;
                return;
            }

            // A hop onto the player happens whenever the player is within 4 units horizontally,
            // and otherwise one time in four at random.
            if(distanceFromPlayerX < 4f || Random.value < 0.25f) {
                Debug.Log("HopOnPlayer");
                StartCoroutine(HopOnPlayer());
                _actionTimer = 2 * fm;
                _actionCount++;
                return;
            }

            // Otherwise the boss moves to the anchor nearest the player, leaving out any anchor it
            // already stands on (Vector3 ==). Standing on an anchor leaves two candidates;
            // standing anywhere else leaves all three.
            List<Vector3> options = new List<Vector3>();
            if (transform.position != leftPoint.position)
                options.Add(leftPoint.position);
            if (transform.position != centerPoint.position)
                options.Add(centerPoint.position);
            if (transform.position != rightPoint.position)
                options.Add(rightPoint.position);

            // Only a strictly smaller distance replaces the target, so ties keep the earlier entry
            // in left, center, right order.
            Vector3 target = options[0];
            float dist = Vector3.Distance(target, _playerPos);

            for (int i = 1; i < options.Count; i++) {
                Vector3 potential = options[i];
                float potDist = Vector3.Distance(potential, _playerPos);

                if (potDist < dist) {
                    dist = potDist;
                    target = potential;
                }
            }

            // The boss jumps when the player is more than one unit above it, and otherwise runs
            // along the ground.
            if(_playerPos.y > transform.position.y + 1) {
                Debug.Log("Jump");
                StartCoroutine(JumpToPoint(target, true));
            }
            else {
                Debug.Log("Dash");
                StartCoroutine(DashToPoint(target, true));
            }
            _actionTimer = 1 * fm;
            _actionCount++;
        }

        /// <summary>
        /// Pulls the right platform, then the left, for the given number of rounds; each Lift first
        /// dashes to the center anchor if needed. Each Lift is awaited in full, including its
        /// handle return, before the next starts.
        /// </summary>
        public IEnumerator LiftPattern(int repeats) {
            _busy = true;
            for (int i = 0; i < repeats; i++) {
                yield return StartCoroutine(Lift(rightPlatform, rightHandle, false));
                yield return StartCoroutine(Lift(leftPlatform, leftHandle, false));
            }

            _busy = false;
        }

        /// <summary>
        /// Goes to the anchor on the side away from the player, jumping there unless already on it.
        /// It then dashes to the opposite anchor, crossing the whole arena through the player's
        /// side.
        /// </summary>
        public IEnumerator FullScreenDash() {
            _busy = true;
            if(Player.instance.transform.position.x - this.transform.position.x > 0) {
                if (transform.position != leftPoint.position)
                    yield return StartCoroutine(JumpToPoint(leftPoint.position, false));

                yield return StartCoroutine(DashToPoint(rightPoint.position, false));
            } else {
                if (transform.position != rightPoint.position)
                    yield return StartCoroutine(JumpToPoint(rightPoint.position, false));

                yield return StartCoroutine(DashToPoint(leftPoint.position, false));
            }

            _busy = false;
        }

        public IEnumerator DashToPoint(Vector3 target, bool fromUpdate) {
            if (fromUpdate)
                _busy = true;

            // Waiting for end of frame lets the Play call take effect before animator layer 1 is
            // polled. The loop then holds until that layer's current state reaches normalized time
            // 1.
            _animator.Play("RunTell");
            AudioManager.PlayClip(strainSound, 1f, 1f, 128);

            yield return new WaitForEndOfFrame();

            while(_animator.GetCurrentAnimatorStateInfo(1).normalizedTime < 1f) {
                yield return null;
            }

            // The dash starts only after the Flasher reports that its flashing has ended.
            _flasher.Flash(5, 0.1f, Color.white, 0.5f);

            while (_flasher.flashing)
                yield return null;

            _animator.Play("Run");
            AudioManager.PlayClip(dashSound, 1f, 1f, 128);
            float speed = 0;
            float acceleration = 1.2f;

            float dirX = Mathf.Sign(target.x - transform.position.x);

            transform.rotation = (dirX > 0) ? Quaternion.identity : Constants.flippedFacing;

            // speed grows by 1.2 per second but is used as a per-frame step, not scaled by
            // deltaTime, and is capped at 0.35 units per frame. The cap is reached after about
            // 0.35 / 1.2 ≈ 0.29 s. The loop ends when MoveTowards lands exactly on the target.
            while (transform.position != target) {
                speed += acceleration * Time.deltaTime;
                transform.position = Vector3.MoveTowards(transform.position, target, Mathf.Min(speed, 0.35f));
                yield return null;
            }

            _animator.Play("Idle");
            if (fromUpdate)
                _busy = false;
        }

        public IEnumerator JumpToPoint(Vector3 target, bool fromUpdate) {
            if (fromUpdate)
                _busy = true;

            _animator.Play("Jump");
            AudioManager.PlayClip(jumpSound, 1f, 1f, 128);

            Vector3 origin = transform.position;
            // The solver is given 1.25 times the horizontal gap and a height 3 units above the
            // center anchor; it returns the launch velocity and gravity used below.
            float distX = Mathf.Abs(target.x - transform.position.x) * 1.25f;
            float targethighY = centerPoint.position.y + 3f;
            if(Ballistics.SolveBallisticArcLateral(origin, distX, target, targethighY, out Vector3 initialVelocity, out float gravity)) {
                float timer = 0;
                float dirX = Mathf.Sign(target.x - transform.position.x);
                transform.rotation = (dirX > 0) ? Quaternion.identity : Constants.flippedFacing;
                while (transform.position != target) {
                    timer += Time.deltaTime;
                    // Position follows origin + v·t − ½·g·t². y is held at the target height once
                    // it falls below it and x stops at the target, so the loop ends when both
                    // clamps have pinned the boss to the target.
                    Vector3 pos = origin + initialVelocity * timer + Vector3.down * gravity * 0.5f * timer * timer;
                    if (pos.y < target.y)
                        pos.y = target.y;
                    if ((dirX == -1 && pos.x < target.x) || (dirX == 1 && pos.x > target.x))
                        pos.x = target.x;
                    transform.position = pos;
                    yield return null;
                }
            }

            // If the solver finds no arc, the boss does not move but still plays the landing and
            // waits before going idle.
            _animator.Play("Land");
            yield return new WaitForSeconds(0.41666666f);
            _animator.Play("Idle");
            if (fromUpdate)
                _busy = false;
        }

        public IEnumerator Lift(TriggeredPlatform platform, Transform handle, bool fromUpdate) {
            if (fromUpdate)
                _busy = true;

            if (transform.position != centerPoint.position)
                yield return StartCoroutine(DashToPoint(centerPoint.position, false));

            float dirX = Mathf.Sign(platform.transform.position.x - transform.position.x);

            // The comparison is the reverse of the one used for movement, so the boss turns its
            // back to the platform it pulls.
            transform.rotation = (dirX < 0) ? Quaternion.identity : Constants.flippedFacing;

            var originalHandlePosition = handle.position;
            var handleOffset = Vector3.up * 0.15f;
            _animator.Play("Pull");
            AudioManager.PlayClip(pullStrainSound, 1f, 1f, 128);

            yield return new WaitForSeconds(0.35f);
            // The first trigger sends the platform off. While it moves, the handle is kept at the
            // hand plus 0.15 up, so it appears held.
            platform.TriggerMovement();

            while(platform.moving) {
                handle.position = hand.position + handleOffset;
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);
            // The second trigger sends the platform back after a half-second pause.
            platform.TriggerMovement();
            _animator.Play("Idle");
            // _busy clears before the handle eases back, so a Lift started with fromUpdate true
            // frees Update while the handle is still returning.
            if (fromUpdate)
                _busy = false;

            // The return step grows by 10 per second, and the handle only moves while the platform
            // is still moving.
            float returnSpeed = 0;
            while (platform.moving) {
                returnSpeed += 10 * Time.deltaTime;
                handle.position = Vector3.MoveTowards(handle.position, originalHandlePosition, returnSpeed * Time.deltaTime);
                yield return null;
            }
        }

        /// <summary>
        /// Leaps to a point 2.5 units above the center anchor, at the player's last sampled x and z
        /// 0. It spins there, then drops straight back to its starting height as a ground pound.
        /// </summary>
        public IEnumerator HopOnPlayer() {
            _busy = true;

            _animator.Play("Jump");
            AudioManager.PlayClip(jumpSound, 1f, 1f, 128);
            Vector3 target = new Vector3(_playerPos.x, centerPoint.position.y + 2.5f);
            Vector3 origin = transform.position;
            float distX = Mathf.Abs(target.x - transform.position.x) * 1.25f;
            float targethighY = target.y;
            if (Ballistics.SolveBallisticArcLateral(origin, distX, target, targethighY, out Vector3 initialVelocity, out float gravity)) {
                float timer = 0;
                float dirX = Mathf.Sign(target.x - transform.position.x);
                transform.rotation = (dirX > 0) ? Quaternion.identity : Constants.flippedFacing;

                while (transform.position != target) {
                    timer += Time.deltaTime;
                    Vector3 pos = origin + initialVelocity * timer + Vector3.down * gravity * 0.5f * timer * timer;
                    // While falling, y stops at the target height; while rising, it is capped 1.5
                    // above it. As in JumpToPoint, x stops at the target and the loop ends once
                    // the boss sits on the target.
                    if (pos.y < transform.position.y && pos.y < target.y)
                        pos.y = target.y;
                    else if (pos.y > transform.position.y && pos.y > target.y + 1.5f)
                        pos.y = target.y + 1.5f;

                    if ((dirX == -1 && pos.x < target.x) || (dirX == 1 && pos.x > target.x))
                        pos.x = target.x;

                    transform.position = pos;
                    yield return null;
                }

                _animator.Play("Flip");
                AudioManager.PlayClip(spinSound, 1f, 1f, 128);
                yield return new WaitForSeconds(0.6166667f);

                foreach (ParticleSystem k in groundPoundParticles) {
                    var em = k.emission;
                    em.enabled = true;
                }

                // The boss falls straight down at 20 units per second until it reaches its
                // starting y, keeping the x it hopped to.
                float fallSpeed = 20;
                while (transform.position.y > origin.y) {
                    Vector3 pos = transform.position;
                    pos.y -= fallSpeed * Time.deltaTime;

                    //this prevents clipping and irregular ending positions
                    if (pos.y < origin.y)
                        pos.y = origin.y;

                    transform.position = pos;
                    yield return null;
                }

                foreach (ParticleSystem k in groundPoundParticles) {
                    var em = k.emission;
                    em.enabled = false;
                }

                _animator.Play("Pound");
                AudioManager.PlayClip(landSound, 1f, 1f, 128);
                // Landing plays the pound, the land sound and a camera shake before the boss goes
                // idle.
                TargetCamera.instance.Shake(0.5f, 0.25f);
                yield return new WaitForSeconds(0.46666667f);
            }
          

            // If the solver failed, the arc, spin and pound are all skipped, and the hop ends with
            // only the jump animation and sound.
            _animator.Play("Idle");

            _busy = false;
        }

        public void StartFight() {
            _introComplete = true;
            // The bar title comes from the trading-card name table; a missing entry gives the
            // default value for its type.
            BossHPBar.Show(TradingCardConfig.NPCNames.GetValueOrDefault(TradingCardID.BIGGS));
        }

        public void OnDeath() {
            // Stopping every coroutine ends any move or handle return part-way; the platforms are
            // then sent back to index 0.
            StopAllCoroutines();
            leftPlatform.MoveToIndex(0);
            rightPlatform.MoveToIndex(0);
            BossHPBar.Hide();
            lilBiggs.transform.parent = transform.parent;
            lilBiggs.gameObject.SetActive(true);
            // Disabling the animator freezes the sprites in their current pose before they are
            // detached.
            _animator.enabled = false;
            SpriteRenderer[] allRenderers = _animator.GetComponentsInChildren<SpriteRenderer>();

            // All sprites are reparented in a separate first pass. Each piece then moves on its
            // own, and none is destroyed along with a parent during the second pass.
            foreach (SpriteRenderer rend in allRenderers)
                rend.transform.parent = transform.parent;

            foreach (SpriteRenderer rend in allRenderers) {
                // Head and Torso are removed at once. Every other piece, except one named BIGGS in
                // any letter case, becomes falling debris.
                if(rend.name == "Head" || rend.name == "Torso") {
                    Destroy(rend.gameObject);
                }
                else if(rend.name.ToUpper() != "BIGGS") {
                    var collider = rend.gameObject.AddComponent<PolygonCollider2D>();
                    var points = new List<Vector2>();
                    rend.gameObject.layer = LayerMask.NameToLayer("DefaultAndStaticOnly");
                    // The collider outline is copied from the sprite's first physics shape.
                    rend.sprite.GetPhysicsShape(0, points);                 
                    collider.points = points.ToArray();
                    var rigid = rend.gameObject.AddComponent<Rigidbody2D>();
                    // An impulse of 10 pushes each piece away from the boss's position. A piece
                    // exactly at that position gets a zero direction and no push.
                    Vector3 dir = (rend.transform.position - transform.position).normalized;
                    rigid.AddForce(dir * 10, ForceMode2D.Impulse);
                    rend.gameObject.AddComponent<Flasher>().TransparentFlash(20, 0.1f);
                    // Each piece flashes transparent and is destroyed 2 seconds later.
                    Destroy(rend.gameObject, 2);
                }
            }
        }
    }
}
