using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Grid of cellSize cells over an area of the given size centred on this object. A cell is solid
/// when a non-trigger collider on collisionMask covers its centre or a Solid IPathFindingSensitive
/// overlaps it, and left out when a Forbidden one overlaps it; every other cell is a node. Agents
/// search the nodes with A*, each with its own rule for which nodes link.
/// </summary>
public class BasePathFinder : MonoBehaviour
{
    public Vector2 size = new Vector2(32f, 18f);
    public float cellSize = 0.25f;
    public LayerMask collisionMask;

    private GravStarNode[,] _nodes;

    // False until the graph is built and again once Refresh marks it out of date.
    public bool ready { get; private set; }

    /// <summary>
    /// Marks the graph out of date; the next TryRefresh or query rebuilds it.
    /// </summary>
    public void Refresh()
    {
        ready = false;
    }

    public void TryRefresh()
    {
        if (!ready)
        {
            Build();
        }
    }

    public GravStarNode GetClosestNode(Vector3 position, Func<GravStarNode, bool> filter = null)
    {
        TryRefresh();
        GravStarNode closest = null;
        float best = float.MaxValue;
        foreach (GravStarNode node in _nodes)
        {
            if (node == null || (filter != null && !filter(node)))
            {
                continue;
            }
            float distance = ((Vector2) position - node.position).sqrMagnitude;
            if (distance < best)
            {
                best = distance;
                closest = node;
            }
        }
        return closest;
    }

    /// <summary>
    /// Node at a grid column and row, or null when blocked or outside the grid.
    /// </summary>
    internal GravStarNode Node(int x, int y)
    {
        return x >= 0 && y >= 0 && x < _nodes.GetLength(0) && y < _nodes.GetLength(1) ? _nodes[x, y] : null;
    }

    /// <summary>
    /// A* from start to goal over the links given; the nodes of the path including both ends, or
    /// null when the goal can't be reached.
    /// </summary>
    internal List<GravStarNode> FindPath(GravStarNode start, GravStarNode goal, Func<GravStarNode, IEnumerable<GravStarNode>> links)
    {
        if (start == null || goal == null)
        {
            return null;
        }
        Dictionary<GravStarNode, GravStarNode> cameFrom = new Dictionary<GravStarNode, GravStarNode>();
        Dictionary<GravStarNode, float> cost = new Dictionary<GravStarNode, float> { [start] = 0f };
        HashSet<GravStarNode> closed = new HashSet<GravStarNode>();
        // The open set ordered by estimate, then by order of entry.
        SortedSet<(float, int, GravStarNode)> open = new SortedSet<(float, int, GravStarNode)> { (0f, 0, start) };
        int entered = 0;
        while (open.Count > 0)
        {
            GravStarNode node = open.Min.Item3;
            open.Remove(open.Min);
            if (node == goal)
            {
                List<GravStarNode> path = new List<GravStarNode> { goal };
                while (node != start)
                {
                    node = cameFrom[node];
                    path.Insert(0, node);
                }
                return path;
            }
            if (!closed.Add(node))
            {
                continue;
            }
            foreach (GravStarNode next in links(node))
            {
                float nextCost = cost[node] + Vector2.Distance(node.position, next.position);
                if (cost.TryGetValue(next, out float known) && known <= nextCost)
                {
                    continue;
                }
                cost[next] = nextCost;
                cameFrom[next] = node;
                open.Add((nextCost + Vector2.Distance(next.position, goal.position), ++entered, next));
            }
        }
        return null;
    }

    private void Build()
    {
        List<IPathFindingSensitive> sensitives = FindObjectsOfType<MonoBehaviour>().OfType<IPathFindingSensitive>().Where(s => s.active).ToList();
        foreach (IPathFindingSensitive sensitive in sensitives)
        {
            sensitive.pfTryRefresh = Refresh;
        }

        int width = Mathf.CeilToInt(size.x / cellSize), height = Mathf.CeilToInt(size.y / cellSize);
        Vector2 origin = (Vector2) transform.position - size * 0.5f + Vector2.one * (cellSize * 0.5f);
        bool[,] solid = new bool[width, height];
        _nodes = new GravStarNode[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Vector2 position = origin + new Vector2(x, y) * cellSize;
                PathfindingModifier? modifier = CellModifier(position, sensitives);
                solid[x, y] = modifier == PathfindingModifier.Solid;
                if (modifier == null)
                {
                    _nodes[x, y] = new GravStarNode { position = position, x = x, y = y, standing = y > 0 ? solid[x, y - 1] : CellModifier(position - new Vector2(0f, cellSize), sensitives) == PathfindingModifier.Solid };
                }
            }
            for (int y = height - 1; y >= 0; y--)
            {
                if (_nodes[x, y] != null)
                {
                    _nodes[x, y].verticalClearance = cellSize + (y + 1 < height && _nodes[x, y + 1] != null ? _nodes[x, y + 1].verticalClearance : 0f);
                }
            }
        }
        ready = true;
    }

    /// <summary>
    /// Forbidden wins over Solid; null for a free cell.
    /// </summary>
    private PathfindingModifier? CellModifier(Vector2 position, List<IPathFindingSensitive> sensitives)
    {
        PathfindingModifier? modifier = null;
        float half = cellSize * 0.5f;
        foreach (IPathFindingSensitive sensitive in sensitives)
        {
            foreach (Collider2D c in sensitive.collider2Ds)
            {
                Bounds b = c.bounds;
                if (b.min.x < position.x + half && b.max.x > position.x - half && b.min.y < position.y + half && b.max.y > position.y - half)
                {
                    if (sensitive.modifier == PathfindingModifier.Forbidden)
                    {
                        return PathfindingModifier.Forbidden;
                    }
                    modifier = PathfindingModifier.Solid;
                }
            }
        }
        foreach (Collider2D c in Physics2D.OverlapPointAll(position))
        {
            if (!c.isTrigger && (collisionMask & (1 << c.gameObject.layer)) != 0)
            {
                modifier = PathfindingModifier.Solid;
            }
        }
        return modifier;
    }
}
