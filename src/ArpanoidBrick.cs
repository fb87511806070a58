/*
 * Runs one breakable block: SetBrick assigns its health, color, point value and invincibility, and
 * Damage either flashes an invincible block, destroys a block whose health runs out, or fades its
 * sprite to match the health that remains. SetBrick has to run before the first Damage on a
 * breakable block, because it is where the sprite renderer and the maximum health used for fading
 * are set.
 */
using UnityEngine;

public class ArpanoidBrick : MonoBehaviour
{
    public bool invincible { get; private set; }
    public float health { get; private set; } = 1.0f;
    public int pointValue { get; private set; }

    private float _maxHealth;
    private SpriteRenderer _spriteRenderer;
    private Flasher _flasher;

    /// <summary>
    /// Alpha tracks the share of health left: a brick set to 2.0 and hit for 0.5 keeps 1.5 and is
    /// drawn at alpha 0.75.
    /// </summary>
    public void Damage(float amount)
    {
        if (invincible)
        {
            // The Flasher is looked up lazily on the first hit, so an invincible brick needs that
            // component.
            if (!_flasher) _flasher = GetComponent<Flasher>();
            _flasher.Flash(1, 0.250f, Color.white);
            return;
        }

        health -= amount;
        if (health <= 0.0f)
        {
            Destroy(gameObject);
            return;
        }

        Color currentColor = _spriteRenderer.color;
        currentColor.a = health / _maxHealth;
        _spriteRenderer.color = currentColor;
    }

    /// <summary>
    /// Starting health and maximum health are set to the same value, so a freshly set brick starts
    /// at full opacity once damaged.
    /// </summary>
    public void SetBrick(float health, Color color, bool invincible = false)
    {
        this.invincible = invincible;
        this.health = _maxHealth = health;
        // Points scale with starting health and truncate: 1.5 gives 150 and 0.004 gives 0.
        pointValue = (int)(health * 100.0f);

        if (!_spriteRenderer) _spriteRenderer = GetComponent<SpriteRenderer>();
        _spriteRenderer.color = color;
    }
}
