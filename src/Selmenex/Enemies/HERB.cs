/*
 * Drives a boss that moves like a platform character. Each frame Update runs three swappable
 * delegates: one picks horizontal input, one picks jump input, and one applies movement physics
 * (basic, dash or ground pound). Once player input is enabled, the BehaviourCycle coroutine
 * reassigns those delegates and switches the weapon's auto fire on and off in timed patterns. It
 * moves to a new phase as health drops past fixed fractions of the starting value. BasicUpdate,
 * CheckGrounded, Jump and FixedUpdate share cached velocity, grounded and jump state. Dash and
 * ground pound each install their own physics delegate and put BasicUpdate back when they finish,
 * and the coroutine waits for that.
 */
using Selmenex.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex.Enemies
{
    public class HERB : MonoBehaviour
    {
        [Header ("Weapon")]
        public ProjectileWeapon weapon;
        public GameObject damageBounds;

        [Header ("Particles")]
        public ParticleSystem groundParticles;
        public ParticleSystem doubleJumpParticles;
        public ParticleSystem[] sideDashParticles;
        public ParticleSystem[] groundPoundParticles;
        [Header ("Sounds")]
        public AudioClip walkingClip;
        public AudioClip landingClip;
        public AudioClip jumpClip;
        public AudioClip doubleJumpClip;
        public AudioClip dashImpactClip;
        public AudioClip groundPoundImpactClip;
        public AudioSource dashSource;
        public AudioSource groundPoundSource;
        public Cutscene deathCutscene;
        private Animator _animator;
        /// <summary>
        /// Rewired system player whose axes and buttons feed the mirrored input strategies.
        /// </summary>
        private Rewired.Player _controller;
        private Rigidbody2D _rigidbody;
        private Enemy _enemy;
        /// <summary>
        /// Layers the ground and corner raycasts can hit; trigger colliders on these layers are
        /// still rejected by the checks.
        /// </summary>
        private int _collisionMask;
        private float _xAxis, _yAxis;
        private StickDir _stickDir;
        /// <summary>
        /// Working copy of the body's velocity: BasicUpdate loads it from the Rigidbody2D, edits it
        /// (including the take-off speed Jump sets) and writes it back at the end.
        /// </summary>
        private Vector2 _velocity;
        private bool _grounded, _leftColliding, _rightColliding;
        /// <summary>
        /// Seconds since last grounded, used as a 0.15 s coyote window; CheckGrounded holds it at 0
        /// while grounded and BasicUpdate only counts it up while it is below 0.15.
        /// </summary>
        private float _lastGrounded;
        /// <summary>
        /// _canJump re-arms the held-jump rebound; _jumping marks a rising jump that CheckGrounded
        /// will not ground while it climbs faster than 0.5.
        /// </summary>
        private bool _canJump, _jumping;
        private bool _jumpHeld, _jumpDown;
        /// <summary>
        /// _jumpTimer is a 0.125 s cooldown between jumps; _jumpHoldTimer measures how long jump
        /// has been held since a press and drives automatic rebounds.
        /// </summary>
        private float _jumpTimer, _jumpHoldTimer;
        /// <summary>
        /// Jumps since the last landing; once it reaches 2, no more air jumps are allowed.
        /// </summary>
        private int _jumpCount;
        /// <summary>
        /// Last vertical speed magnitude above 0.001, so landing can judge how hard the fall was
        /// even if the body's speed is near zero when ground is detected.
        /// </summary>
        private float _lastNonZeroVelocityY;
        /// <summary>
        /// Strategy slots that Update invokes in this order: horizontal input source, jump input
        /// source, then physics mode (BasicUpdate, DashUpdate or GroundPoundUpdate).
        /// </summary>
        private Action _currentMove, _currentJump, _currentUpdate;
        /// <summary>
        /// Player position minus this position, refreshed after the delegates run, so they see the
        /// previous frame's value.
        /// </summary>
        private Vector2 _playerDelta;
        /// <summary>
        /// Health captured in Awake before any damage; the HP bar ratio and every phase threshold
        /// are fractions of it.
        /// </summary>
        private float _maxHealth;
        /// <summary>
        /// Dash direction, +1 or -1, fixed when the dash starts.
        /// </summary>
        private float _dashX;
        /// <summary>
        /// Consecutive dash frames with exactly zero horizontal speed.
        /// </summary>
        private int _dashIdleCount;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _controller = Rewired.ReInput.players.GetSystemPlayer();
            _collisionMask = LayerMask.GetMask("Default", "Static", "PlayerOnly", "Triggers", "EnemyIgnore");
            _rigidbody = GetComponent<Rigidbody2D>();
            _enemy = GetComponent<Enemy>();
            _maxHealth = _enemy.health;
        }

        /// <summary>
        /// Runs as a coroutine. It settles on the grounded pose at once, then waits frame by frame
        /// until player input is enabled. Only then are the delegates installed and the cycle
        /// started; until that point the null delegates make Update do nothing but animate.
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            _grounded = true;
            GetComponent<Collider2D>().enabled = true;
            UpdateAnimation();
            while (!Player.instance.enableInput)
            {
                yield return null;
            }
            _currentMove = PlayerInput;
            _currentJump = PlayerJump;
            _currentUpdate = BasicUpdate;
            StartCoroutine(BehaviourCycle());
        }

        private void Update()
        {
            // The bar gets the health fraction each frame, e.g. 45 of 60 health shows 0.75.
            BossHPBar.UpdateHP(_enemy.health / _maxHealth);
            // Order matters: the input and jump sources set the axis and jump flags that the
            // physics mode uses in the same frame.
            _currentMove?.Invoke();
            _currentJump?.Invoke();
            _currentUpdate?.Invoke();
            _playerDelta = Player.instance.transform.position - transform.position;
            UpdateAnimation();
        }

        private void PlayerInput()
        {
            // Copies the Rewired system player's stick, so in these phases the boss moves as that
            // controller is steered.
            _xAxis = _controller.GetAxis("Horizontal");
            _yAxis = _controller.GetAxis("Vertical");
        }

        private void ReverseInput()
        {
            // Same as PlayerInput with the horizontal axis negated.
            _xAxis = -_controller.GetAxis("Horizontal");
            _yAxis = _controller.GetAxis("Vertical");
        }

        private void NoInput()
        {
            _xAxis = 0f;
            _yAxis = 0f;
        }

        private void TorwardsPlayerInput()
        {
            // Direction only changes on the ground, so a jump keeps the heading it started with.
            // It moves toward the player until within 2 units, e.g. delta.x of -5 gives -1 and 1.5
            // gives 0.
            if (_grounded)
            {
                _xAxis = Mathf.Abs(_playerDelta.x) > 2f ? Mathf.Sign(_playerDelta.x) : 0f;
            }
            _yAxis = 0f;
        }

        private void AwayPlayerInput()
        {
            if (_grounded)
            {
                // Mathf.Sign returns 1 for 0, so with the player exactly above or below this picks
                // -1.
                _xAxis = -Mathf.Sign(_playerDelta.x);
            }
            _yAxis = 0f;
        }

        private void SmartInput01()
        {
            if (_grounded)
            {
                // Keeps a 2 to 3 unit band: farther than 3 it approaches, nearer than 2 it backs
                // off, in between it stands still. For example, delta.x of -2.5 gives 0 and
                // delta.x of 1 gives -1.
                var dist = Mathf.Abs(_playerDelta.x);
                if (dist > 3f)
                {
                    _xAxis = Mathf.Sign(_playerDelta.x);
                }
                else if (dist < 2f)
                {
                    _xAxis = -Mathf.Sign(_playerDelta.x);
                }
                else
                {
                    _xAxis = 0f;
                }
            }
            _yAxis = 0f;
        }
        
        private void PlayerJump()
        {
            _jumpHeld = _controller.GetButton("Jump");
            _jumpDown = _controller.GetButtonDown("Jump");
        }

        private void AlwayJump()
        {
            // Holds jump permanently and presses it whenever grounded, so the boss hops on every
            // landing.
            _jumpHeld = true;
            _jumpDown = _grounded;
        }

        private void AlwaysDoubleJump()
        {
            _jumpHeld = true;
            // _jumpHeld was just set true, so a press fires whenever grounded, or when falling
            // with fewer than two jumps used, giving a jump followed by a double jump once it
            // starts to fall.
            _jumpDown = (_grounded || (_rigidbody.velocity.y < 0f && _jumpCount < 2)) && _jumpHeld; //jump when going down too after double jump
        }

        private void NoJump()
        {
            _jumpHeld = false;
            _jumpDown = false;
        }

        private void BulletsJump()
        {
            // Jumps while the controller's Fire button is held, but only from the ground.
            _jumpHeld = _controller.GetButton("Fire");
            _jumpDown = _grounded && _jumpHeld;
        }

        private void BulletsDoubleJump()
        {
            _jumpHeld = _controller.GetButton("Fire");
            // Like BulletsJump, but also allows the air jump once falling with fewer than two
            // jumps used.
            _jumpDown = (_grounded || (_rigidbody.velocity.y < 0f && _jumpCount < 2)) && _jumpHeld; //jump when going down too after double jump
        }

        private void GetStickDir()
        {
            // Maps the axes to one of eight 45-degree sectors. The angle from the right is put in
            // 0 to 360, shifted by 22.5 so each sector is centred on its direction, and scaled to
            // 0..8. For example, straight up is 90 degrees: (90 + 22.5) / 360 * 8 = 2.5, giving 2.
            // At 350 degrees the result is 8.28, truncated to 8 and wrapped to 0.
            if (_xAxis != 0 || _yAxis != 0)
            {
                Vector2 stickInput = new Vector2(_xAxis, _yAxis).normalized;
                float angle = Vector2.SignedAngle(Vector2.right, stickInput);
                if (angle < 0)
                {
                    angle = 360f + angle;
                }
                double interval = (double)(angle + 360f / 16f) / 360d; //get the interval
                int intDir = (int)(8d * interval); //each state is assigned an Int
                if (intDir == 8)
                {
                    intDir = 0;
                }
                _stickDir = (StickDir)intDir;
                return;
            }
            // Only reached when both axes are exactly zero.
            _stickDir = StickDir.None;
        }

        private void BasicUpdate()
        {
            // Faces the player every frame; the dash sets its own facing instead.
            transform.rotation = (_playerDelta.x > 0f ? Quaternion.identity : Constants.flippedFacing);

            // Records the fall speed before the ground check, which zeroes vertical velocity on
            // landing.
            float velY = Mathf.Abs(_rigidbody.velocity.y);
            if (velY > 0.001f)
            {
                _lastNonZeroVelocityY = velY;
            }

            CheckGrounded();
            // Counts airborne time toward the 0.15 s coyote limit; once past it, the value stops
            // growing, which is all the later checks need.
            if (!_grounded && _lastGrounded < 0.15f)
            {
                _lastGrounded += Time.deltaTime;
            }

            // Without player input, only facing, grounding and the coyote timer update; velocity
            // and gravity are left untouched.
            if (!Player.instance.enableInput)
            {
                return;
            }


            // Skidding means grounded, moving, and input pointing against the current horizontal
            // velocity; it drives the dust particles and doubles the turn-around acceleration.
            var stopping = _xAxis != 0f && _rigidbody.velocity.x != 0f && Mathf.Sign(_rigidbody.velocity.x) != Mathf.Sign(_xAxis) && _grounded;
            ParticleSystem.EmissionModule emission = groundParticles.emission;
            emission.enabled = stopping;
            if (stopping && !groundParticles.isPlaying)
            {
                groundParticles.Play();
            }

            var deadzone = 0.075f;
            // Radial deadzone on both axes together, e.g. (0.05, 0.05) has magnitude 0.07 and is
            // zeroed.
            if (new Vector2(_xAxis, _yAxis).magnitude < deadzone)
            {
                _xAxis = 0f;
                _yAxis = 0f;
            }
            //zero Horizontal input for down tilt, doesn't touch vertical input for the rare case of needing down-diagonals.
            if (_stickDir == StickDir.Down)
            {
                _xAxis = 0.0f;
            }
            //set velocity back to normal
            _velocity = _rigidbody.velocity;

            //if the input isn't zero as in the player is moving the analog stick
            if (_xAxis != 0f && _stickDir != StickDir.Up)
            {
                //adjusts velocity for how fast the player should go.
                float xVel = Mathf.Sign(_xAxis) * 15f * Time.deltaTime;

                // Input acceleration is 15 per second, about 0.25 per frame at 60 fps, or about
                // 0.5 when skidding. The total is clamped to terminal speed further down.
                if (stopping)
                {
                    xVel *= 2f;
                }
                //finally adds it to the real velocity.
                _velocity.x += xVel;
            }
            else
            {
                //neutral wavedash
                if (_grounded)
                {
                    // Ground friction with no input removes 20 per second and snaps to zero once
                    // less than a frame's worth remains, so the speed never flips sign.
                    float vel = Time.deltaTime * 20f;
                    if (Mathf.Abs(_rigidbody.velocity.x) > vel)
                    {
                        _velocity.x -= vel * Mathf.Sign(_velocity.x);
                    }
                    else
                    {
                        _velocity.x = 0f;
                    }
                }
            }

            // Jumping still counts as from the ground within 0.15 s of leaving it.
            var canJump = _lastGrounded < 0.15f;
            if (_jumpDown)
            {
                // A press jumps if inside the coyote window or with an air jump left; Jump also
                // refuses during its cooldown. The hold timer starts counting from the press
                // frame.
                if (canJump || _jumpCount < 2)
                {
                    Jump();
                }
                _jumpHoldTimer += Time.deltaTime;
            }
            else if (_jumpHeld)
            {
                //Jump Hold BHopping
                if (_jumpHoldTimer > 0f)
                {
                    // While jump stays held after a press, every 0.125 s in the coyote window
                    // triggers a rebound, provided _canJump was re-armed. The timer restarts at
                    // one frame either way.
                    if (canJump && _jumpHoldTimer >= 0.125f)
                    {
                        //BHop if grounded
                        if (_canJump)
                        {
                            Jump();
                        }
                        _jumpHoldTimer = Time.deltaTime;
                    }
                    else
                    {
                        _jumpHoldTimer += Time.deltaTime;
                    }
                }
                else
                {
                    // Holding jump without ever pressing it leaves the timer at zero, so no
                    // rebound happens.
                    _jumpHoldTimer = 0f;
                }
            }

            if (_jumpTimer > 0f)
            {
                // The jump cooldown counts down and is clamped at zero.
                _jumpTimer -= Time.deltaTime;
                if (_jumpTimer < 0f)
                {
                    _jumpTimer = 0f;
                }
            }

            //since horizontal corner correction is disabled if the player is holding jump
            //this fixes the issue that the player can immediately
            //jump again after hitting the ground while holding the key from the last jump.
            if (!_canJump && !_jumpHeld)
            {
                // Re-arming needs jump released; on the ground it happens at once.
                if (_grounded)
                {
                    _canJump = true;
                }
                else
                {
                    //corner correction
                    var startPosRight = transform.position + transform.right * 0.205f;
                    startPosRight.y += 0.01f;
                    var startPosLeft = transform.position - transform.right * 0.205f;
                    startPosLeft.y += 0.01f;
                    var hit = Physics2D.Raycast(startPosLeft, Vector3.down, 0.75f, _collisionMask);
                    _canJump = hit.collider != null && !hit.collider.isTrigger;
                    if (!_canJump)
                    {
                        hit = Physics2D.Raycast(startPosRight, Vector3.down, 0.75f, _collisionMask);
                        _canJump = hit.collider != null && !hit.collider.isTrigger;
                    }
                }
            }

            // Only horizontal speed is clamped here. The edited copy, including any vertical speed
            // set by Jump, is then written back. Gravity is off while grounded, so the boss does
            // not slide or sink while standing.
            _velocity.x = Mathf.Clamp(_velocity.x, -PlayerConstants.TerminalVelocity.x, PlayerConstants.TerminalVelocity.x);
            _rigidbody.velocity = _velocity;
            _rigidbody.gravityScale = _grounded ? 0f : 3f;
        }

        /// <summary>
        /// Only starts from the basic physics mode, so a dash or ground pound already running is
        /// not interrupted. It dashes toward the player (Mathf.Sign gives +1 at 0) at 1.3 times
        /// terminal horizontal speed with no vertical motion. Particles, sound and the damage
        /// volume stay on until EndDash.
        /// </summary>
        public void StartDash()
        {
            if (_currentUpdate != BasicUpdate)
            {
                return;
            }
            _jumping = false;
            _grounded = false;

            _dashX = Mathf.Sign(_playerDelta.x);
            transform.rotation = (_dashX > 0f ? Quaternion.identity : Constants.flippedFacing);
            _rigidbody.velocity = new Vector2(PlayerConstants.TerminalVelocity.x * _dashX * 1.3f, 0f);
            _currentUpdate = DashUpdate;
            foreach (var p in sideDashParticles)
            {
                ParticleSystem.EmissionModule emission = p.emission;
                emission.enabled = true;
            }
            dashSource.Play();
            damageBounds.SetActive(true);
        }

        /// <summary>
        /// Knocks the boss backward against the dash and upward. The resulting velocity is clamped
        /// to terminal horizontal speed, and vertically to between minus terminal and 4 times
        /// terminal. It then returns to BasicUpdate, which is the change BehaviourCycle's wait
        /// loops watch for.
        /// </summary>
        public void EndDash()
        {
            var dashKick = new Vector2(PlayerConstants.TerminalVelocity.x * _dashX * -50f, 9.5f);
            _rigidbody.velocity = Vector2.zero;
            _rigidbody.AddForce(dashKick, ForceMode2D.Impulse);
            _velocity = _rigidbody.velocity;
            _velocity.x = Mathf.Clamp(_velocity.x, -PlayerConstants.TerminalVelocity.x, PlayerConstants.TerminalVelocity.x);
            _velocity.y = Mathf.Clamp(_velocity.y, -PlayerConstants.TerminalVelocity.y, 4f * PlayerConstants.TerminalVelocity.y);
            _rigidbody.velocity = _velocity;
            foreach (var p in sideDashParticles)
            {
                ParticleSystem.EmissionModule emission = p.emission;
                emission.enabled = false;
            }
            dashSource.Stop();
            AudioManager.PlayClip(dashImpactClip, 1f, 1f, 128);
            TargetCamera.instance.Shake(0.3f, 0.07f);
            _currentUpdate = BasicUpdate;
            damageBounds.SetActive(false);
        }

        /// <summary>
        /// Reapplies the dash velocity every frame, overriding gravity and friction. Exactly zero
        /// horizontal speed means something blocked the dash; the third such frame in a row ends
        /// it, while any moving frame resets the count.
        /// </summary>
        private void DashUpdate()
        {
            transform.rotation = (_dashX > 0f ? Quaternion.identity : Constants.flippedFacing);

            if (_rigidbody.velocity.x == 0f)
            {
                _dashIdleCount++;
                if (_dashIdleCount > 2)
                {
                    EndDash();
                }
            }
            else
            {
                _rigidbody.velocity = new Vector2(PlayerConstants.TerminalVelocity.x * _dashX * 1.3f, 0f);
                _dashIdleCount = 0;
            }
        }

        /// <summary>
        /// Uses the same mode guard as StartDash and slams straight down at terminal vertical speed
        /// with the damage volume on. Forcing _grounded false makes the next ground contact count
        /// as a fresh landing.
        /// </summary>
        private void StartGroundPound()
        {
            if (_currentUpdate != BasicUpdate)
            {
                return;
            }
            _jumping = false;
            _grounded = false;
            _rigidbody.velocity = new Vector2(0f, -PlayerConstants.TerminalVelocity.y);
            _currentUpdate = GroundPoundUpdate;
            foreach (var p in groundPoundParticles)
            {
                ParticleSystem.EmissionModule emission = p.emission;
                emission.enabled = true;
            }
            groundPoundSource.Play();
            damageBounds.SetActive(true);
        }

        private void GroundPoundUpdate()
        {
            // Ends only on an airborne-to-grounded transition; CheckGrounded's landing branch also
            // zeroes the vertical speed and resets the jump count.
            var wasGrounded = _grounded;
            CheckGrounded(false, false);
            if (!wasGrounded && _grounded)
            {
                EndGroundPound();
                return;
            }
            else
            {
                // Until then the downward speed is forced again every frame.
                _rigidbody.velocity = new Vector2(0f, -PlayerConstants.TerminalVelocity.y);
            }
        }

        private void EndGroundPound()
        {
            foreach (var p in groundPoundParticles)
            {
                ParticleSystem.EmissionModule emission = p.emission;
                emission.enabled = false;
            }
            TargetCamera.instance.Shake(0.3f, 0.1f);
            AudioManager.PlayClip(groundPoundImpactClip, 1f, 1f, 128);
            groundPoundSource.Stop();
            _currentUpdate = BasicUpdate;
            damageBounds.SetActive(false);
        }

        /// <summary>
        /// Variable jump height: while jump is held during a rising jump, vertical speed grows by
        /// 2.8 times itself (capped at 9.5) per second. For example, at 9.5 with a 0.02 s step it
        /// gains about 0.53. Releasing jump stops the boost.
        /// </summary>
        public void FixedUpdate()
        {
            if (_jumpHeld && _jumping && _rigidbody.velocity.y > 0f)
            {
                _velocity = _rigidbody.velocity;
                _velocity.y += Time.deltaTime * 2.8f * Mathf.Min(_velocity.y, 9.5f);
                _rigidbody.velocity = _velocity;
            }
        }

        public void UpdateAnimation()
        {
            _animator.SetBool("OnGround", _grounded);
            _animator.SetBool("MovingHoriz", _xAxis != 0f);
            // The comparisons evaluate left to right, so moonwalk is true when facing right while
            // moving left, or facing left while moving right.
            bool moonwalk = _xAxis != 0f && transform.rotation == Quaternion.identity != (_xAxis > 0f);
            _animator.SetBool("Moonwalk", moonwalk);
            _animator.SetFloat("Vert", _rigidbody.velocity.y);
            // Delegate equality compares target and method, so this is true only while the dash
            // mode is installed.
            _animator.SetBool("SideDashing", _currentUpdate == DashUpdate);
        }

        /// <summary>
        /// Casts two downward rays from the left and right edges, each starting 0.11 above the
        /// origin and 0.175 long. Ground must therefore lie within 0.065 below the feet, and
        /// trigger colliders do not count.
        /// </summary>
        private void CheckGrounded(bool force = false, bool skipOnLanded = false)
        {
            _leftColliding = false;
            _rightColliding = false;

            var startPosRight = transform.position + transform.right * 0.205f;
            startPosRight.y += 0.11f;
            var startPosLeft = transform.position - transform.right * 0.205f;
            startPosLeft.y += 0.11f;

            RaycastHit2D hitLeft = Physics2D.Raycast(startPosLeft, Vector3.down, 0.175f, _collisionMask);
            if (hitLeft.collider != null && !hitLeft.collider.isTrigger)
            {
                _leftColliding = true;
            }
            RaycastHit2D hitRight = Physics2D.Raycast(startPosRight, Vector3.down, 0.175f, _collisionMask);
            if (hitRight.collider != null && !hitRight.collider.isTrigger)
            {
                _rightColliding = true;
            }

            var oldGround = _grounded;

            //grounded is set if any raycast hits, and then if jumping the velocity is within 0.5f for it to stay.
            var hasGround = _leftColliding || _rightColliding;
            // While a jump rises faster than 0.5, a ray touching ground does not ground the boss,
            // so take-off is not cancelled; becoming grounded ends the jump.
            _grounded = hasGround && (_rigidbody.velocity.y <= 0.5f || !_jumping);
            _jumping = !_grounded && _jumping;

            if (_grounded && !oldGround)
            {
                // Landing transition: vertical speed is zeroed, and dust bursts 4 to 6 particles
                // if the fall was fast or a held jump is in progress.
                var vel = _rigidbody.velocity;
                vel.y = 0f;
                _rigidbody.velocity = vel;

                // A landing is fast when the last fall speed reached a fifth of gravity, about
                // 1.96 with gravity of -9.81; only fast landings play the sound.
                var smallVelocityY = Mathf.Abs(Physics2D.gravity.y * 0.2f);
                bool fast = _lastNonZeroVelocityY >= smallVelocityY;

                if (fast || _jumpHoldTimer > 0f)
                {
                    ParticleSystem.EmissionModule emission = groundParticles.emission;
                    emission.enabled = true;
                    groundParticles.Emit(UnityEngine.Random.Range(4, 7));
                    emission.enabled = false;
                }

                _jumpCount = 0;
                //this bit stops the player from hoarding all the jumps from holding jump when the player is in the air.
                if (_jumpHoldTimer > 0)
                {
                    // A nonzero hold timer is set exactly to the rebound threshold, so a jump that
                    // is still held bounces on the next BasicUpdate.
                    _jumpHoldTimer = 0.125f;
                }
                if (fast)
                {
                    AudioManager.PlayClipAtPoint(landingClip, transform.position, 1f, 1f, 128);
                }
            }

            if (_grounded)
            {
                // Being grounded keeps the coyote timer at zero.
                _lastGrounded = 0f;
            }
        }

        /// <summary>
        /// Sets the take-off speed on the cached _velocity, so it reaches the body only through
        /// BasicUpdate's write-back later in the same frame. A 0.125 s cooldown blocks repeats.
        /// </summary>
        public void Jump()
        {
            if (_jumpTimer > 0f)
            {
                return;
            }
            // Refreshes the ground state before counting the jump.
            CheckGrounded(true, true);

            _velocity.y = 9.5f;
            _jumpTimer = 0.125f;
            _jumping = true;
            _canJump = false;
            _jumpCount++;

            // An air jump after the coyote window counts as the double jump even without a ground
            // jump first. For example, walking off a ledge and jumping 0.2 s later moves the count
            // from 0 straight to 2.
            if (_lastGrounded >= 0.15f && _jumpCount < 2)
            {
                _jumpCount = 2;
            }

            // The second jump gets its own sound and trail particles.
            if (_jumpCount == 2)
            {
                AudioManager.PlayClipAtPoint(doubleJumpClip, transform.position, 1f, 1f, 128);
                StartCoroutine(DoubleJumpRoutine());
            }
            else
            {
                AudioManager.PlayClipAtPoint(jumpClip, transform.position, 1f, 1f, 128);
            }
            _grounded = false;
            // Turns gravity back on at once instead of waiting for the next BasicUpdate.
            _rigidbody.gravityScale = 3f;
        }

        public void PlayClipByIndex(int i)
        {
            // Only index 3 maps to a clip; any other index is just logged.
            if (i == 3)
            {
                AudioManager.PlayClipAtPoint(walkingClip, transform.position, 1f, 1f, 128);
            }
            else
            {
                Debug.Log(i);
            }
        }

        private IEnumerator DoubleJumpRoutine()
        {
            // The trail lasts up to 0.5 s and ends early once the cached vertical speed stops
            // being positive.
            ParticleSystem.EmissionModule emission = doubleJumpParticles.emission;
            emission.enabled = true;
            var timer = 0.5f;
            while (timer > 0f && _velocity.y > 0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            emission.enabled = false;
        }

        /// <summary>
        /// Stops every attack effect, freezes motion, and restores BasicUpdate so the final
        /// UpdateAnimation clears the dash flag. StopAllCoroutines ends BehaviourCycle, and
        /// disabling the component stops Update, so no delegate runs once the cutscene starts.
        /// </summary>
        public void OnDeath()
        {
            BossHPBar.Hide();

            foreach (var p in groundPoundParticles)
            {
                ParticleSystem.EmissionModule emission = p.emission;
                emission.enabled = false;
            }
            foreach (var p in sideDashParticles)
            {
                ParticleSystem.EmissionModule emission = p.emission;
                emission.enabled = false;
            }
            _rigidbody.velocity = Vector2.zero;
            NoInput();

            dashSource.Stop();
            groundPoundSource.Stop();
            _currentUpdate = BasicUpdate;
            damageBounds.SetActive(false);
            UpdateAnimation();
            weapon.autoFire = false;
            LevelController.instance.LevelComplete(true);
            StopAllCoroutines();
            deathCutscene.Play();
            enabled = false;
        }

        /// <summary>
        /// Phases run in order, each looping while health stays above its fraction of _maxHealth:
        /// full, 90%, 80%, 60%, 40%, then zero. With 100 maximum health the cutoffs are 90, 80, 60
        /// and 40. A phase whose threshold has already been passed is skipped entirely. Checks
        /// inside a phase use the same fraction, so it can stop between sub-patterns.
        /// </summary>
        public IEnumerator BehaviourCycle()
        {
            BossHPBar.Show(TradingCardConfig.NPCNames.GetValueOrDefault(TradingCardID.HERB));
            float timer = 0f;
            _currentMove = PlayerInput;
            _currentJump = PlayerJump;

            // The opening phase lasts at most 6 s and ends on the first damage; controls mirror
            // the controller, then are reversed after 3 s.
            while (timer < 6f && _enemy.health == _maxHealth)
            {
                Debug.Log("Frightened Sequence");
                timer += Time.deltaTime;
                if (timer > 3f) //invert inputs after 3 seconds.
                {
                    _currentMove = ReverseInput;
                }
                yield return null;
            }
            while (_enemy.health > _maxHealth * 0.9f)
            {
                Debug.Log("Experiment Sequence");
                _currentMove = PlayerInput;
                _currentJump = PlayerJump;
                // Each weapon burst is auto fire held for 0.5 s.
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(2f);

                if (_enemy.health < _maxHealth * 0.9f)
                {
                    break;
                }
                _currentMove = PlayerInput;
                _currentJump = AlwayJump;
                yield return new WaitForSeconds(1f);
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1f);

                if (_enemy.health < _maxHealth * 0.9f)
                {
                    break;
                }
                _currentMove = ReverseInput;
                _currentJump = PlayerJump;
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1f);

                if (_enemy.health < _maxHealth * 0.9f)
                {
                    break;
                }

                _currentMove = NoInput;
                _currentJump = BulletsJump;
                yield return new WaitForSeconds(1f);
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1f);
            }
            while (_enemy.health > _maxHealth * 0.8f)
            {
                Debug.Log("Dash New Sequence");
                // If StartDash refused because another mode was active, this wait ends at once;
                // otherwise it lasts until EndDash restores BasicUpdate.
                StartDash();
                while (_currentUpdate == DashUpdate)
                {
                    yield return null;
                }
                _currentMove = TorwardsPlayerInput;
                _currentJump = PlayerJump;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1f);

                if (_enemy.health < _maxHealth * 0.8f)
                {
                    break;
                }
                _currentMove = AwayPlayerInput;
                _currentJump = PlayerJump;
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1f);
            }
            while (_enemy.health > _maxHealth * 0.6f)
            {
                Debug.Log("Ground Pound New Sequence");
                _currentMove = TorwardsPlayerInput;
                _currentJump = AlwaysDoubleJump;
                timer = 3f;
                while (timer > 0f)
                {
                    timer -= Time.deltaTime;
                    // Within the 3 s window, a ground pound starts when the player is less than
                    // 0.5 units away horizontally and more than 1.75 below; the phase then waits
                    // for it to land.
                    if (Mathf.Abs(_playerDelta.x) < 0.5f && _playerDelta.y < -1.75f)
                    {
                        StartGroundPound();
                        while (_currentUpdate == GroundPoundUpdate)
                        {
                            yield return null;
                        }
                        break;
                    }
                    yield return null;
                }
                // Afterwards it holds the 2 to 3 unit band without jumping and fires a burst.
                _currentMove = SmartInput01;
                _currentJump = NoJump;
                yield return new WaitForSeconds(1f);
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1f);

                if (_enemy.health < _maxHealth * 0.6f)
                {
                    break;
                }
            }
            while (_enemy.health > _maxHealth * 0.4f)
            {
                Debug.Log("Shoot / Dash Sequence");
                // Four dashes per loop, alternating approach and retreat between them, with
                // jumping on in the second half; health is only checked at the top of the loop.
                _currentMove = TorwardsPlayerInput;
                _currentJump = NoJump;
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1.5f);
                StartDash();
                while (_currentUpdate == DashUpdate)
                {
                    yield return null;
                }
                _currentMove = AwayPlayerInput;
                _currentJump = NoJump;
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1.5f);
                StartDash();
                while (_currentUpdate == DashUpdate)
                {
                    yield return null;
                }
                _currentMove = TorwardsPlayerInput;
                _currentJump = AlwayJump;
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1.5f);
                StartDash();
                while (_currentUpdate == DashUpdate)
                {
                    yield return null;
                }
                _currentMove = AwayPlayerInput;
                _currentJump = AlwayJump;
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1.5f);
                StartDash();
                while (_currentUpdate == DashUpdate)
                {
                    yield return null;
                }
            }
            while (_enemy.health > 0)
            {
                // Final phase: keeps its distance, jumps and double jumps while the controller's
                // Fire is held, and fires a burst every 2.25 s until health reaches zero.
                Debug.Log("Last Sequence");
                _currentMove = SmartInput01;
                _currentJump = BulletsDoubleJump;
                weapon.autoFire = true;
                yield return new WaitForSeconds(0.5f);
                weapon.autoFire = false;
                yield return new WaitForSeconds(1.75f);
            }
        }
    }
}
