/*
 * Drives a barrel-throwing figure that, each time its timer runs out, plays a left, right, front
 * sprite sequence and spawns a gear under its parent halfway through. The _coroutine field doubles
 * as a busy flag, so the timer only counts down while no sequence is playing.
 */
using System.Collections;
using UnityEngine;

public class DKBarrelKent : MonoBehaviour
{
    public Sprite left;
    public Sprite front;
    public Sprite right;
    public Transform gearSpawn;
    public DonkeyKentGear gear;
    public float gearDelay = 1.0f;

    private float _timer;
    private IEnumerator _coroutine;
    SpriteRenderer _spriteRenderer;

    void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        // While a throw is in progress the timer is frozen, so the delay counts only from the end
        // of one throw to the start of the next.
        if (_coroutine != null) return;

        if (_timer > 0.0f)
        {
            _timer -= Time.deltaTime;
            return;
        }

        // _coroutine is set here only to mark the throw as running; the instance that runs is a
        // second call to SpawnGear, and it clears the field when it finishes.
        _timer = gearDelay;
        _coroutine = SpawnGear();
        StartCoroutine(SpawnGear());
    }

    /// <summary>
    /// Each throw takes one second: the gear appears after 0.5 s, as the sprite switches to the
    /// right-facing frame.
    /// </summary>
    IEnumerator SpawnGear()
    {
        _spriteRenderer.sprite = left;
        yield return new WaitForSeconds(0.5f);
        _spriteRenderer.sprite = right;
        Instantiate(gear, gearSpawn.position, Quaternion.identity, transform.parent);
        yield return new WaitForSeconds(0.5f);
        _spriteRenderer.sprite = front;
        _coroutine = null;
    }
}
