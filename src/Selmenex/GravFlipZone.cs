/*
 * Zone that reverses gravity for whatever enters it, with all its visuals sized from one size
 * value. In edit and play mode, Update calls SyncSize whenever size changes. SyncSize applies the
 * size to the trigger and particle colliders, the sprite, and the child particle system's position
 * and emitter width. The player's gravity is flipped on entry and flipped back on exit. Other
 * rigidbodies have gravityScale swapped between 1 and -1.
 */
using UnityEngine;

namespace Selmenex
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(BoxCollider2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class GravFlipZone : MonoBehaviour
    {
        public Vector2 size;

        public BoxCollider2D triggerBounds;

        public BoxCollider2D particleBounds;

        /// <summary>
        /// Starts at zero, so a nonzero size syncs on the first Update, while a size of zero never
        /// triggers a sync.
        /// </summary>
        Vector2 _lastSize;

        SpriteRenderer _spriteRenderer;

        ParticleSystem _particleSystem;

        private void Update()
        {
            if(_lastSize != size)
            {
                SyncSize();
            }
        }

        void SyncSize()
        {
            _lastSize = size;

            if (!_spriteRenderer)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }

            if (!_particleSystem)
            {
                _particleSystem = GetComponentInChildren<ParticleSystem>();
            }

            if (triggerBounds)
            {
                triggerBounds.size = size;
            }

            if (particleBounds)
            {
                particleBounds.size = size;
            }

            _spriteRenderer.size = size;
            // Places the emitter on the zone's bottom edge and uses half the width as shape scale.
            // For example, size (4, 2) gives y -1 and x scale 2.
            _particleSystem.transform.localPosition = new Vector3(0, size.y * -0.5f);

            ParticleSystem.ShapeModule am = _particleSystem.shape;
            am.scale = new Vector3(size.x * 0.5f, 1f, 1f);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.CompareTag("Player"))
            {
                collision.GetComponent<Player>().FlipGravity();
            }
            else
            {
                Rigidbody2D rigidbody2D = collision.GetComponent<Rigidbody2D>();
                // Only an exact scale of 1 becomes -1, and only -1 returns to 1, so bodies with
                // other scales are left alone.
                if (rigidbody2D && rigidbody2D.gravityScale == 1)
                {
                    rigidbody2D.gravityScale = -1;
                }
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.CompareTag("Player"))
            {
                collision.GetComponent<Player>().FlipGravity();
            }
            else
            {
                Rigidbody2D rigidbody2D = collision.GetComponent<Rigidbody2D>();
                if (rigidbody2D && rigidbody2D.gravityScale == -1)
                {
                    rigidbody2D.gravityScale = 1;
                }
            }
        }
    }

}
