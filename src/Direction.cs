/// <summary>
/// Four sides; Extensions gives each its opposite and unit step.
/// </summary>
public enum Direction
{
    Up,
    Down,
    Left,
    Right
}
