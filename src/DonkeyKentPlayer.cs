/*
 * Drives the player of the Donkey Kent mini-game: Update reads input, picks walking, jumping or
 * climbing, and writes a velocity that FixedUpdate hands to Controller2D.Move. CheckForClimbables
 * runs every frame before movement and decides whether climbing starts or stops, and
 * UpdateClimbing then replaces normal movement while climbing. Trigger and collision callbacks
 * handle death, level finish and scrap pickups, reporting to the shared DonkeyKent object. Once
 * dead is set, input and further triggers are ignored until the restart coroutine hands control
 * back to DonkeyKent.
 */
using System.Collections;
using Rewired;
using UnityEngine;

public class DonkeyKentPlayer : MonoBehaviour
{
    public float moveSpeed;
    public float climbSpeed;
    public float jumpSpeed;
    public bool dead;
    public bool grounded;
    public LayerMask climbableLayer;
    public AudioSource walk;
    public AudioClip score;
    public AudioClip jump;
    public AudioClip die;
    private DonkeyKent _donkeyKent;
    private BoxCollider2D _collider;
    private Animator _animator;
    private Controller2D _controller2D;
    private Vector2 _velocity;
    private Rewired.Player _controller;
    private float _xAxis;
    private float _yAxis;
    private float _absXAxis;
    private float _absYAxis;
    private bool _justJumped;
    private bool _ladderEnterExit;
    private bool _climbing;
    private Climbable _climbable;
    private int rawAim;
    
    #region Unity Messages

    private void Awake()
    {
        _donkeyKent = FindObjectOfType<DonkeyKent>();
        _controller = ReInput.players.GetSystemPlayer();
        _collider = GetComponent<BoxCollider2D>();
        _controller2D = GetComponent<Controller2D>();
        _animator = GetComponent<Animator>();
    }

    private void Update()
    {
        if (dead)
        {
            return;
        }

        _xAxis = _controller.GetAxis("Horizontal");
        // Only the horizontal axis gets a 0.1 dead zone; the vertical axis is used raw.
        if (Mathf.Abs(_xAxis) < 0.1f)
        {
            _xAxis = 0;
        }
        _absXAxis = Mathf.Abs(_xAxis);
        
        _yAxis = _controller.GetAxis("Vertical");
        _absYAxis = Mathf.Abs(_yAxis);

        rawAim = GetRawAim();
        // Aim 6 is the downward octant from GetRawAim, used for ducking and for reaching ladders
        // below.
        bool lookingDirectlyDown = rawAim == 6;

        // ignoreOneWay is on only while climbing with the feet above the ladder's climb-down
        // threshold, and off otherwise.
        _controller2D.ignoreOneWay = (_climbing &&
                                      _climbable &&
                                      _controller2D.bottomLeft.y > _climbable.climbDownThreshhold);
        
        // grounded stays false from a jump until the feet leave the ground, so the jump frame's
        // contact can't reset vertical velocity.
        grounded = !_justJumped && (_controller2D.collisions.below || _controller2D.bottomEdge.touching);

        CheckForClimbables();

        if (_climbing)
        {
            walk.Stop();
            UpdateClimbing();
        }
        else
        {
            if (grounded)
            {
                if (_xAxis != 0f && !lookingDirectlyDown)
                {
                    _velocity.x = Mathf.Sign(_xAxis) * moveSpeed;
                    transform.rotation = _xAxis > 0f ? Quaternion.identity : Constants.flippedFacing;
                    if (!walk.isPlaying)
                    {
                        walk.Play();
                    }
                }
                else
                {
                    _velocity.x = 0;
                    walk.Stop();
                }
                // A small downward velocity keeps the controller pressed against the ground so
                // collisions.below keeps reporting contact.
                _velocity.y = -0.1f;
            }
            else
            {
                // Gravity of 8 units per second squared accumulates only while airborne.
                _velocity.y += -8f * Time.deltaTime;
            }

            if (_justJumped && !_controller2D.bottomEdge.touching)
            {
                _justJumped = false;
            }
            
            // Jumping needs only bottomEdge.near, so a press shortly before landing still jumps;
            // horizontal speed is clamped to ±0.8 at takeoff.
            if (_controller2D.bottomEdge.near && _controller.GetButtonDown("Jump"))
            {
                _velocity.y = jumpSpeed;
                _velocity.x = Mathf.Clamp(_velocity.x, -0.8f, 0.8f);
                _justJumped = true;
                walk.Stop();
                AudioManager.PlayClip(jump, 1f, 1f, 128);
            }

            if (lookingDirectlyDown)
            {
                _animator.Play("Duck");
            }
            else if (_controller2D.bottomEdge.touching)
            {
                _animator.Play(_velocity.x != 0 ? "Walk" : "Idle");
            } 
            else
            {
                _animator.Play("Jump");
            }
        }
    }

    /// <summary>
    /// Maps the stick to one of eight 45° octants counted counter-clockwise from right (0 right, 2
    /// up, 4 left, 6 down). Shifting by 22.5° centres each octant on its direction: straight down
    /// gives -90°, then 270°, then (292.5/360)*8 = 6.5, so 6; 350° gives 8.27, which wraps to 0.
    /// With no input the facing picks 0 or 4.
    /// </summary>
    private int GetRawAim()
    {
        int rawAim;

        if (_xAxis != 0f || _yAxis != 0f)
        {
            Vector2 dir = new Vector2(_xAxis, _yAxis).normalized;
            float angle = Vector2.SignedAngle(Vector2.right, dir);
            if (angle < 0)
            {
                angle = 360 + angle;
            }
            double slice = (angle + 22.5) / 360.0;
            double scaledSlice = 8.0 * slice;
            rawAim = (int) scaledSlice;
            if (rawAim == 8)
            {
                rawAim = 0;
            }
        }
        else
        {
            rawAim = transform.rotation == Quaternion.identity ? 0 : 4;
        }

        return rawAim;
    }

