/*
 * Rolls by setting angular velocity every unpaused frame and reverses its direction when it
 * touches a non-player collider far enough ahead of its centre.
 */
using UnityEngine;


namespace Selmenex.Enemies
{
    public class SpikeRoller : Enemy
    {
        public float speed = 1f;
        public int direction = 1;

        private Rigidbody2D _rb;

        protected override void Awake() {
            base.Awake();

            _rb = GetComponent<Rigidbody2D>();
        }

        protected void Update() {
            if (!LevelController.instance || LevelController.instance.paused) return;
            // In Unity 2D positive angular velocity is counterclockwise, so the minus sign makes
            // direction 1 spin clockwise. With speed 1 and direction 1 this is -100 degrees per
            // second.
            _rb.angularVelocity = -speed * direction * 100f;
        }

        private void OnCollisionStay2D(Collision2D collision) {
            if (!collision.collider.CompareTag("Player")) {
                foreach (ContactPoint2D contactPoint in collision.contacts) {
                    // Contacts within 0.4 units of the centre, such as the floor beneath, are
                    // ignored so only something ahead causes a turn.
                    if (direction == -1 && contactPoint.point.x < transform.position.x - 0.4f) {
                        SwapDirection();
                    }
                    else if (direction == 1 && contactPoint.point.x > transform.position.x + 0.4f) {
                        SwapDirection();
                    }
                }
            }
        }

        private void SwapDirection() {
            direction *= -1;
            // Linear velocity is negated too, so the roller does not keep pushing into what it
            // hit.
            _rb.velocity *= -1;
            _rb.angularVelocity *= -1;
        }
    }
}
