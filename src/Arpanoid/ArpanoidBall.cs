/*
 * Moves the ball by keeping its own _velocity and writing it to the Rigidbody2D after every
 * change. Paddle hits aim the ball by where it struck, other hits reflect it, and brick hits also
 * damage the brick and award points through Arpanoid. The Death trigger costs a life and either
 * ends the game or respawns the ball.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Arpanoid
{
    public class ArpanoidBall : MonoBehaviour
    {
        public float speed = 3;
        
        public Arpanoid arpanoid;
        
        public AudioClip brickHit;
        public AudioClip paddleHit;
        
        private SpriteRenderer _spriteRenderer;
        private Rigidbody2D _rigidbody2D;
        private Vector2 _velocity;
        /// <summary>
        /// Consecutive LateUpdate frames spent with vertical speed under 0.1 either way.
        /// </summary>
        private int _ySlow;
        
        private void Awake()
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void LateUpdate()
        {
            // After five such frames the vertical speed is forced to -0.1 so the ball drifts
            // downward; a zero velocity, as during respawn, is left alone.
            if (_velocity != Vector2.zero && _velocity.y is < .1f and > -.1f)
            {
                _ySlow++;
                if (_ySlow >= 5f)
                {
                    Debug.Log("YSLOW!");
                    _velocity.y = -.1f;
                }
            }
            else
                _ySlow = 0;

            // Normalising a zero vector gives zero, so a resting ball stays still here.
            if (_velocity.magnitude < speed)
            {
                // Correct speed if too slow
                _velocity = _velocity.normalized * speed;
                _rigidbody2D.velocity = _velocity;
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            var player = collision.gameObject.GetComponent<ArpanoidPlayer>();
            var contact = collision.GetContact(0);
            if (player)
            {
                var dir = 1;
                var diff = contact.point.x - player.transform.position.x;
                const float paddleHalfLength = .9375f;
                // We need to normalize the relative impact position
                var x = diff / paddleHalfLength;
                // Direction is (2x, 1), always upward: a centre hit goes straight up, while a hit
                // at the right end gives x = 1 and, at speed 3, roughly (2.68, 1.34).
                _velocity = new Vector2(x * 2, dir).normalized * speed;
                _rigidbody2D.velocity = _velocity;
                AudioManager.instance.PlayOneShot(paddleHit);
            }
            else
            {
                // Bounce Off
                var normal = contact.normal;
                var velNorm = _velocity.normalized;
                var dot = velNorm.x * normal.x + velNorm.y * normal.y;
                // Reflects only when moving into the surface, as v - 2(v·n)n using speed times the
                // unit dot product; falling at (0, -3) onto normal (0, 1) gives dot -1 and leaves
                // at (0, 3).
                if (dot <= 0)
                {
                    _velocity.x -= 2 * normal.x * speed * dot;
                    _velocity.y -= 2 * normal.y * speed * dot;
                }

                // Keeps vertical speed at least 0.25 in either direction; exactly 0 is unchanged.
                if (_velocity.y is < 0 and > -.25f)
                    _velocity.y = -.25f;
                else if(_velocity.y is > 0 and < .25f)
                    _velocity.y = .25f;
                
                _rigidbody2D.velocity = _velocity;

                var brick = collision.gameObject.GetComponent<ArpanoidBrick>();
                if (brick)
                {
                    brick.Damage(1);
                    // Points come only from the hit that brings health to 0 or below.
                    if (brick.health <= 0)
                    {
                        arpanoid.AddPoints(brick.pointValue);
                        
                    }
                    AudioManager.instance.PlayOneShot(brickHit);
                }
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if(collision.CompareTag("Death"))
            {
                arpanoid.lives--;
                if (arpanoid.lives <= 0)
                {
                    arpanoid.GameOver();
                }
                else
                {
                    Respawn();
                }
            }    
        }

        public void Respawn()
        {
            StartCoroutine(RespawnRoutine());
        }

        private IEnumerator RespawnRoutine()
        {
            transform.localPosition = Vector3.down;
            _velocity = Vector2.zero;
            _rigidbody2D.velocity = Vector3.zero;
            var timer = 0f;
            // Toggles visibility every twelfth of a second for about 1.5 seconds, then forces it
            // visible before launching straight down.
            const float interval = .08333333f;
            while (timer < 1.5f)
            {
                timer += interval;
                _spriteRenderer.enabled = !_spriteRenderer.enabled;
                yield return new WaitForSeconds(interval);
            }
            
            _spriteRenderer.enabled = true;
            _velocity = Vector3.down * speed;
            _rigidbody2D.velocity = _velocity;
        }
    }
}
