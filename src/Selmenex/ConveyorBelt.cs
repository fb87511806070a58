/*
 * Animates a three-part belt and moves bodies resting on it sideways. As they leave, it gives them
 * an impulse so they keep some momentum.
 */
using C = Selmenex;
using UnityEngine;

namespace Selmenex {
public class ConveyorBelt : MonoBehaviour
{
    public float speed = 1;

    public int direction = 1;

    public SpriteRenderer L;

    public SpriteRenderer[] Mid;

    public SpriteRenderer R;

    public Sprite[] frames;

    int _timerInt = -1;
    
    float _timer = 0;

    bool _playerColliding = false;

    // Update is called once per frame
    void Update()
    {
        // The animation advances 32 steps per second per unit of speed over an 8-step cycle, so at
        // speed 1 it loops four times a second.
        _timer += Time.deltaTime * speed * 32;
        if (_timer > 8)
            _timer %= 8;

        int t = Mathf.FloorToInt(_timer);

        if (t != _timerInt) {
            _timerInt = t;
            UpdateSprites();
        }
    }

    void UpdateSprites() {
        // frames holds 8 groups of left, middle and right sprites. With direction -1 they play
        // backwards; for example, step 0 shows group 7.
        int t = direction == 1 ? _timerInt : 7 - _timerInt;
        
        L.sprite = frames[0 + 3 * t];
        foreach (var s in Mid) {
            s.sprite = frames[1 + 3 * t];
        }

        R.sprite = frames[2 + 3 * t];
    }

    private void OnCollisionStay2D(Collision2D collision) {
        if (collision.collider.transform.position.y > transform.position.y) {
            // Only colliders positioned above the belt are carried, at speed units per second in
            // direction.
            collision.collider.transform.position += new Vector3(speed * direction * Time.deltaTime, 0, 0);
            if (collision.collider.CompareTag("Player"))
                _playerColliding = true;
        }
    }

    private void OnCollisionExit2D(Collision2D collision) {
        // A player that was being carried still gets the impulse even if it is no longer above the
        // belt.
        if (collision.collider.transform.position.y > transform.position.y || (collision.collider.CompareTag("Player") && _playerColliding)) {
            var body = collision.collider.GetComponent<Rigidbody2D>();
            if (body)
                body.AddForce(new Vector2(direction * speed * Time.deltaTime * 70, 0), ForceMode2D.Impulse);
            if (collision.collider.CompareTag("Player") && _playerColliding)
                _playerColliding = false;
        }
    }
}
}
