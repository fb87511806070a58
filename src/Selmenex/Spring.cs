/*
 * Bounces rigidbodies that land on top of it: it plays a sound and an animation, and sets their
 * upward speed from the impact speed. A ground-pounding player has the pound cancelled and gets a
 * larger bounce.
 */
using UnityEngine;

namespace Selmenex
{
    public class Spring : MonoBehaviour
    {
        public AudioClip sound;
        private Animator _animator;
        
        void Awake()
        {
            _animator = GetComponent<Animator>();
        }
        
        void OnCollisionEnter2D(Collision2D collision)
        {
            var contactPoint = collision.GetContact(0);
            var point = contactPoint.point.y;
            var max = collision.otherCollider.bounds.max.y;
            // Only a first contact above the top of this spring's own collider (otherCollider)
            // counts, so side and underside hits are ignored.
            if (point > max)
            {
                var rigid = collision.collider.GetComponent<Rigidbody2D>();
                // Bodies that are still moving upward are ignored.
                if (rigid && rigid.velocity.y <= 0)
                {
                    var jumpForce = Mathf.Abs(collision.relativeVelocity.y) * transform.up.y;
                    // The bounce speed is the square of the impact speed over 8, floored at 8.5.
                    // For example, landing at 10 gives 12.5, while landing at 6 gives 4.5, which
                    // is raised to 8.5. A tilted spring scales the impact speed by transform.up.y
                    // first.
                    jumpForce = jumpForce * jumpForce * 0.125f;
                    if (jumpForce < 8.5f)
                        jumpForce = 8.5f;
                    AudioManager.PlayClipAtPoint(sound, transform.position);
                    if (_animator)
                    {
                        _animator.Play("Spring");
                    }
                    var newVelocity = rigid.velocity;
                    var player = collision.collider.GetComponent<Player>();
                    if (player && player.IsGroundPounding)
                    {
                        player.CancelGroundPound();
                        // For example, a bounce of 12.5 becomes about 21.9.
                        jumpForce *= 1.75f;
                    }
                    // Only vertical velocity is replaced, so horizontal speed carries through the
                    // bounce.
                    newVelocity.y = jumpForce;
                    rigid.velocity = newVelocity;
                }
            }
        }
    }
}
