/*
 * Carries one passenger on the platform by adding each delta passed to ApplyPassengerMotion to the
 * passenger's position.
 */
using UnityEngine;

public class BaseMovingPlatform : MonoBehaviour
{
    Transform _passenger;

    public void ApplyPassengerMotion(Vector3 delta)
    {
        if (_passenger) _passenger.transform.position += delta;
    }
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        // Only a contact normal exactly equal to (0, -1) qualifies, and objects tagged Player are
        // skipped.
        if (collision.GetContact(0).normal == new Vector2(0, -1) && !collision.gameObject.CompareTag("Player"))
            HandleCollisionEnter(collision.collider.transform);
    }

    public void HandleCollisionEnter(Transform other)
    {
        // Only an object above the platform's pivot becomes the passenger, and it replaces any
        // earlier one.
        if (other.position.y > transform.position.y)
            _passenger = other;
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        if (!collision.gameObject.CompareTag("Player"))
            ClearPassenger(collision.collider.transform);
    }

    public void ClearPassenger(Transform other)
    {
        if (_passenger == other)
            _passenger = null;
    }
}
