/*
 * Conveyor belt that carries whatever rests on it. Bodies above it, or the player below it when
 * gravity is flipped, are shifted sideways on every physics contact, and on leaving they get an
 * impulse to continue the motion. Update keeps the sprite, collider and animation in step with the
 * inspector values by comparing them to the last applied ones. Direction doubles as the state
 * saved and restored through the level-state interface.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class ConveyorBeltNew : MonoBehaviour, ILevelStateObject
{
    public float speed = 1f;

    public int direction = 1;

    public float size = 1f;

    bool _playerColliding = false;

    SimpleAnimator _simpleAnimator;
    SpriteRenderer _spriteRenderer;
    BoxCollider2D _boxCollider;

    /// <summary>
    /// Last applied values; Update only touches components when one differs. Starting at zero, the
    /// first Update applies any non-zero size and direction.
    /// </summary>
    float _lastSpeed;
    int _lastDireciton;
    float _lastSize;

    [Tooltip("Set for objects that use components that normally record but shouldn't under the circumstances.")]
    public bool DO_NOT_RECORD = true;

    public int id { get; set; }
    public int state => direction;
    GameObject ILevelStateObject.gameObject => gameObject;

    private void Update()
    {
        if (!_spriteRenderer)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        if (!_simpleAnimator)
        {
            _simpleAnimator = GetComponent<SimpleAnimator>();
        }

        if (!_boxCollider)
        {
            _boxCollider = GetComponent<BoxCollider2D>();
        }

        if (size != _lastSize)
        {
            _lastSize = size;
            // The belt's height is fixed at 0.5 and size only sets its width, e.g. size 3 gives a
            // 3 x 0.5 sprite and collider.
            Vector2 s = new Vector2(size, 0.5f);
            _spriteRenderer.size = s;
            _boxCollider.size = s;
        }

        if (_lastDireciton != direction)
        {
            UpdateAnimation();
        }
        else if (_lastSpeed != speed)
        {
            _lastSpeed = speed;
            // Animation rate scales with speed: speed 1 plays 32 frames per second.
            _simpleAnimator.fps = 32f * speed;
        }
    }

    public void UpdateAnimation()
    {
        _lastDireciton = direction;
        _lastSpeed = speed;

        if (!_spriteRenderer)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        if (!_simpleAnimator)
        {
            _simpleAnimator = GetComponent<SimpleAnimator>();
        }

        // A stopped belt freezes its animation and keeps its previous flip.
        if (direction == 0 && _simpleAnimator)
        {
            _simpleAnimator.fps = 0f;
            return;
        }

        _spriteRenderer.flipX = direction < 0;
        _simpleAnimator.fps = 32f * speed;
    }

    public void SetDirection(int d)
    {
        SetState(d, true);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        bool isPlayer = collision.collider.CompareTag("Player");

        // A contact counts as riding when its transform is above the belt's, or, for the player,
        // below it while gravity is flipped.
        if (collision.collider.transform.position.y > transform.position.y ||
            isPlayer && Selmenex.Player.instance.flippedGravity && collision.collider.transform.position.y < transform.position.y)
        {
            // Side-dashing players are not carried; others are moved by direct position change,
            // speed * direction units per second, e.g. speed 1, direction -1 and a 0.02 s step
            // move 0.02 units left per call.
            if (direction != 0 && (!isPlayer || !Selmenex.Player.instance.sideDashing))
            {
                collision.collider.transform.position += new Vector3(speed * direction * Time.deltaTime, 0, 0);
            }

            if (isPlayer)
            {
                _playerColliding = true;
            }
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        bool isPlayer = collision.collider.CompareTag("Player");

        // The player also qualifies through _playerColliding, so it still gets the push if it has
        // left the belt's top when the contact ends.
        if (collision.collider.transform.position.y > transform.position.y ||
            isPlayer && Selmenex.Player.instance.flippedGravity && collision.collider.transform.position.y < transform.position.y ||
            isPlayer && _playerColliding)
        {
            Rigidbody2D rb = collision.collider.GetComponent<Rigidbody2D>();
            if (rb && direction != 0)
            {
                // The exit impulse is direction * speed * deltaTime * 70; with speed 1 and a 0.02
                // s step that is 1.4 along x.
                rb.AddForce(new Vector2(direction * speed * Time.deltaTime * 70, 0), ForceMode2D.Impulse);
            }

            if (isPlayer && _playerColliding)
            {
                _playerColliding = false;
            }
        }
    }

    public void SetState(int state, bool record)
    {
        direction = state;
        UpdateAnimation();

        // Nothing is recorded while DO_NOT_RECORD is true, its default, or when no LevelController
        // exists.
        if (!DO_NOT_RECORD && record && Selmenex.LevelController.instance)
        {
            Selmenex.LevelController.instance.RecordStateObject(this);
        }
    }
}
