using UnityEngine;

/// <summary>
/// One free cell of a BasePathFinder's grid.
/// </summary>
public class GravStarNode
{
    // Centre of the cell.
    public Vector2 position;
    // Free height from the bottom of this cell up to the first blocked cell.
    public float verticalClearance;
    // Grid column and row; standing when the cell below is solid.
    internal int x, y;
    internal bool standing;
}