    #endregion

    /// <summary>
    /// Testing corners and center only instead of corners + midpoints
    /// </summary>
    public void CheckForClimbables()
    {
        Vector3[] playerCoords = new Vector3[]
        {
            transform.position,
            _controller2D.topLeft,
            _controller2D.bottomLeft,
            _controller2D.topRight,
            _controller2D.bottomRight,
        };

        if (rawAim == 6)
        {
            // While aiming down, the bottom probes reach 0.5 units lower so a ladder below the
            // floor can be grabbed.
            playerCoords[2] = _controller2D.bottomLeft + Vector2.down * 0.5f;
            playerCoords[4] = _controller2D.bottomRight + Vector2.down * 0.5f;
        }

        Climbable climbable = null;

        // Trigger hits are turned on only for the probe loop and turned off again afterwards.
        Physics2D.queriesHitTriggers = true;
        foreach (var position in playerCoords)
        {
            var hit = Physics2D.OverlapPoint(position, climbableLayer);
            if (hit != null)
            {
                climbable = hit.GetComponent<Climbable>();
                if (climbable)
                {
                    break;
                }
            }
        }
        Physics2D.queriesHitTriggers = false;

        if (_climbing)
        {
            if (!climbable)
            {
                // remove climbable, not on a climbable
                _climbable = null;
                _climbing = false;
            }
        }
        else
        {
            // clear climbable, shouldn't be here
            _climbable = null;
            _climbing = false;
            
            if (!climbable)
            {
                // not touching a climbable, nothing to do here
                return;
            }
            
            // Climbing starts only when aiming up (2) or down-ish (5 to 7), standing on something,
            // and not holding Jump.
            if (rawAim == 2 || (rawAim >= 5 && rawAim <= 7))
            {
                if (_controller2D.collisions.below && !_controller.GetButton("Jump"))
                {
                    _climbable = climbable;
                    _climbing = true;
                    
                }
            }
        }
    }

    public void UpdateClimbing()
    {
        _velocity = Vector2.zero;
        _velocity.y = _yAxis * climbSpeed;

        // Positive while the feet are below the ladder's maxY; it reaches zero or below once the
        // feet pass the top.
        float distance = _climbable.maxY - _controller2D.bottomLeft.y;

        // reached top of ladder
        if (_yAxis > 0f &&
            distance <= 0f)
        {
            _climbable = null;
            _climbing = false;
        }

        // reached bottom of ladder
        if (_climbable && _yAxis < 0.5f && grounded && 
            _controller2D.bottomLeft.y < _climbable.climbDownThreshhold)
        {
            _climbable = null;
            _climbing = false;
        }
        
        _animator.Play("Climb");
        // The animation freezes with no vertical input; within 0.25 units of the top it plays
        // twice as fast, within 0.125 three times, and its sign follows the stick direction.
        _animator.speed = _yAxis == 0f ? 0 : 1;
        float climbAnimationSpeed = 1f;
        if (distance < 0.125f)
        {
            climbAnimationSpeed = 3f;   
        }
        else if (distance < 0.25f)
        {
            climbAnimationSpeed = 2f;
        }
        climbAnimationSpeed *= Mathf.Sign(_yAxis);
        _animator.SetFloat("Climb", climbAnimationSpeed);
    }

    private void FixedUpdate()
    {
        // Movement is applied in the physics step, scaled by the fixed timestep, and skipped when
        // velocity is zero.
        if (_velocity != Vector2.zero)
        {
            _controller2D.Move(_velocity * Time.fixedDeltaTime, true);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (dead)
        {
            return;
        }
        if (collision.CompareTag("Death"))
        {
            Die();
        }
        else if (collision.CompareTag("Finish"))
        {
            // Setting dead here stops input and further triggers while the next level starts.
            dead = true;
            _donkeyKent.StartNextLevel();
        }
        else if (collision.CompareTag("Scrap"))
        {
            // Scrap is collected only while airborne, for 100 points at the player's position.
            if (!grounded)
            {
                AudioManager.instance.PlayOneShot(score, 1f, 1f);
                collision.gameObject.SetActive(false);
                _donkeyKent.Score(100, transform.position);
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (dead)
        {
            return;
        }
        if (collision.gameObject.CompareTag("Death"))
        {
            Die();
        }
    }

    public void Die()
    {
        dead = true;
        walk.Stop();
        _velocity = Vector2.zero;
        _animator.Play("Dead");
        _donkeyKent.music.Stop();
        AudioManager.PlayClip(die, 1f, 1f, 128);
        StartCoroutine(WaitRestart());
    }

    /// <summary>
    /// After 3.5 seconds a life is removed, the lives display is updated, and DonkeyKent shows its
    /// height screen.
    /// </summary>
    public IEnumerator WaitRestart()
    {
        yield return new WaitForSeconds(3.5f);
        _donkeyKent.lives -= 1;
        _donkeyKent.livesNumber.SetNumber(_donkeyKent.lives);
        _donkeyKent.ShowHowHigh();
    }
}
