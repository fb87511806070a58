/*
 * Rocks the rotation around z on a four-second sine cycle. StopRotating fades the swing to zero
 * over a given time, then resets the rotation and disables this component.
 */
using System.Collections;
using UnityEngine;

public class CameraTilter : MonoBehaviour
{
    public float tiltAmount = 10.0f;

    public bool negative;

    float _tiltMod = 1.0f;

    void Update()
    {
        var t = Time.time * 0.25f;

        if (negative)
        {
            // Negating time runs the swing in the opposite phase.
            t *= -1.0f;
        }
        var tilt = Mathf.Sin(t * Mathf.PI * 2f) * tiltAmount * _tiltMod;
        transform.rotation = Quaternion.Euler(0f, 0f, tilt);
    }

    public void StopRotating(float time = 0.0f)
    {
        StartCoroutine(Stop(time));
    }

    IEnumerator Stop(float time)
    {
        yield return null;

        var timer = 0.0f;

        // With a time of 0 the loop is skipped and the stop happens at once.
        while (timer < time)
        {
            timer += Time.deltaTime;
            _tiltMod = Mathf.Lerp(1.0f, 0.0f, timer / time);
            yield return null;
        }

        transform.rotation = Quaternion.identity;
        _tiltMod = 0f;
        enabled = false;
    }
}
