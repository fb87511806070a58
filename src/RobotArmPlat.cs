/*
 * Carries a body riding on a moving platform. A collision from a body whose pivot is above the
 * platform's pivot records the contact point in world and platform-local space. Each LateUpdate
 * moves that body by how far the local point has shifted in world space, and a collision exit from
 * the same transform stops the carrying.
 */
using UnityEngine;

public class RobotArmPlat : MonoBehaviour
{
    Vector3 _lastPosition;
    Rigidbody2D _rigidbody2D;
    Transform _passenger;
    Collider2D _mainCollider;
    Collider2D _passengerCollider;
    Vector3 _contactPoint = Vector3.zero;
    Vector3 _contactPointLocal = Vector3.zero;

    void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
        _mainCollider = GetComponent<Collider2D>();
    }

    public void LateUpdate()
    {
        if (_passenger)
        {
            // Rebuilding the point from local space picks up rotation as well as translation; e.g.
            // a platform at the origin turning 90° moves local (1,0) to (0,1), shifting the
            // passenger by (-1,1).
            Vector3 newContactPoint = transform.TransformPoint(_contactPointLocal);
            ApplyMotion(newContactPoint - _contactPoint);
            _contactPoint = newContactPoint;
        }
    }

    public void ApplyMotion(Vector3 delta)
    {
        if(_passenger)
            _passenger.transform.position += delta;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.transform.position.y > transform.position.y)
        {
            _contactPoint = collision.contacts[0].point;
            _contactPointLocal = transform.InverseTransformPoint(_contactPoint);
            _passenger = collision.collider.transform;
            _passengerCollider = collision.collider;
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        if (!_passenger || !collision.collider)
            return;

        if (collision.collider.transform == _passenger.transform)
        {
            _passenger = null;
        }
    }
}
