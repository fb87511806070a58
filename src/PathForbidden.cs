/*
 * Marks the colliders under this object as forbidden to pathfinding, counting them only while the
 * object is active and enabled. When the object is destroyed, it calls the assigned refresh
 * callback so routes can be rebuilt.
 */
using System;
using UnityEngine;

public class PathForbidden : MonoBehaviour, IPathFindingSensitive
{
    public bool active => gameObject.activeInHierarchy && enabled;

    GameObject IPathFindingSensitive.gameObject => gameObject;
    public Action pfTryRefresh { get; set; }

    void Awake()
    {
        // Colliders are gathered once, so colliders added later are not included.
        collider2Ds = GetComponentsInChildren<Collider2D>();
    }

    void OnDestroy()
    {
        if (pfTryRefresh != null)
        {
            pfTryRefresh();
        }
    }

    public Collider2D[] collider2Ds { get; set; }
    public PathfindingModifier modifier => PathfindingModifier.Forbidden;
}
