/*
 * Drives a small pathfinding enemy. It stays dormant until the player is within half a unit
 * horizontally, or until DelayedActivation wakes it. While active it paths toward the player,
 * picking a new goal every 0.5 to 1 seconds or whenever the agent stops navigating. It moves
 * faster the farther away the player is. It turns so its up axis follows its actual movement.
 */
using Selmenex;
using Selmenex.Enemies;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniChaser : MonoBehaviour
{
    private SimpleAnimator _simpleAnimator;
    private GridStarAgent _gridStarAgent;
    private Vector3 _lastPosition;
    public GameObject light;

    private bool _hidden = true;

    private float _pathTimer;

    private float _randSpeed;

    // Start is called before the first frame update
    void Start()
    {
        _simpleAnimator = GetComponentInChildren<SimpleAnimator>();
        _gridStarAgent = GetComponent<GridStarAgent>();
        _lastPosition = transform.position;
        // A per-instance bonus of 0 to 1.5 on top of the distance-based speed, so a group of
        // chasers spreads out.
        _randSpeed = Random.value * 1.5f;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 playerPos = Player.instance.transform.position;

        if (_hidden)
        {
            _hidden = playerPos.x > transform.position.x + 0.5f || playerPos.x < transform.position.x - 0.5f;
            return;
        }

        float playerDist = Vector3.Distance(playerPos, transform.position);
        // Distance is mapped from 3 to 19 units onto 0 to 1. Example: distance 11 gives (11 - 3) /
        // 16 = 0.5, so max speed is 5.5 plus the bonus.
        float percent = Mathf.Clamp01((playerDist - 3) / 16);

        _gridStarAgent.stats.maxSpeed = Mathf.Lerp(3, 8, percent) + _randSpeed;

        if (_pathTimer <= 0 || !_gridStarAgent.navigating)
        {
            Vector3 pathTarget = playerPos;
            if (playerDist > 2)
            {
                // When farther than 2 units, the goal is raised 0.75 and jittered within a 1.5
                // radius so chasers don't all converge on one point.
                pathTarget += Vector3.up * 0.75f + (Vector3)Random.insideUnitCircle * 1.5f;
            }

            _gridStarAgent.MoveTo(pathTarget);
            _pathTimer = Random.Range(.5f, 1f);
        }
        else
            _pathTimer -= Time.deltaTime;

        // Rotation only changes when the object actually moved, which avoids normalizing a zero
        // vector.
        if (_lastPosition != transform.position)
        {
            Vector3 moveDir = (transform.position - _lastPosition).normalized;
            transform.rotation = Quaternion.FromToRotation(Vector3.up, moveDir);
            _lastPosition = transform.position;
        }
    }

    public void DelayedActivation()
    {
        StartCoroutine(DelayedActivate());
    }

    IEnumerator DelayedActivate()
    {
        light.gameObject.SetActive(false);

        // Fetched here as well because this can run before Start has cached the animator.
        if (!_simpleAnimator)
        {
            _simpleAnimator = GetComponentInChildren<SimpleAnimator>();
        }

        _simpleAnimator.enabled = false;
        // For half a second the light is off and the animator is paused before the chaser wakes up
        // and starts chasing.
        yield return new WaitForSeconds(0.5f);

        // call animator
        _simpleAnimator.enabled = true;

        _simpleAnimator.ResetAndSetFrame();
        light.gameObject.SetActive(true);
        _hidden = false;
    }
}
