/*
 * Runs a fish enemy that leaps out of liquid along a curve and, once its water is gone, flops and
 * falls. Jump is called repeatedly and starts JumpRoutine, which moves the fish between its start
 * height and jumpHeight above it using jumpCurve. JumpRoutine also tilts the fish along the
 * curve's slope, and raises onSurface and a splash the first time it leaves liquid. StartFlopping
 * marks the water as gone; the next jump then ends on the way down and runs DeathRoutine, which
 * drops the fish through the controller until it lands. The inLiquid value read by the jump is not
 * set inside this class.
 */
using Selmenex.Enemies;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    public class Piranha : Enemy, ILiquidSensitive
    {
        public bool autoJump;
        [Range(1, 6)]
        public float jumpHeight = 1;
        public AnimationCurve jumpCurve;
        /// <summary>
        /// When set, the first Jump call only arms the buffer, so this fish jumps on the calls that
        /// fish without it skip.
        /// </summary>
        public bool jumpOffset;
        public UnityEvent onSurface;
        public GameObject splashPrefab;
        public bool startFlopped;

        bool _jumping;
        bool _inLiquid;
        Animator _anim;
        bool _waterExists = true;
        Controller2D _controller;
        float _waterHeight;
        float _startHeight;
        bool _jumpBuffer;

        public bool inLiquid
        {
            get
            {
                return _inLiquid;
            }
            set
            {
                _inLiquid = value;
            }
        }

        void Start()
        {
            _anim = GetComponent<Animator>();
            _controller = GetComponent<Controller2D>();
            // Every jump starts from this height, wherever the fish has drifted since.
            _startHeight = transform.position.y;

            _jumpBuffer = !jumpOffset;

            if(startFlopped)
            {
                StartFlopping();
            }
        }

        /// <summary>
        /// With autoJump on, calls alternate between arming the buffer and jumping, so the fish
        /// jumps on every second call. Example: without jumpOffset, calls 1, 3 and 5 jump; with it,
        /// calls 2, 4 and 6 do. Each jump first stops any running coroutine.
        /// </summary>
        public void Jump()
        {
            if(autoJump)
            {
                if (_jumpBuffer)
                {
                    StopAllCoroutines();
                    StartCoroutine(JumpRoutine());
                    _jumpBuffer = false;
                } else
                    _jumpBuffer = true;
            }
        }

        IEnumerator JumpRoutine()
        {
            _jumping = true;

            yield return null; ;

            Vector3 rotationAngles = new Vector3(0, transform.rotation.eulerAngles.y, 90);

            Vector3 startPos = transform.position;
            startPos.y = _startHeight;
            Vector3 jumpPeak = startPos + (Vector3.up * jumpHeight);

            float jumpTime = 2.7f;
            float jumpTimer = 0;

            float timeAnim = 0;

            if (_anim)
            {
                // This doubled animation speed is reset by OnExitLiquid.
                _anim.speed = 2;
            }

            bool hasSurfaced = false;

            while (jumpTimer < jumpTime)
            {
                // Curve time runs at half speed in liquid and one and a half times as fast in air.
                // Example: if the fish stayed in air for the whole 2.7 s of curve time, the jump
                // would take 1.8 s.
                jumpTimer += Time.deltaTime * (_inLiquid ? 0.5f : 1.5f);
                timeAnim = (jumpTimer / jumpTime) % 1f;

                // prev and next sample the curve 0.1 behind and 0.1 ahead of the current point,
                // wrapping around 0 to 1, to estimate its slope.
                float prev = jumpCurve.Evaluate((1f + timeAnim - 0.1f) % 1f);
                float y = jumpCurve.Evaluate(timeAnim);
                float next = jumpCurve.Evaluate((1f + timeAnim + 0.1f) % 1f);

                if (!hasSurfaced)
                {
                    // Runs once per jump, on the first frame out of liquid; onSurface fires only
                    // while water still exists.
                    if (!_inLiquid)
                    {
                        hasSurfaced = true;
                        if (onSurface != null && _waterExists)
                        {
                            onSurface.Invoke();
                        }
                        // Recorded once, on the first surfacing. Example: 1.3 units above the
                        // start doubles to 2.6, rounds to 3, and halves to 1.5.
                        if (_waterHeight == 0)
                        {
                            // Hacky method to round to the nearest 0.5f
                            _waterHeight = Mathf.Round((transform.position.y - startPos.y) * 2f) / 2f;
                        }
                        if (splashPrefab)
                        {
                            Instantiate(splashPrefab, transform.position, Quaternion.identity);
                        }
                    }
                }

                // With no water, the jump is cut off once the fish is out of liquid and the curve
                // starts descending, and the fish dies instead of falling back.
                if (!_waterExists && !_inLiquid && next < prev)
                {
                    jumpTimer = jumpTime;
                    StartCoroutine(DeathRoutine());
                    break;
                }

                // Vector3.Lerp clamps y to 0 to 1, so curve values outside that range keep the
                // fish between start and peak.
                transform.position = Vector3.Lerp(startPos, jumpPeak, y);

                // Mathf.Lerp clamps its factor, so the tilt stays at -90 while the curve falls and
                // rises with the slope. Example: in liquid, a rise of 0.25 between prev and next
                // gives a factor of 0.5 and a level fish; in air, the factor is ten times the last
                // 0.1 step.
                rotationAngles.z = Mathf.Lerp(-90, 90, _inLiquid ? (next - prev) * 2 : (y - prev) * 10);
                transform.rotation = Quaternion.Euler(rotationAngles);

                yield return null;
            }

            _jumping = false;
        }

        public bool OnEnterLiquid(Water water)
        {
            return true;
        }

        public void OnExitLiquid()
        {
            if(_anim)
            {
                _anim.speed = 1;
            }
        }

        public void StartFlopping()
        {
            _waterExists = false;
        }

        /// <summary>
        /// Turning autoJump off keeps Jump from calling StopAllCoroutines, which would cancel this
        /// fall. After a two-second shock, it moves the fish down through the controller until a
        /// frame passes with no vertical movement, then plays Flop.
        /// </summary>
        public IEnumerator DeathRoutine()
        {
            autoJump = false;
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            _anim.SetTrigger("Shocked");

            yield return new WaitForSeconds(2f);

            float deltaPos = 1;
            float momentum = 0;
            float fallSpeed = 1;
            // Starting one unit above makes the first difference 1, so the loop runs at least
            // twice before it can end.
            Vector3 lastPos = transform.position + Vector3.up;

            while(deltaPos > 0)
            {
                deltaPos = Mathf.Abs(transform.position.y - lastPos.y);
                lastPos = transform.position;

                // Momentum grows by fallSpeed per second and is capped at 0.25 per frame.
                momentum += Time.deltaTime * fallSpeed;
                momentum = Mathf.Clamp(momentum, 0, 0.25f);

                _controller.Move(Vector2.down * momentum, true);

                yield return null;
            }

            _anim.SetTrigger("Flop");
        }
    }
}
