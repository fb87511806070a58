/*
 * MoveTo has pathFinder.FindPath build an A* route through Links, from the node nearest the
 * object, and Update moves along it node by node at stats.maxSpeed; Stop or the last node clears
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flies from node to node of pathFinder's grid, in eight directions, never cutting a corner of a
/// blocked cell.
/// </summary>
public class GridStarAgent : MonoBehaviour
{
    public BasePathFinder pathFinder;
    public AgentStats stats = new AgentStats();

    private List<GravStarNode> _path;
    private int _next;

    public bool navigating => _path != null;

    public void MoveTo(Vector3 target)
    {
        MoveTo(pathFinder.GetClosestNode(target), 0);
    }

    /// <summary>
    /// Callers pass 0 for mode; it selects nothing else.
    /// </summary>
    public void MoveTo(GravStarNode node, int mode)
    {
        // A null or unreachable goal leaves _path null, so navigating is false and Update does
        // nothing.
        _path = pathFinder.FindPath(pathFinder.GetClosestNode(transform.position), node, Links);
        _next = 0;
    }

    public void Stop()
    {
        _path = null;
    }

    private void Update()
    {
        if (_path == null)
        {
            return;
        }
        Vector3 waypoint = _path[_next].position;
        waypoint.z = transform.position.z;
        Vector3 position = Vector3.MoveTowards(transform.position, waypoint, stats.maxSpeed * Time.deltaTime);
        transform.position = position;
        // _next advances only once the waypoint is reached; MoveTowards lands exactly on it when
        // it is within one step.
        if (position == waypoint && ++_next == _path.Count)
        {
            _path = null;
        }
    }

    private IEnumerable<GravStarNode> Links(GravStarNode node)
    {
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                GravStarNode next = pathFinder.Node(node.x + dx, node.y + dy);
                // A diagonal needs both side cells free: moving from (0,0) to (1,1) needs nodes at
                // (1,0) and (0,1).
                if (next != null && next != node && pathFinder.Node(node.x + dx, node.y) != null && pathFinder.Node(node.x, node.y + dy) != null)
                {
                    yield return next;
                }
            }
        }
    }
}
