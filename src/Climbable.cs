/*
 * Fits a climbable object's sliced sprite, box collider and optional child edge collider to one
 * size, in the editor as well as at load. Refresh pulls the components lazily, moves the edge
 * collider to the top edge, and sizes the box from the inset and upward extension; the min, max
 * and climb-down values read the box's world bounds, so they follow whatever Refresh last set.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
[ExecuteInEditMode]
public class Climbable : MonoBehaviour
{
    public BoxCollider2D boxCollider2d { get; private set; }
    public Vector2 size;
    public Vector2 collisionInset;
    public float overExtend;

    public float minY => boxCollider2d.bounds.min.y;
    public float maxY => boxCollider2d.bounds.max.y;
    /// <summary>
    /// Sits 0.125 below the collider's top, which includes the overExtend.
    /// </summary>
    public float climbDownThreshhold => boxCollider2d.bounds.max.y - 0.125f;

    private SpriteRenderer _spriteRenderer;
    private EdgeCollider2D _edgeCollider;

    private void Awake()
    {
        Refresh();
    }

    /// <summary>
    /// ExecuteInEditMode makes Update run in the editor, so size changes show up at once; in play
    /// mode the layout is only set in Awake.
    /// </summary>
    private void Update()
    {
        if (Application.isPlaying) return;
        Refresh();
    }

    public void Refresh()
    {
        if (!_spriteRenderer) _spriteRenderer = GetComponent<SpriteRenderer>();
        if (!boxCollider2d) boxCollider2d = GetComponent<BoxCollider2D>();
        if (!_edgeCollider) _edgeCollider = GetComponentInChildren<EdgeCollider2D>();

        // The child edge collider is optional; when present it sits half the height above the
        // pivot, on the sprite's top edge.
        if (_edgeCollider != null)
        {
            Vector3 localPos = _edgeCollider.transform.localPosition;
            localPos.y = size.y * 0.5f;
            _edgeCollider.transform.localPosition = localPos;
        }

        _spriteRenderer.drawMode = SpriteDrawMode.Sliced;
        _spriteRenderer.size = size;

        // Inset shrinks the collider on each side; overExtend then lengthens it upward only. With
        // size 1x4, inset 0.25 and overExtend 0.5 the collider is 0.5x4.0 with offset y 0.25.
        Vector2 insetSize = size - collisionInset * 2f;
        insetSize.y += overExtend;
        boxCollider2d.offset = new Vector2(0f, overExtend * 0.5f);
        boxCollider2d.size = insetSize;
    }
}
