/*
 * Patrolling enemy that walks while grounded, turns at ledges and walls, and fires its weapons
 * whenever they are ready. Update runs the inherited foot checks and casts horizontal rays for
 * walls. It then turns if needed and stores this frame's step in _moveVector, scaled by the
 * camera's tilt. LateUpdate applies that step by setting the position and passes the same
 * displacement to the platform, so Update must run before LateUpdate each frame.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Selmenex.Enemies
{
    public class Tank : GroundedEnemy
    {
        public BaseMovingPlatform platform;
        public float speed = 1f;
        public int direction { get; private set; }
        
        public ProjectileWeapon[] weapons;

        private Animator _animator;
        private Collider2D _collider;
        private SpriteRenderer _spriteRenderer;
        
        public Transform transformWhenFlipped;

        private Vector3 _moveVector;
        
        public bool collidingLeft;
        public bool collidingRight;

        protected override void Awake() {
            base.Awake();
        
            // Direction is 1 for rightward and -1 for leftward, and the tank starts moving right.
            direction = 1;

            _animator = GetComponent<Animator>();
            _collider = GetComponent<Collider2D>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
        
        }

        protected override void Update() {
            if (!LevelController.instance || LevelController.instance.paused) return;
        
            base.Update();
            
            // Cleared each frame, so the tank stands still on any frame it is not grounded.
            _moveVector = Vector3.zero;
            collidingLeft = collidingRight = false;
            
            // Rays start half a unit along local up and reach 0.55 units sideways. RaycastAll lets
            // the loop skip the tank's own collider and triggers.
            Vector3 pos = transform.position + transform.up * 0.5f;
            RaycastHit2D[] hits = Physics2D.RaycastAll(pos, -transform.right, 0.55f, layerMask);
            foreach (RaycastHit2D hit in hits) {
                if (!hit.collider.isTrigger && hit.collider != _collider) {
                    collidingLeft = true;
                    break;
                }
            }
        
            hits = Physics2D.RaycastAll(pos, transform.right, 0.55f, layerMask);
            foreach (RaycastHit2D hit in hits) {
                if (!hit.collider.isTrigger && hit.collider != _collider) {
                    collidingRight = true;
                    break;
                }
            }
            
            if (isGrounded) {
            
                // The tank turns when the foot on its leading side has no ground, which is a
                // ledge, or when a wall is hit on that side.
                if ((direction == 1 && (!groundedRight || collidingRight)) || (direction == -1 && (!groundedLeft || collidingLeft))) {
                    direction *= -1;
                    if (_animator) {
                        _animator.SetFloat("Horiz", direction);
                    }
                }
            
                float s = speed;

                if (TargetCamera.instance.transform.rotation != Quaternion.identity) {
                    // eulerAngles.z is in 0 to 360 and is mapped to -180 to 180, so for example
                    // 352 becomes -8.
                    float z = TargetCamera.instance.transform.rotation.eulerAngles.z;

                    if (z > 180) {
                        z -= 360;
                    }
                
                    // At z = -8, zMult is about 1.07. Moving with direction -1, which matches the
                    // sign of z, speed becomes about 2.07 times its base value. Moving with
                    // direction 1, it becomes about 0.2 times its base value.
                    float zMult = Mathf.Abs(z) / 7.5f;
                
                    if (Mathf.Sign(z) == direction) {
                        s *= 1 + zMult;
                    } else {
                        s *= 1 - (zMult * 0.75f);
                    }
                }
            
                // Movement is along world x only. Multiplying by the sign of transform.right.x
                // keeps direction 1 moving toward the tank's own right when it is rotated so that
                // its right faces negative x.
                _moveVector = new Vector3(Time.deltaTime * s * direction * Mathf.Sign(transform.right.x), 0,
                    0);
            }
        
            if (transformWhenFlipped) {
                // Turns this transform 90 degrees one way or the other about y to show the facing.
                transformWhenFlipped.rotation = Quaternion.Euler(0f, 90 * direction, 0f);
            }

            if (_spriteRenderer) {
                _spriteRenderer.flipX = direction < 0;
            }
            
            // Weapons are checked every unpaused frame, whether or not the tank is grounded.
            foreach (ProjectileWeapon p in weapons) {
                if (p.CanShoot()) {
                    p.Shoot();
                }
            }
        }
        
        private void LateUpdate() {
            if (!LevelController.instance || LevelController.instance.paused) return;
            
            if (_moveVector != Vector3.zero) {
                MoveToPos(transform.position + _moveVector);
            }
        }
    
        private void MoveToPos(Vector3 pos) {
            Vector3 prevPos = transform.position;
            transform.position = pos;
            if (platform) {
                // Passes the frame's displacement on to the platform.
                platform.ApplyPassengerMotion(pos - prevPos);    
            }
        }
    }
}
