using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks over the standing nodes of pathFinder's grid (free cells over solid ones, with room for
/// stats.height), drops off ledges and jumps up to jumpReach: a jump goes up then across, a fall
/// across then down. doNotInterupt is set while it is between two nodes at different heights.
/// </summary>
public class GravStarAgent : MonoBehaviour
{
    private const float jumpReach = 1.5f;

    public BasePathFinder pathFinder;
    public AgentStats stats = new AgentStats();
    public bool doNotInterupt;

    private List<GravStarNode> _path;
    private IEnumerator _navRoutine;
    private int _next;

    public bool hasPath => _path != null;
    public bool hasNavRoutine => _navRoutine != null;
    public bool navigating { get; private set; }

    /// <summary>
    /// Callers pass 0 for mode; it selects nothing else.
    /// </summary>
    public void MoveTo(Vector3 target, int mode)
    {
        // Callers ask again every frame: a route under way goes on from the node it is heading to.
        GravStarNode start = navigating ? _path[_next] : pathFinder.GetClosestNode(transform.position, CanStand);
        Stop();
        _path = pathFinder.FindPath(start, pathFinder.GetClosestNode(target, CanStand), Links);
        if (_path != null)
        {
            _navRoutine = Navigate();
            StartCoroutine(_navRoutine);
        }
    }

    public void Stop()
    {
        if (_navRoutine != null)
        {
            StopCoroutine(_navRoutine);
        }
        HackFix();
    }

    /// <summary>
    /// Forgets the route and clears the flags, also after the route's coroutine was stopped from
    /// outside.
    /// </summary>
    public void HackFix()
    {
        _path = null;
        _navRoutine = null;
        navigating = doNotInterupt = false;
    }

    private IEnumerator Navigate()
    {
        navigating = true;
        for (_next = 0; _next < _path.Count; _next++)
        {
            Vector2 from = transform.position, to = _path[_next].position;
            doNotInterupt = _next > 0 && _path[_next - 1].y != _path[_next].y;
            Vector2 corner = to.y > from.y ? new Vector2(from.x, to.y) : new Vector2(to.x, from.y);
            foreach (Vector2 point in new[] { corner, to })
            {
                Vector3 waypoint = point;
                waypoint.z = transform.position.z;
                Vector3 position = transform.position;
                while (position != waypoint)
                {
                    position = Vector3.MoveTowards(position, waypoint, stats.maxSpeed * Time.deltaTime);
                    transform.position = position;
                    yield return null;
                }
            }
        }
        HackFix();
    }

    private bool CanStand(GravStarNode node)
    {
        return node.standing && node.verticalClearance >= stats.height;
    }

    private IEnumerable<GravStarNode> Links(GravStarNode node)
    {
        int reach = Mathf.RoundToInt(jumpReach / pathFinder.cellSize);
        for (int dx = -1; dx <= 1; dx += 2)
        {
            // Walks onto the cell beside, or falls from it to the first standing cell below.
            GravStarNode next = pathFinder.Node(node.x + dx, node.y);
            while (next != null && !next.standing)
            {
                next = pathFinder.Node(next.x, next.y - 1);
            }
            if (next != null && CanStand(next))
            {
                yield return next;
            }

            // Jumps: up a free column, then across a free row to a standing cell.
            for (int up = 1; up <= reach && pathFinder.Node(node.x, node.y + up) != null; up++)
            {
                for (int across = 1; across <= reach; across++)
                {
                    GravStarNode landing = pathFinder.Node(node.x + dx * across, node.y + up);
                    if (landing == null)
                    {
                        break;
                    }
                    if (CanStand(landing))
                    {
                        yield return landing;
                    }
                }
            }
        }
    }
}
