/*
 * Moves a rolling gear by hand through its Rigidbody2D: while grounded it steps sideways and
 * presses down, and once airborne it falls straight with gravity and animation off. Contacts with
 * StaticTerrain decide grounding, and a landing after more than a quarter second in the air
 * reverses direction, so gears switch sides as they drop from floor to floor.
 */
using UnityEngine;

public class DonkeyKentGear : MonoBehaviour
{
    private Animator _anim;
    private Rigidbody2D _rb;

    private Vector3 _cachedPosition;
    private float _gravity;
    private int _direction = -1;
    private float _speed = 0.05f;
    private int _ungroundedCounter;
    private bool _grounded;
    private bool _countUngrounded;

    private float _timeUngrounded;
    DonkeyKent _dk;

    private void Start()
    {
        _anim = GetComponent<Animator>();
        _rb = GetComponent<Rigidbody2D>();
        _dk = GetComponentInParent<DonkeyKent>();
        _cachedPosition = transform.position;
        _gravity = _rb.gravityScale;
    }

    private void Update()
    {
        // Leaving terrain only counts as airborne after eight Update frames without a new contact,
        // so short gaps between terrain pieces do not stop the gear.
        if (_countUngrounded)
        {
            _ungroundedCounter++;
            if (_ungroundedCounter > 7)
            {
                _grounded = false;
                _timeUngrounded = Time.time;
                _countUngrounded = false;
            }
        }

        // While airborne the animation freezes and the body's own gravity is off, so the only fall
        // is the 2 units per second below.
        _anim.speed = _grounded ? 1 : 0;
        _rb.gravityScale = _grounded ? _gravity : 0;

        float effSpeed = _speed + _dk.loops * 0.01f;

        // The grounded sideways step is per frame, not per second: 0.05 plus 0.01 per loop, so
        // 0.08 after three loops, with 0.02 pressed down to keep contact.
        if (_grounded)
            _rb.MovePosition(new Vector3(_cachedPosition.x + _direction * effSpeed, transform.position.y - 0.02f, _cachedPosition.z));
        else
            _rb.MovePosition(new Vector3(_cachedPosition.x, transform.position.y - 2f * Time.deltaTime, _cachedPosition.z));

        _cachedPosition = transform.position;
    }

    /// <summary>
    /// _timeUngrounded starts at 0, so a first landing later than 0.25 s after play began also
    /// flips the starting left-moving direction; later landings flip only after a real fall.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision)
    {
        if (!_grounded && collision.collider.CompareTag("StaticTerrain"))
        {
            _grounded = true;
            _ungroundedCounter = 0;
            _countUngrounded = false;

            if (Time.time - _timeUngrounded > 0.25f)
                _direction = -_direction;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("StaticTerrain"))
        {
            _ungroundedCounter = 0;
            _countUngrounded = true;
        }
    }
}
