/*
 * Drives a wandering spark enemy with a one-second decision timer and one coroutine action at a
 * time: walk along the facing direction, or climb up or down a climbable. _currentAction acts as
 * the busy flag, and each coroutine clears it when done. _climbable remembers the climbable being
 * used, which also turns off the falling in Update, and speeds grow with the game's loop count.
 */
using UnityEngine;

public class DKSparky : MonoBehaviour
{
    private Controller2D _controller2D;
    private float _actionTimer;
    private System.Collections.IEnumerator _currentAction;
    private LayerMask _climbMask;
    private Climbable _climbable;
    private DonkeyKent _dk;

    void Awake()
    {
        _controller2D = GetComponent<Controller2D>();
        _climbMask = LayerMask.GetMask("Climbable");
    }

    void Start()
    {
        _dk = GetComponentInParent<DonkeyKent>();
    }

    void Update()
    {
        // The enemy falls at one unit per second only when nothing is under it and it is not on a
        // climbable.
        if (!_controller2D.bottomEdge.touching && _climbable == null)
            _controller2D.Move(Vector3.down * Time.deltaTime, true);

        _actionTimer -= Time.deltaTime;

        if (_currentAction != null)
            return;

        // A new decision is made every second, or 1.5 s after a climb started from a walk, or 0.5
        // s after a walk ends.
        if (_actionTimer <= 0.0f)
        {
            _actionTimer = 1.0f;

            // About a third of decisions do nothing and wait for the next one.
            if (Random.value < 0.333f) return;

            if (_climbable != null)
            {
                DoClimb(_climbable);
                return;
            }

            bool groundAhead = _controller2D.CheckForGroundAhead(0.0625f, 0.25f);
            bool groundBehind = _controller2D.CheckForGroundBehind(0.0625f, 0.25f);

            if (groundAhead || groundBehind)
            {
                // The enemy turns when there is no ground ahead, and half the time when there is
                // ground both ways; with no ground either way, no action starts.
                if (!groundAhead || (groundBehind && Random.value > 0.5f))
                    transform.rotation = (transform.rotation == Quaternion.identity ? Constants.flippedFacing : Quaternion.identity);
                _currentAction = Move(transform.right);
            }

            if (_currentAction != null)
                StartCoroutine(_currentAction);
        }
    }

    /// <summary>
    /// Walks until the action timer runs out or the ground ends, checking each frame for a
    /// climbable to take.
    /// </summary>
    System.Collections.IEnumerator Move(Vector3 direction)
    {
        // A climbable already under or beside the enemy at the start is ignored, so it does not
        // turn back onto the one it just left.
        bool ignoreClimb = (CheckForClimbable() != null);
        // Speed is 0.75 plus 0.05 per loop: 0.9 after three loops.
        float speed = 0.75f + _dk.loops * 0.05f;

        while (_actionTimer > 0.0f)
        {
            if (!_controller2D.CheckForGroundAhead(0.0625f, 0.25f))
                break;

            _controller2D.Move(direction * speed * Time.deltaTime);

            if (!ignoreClimb)
            {
                _climbable = CheckForClimbable();

                if (_climbable != null)
                {
                    ignoreClimb = true;
                    // Only the first climbable met on a walk is considered, with about a
                    // one-in-three chance of climbing it.
                    if (Random.value > 0.666f)
                    {
                        _actionTimer = 1.5f;
                        DoClimb(_climbable);
                        yield break;
                    }
                }
                else
                {
                    _climbable = null;
                }
            }

            yield return null;
        }

        // Clearing the action here lets the next decision come half a second later.
        _actionTimer = 0.5f;
        _currentAction = null;
    }

    /// <summary>
    /// Above the top the enemy can only go down, with its feet at or below the bottom it can only
    /// go up, and in between it picks a direction at random.
    /// </summary>
    private void DoClimb(Climbable climbable)
    {
        if (transform.position.y > climbable.maxY)
        {
            _currentAction = ClimbDown(climbable);
            StartCoroutine(_currentAction);
            return;
        }
            
        if(_controller2D.bottomMiddle.y <= climbable.minY)
        {
            _currentAction = ClimbUp(climbable);
            StartCoroutine(_currentAction);
            return;
        }

        _currentAction = Random.value > 0.5f ? ClimbUp(climbable) : ClimbDown(climbable);
        StartCoroutine(_currentAction);
    }

