/*
 * Drives a hopping enemy that falls against transform.up until its target, the player by default,
 * is closer than 7 units with nothing on the Default or Static layers in between. Once it has
 * spotted the target, it warms up on the ground and then hops: a fixed arc when the target is 4
 * units or more away, or a ballistic arc at the player's head when closer. If its collider reaches
 * the head, it latches on. While latched, it follows the head, reverses the player's controls and
 * keeps its Enemy disabled, until a pound or a ceiling squeeze kills it. It forgets the target
 * after more than one second out of sight.
 */
using UnityEngine;
using Selmenex;
using System.Collections;

namespace Selmenex.Enemies
{
    public class Crabot : MonoBehaviour
    {
        public float warmUp = 1f;
        public float timeToHopApex = 1f;
        public float hopHeight = 3f;
        public float horizontalSpeed = 3f;
        public SimpleAnimation idle;
        public SimpleAnimation jump;
        public SimpleAnimation latch;
        private Controller2D _controller2D;
        private bool _hopping;
        private float _gravity;
        private float _jumpVelocity;
        private float _warmUpTimer;
        protected IDamageable _target;
        private Enemy _enemy;
        private SimpleAnimator _simpleAnimator;
        private bool _latched;
        private bool _playerSpoted;
        private LayerMask _spotMask;
        private float _lostTargetCounter;

        private void Awake()
        {
            _controller2D = GetComponent<Controller2D>();
            _enemy = GetComponent<Enemy>();
            _simpleAnimator = GetComponent<SimpleAnimator>();

            _spotMask = LayerMask.GetMask("Default", "Static");
            _warmUpTimer = warmUp;
        }

        public virtual void Update()
        {
            bool needCheckSpotted = false;
            // The target is compared as a UnityEngine.Object, so a destroyed target counts as null
            // and is replaced by the player.
            if ((_target as Object) == null)
                _target = Player.instance;
            
            if ((_target as Object) != null)
            {
                Vector3 dist = _target.transform.position - transform.position;
                float distMag = dist.magnitude;
                // Whether the target is in sight this frame: closer than 7 units, with the ray
                // toward it hitting nothing on the spot mask.
                needCheckSpotted = distMag < 7f && !Physics2D.Raycast(transform.position, dist.normalized, distMag, _spotMask);
            }

            if (!_playerSpoted)
            {
                FacePlayer();

                _playerSpoted = needCheckSpotted;
                // With the usual negative gravity.y, this pulls it opposite to transform.up each
                // frame.
                _controller2D.Move(transform.up * Physics2D.gravity.y * Time.deltaTime);
                _simpleAnimator.SetAnimation(_hopping ? jump : idle);
                return;
            }

            if (_latched)
            {
                Player.instance.reverseControls = true;
                Vector3 playerHeadPos = Player.instance.headPoint;
                // Within 0.25 units (squared distance 0.0625) it snaps onto the head. Otherwise it
                // closes in at 14 units per second.
                if (Vector3.SqrMagnitude(playerHeadPos - transform.position) < 0.0625f)
                    transform.position = playerHeadPos;
                else
                    transform.position = Vector3.MoveTowards(transform.position, Player.instance.headPoint, 14f * Time.deltaTime);

                if (Player.instance.JustPounded)
                {
                    // The Enemy is re-enabled first because Enemy.Damage ignores hits while
                    // disabled. 100 damage kills it whenever its health is at most 100.
                    _enemy.enabled = true;
                    _enemy.Damage(100f, DamageType.Generic);
                }

                // Raycast origins are refreshed so the top test uses this frame's position. A
                // solid point 0.125 above it, or a touching top edge, counts as being crushed.
                _controller2D.UpdateRaycastOrigins();
                _controller2D.TestTop();
                if (Physics2D.OverlapPoint(transform.position + Vector3.up * 0.125f, _controller2D.collisionMask)
                    || _controller2D.topEdge.touching)
                {
                    _enemy.enabled = true;
                    _enemy.Damage(100f, DamageType.Generic);
                    return;
                }
            }
            else
            {
                if (!needCheckSpotted)
                {
                    // Sight must be lost for more than one continuous second; any frame in sight
                    // resets the counter.
                    _lostTargetCounter += Time.deltaTime;
                    if (_lostTargetCounter > 1f)
                    {
                        _playerSpoted = false;
                        _lostTargetCounter = 0f;
                    }
                }
                else
                    _lostTargetCounter = 0f;

                _simpleAnimator.SetAnimation(_hopping ? jump : idle);
                // Latching stops all running coroutines, so a hop in progress no longer moves it.
                if (_controller2D.collider2D.OverlapPoint(Player.instance.headPoint))
                {
                    _latched = true;
                    _enemy.enabled = false;
                    _hopping = false;
                    _simpleAnimator.SetAnimation(latch);
                    StopAllCoroutines();
                }
                else if (!_hopping)
                {
                    if (Grounded())
                    {
                        if (_target == null)
                            _target = Player.instance;

                        // During warm-up it keeps turning toward the target. StartHop resets the
                        // timer to warmUp, so every hop waits out a full warm-up after it lands.
                        if (_warmUpTimer > 0f)
                        {
                            _warmUpTimer -= Time.deltaTime;
                            if (_target != null)
                                FacePlayer();
                        }
                        else
                        {
                            StartHop();
                        }
                    }
                    else
                    {
                        _controller2D.Move(transform.up * Physics2D.gravity.y * Time.deltaTime);
                    }
                }
            }
        }

