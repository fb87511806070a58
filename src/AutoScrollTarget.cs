/*
 * Moves the object at moveSpeed units per second every physics step.
 */
using UnityEngine;

public class AutoScrollTarget : MonoBehaviour
{
    public Vector3 moveSpeed;

    public void FixedUpdate()
    {
        transform.position += moveSpeed * Time.deltaTime;
    }
}