    private Climbable CheckForClimbable()
    {
        // Trigger hits are turned on for these probes and set back to false before every return.
        // The probes run in order: just below the bottom-left corner, just below the bottom-right
        // corner, then the top-left and top-right corners, and the first hit wins.
        Physics2D.queriesHitTriggers = true;
        var collider = Physics2D.OverlapPoint(_controller2D.bottomLeft + Vector2.down * 0.125f, _climbMask);

        if (collider)
        {
            Physics2D.queriesHitTriggers = false;
            return collider.GetComponent<Climbable>();
        }

        collider = Physics2D.OverlapPoint(_controller2D.bottomRight + Vector2.down * 0.125f, _climbMask);

        if (collider)
        {
            Physics2D.queriesHitTriggers = false;
            return collider.GetComponent<Climbable>();
        }

        collider = Physics2D.OverlapPoint(_controller2D.topLeft, _climbMask);

        if (collider)
        {
            Physics2D.queriesHitTriggers = false;
            return collider.GetComponent<Climbable>();
        }

        collider = Physics2D.OverlapPoint(_controller2D.topRight, _climbMask);

        Physics2D.queriesHitTriggers = false;

        if (collider)
        {
            return collider.GetComponent<Climbable>();
        }

        return null;
    }

    private System.Collections.IEnumerator ClimbUp(Climbable climbable)
    {
        float speed = 0.75f + _dk.loops * 0.05f;

        // First lines up horizontally with the climbable's centre; MoveTowards lands exactly on
        // the target, so the exact comparison ends the loop.
        while (transform.position.x != climbable.transform.position.x)
        {
            Vector3 pos = transform.position;
            pos.x = Mathf.MoveTowards(pos.x, climbable.transform.position.x, speed * Time.deltaTime);
            transform.position = pos;
            yield return null;
        }

        // One-way platforms are ignored on the way up, so the enemy can rise through the floor
        // above.
        _controller2D.ignoreOneWay = true;

        while (_controller2D.bottomMiddle.y < climbable.maxY)
        {
            _controller2D.Move(Vector3.up * 0.5f * Time.deltaTime);
            yield return null;
        }

        _controller2D.ignoreOneWay = false;
        // A tiny downward move refreshes the collision flags, so below shows whether it is
        // standing on something.
        _controller2D.Move(Vector2.down * 0.001f);

        // Once grounded, the climbable is dropped, which turns gravity back on in Update and lets
        // the enemy walk again.
        if (_controller2D.collisions.below)
            _climbable = null;

        _currentAction = null;
    }

    private System.Collections.IEnumerator ClimbDown(Climbable climbable)
    {
        float speed = 0.75f + _dk.loops * 0.05f;

        while (transform.position.x != climbable.transform.position.x)
        {
            Vector3 pos = transform.position;
            pos.x = Mathf.MoveTowards(pos.x, climbable.transform.position.x, speed * Time.deltaTime);
            transform.position = pos;
            yield return null;
        }

        // Passing through one-way floors at the start lets the enemy drop through the platform at
        // the top.
        _controller2D.ignoreOneWay = true;

        while (!_controller2D.collisions.below && _controller2D.bottomMiddle.y > climbable.minY)
        {
            // When the top edge is below the climbable's top, one-way floors count again, so the
            // descent can stop on a one-way floor lower down.
            if (_controller2D.topLeft.y <= climbable.maxY)
                _controller2D.ignoreOneWay = false;

            _controller2D.Move(Vector3.down * 0.5f * Time.deltaTime);
            yield return null;
        }

        _controller2D.ignoreOneWay = false;
        _controller2D.Move(Vector2.down * 0.001f);

        if (_controller2D.collisions.below)
            _climbable = null;

        _currentAction = null;
    }
}
