/*
 * Moves a player standing on this object along with it. Each frame, this object's displacement
 * since the previous frame is added to the carried transform. A Player-tagged collider becomes the
 * target on contact only when it is higher than this object by more than verticalOffset. The
 * target is dropped when any Player-tagged collider stops touching.
 */
using UnityEngine;

namespace Selmenex
{
    public class CarryPlayer : MonoBehaviour
    {
        public float verticalOffset;

        private Vector3 _lastPos;
        private Vector3 _movementVector;

        private Transform _target;

        private void OnEnable()
        {
            _lastPos = transform.position;
        }

        private void Update()
        {
            // The first frame's delta is measured from the position recorded when this component was enabled.
            _movementVector = transform.position - _lastPos;
            _lastPos = transform.position;

            if (_target)
            {
                _target.transform.position += _movementVector;
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.collider.CompareTag("Player"))
            {
                // Contacts from the side or from below don't attach the player.
                if (collision.collider.transform.position.y > transform.position.y + verticalOffset)
                {
                    _target = collision.collider.transform;
                }
            }
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            if (collision.collider.CompareTag("Player"))
            {
                _target = null;
            }
        }
    }
}
