/*
 * Moves a passenger platform from start toward destination at a set speed, then jumps it back to
 * start, so it travels one way on a loop.
 */
using UnityEngine;

public class DKMovingPlatform : PassengerPlatform
{
    public Transform start;
    public Transform destination;
    public float speed = 1.0f;

    private float _timer;

    protected override void FixedUpdate()
    {
        if(transform.position != destination.position)
        {
            Vector3 newPosition = Vector3.MoveTowards(transform.position, destination.position, speed * Time.deltaTime);
            MoveTo(newPosition);
        }
        else
        {
            // The return to start sets the transform directly instead of going through MoveTo.
            _timer = 0.0f;
            transform.position = start.position;
        }
        base.FixedUpdate();
    }

    public void SetSpeed(float speed)
    {
        this.speed = speed;
    }
}
