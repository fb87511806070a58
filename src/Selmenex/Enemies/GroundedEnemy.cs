/*
 * Each frame, casts a short ray along the enemy's local down from a left and a right foot point
 * and marks that foot grounded when it hits a non-trigger collider on layerMask. The enemy counts
 * as grounded when either foot is grounded and it has no Rigidbody2D or is barely moving
 * vertically. OnGrounded runs on the frame that grounded state turns on, and subclasses can
 * override the foot checks and the hook.
 */
using UnityEngine;

namespace Selmenex.Enemies
{
    public class GroundedEnemy : Enemy
    {
        /// <summary>
        /// Starts true, so an enemy placed already on the ground does not fire OnGrounded on its
        /// first frame.
        /// </summary>
        public bool isGrounded = true;

        [SerializeField]
        protected Transform _collideL;
        [SerializeField]
        protected Transform _collideR;
        public LayerMask layerMask;
        public bool groundedLeft;
        public bool groundedRight;

        private bool _wasGrounded;
    
        protected Rigidbody2D _rb;

        protected override void Awake() {
            base.Awake();

            _rb = GetComponent<Rigidbody2D>();
        }

        protected virtual bool CheckLeft() {
            // The ray uses -transform.up, so it follows the enemy's rotation, and 0.1 units is the
            // gap a foot may have to the surface.
            RaycastHit2D hit2D = Physics2D.Raycast(_collideL.position, -transform.up, 0.1f, layerMask);
            groundedLeft = hit2D.collider != null && !hit2D.collider.isTrigger;
            return groundedLeft;
        }

        protected virtual bool CheckRight() {
            RaycastHit2D hit2D = Physics2D.Raycast(_collideR.position, -transform.up, 0.1f, layerMask);
            groundedRight = hit2D.collider != null && !hit2D.collider.isTrigger;

            return groundedRight;
        }

        protected virtual void Update() {
            CheckLeft();
            CheckRight();
            bool grounded = groundedLeft || groundedRight;
            bool _prevGrounded = isGrounded;
            // With a body falling at velocity.y of -0.5, both feet may hit but isGrounded stays
            // false until vertical speed drops under 0.01.
            isGrounded = grounded && (!_rb || Mathf.Abs(_rb.velocity.y) < 0.01f);

            if (isGrounded && !_prevGrounded) {
                OnGrounded();
            }
        }

        protected virtual void OnGrounded() {

        }
    }
}
