/*
 * Spins a Rigidbody2D at rate degrees per second and carries one object that landed on it from
 * above. The contact point is stored in local space; each Update it is mapped back to world space
 * and the passenger is shifted by how far it moved. The passenger is dropped once it is more than
 * 0.125 units from the collider or below the rotator's centre, and a new collision from above
 * replaces it.
 */
using UnityEngine;

namespace Selmenex
{
    public class Rotator : MonoBehaviour
    {
        public float rate = 15f;
        
        private Rigidbody2D _rigidbody2D;
        private Transform _passenger;
        private Collider2D _mainCollider;
        private Collider2D _passengerCollider;
        private Vector3 _contactPoint;
        private Vector3 _contactPointLocal ;

        private void Awake()
        {
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _mainCollider = GetComponent<Collider2D>();
        }

        private void Update()
        {
            var angle = rate * Time.deltaTime;
            _rigidbody2D.rotation += angle;
            if (_passenger)
            {
                var point = transform.TransformPoint(_contactPointLocal);
                ApplyMotion(point - _contactPoint);
                _contactPoint = point;
                if (_passengerCollider.Distance(_mainCollider).distance > .125f
                    ||_passenger.transform.position.y < transform.position.y)
                {
                    _passenger = null;
                }
            }
        }

        public void ApplyMotion(Vector3 delta)
        {
            if (_passenger)
            {
                _passenger.transform.position += delta;
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Only colliders whose centre is above this object's centre become passengers.
            if (collision.collider.transform.position.y > transform.position.y)
            {
                _contactPoint = collision.contacts[0].point;
                _contactPointLocal = transform.InverseTransformPoint(_contactPoint);
                _passenger = collision.collider.transform;
                _passengerCollider = collision.collider;
            }
        }
    }
}
