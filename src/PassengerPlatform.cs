/*
 * Moves a rigidbody platform and carries whatever rides on it by the same offset. Controllers
 * register as passengers through OnControllerSeparate when separated downward onto it, or through
 * AddPassenger, and both passenger sets are emptied on every FixedUpdate, so riders must
 * re-register each physics step to keep being carried. Move takes a relative offset and MoveTo an
 * absolute target, both reducing to the same delta applied to the platform and every passenger.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PassengerPlatform : MonoBehaviour, IControllerInteraction
{
    protected Rigidbody2D _rigidbody2D;
    private HashSet<Controller2D> _controllerPassengers = new HashSet<Controller2D>();
    private HashSet<Transform> _passengers = new HashSet<Transform>();

    #region Unity Messages

    private void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
    }

    #endregion

    public void Move(Vector2 delta)
    {
        _rigidbody2D.position += delta;
        foreach (var passenger in _passengers)
        {
            passenger.transform.position += (Vector3) delta;
        }
        foreach (var passenger in _controllerPassengers)
        {
            // Controller passengers move through Controller2D.Move rather than by setting their
            // transform position.
            passenger.Move(delta, true);
        }
    }

    public void MoveTo(Vector2 position)
    {
        // The delta is taken before the position changes, so passengers shift exactly as far as
        // the platform does.
        Vector2 delta = position - _rigidbody2D.position;
        _rigidbody2D.position = position;
        foreach (var passenger in _passengers)
        {
            passenger.transform.position += (Vector3) delta;
        }
        foreach (var passenger in _controllerPassengers)
        {
            passenger.Move(delta, true);
        }
    }

    public void OnControllerSeparate(Controller2D controller2D, Vector2 direction)
    {
        // Only a downward separation, a controller pushed onto the platform from above, makes it a
        // passenger.
        if (direction == Vector2.down)
        {
            if (!_controllerPassengers.Contains(controller2D))
            {
                _controllerPassengers.Add(controller2D);
            }
        }
    }

    public void AddPassenger(Controller2D controller2D)
    {
        if (!_controllerPassengers.Contains(controller2D))
        {
            _controllerPassengers.Add(controller2D);
        }
    }

    /// <summary>
    /// Subclasses override this; the sets only hold riders registered since the previous clear.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        _passengers.Clear();
        _controllerPassengers.Clear();
    }
}
