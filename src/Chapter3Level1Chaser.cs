/*
 * Drives an enemy along waypoints after an activation sequence. It turns to face each next point
 * before moving, kills the player on contact and explodes when hit hard. The waypoint index
 * doubles as the saved level state: each reached node is recorded with LevelController. SetState
 * with record false restores a position and activates at once, or destroys the object for state
 * -2.
 */
using System.Collections;
using Selmenex;
using UnityEngine;

public class Chapter3Level1Chaser : MonoBehaviour, IDamageable, ILevelStateObject
{
    public Transform[] points;
    public GameObject[] lights;

    public SimpleAnimator chompAnimator;

    public AudioClip lightsOn;

    public AudioSource chompSound;
    public float constantSpeedNumber = 11.0f;

    public bool loop;
    public int loopIndex;

    public bool constantSpeed;

    Animator _animator;
    bool _activated;
    int _currentNode;

    /// <summary>
    /// -1 is the starting value and -2 marks the chaser as destroyed. Zero and above hold the node
    /// index.
    /// </summary>
    int _state = -1;

    Explosions _explosions;

    Flasher _flasher;

    public int id { get; set; }
    public int state => _state;

    void Awake()
    {
        _animator = GetComponent<Animator>();
        _explosions = GetComponent<Explosions>();
        _flasher = GetComponent<Flasher>();
    }

    void Update()
    {
        if (!_activated || _state == -2)
            return;

        if (_currentNode < points.Length)
        {
            var nextNode = points[_currentNode].position;
            var moveDirection = (nextNode - transform.position);
            var distance = moveDirection.magnitude;

            float speed;

            // Without constant speed, the speed scales with distance but never drops below 7
            // before the 1.25 factor, so 4 units away gives 8.75 and 20 units gives 25.
            if (constantSpeed)
                speed = constantSpeedNumber;
            else
                speed = Mathf.Clamp(distance, 7.0f, distance) * 1.25f;

            // Control only falls through to advance the index once MoveTowards has placed the
            // chaser exactly on the node.
            if (distance > float.Epsilon)
            {
                var lookRotation =
                    Quaternion.AngleAxis(Mathf.Atan2(moveDirection.y, moveDirection.x) * Mathf.Rad2Deg,
                        Vector3.forward);

                // While more than 5 degrees off, the chaser only turns this frame. Beyond 13 units
                // away it snaps instantly, otherwise it turns at 360 degrees per second.
                if (Quaternion.Angle(transform.rotation, lookRotation) > 5.0f)
                {
                    if (distance > 13.0f)
                    {
                        transform.rotation = lookRotation;
                        return;   
                    }

                    transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation,
                        360.0f * Time.deltaTime);
                    return;
                }

                transform.rotation = lookRotation;
                transform.position = Vector3.MoveTowards(transform.position, nextNode, speed * Time.deltaTime);
                return;
            }

            _currentNode++;

            // Looping restarts from loopIndex. Without looping the index stays past the end, so
            // Update does nothing further.
            if (loop && _currentNode >= points.Length)
            {
                _currentNode = loopIndex;
            }
            
            // Each reached node is recorded so that a restored level can place the chaser there.
            SetState(_currentNode, true);
            
        }
    }

    public void Activate()
    {
        if (!_activated)
            StartCoroutine(ActivateRoutine());
    }

    /// <summary>
    /// Lights come on one every 0.125 seconds. The chomp then pauses for 1.5 seconds and resumes 15
    /// percent faster before movement starts.
    /// </summary>
    IEnumerator ActivateRoutine()
    {
        SetState(0, true);

        AudioManager.PlayClip(lightsOn, 1f, 1f, 128);

        foreach (var light in lights)
        {
            light.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.125f);
        }

        yield return new WaitForSeconds(0.25f);

        chompSound.Stop();
        chompAnimator.enabled = false;

        yield return new WaitForSeconds(0.25f);

        yield return new WaitForSeconds(1.0f);

        chompSound.pitch = 1.15f;
        chompAnimator.fps *= 1.15f;
        chompSound.Play();
        chompAnimator.enabled = true;

        _activated = true;
        _animator.SetBool("Moving", true);
    }

    /// <summary>
    /// Reaches the same end state as ActivateRoutine, without the delays or the lights sound, when
    /// a state is restored.
    /// </summary>
    void HardActivate()
    {
        foreach (var light in lights)
        {
            light.gameObject.SetActive(true);
        }

        chompSound.pitch = 1.15f;
        chompAnimator.fps *= 1.15f;
        chompSound.Play();
        chompAnimator.enabled = true;

        _activated = true;
        _animator.SetBool("Moving", true);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        var player = collision.collider.GetComponent<Player>();

        if (player)
        {
            player.Damage(42069.0f, DamageType.Generic);
        }
    }

    public void Damage(float amount, DamageType damageType)
    {
        // Only hits above 50 count. They set state -2, which also stops Update, then flash and
        // explode.
        if (amount > 50f)
        {
            SetState(-2, true);
            _flasher.Flash(8, 1f, Color.red, 0.5f);
            _explosions.StartSploding();
        }
    }

    /// <summary>
    /// The ignoreInvincible flag has no effect here.
    /// </summary>
    public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
    {
        Damage(amount, damageType);
    }

    public void SetState(int state, bool record)
    {
        _state = state;
        _currentNode = _state;
        
        // Restoring teleports the chaser to the node and activates it without the intro, while
        // recording only reports the state to LevelController.
        if (!record)
        {
            if (_state >= 0)
            {
                HardActivate();
            }

            if (_currentNode >= 0)
            {
                transform.position = points[_currentNode].position;
            }

            if (_state == -2)
            {
                Destroy(gameObject);
            }
        }
        else if (record && LevelController.instance)
        {
            if (_state <= 0)
            {
                Debug.Log(name + " recording state: " + _state);
            }
            LevelController.instance.RecordStateObject(this);
        }
    }

    Transform IDamageable.transform => transform;
    GameObject ILevelStateObject.gameObject => gameObject;
}
