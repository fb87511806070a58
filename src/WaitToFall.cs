/*
 * Keeps a Rigidbody2D weightless until the player comes close, then drops it once with gravity and
 * a starting downward velocity.
 */
using UnityEngine;

public class WaitToFall : MonoBehaviour
{
    public float gravScale = 1f;

    private Rigidbody2D _rigidbody2D;
    private bool _activated;
    
    void Awake()
    {
        _rigidbody2D = GetComponent<Rigidbody2D>();
        // Gravity is off until the trigger condition is met.
        _rigidbody2D.gravityScale = 0f;
    }

    void Update()
    {
        // physics logic
        if (((transform.position.y - Selmenex.Player.instance.transform.position.y) < 10f) && !_activated)
        {
            // Fires once, when the object is less than 10 units above the player or anywhere
            // below; after that the flag stops it repeating.
            _activated = true;
            _rigidbody2D.gravityScale = gravScale;
            
            // Starts the fall at one second's worth of scaled gravity rather than from rest; for
            // example, with gravity (0, −9.81) and gravScale 1 it starts at 9.81 downward.
            _rigidbody2D.velocity = Physics2D.gravity * gravScale;
        }
    }
}