        public void CalculateJump()
        {
            // From hop height h and apex time t: gravity = -2h/t² and launch speed = |gravity|·t.
            // The defaults h = 3 and t = 1 give gravity -6 and speed 6, which peaks at 6²/(2·6) =
            // 3 units.
            _gravity = -(2f * hopHeight) / Mathf.Pow(timeToHopApex, 2f);
            _jumpVelocity = Mathf.Abs(_gravity) * timeToHopApex;
        }

        protected System.Collections.IEnumerator Hop()
        {
            _hopping = true;

            CalculateJump();
            Vector2 velocity = transform.up * _jumpVelocity;
            velocity += (Vector2)transform.right * horizontalSpeed;

            // The first loop runs while it is still grounded and rising, to get clear of the
            // ground. The second runs until it is grounded again while moving down. Multiplying by
            // transform.up.y keeps both tests correct when the body is upside down.
            while (Grounded() && velocity.y * transform.up.y > 0f)
            {
                _controller2D.Move(velocity * Time.deltaTime);
                velocity += (Vector2)transform.up * _gravity * Time.deltaTime;
                yield return null;
            }

            while (!(Grounded() && velocity.y * transform.up.y <= 0f))
            {
                _controller2D.Move(velocity * Time.deltaTime);
                velocity += (Vector2)transform.up * _gravity * Time.deltaTime;
                yield return null;
            }

            _hopping = false;
        }

        public bool Grounded()
        {
            _controller2D.UpdateRaycastOrigins();
            _controller2D.TestBottom();

            return _controller2D.bottomEdge.touching;
        }

        public void FacePlayer()
        {
            // Without a target, the integer Random.Range(-1, 2) gives -1, 0 or 1, so it may turn
            // randomly or stay as it is.
            float need = _target != null ? _target.transform.position.x - transform.position.x : Random.Range(-1, 2);
            if ((need > 0f && transform.right.x < 0f) || (need < 0f && transform.right.x > 0f))
            {
                Vector3 angles = transform.rotation.eulerAngles;
                // Turning flips the Y euler angle: exactly 0 becomes 180, and any other value
                // becomes 0.
                transform.rotation = Quaternion.Euler(angles.x, angles.y == 0f ? 180 : 0, angles.z);
            }
        }

        public void StartHop()
        {
            FacePlayer();
            _warmUpTimer = warmUp;
            if (Vector3.Distance(transform.position, _target.transform.position) < 4f)
                StartCoroutine(HopOnHead());
            else
                StartCoroutine(Hop());
        }

        private IEnumerator HopOnHead()
        {
            _hopping = true;

            // Get target and stick position
            Vector3 target = Player.instance.headPoint;
            Vector3 orig = transform.position;
            // If the head is lower than the enemy, the target becomes a point 0.25 above the
            // enemy's own height, so the arc aims upward.
            if (target.y < orig.y)
                target.y = orig.y + 0.25f;
            
            // Launch
            CalculateJump();
            Vector3 velocity;
            
            // The solver gets double the normal hop's horizontal and vertical speed limits and the
            // same gravity magnitude. If no arc is found, it falls back to the normal hop
            // velocity.
            bool valid = Ballistics.SolveAnalyticalMinimalBallisticArcComponents(
                orig, 
                target, 
                horizontalSpeed * 2, 
                _jumpVelocity * 2, 
                Mathf.Abs(_gravity),
                out velocity);
            
            if (!valid)
            {
                Debug.Log("Can't Hop On Head");
                velocity = transform.up * _jumpVelocity;
                velocity += transform.right * horizontalSpeed;
            }

            _controller2D.TestTop();
            _controller2D.UpdateRaycastOrigins();
            _controller2D.TestBottom();
            // A ceiling touching its top cancels the vertical launch component.
            if (_controller2D.topEdge.touching)
                velocity.y = 0f;

            while (Grounded() && velocity.y * transform.up.y > 0f)
            {
                _controller2D.Move(velocity * Time.deltaTime);
                velocity += transform.up * _gravity * Time.deltaTime;
                yield return null;
            }

            while (!(Grounded() && velocity.y * transform.up.y <= 0f))
            {
                _controller2D.Move(velocity * Time.deltaTime);
                velocity += transform.up * _gravity * Time.deltaTime;
                yield return null;
            }

            _hopping = false;
        }

        /// <summary>
        /// Previews the normal hop in the scene view. It steps the same velocity update 60 times
        /// per second over twice the apex time.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            float total = 0f;
            Vector3 aux = transform.position;
            float increment = 1f / 60;
            CalculateJump();

            Vector3 velocity = transform.up * _jumpVelocity;
            velocity += transform.right * horizontalSpeed;
            while (total < timeToHopApex * 2f)
            {
                total += increment;
                Vector3 temp = aux + velocity * increment;
                Debug.DrawLine(aux, temp);
                aux = temp;
                velocity += transform.up * _gravity * increment;
            }
        }
    }
}
