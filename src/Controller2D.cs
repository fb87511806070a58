using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves its object by the amount asked, cut short where rays from its collider hit
/// collisionMask, and records which sides hit something. One-way platforms (edge colliders) stop
/// only a downward move, and not while ignoreOneWay is set.
/// </summary>
public class Controller2D : BoundsCheck
{
    public struct CollisionInfo
    {
        public bool above, below, left, right;
    }

    public CollisionInfo collisions;
    public bool ignoreOneWay;
    // Conveyors leave a body with this set where it is.
    public bool ignoreConveyors;

    /// <summary>
    /// Horizontal part first, then vertical. With notify set, an IControllerInteraction on what the
    /// move ran into is told, with the direction of the move (a platform takes a body landing on
    /// it as a rider).
    /// </summary>
    public void Move(Vector2 moveAmount, bool notify = false)
    {
        UpdateRaycastOrigins();
        collisions = new CollisionInfo();
        if (moveAmount.x != 0f)
        {
            moveAmount.x = Clip(moveAmount.x, true, 0f, notify);
        }
        if (moveAmount.y != 0f)
        {
            moveAmount.y = Clip(moveAmount.y, false, moveAmount.x, notify);
        }
        transform.position += (Vector3) moveAmount;
    }

    public bool CheckForGroundAhead(float distance, float lookAhead)
    {
        return CheckForGround(distance, lookAhead, Mathf.Sign(transform.right.x));
    }

    public bool CheckForGroundBehind(float distance, float lookAhead)
    {
        return CheckForGround(distance, lookAhead, -Mathf.Sign(transform.right.x));
    }

    /// <summary>
    /// Ground within distance under a point lookAhead beyond the bottom corner on that side.
    /// </summary>
    private bool CheckForGround(float distance, float lookAhead, float side)
    {
        UpdateRaycastOrigins();
        Vector2 point = (side > 0f ? bottomRight : bottomLeft) + Vector2.right * side * lookAhead;
        return CastSide(point, point, Vector2.down, distance + skinWidth, !ignoreOneWay).Count > 0;
    }

    /// <summary>
    /// Returns the part of a move along one axis that is free, setting the collision flag of that
    /// side when something is in the way. Vertical rays start shifted by the horizontal move.
    /// </summary>
    private float Clip(float amount, bool horizontal, float shiftX, bool notify)
    {
        float sign = Mathf.Sign(amount);
        Vector2 direction = horizontal ? Vector2.right * sign : Vector2.up * sign;
        Vector2 from, to;
        if (horizontal)
        {
            from = (sign > 0f ? bottomRight : bottomLeft) + Vector2.up * skinWidth;
            to = (sign > 0f ? topRight : topLeft) + Vector2.down * skinWidth;
        }
        else
        {
            from = (sign > 0f ? topLeft : bottomLeft) + new Vector2(shiftX + skinWidth, 0f);
            to = (sign > 0f ? topRight : bottomRight) + new Vector2(shiftX - skinWidth, 0f);
        }

        List<RaycastHit2D> hits = CastSide(from, to, direction, Mathf.Abs(amount) + skinWidth, !horizontal && sign < 0f && !ignoreOneWay);
        if (hits.Count == 0)
        {
            return amount;
        }

        RaycastHit2D nearest = hits[0];
        foreach (RaycastHit2D hit in hits)
        {
            if (hit.distance < nearest.distance)
            {
                nearest = hit;
            }
        }

        if (horizontal)
        {
            collisions.right = sign > 0f;
            collisions.left = sign < 0f;
        }
        else
        {
            collisions.above = sign > 0f;
            collisions.below = sign < 0f;
        }

        if (notify)
        {
            IControllerInteraction interaction = nearest.collider.GetComponentInParent<IControllerInteraction>();
            if (interaction != null)
            {
                interaction.OnControllerSeparate(this, direction);
            }
        }
        return (nearest.distance - skinWidth) * sign;
    }
}
