/*
 * A platform that slides between a hidden marker and an extended marker. Each call stops the
 * previous move first, so only one move runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PeekingPlatform : BaseMovingPlatform
{
    public Transform hiddenPosition;
    public Transform extendedPosition;
    public float speed = 4;

    IEnumerator _currentRoutine;

    public void Extend()
    {
        if (_currentRoutine != null) StopCoroutine(_currentRoutine);
        _currentRoutine = MoveRoutine(0, extendedPosition.position);
        StartCoroutine(_currentRoutine);
    }

    public void WaitHide(float waitTime)
    {
        if (_currentRoutine != null) StopCoroutine(_currentRoutine);
        // The target position is read now; if the marker moves during the wait, the platform still
        // goes to the old spot.
        _currentRoutine = MoveRoutine(waitTime, hiddenPosition.position);
        StartCoroutine(_currentRoutine);
    }

    IEnumerator MoveRoutine(float wait, Vector3 toPosition)
    {
        if (wait > 0)
            yield return new WaitForSeconds(wait);

        while (transform.position != toPosition)
        {
            // Moves at `speed` units per second; at speed 4, a 2 unit trip takes half a second,
            // and it stops exactly on the target.
            transform.position = Vector3.MoveTowards(transform.position, toPosition, speed * Time.deltaTime);
            yield return null;
        }
    }
}
