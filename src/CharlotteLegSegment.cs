/*
 * Passes damage received through IDamageable on to the CharlotteLeg found among its parents,
 * exposes its sprite's sorting order, and lets the leg resize its sprite and all child
 * BoxCollider2Ds to one size.
 */
using UnityEngine;
using Selmenex;

[ExecuteInEditMode]
public class CharlotteLegSegment : MonoBehaviour, IDamageable 
{
    private CharlotteLeg _parent;

    BoxCollider2D[] _boxCollider2Ds;
    SpriteRenderer _spriteRenderer;

    public int sortingOrder { get => _spriteRenderer.sortingOrder; set => _spriteRenderer.sortingOrder = value; }

    private void Awake()
    {
        _parent = GetComponentInParent<CharlotteLeg>();
        _boxCollider2Ds = GetComponentsInChildren<BoxCollider2D>();
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void Damage(float amount, DamageType damageType)
    {
        _parent.Damage(amount, damageType);
    }

    public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
    {
        _parent.Damage(amount, damageType, ignoreInvincible);
    }

    public void SetSize(Vector2 size)
    {
        // Components are fetched again here in case SetSize runs before Awake has cached them.
        if (_boxCollider2Ds == null)
        {
            _boxCollider2Ds = GetComponentsInChildren<BoxCollider2D>();
        }

        if (!_spriteRenderer)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }
        _spriteRenderer.size = size;

        foreach (BoxCollider2D boxCollider2D in _boxCollider2Ds)
        {
            // Skips colliders destroyed since they were cached.
            if (boxCollider2D)
            {
                boxCollider2D.size = size;
            }
        }
    }

    Transform IDamageable.transform => transform;
}
