/*
 * Drives a grid-stepping enemy or ally inside the Robotkent2084 play area. Spawn activates the
 * object and sets a one-second wait; after that, Update picks a new direction every changeDirTime
 * seconds according to moveMode and chooses the facing animation. FixedUpdate moves the object by
 * fixed steps at a rate scaled by speedMod, clamps it to the area bounds, and forces a new
 * direction whenever it hits an edge. Touching the player either collects an ally for 1000 points
 * or hurts the player. Damage removes a non-ally for 100 points.
 */
using UnityEngine;
using Selmenex;

namespace Robokent
{
    public class RobokentEnemy : MonoBehaviour, IDamageable
    {
        public bool isAlly;
        public Robotkent2084 robokent2084;
        public SimpleAnimation up;
        public SimpleAnimation left;
        public SimpleAnimation right;
        public SimpleAnimation down;
        /// <summary>
        /// Seconds between direction choices; hitting a boundary cuts this short by zeroing the
        /// timer.
        /// </summary>
        public float changeDirTime = 2f;
        /// <summary>
        /// Number of 60 Hz frames between steps; for example, 5 gives one step per 5/60 ≈ 0.083 s
        /// of speedMod-scaled time.
        /// </summary>
        public int moveFrames = 5;
        public RobokentMoveMode moveMode;

        private SimpleAnimator _anim;
        private float _changeDirTimer;
        private float _moveCounter;
        /// <summary>
        /// Each component is -1, 0 or 1 and is never normalized, so a diagonal step moves a full
        /// step on both axes.
        /// </summary>
        private Vector3 _direction;
        /// <summary>
        /// This timer is only decremented in Update, and FixedUpdate also checks it, so movement
        /// stays frozen until Update has used up the delay.
        /// </summary>
        private float _waitTimer;

        void Start()
        {
            _anim = GetComponent<SimpleAnimator>();
        }

        public void Spawn()
        {
            gameObject.SetActive(true);
            
            // Zeroing the direction-change timer makes the first Update after the wait choose a
            // direction immediately.
            _direction = Vector3.down;
            _changeDirTimer = 0f;
            _moveCounter = 0f;
            _waitTimer = 1f;
        }

        void Update()
        {
            RobokentPlayer player = robokent2084.player;

            if (_waitTimer > 0f)
            {
                _waitTimer -= Time.deltaTime;
                return;
            }
            
            _changeDirTimer -= Time.deltaTime;

            if (_changeDirTimer <= 0f)
            {
                _changeDirTimer = changeDirTime;

                switch (moveMode)
                {
                    // With a zero direction, the facing check further down falls through to the
                    // down animation, because y is not above 0.
                    case RobokentMoveMode.None:
                        _direction = Vector3.zero;
                        break;
                    
                    case RobokentMoveMode.Random:
                        // The int overload's maximum is exclusive, so this yields 0–7: four axis
                        // directions, then four diagonals.
                        switch (Random.Range(0, 8))
                        {
                            case 0:
                                _direction.x = 1f;
                                _direction.y = 0f;
                                break;
                            
                            case 1:
                                _direction.x = -1f;
                                _direction.y = 0f;
                                break;
                            
                            case 2:
                                _direction.x = 0f;
                                _direction.y = 1f;
                                break;
                            
                            case 3:
                                _direction.x = 0f;
                                _direction.y = -1f;
                                break;
                            
                            case 4:
                                _direction.x = 1f;
                                _direction.y = 1f;
                                break;
                            
                            case 5:
                                _direction.x = -1f;
                                _direction.y = 1f;
                                break;
                            
                            case 6:
                                _direction.x = 1f;
                                _direction.y = -1f;
                                break;
                            
                            case 7:
                                _direction.x = -1f;
                                _direction.y = -1f;
                                break;
                        }

                        break;
                    case RobokentMoveMode.Target:
                        // Each axis is zeroed when the other axis's distance is more than twice as
                        // large; otherwise it takes the sign. For example, (3, 1) gives right
                        // only, while (3, 2) gives the up-right diagonal.
                        Vector3 toPlayer = player.transform.localPosition - transform.localPosition;
                        float ax = Mathf.Abs(toPlayer.x);
                        float ay = Mathf.Abs(toPlayer.y);

                        if (ay > ax * 2f)
                        {
                            _direction.x = 0f;
                        }
                        else
                        {
                            _direction.x = toPlayer.x > 0f ? 1 : -1;
                        }
                        
                        if (ax > ay * 2f)
                        {
                            _direction.y = 0f;
                        }
                        else
                        {
                            _direction.y = toPlayer.y > 0f ? 1 : -1;
                        }
                        
                        break;
                }
                
                // A horizontal animation is chosen only when |x| beats |y|; diagonals have equal
                // magnitudes, so they use up or down.
                if (Mathf.Abs(_direction.x) > Mathf.Abs(_direction.y))
                {
                    _anim.simpleAnimation = _direction.x > 0f ? right : left;
                }
                else
                {
                    _anim.simpleAnimation = _direction.y > 0f ? up : down;
                }
            }
        }

