using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Casts short rays out of each side of its collider against collisionMask and keeps what they
/// find in one EdgeCheck per side. Edge colliders are one-way platforms: only downward rays see
/// them.
/// </summary>
public class BoundsCheck : MonoBehaviour
{
    // Rays start this far inside the collider, so a surface flush with a side is still found; a
    // surface within it counts as touching, one within nearDistance as near.
    protected const float skinWidth = 0.015f;
    private const float nearDistance = 0.125f;
    private const float raySpacing = 0.125f;

    public LayerMask collisionMask;
    public EdgeCheck topEdge = new EdgeCheck(), bottomEdge = new EdgeCheck(), leftEdge = new EdgeCheck(), rightEdge = new EdgeCheck();
    // Corners of the collider's bounds in world space, set by UpdateRaycastOrigins.
    public Vector2 topLeft, topRight, bottomLeft, bottomRight, bottomMiddle;
    public Collider2D collider2D;

    protected void Awake()
    {
        collider2D = GetComponent<Collider2D>();
    }

    protected virtual void Start()
    {
        UpdateRaycastOrigins();
    }

    public virtual void FixedUpdate()
    {
        UpdateRaycastOrigins();
        TestEdges();
    }

    public void UpdateRaycastOrigins()
    {
        Bounds bounds = collider2D.bounds;
        bottomLeft = bounds.min;
        topRight = bounds.max;
        topLeft = new Vector2(bounds.min.x, bounds.max.y);
        bottomRight = new Vector2(bounds.max.x, bounds.min.y);
        bottomMiddle = new Vector2(bounds.center.x, bounds.min.y);
    }

    public void TestEdges()
    {
        TestTop();
        TestBottom();
        TestLeft();
        TestRight();
    }

    public void TestTop()
    {
        Test(topEdge, topLeft + Vector2.right * skinWidth, topRight + Vector2.left * skinWidth, Vector2.up, Direction.Up);
    }

    public void TestBottom()
    {
        Test(bottomEdge, bottomLeft + Vector2.right * skinWidth, bottomRight + Vector2.left * skinWidth, Vector2.down, Direction.Down);
    }

    public void TestLeft()
    {
        Test(leftEdge, bottomLeft + Vector2.up * skinWidth, topLeft + Vector2.down * skinWidth, Vector2.left, Direction.Left);
    }

    public void TestRight()
    {
        Test(rightEdge, bottomRight + Vector2.up * skinWidth, topRight + Vector2.down * skinWidth, Vector2.right, Direction.Right);
    }

    /// <summary>
    /// Called for every ray of a test that finds a surface touching that side.
    /// </summary>
    public virtual void OnTouch(RaycastHit2D hit, Direction direction)
    {
    }

    private void Test(EdgeCheck edge, Vector2 from, Vector2 to, Vector2 direction, Direction side)
    {
        edge.PrepareForTest();
        foreach (RaycastHit2D hit in CastSide(from, to, direction, skinWidth + nearDistance, side == Direction.Down))
        {
            float distance = hit.distance - skinWidth;
            if (edge.distance < 0f || distance < edge.distance)
            {
                edge.distance = distance;
            }
            edge.near = true;
            if (distance <= skinWidth)
            {
                edge.touching = true;
                OnTouch(hit, side);
            }
        }
    }

    /// <summary>
    /// Casts rays spaced at most raySpacing apart from one point to another, each starting
    /// skinWidth back, and returns the nearest hit of each ray. Own collider and triggers are
    /// skipped, and edge colliders unless oneWay is set.
    /// </summary>
    protected List<RaycastHit2D> CastSide(Vector2 from, Vector2 to, Vector2 direction, float distance, bool oneWay)
    {
        List<RaycastHit2D> hits = new List<RaycastHit2D>();
        int rays = Mathf.Max(2, Mathf.CeilToInt(Vector2.Distance(from, to) / raySpacing) + 1);
        for (int i = 0; i < rays; i++)
        {
            Vector2 origin = Vector2.Lerp(from, to, i / (rays - 1f)) - direction * skinWidth;
            RaycastHit2D nearest = default;
            foreach (RaycastHit2D hit in Physics2D.RaycastAll(origin, direction, distance, collisionMask))
            {
                if (hit.collider != collider2D && !hit.collider.isTrigger && (oneWay || !(hit.collider is EdgeCollider2D))
                    && (!nearest || hit.distance < nearest.distance))
                {
                    nearest = hit;
                }
            }
            if (nearest)
            {
                hits.Add(nearest);
            }
        }
        return hits;
    }
}
