using System;
using UnityEngine;

/// <summary>
/// Changes the pathfinding graph while active; pfTryRefresh is called when it goes away.
/// </summary>
public interface IPathFindingSensitive
{
    GameObject gameObject { get; }
    bool active { get; }
    Action pfTryRefresh { get; set; }
    Collider2D[] collider2Ds { get; set; }
    PathfindingModifier modifier { get; }
}