        void FixedUpdate()
        {
            if (_waitTimer > 0f)
            {
                return;
            }
            
            // Enemies stand still while the player is respawning.
            if (robokent2084.player.respawning)
            {
                return;
            }

            // A higher speedMod fills the counter faster and so makes steps more frequent.
            _moveCounter += Time.fixedDeltaTime * robokent2084.speedMod;

            // Resetting the counter to 0 throws away any overshoot beyond the threshold.
            if (_moveCounter > moveFrames / 60f)
            {
                _moveCounter = 0f;

                Vector3 locPos = transform.localPosition;

                // Each step is 1/32 of a local unit along each nonzero axis.
                locPos += _direction * 0.03125f;

                // Each axis is clamped separately, and any clamp zeroes the direction timer so the
                // next Update picks a new direction.
                if (locPos.x < robokent2084.min.x)
                {
                    locPos.x = robokent2084.min.x;
                    _changeDirTimer = 0f;
                }
                else if (locPos.x > robokent2084.max.x)
                {
                    locPos.x = robokent2084.max.x;
                    _changeDirTimer = 0f;
                }

                if (locPos.y < robokent2084.min.y)
                {
                    locPos.y = robokent2084.min.y;
                    _changeDirTimer = 0f;
                }
                else if (locPos.y > robokent2084.max.y)
                {
                    locPos.y = robokent2084.max.y;
                    _changeDirTimer = 0f;
                }

                transform.localPosition = locPos;
            }
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            // Only contact with the player's own GameObject counts; other triggers are ignored.
            if (collision.gameObject == robokent2084.player.gameObject)
            {
                if (isAlly)
                {
                    robokent2084.AddPoints(1000);

                    gameObject.SetActive(false);
                            
                    robokent2084.GetAllySplode().Spawn(transform.localPosition);
                }
                else
                {
                    robokent2084.player.Hurt();
                }
            }
        }

        /// <summary>
        /// The amount and damage type are ignored; only an active non-ally is destroyed, so
        /// repeated hits score once and allies cannot be shot.
        /// </summary>
        public void Damage(float amount, DamageType damageType)
        {
            if (gameObject.activeInHierarchy && !isAlly)
            {            
                robokent2084.AddPoints(100);

                gameObject.SetActive(false);
                            
                robokent2084.GetSplode().Spawn(transform.localPosition);
            }
        }

        /// <summary>
        /// The ignoreInvincible flag has no effect here; the call is the same as the two-argument
        /// overload.
        /// </summary>
        public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
        {
            Damage(amount, damageType);
        }

        /// <summary>
        /// Explicit interface implementation that exposes this component's Transform.
        /// </summary>
        Transform IDamageable.transform
        {
            get
            {
                return transform;
            }
        }
    }
}
