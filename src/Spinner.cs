/*
 * Rotates the object each frame by force degrees per second on each axis.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
    public Vector3 force;
    public void Update()
    {
        transform.Rotate(force * Time.deltaTime);
    }
}
