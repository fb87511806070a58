/*
 * Moves a passenger platform between waypoints only when TriggerMovement is called, either
 * ping-ponging or wrapping around the list, with an optional speed ramp-up, a looping sound and
 * events for start and arrival. The index it heads for is also kept in _state, readable through
 * state.
 */
using UnityEngine;
using UnityEngine.Events;

public class DKTriggeredPlatform : PassengerPlatform
{
    public Transform[] points;
    public bool reverseAtEnds;
    public float acceleration;
    public float speed = 1.0f;
    public AudioSource soundOnMove;

    public bool DO_NOT_RECORD;

    public bool moving { get; protected set; }

    protected float _speed;
    private bool _reverse;
    protected int _targetIndex;
    private Renderer _renderer;

    protected int _state;
    public UnityEngine.Events.UnityEvent onMovementTriggered;
    public UnityEngine.Events.UnityEvent onReachPosition;

    public int id { get; set; }
    public int state => _state;

    void Start()
    {
        _renderer = GetComponentInChildren<Renderer>();
        _speed = speed;
    }

    void Update()
    {
        if (!moving)
            return;

        // With acceleration the speed grows each frame until it reaches speed: acceleration 2 and
        // speed 1 reach full speed after 0.5 s.
        if (acceleration > 0.0f)
        {
            if (_speed < speed)
                _speed += acceleration * Time.deltaTime;
            else
                _speed = speed;
        }
        else
        {
            _speed = speed;
        }

        // Until the platform arrives, Update returns after each step and moving stays true.
        Vector3 destination = points[_targetIndex].position;

        if (transform.position != destination)
        {
            Vector3 newPosition = Vector3.MoveTowards(transform.position, destination, _speed * Time.deltaTime);
            MoveTo(newPosition);
            return;
        }

        // On arrival the platform is snapped to the exact point, stopped, its sound cut, and
        // onReachPosition fired.
        MoveTo(destination);
        moving = false;

        if (soundOnMove) soundOnMove.Stop();
        onReachPosition?.Invoke();
    }

    /// <summary>
    /// The target is chosen the moment the call is made, even if the platform is still moving
    /// toward the previous one.
    /// </summary>
    public void TriggerMovement()
    {
        if (reverseAtEnds)
        {
            // Ping-pong: with three points, reaching index 2 going forward turns back to 1, and
            // reaching 0 in reverse turns forward to 1.
            if (_reverse && _targetIndex == 0)
            {
                _reverse = false;
                _targetIndex = 1;
            }
            else if (!_reverse && _targetIndex == points.Length - 1)
            {
                _reverse = true;
                _targetIndex = points.Length - 2;
            }
            else
            {
                _targetIndex += _reverse ? -1 : 1;
            }
        }
        else
        {
            // Wrap-around: adding the length before the modulo keeps the index positive, so 0 in
            // reverse gives 2 with three points.
            _targetIndex = (_targetIndex + (_reverse ? -1 : 1) + points.Length) % points.Length;
        }

        // An accelerating platform starts each move from rest.
        _speed = (acceleration > 0.0f) ? 0.0f : speed;
        _state = _targetIndex;
        if (soundOnMove) soundOnMove.Play();
        moving = true;
        onMovementTriggered?.Invoke();
    }

    /// <summary>
    /// Only changes the direction used by later TriggerMovement calls.
    /// </summary>
    public void Reverse()
    {
        _reverse = !_reverse;
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }
}
