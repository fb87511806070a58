/// <summary>
/// Two pathfinding modifiers: Solid is 0, the default, and Forbidden is 1.
/// </summary>
public enum PathfindingModifier
{
    Solid,
    Forbidden
}
