/*
 * Controls the player ship in the Robotkent2084 game through the Rewired system player. Update
 * turns the left stick into an eight-way direction for the facing animation, and fires a laser in
 * the right stick's direction at most every 0.125 s while not respawning. FixedUpdate moves the
 * ship 1/32 unit per tick at about 30 Hz, clamped to the play area. Both updates do nothing while
 * the transition object is active. Hurt takes a life, then ends the game or starts Respawn, whose
 * respawning flag also freezes enemies.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace Robokent
{
    public class RobokentPlayer : MonoBehaviour
    {
        public Robotkent2084 robokent2084;
        public SimpleAnimation up;
        public SimpleAnimation upMove;
        public SimpleAnimation left;
        public SimpleAnimation leftMove;
        public SimpleAnimation right;
        public SimpleAnimation rightMove;
        public SimpleAnimation down;
        public SimpleAnimation downMove;
        public AudioClip laser;
        public AudioClip die;
        
        private SpriteRenderer _spriteRenderer;
        private SimpleAnimator _anim;
        private Player _controller;
        /// <summary>
        /// Keeps the last non-None direction, so the ship keeps facing that way after the stick is
        /// released.
        /// </summary>
        private StickDir _moveDir;
        private bool _moving;
        private float _moveCounter;
        /// <summary>
        /// Publicly readable; only Respawn changes it.
        /// </summary>
        public bool respawning { get; private set; }

        private float _shootDelay;

        void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _anim = GetComponent<SimpleAnimator>();
            _controller = ReInput.players.SystemPlayer;
        }

        void Update()
        {
            // While the transition is shown, the ship ignores input, keeps its animation, and
            // neither moves nor shoots.
            if (robokent2084.transition.gameObject.activeInHierarchy)
            {
                return;
            }
            
            StickDir newDir = GetMoveDirection();

            _moving = newDir != StickDir.None;

            if (_moving)
            {
                _moveDir = newDir;
            }

            // Only straight up and straight down get vertical animations; the three rightward and
            // three leftward directions share the right and left animations.
            switch (_moveDir)
            {
                case StickDir.Up:
                    _anim.simpleAnimation = _moving ? upMove : up;
                    break;
                
                case StickDir.Down:
                    _anim.simpleAnimation = _moving ? downMove : down;
                    break;
                
                case StickDir.Right:
                case StickDir.UpRight:
                case StickDir.DownRight:
                    _anim.simpleAnimation = _moving ? rightMove : right;
                    break;
                
                case StickDir.UpLeft:
                case StickDir.Left:
                case StickDir.DownLeft:
                    _anim.simpleAnimation = _moving ? leftMove : left;
                    break;
            }

            if (!respawning)
            {
                // The cooldown counts down only while not respawning, so shooting resumes with
                // whatever delay was left.
                _shootDelay -= Time.deltaTime;

                if (_shootDelay <= 0f)
                {
                    StickDir shootDir = GetShootDirection();

                    if (shootDir != StickDir.None)
                    {
                        // 0.125 s between shots allows at most 8 lasers per second.
                        _shootDelay = 0.125f;
                    
                        robokent2084.GetPlayerLaser().Fire(transform.localPosition, shootDir);
                    
                        AudioManager.instance.PlayOneShot(laser, 1f, 1f);
                    }
                }
            }
        }

        void FixedUpdate()
        {
            if (robokent2084.transition.gameObject.activeInHierarchy)
            {
                return;
            }
            _moveCounter += Time.fixedDeltaTime;

            // One movement tick per 1/30 s of fixed time, with overshoot dropped; for example, at
            // a 0.02 s fixed step the counter passes the threshold on every second step.
            if (_moveCounter > 1f / 30f)
            {
                _moveCounter = 0f;

                if (_moving)
                {
                    Vector3 locPos = transform.localPosition;
                    Vector3 dir = Robotkent2084.StickDirToVectorDir(_moveDir, false);

                    locPos += dir * 0.03125f;
                    
                    // Unlike enemies, the player is simply clamped at the edges.
                    locPos.x = Mathf.Clamp(locPos.x, robokent2084.min.x, robokent2084.max.x);
                    locPos.y = Mathf.Clamp(locPos.y, robokent2084.min.y, robokent2084.max.y); 
                    
                    transform.localPosition = locPos;
                }
            }
        }

        /// <summary>
        /// Converts the left stick into an eight-way direction. Any nonzero axis input counts. The
        /// angle is measured counterclockwise from the right in the range 0–360 and shifted by
        /// 22.5° so that each 45° sector is centred on a direction. For example, straight up gives
        /// 90, then 112.5/360·8 = 2.5, which truncates to 2; 350° gives 8.28, which truncates to 8
        /// and wraps to 0.
        /// </summary>
        public StickDir GetMoveDirection()
        {
            float horizontal = _controller.GetAxis("Horizontal");
            float vertical = _controller.GetAxis("Vertical");
            int n = -1;

            if (horizontal != 0f || vertical != 0f)
            {
                Vector2 normalized = new Vector2(horizontal, vertical).normalized;
                // SignedAngle is positive counterclockwise, so negative results are shifted into
                // 0–360 below.
                float angle = Vector2.SignedAngle(Vector3.right, normalized);
            
                if (angle < 0f)
                {
                    angle = 360f + angle;
                }

                double turn = (angle + 22.5) / 360.0;
                n = (int) (8.0 * turn);

                if (n == 8)
                {
                    n = 0;
                }
            }
            else
            {
                return StickDir.None;
            }

            return (StickDir) n;
        }

        /// <summary>
        /// Uses the same sector mapping as GetMoveDirection, but reads the Horizontal2 and
        /// Vertical2 axes.
        /// </summary>
        public StickDir GetShootDirection()
        {
            float horizontal = _controller.GetAxis("Horizontal2");
            float vertical = _controller.GetAxis("Vertical2");
            int n = -1;

            if (horizontal != 0f || vertical != 0f)
            {
                Vector2 normalized = new Vector2(horizontal, vertical).normalized;
                float angle = Vector2.SignedAngle(Vector3.right, normalized);
            
                if (angle < 0f)
                {
                    angle = 360f + angle;
                }

                double turn = (angle + 22.5) / 360.0;
                n = (int) (8.0 * turn);

                if (n == 8)
                {
                    n = 0;
                }
            }
            else
            {
                return StickDir.None;
            }

            return (StickDir) n;
        }

        public void Hurt()
        {
            // Hits during the hidden and blinking respawn period are ignored and cost no lives.
            if (respawning)
            {
                return;
            }
            
            robokent2084.lives -= 1;
            
            robokent2084.GetSplode().Spawn(transform.localPosition);
            
            AudioManager.instance.PlayOneShot(die, 1f, 1f);

            // Game over happens only below zero, so losing the life that reaches 0 still allows
            // one more respawn.
            if (robokent2084.lives < 0)
            {
                robokent2084.GameOver();
            }
            else
            {
                StartCoroutine(Respawn());
            }
        }

        /// <summary>
        /// The ship is hidden for 2 s, moved back to the local origin, then blinks 20 times at 0.05
        /// s (1 s in all) before becoming visible and able to be hit again.
        /// </summary>
        public IEnumerator Respawn()
        {
            respawning = true;
            _spriteRenderer.enabled = false;
            
            yield return new WaitForSeconds(2f);
            
            transform.localPosition = Vector3.zero;
            
            const int numBlinks = 20;
            
            for (int i = 0; i < numBlinks; i++)
            {
                _spriteRenderer.enabled = !_spriteRenderer.enabled;
                
                yield return new WaitForSeconds(0.05f);
            }
            
            // Forced back on in case the coroutine ends with the renderer in the hidden state.
            _spriteRenderer.enabled = true;
            respawning = false;
        }
    }
}
