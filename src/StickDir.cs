/// <summary>
/// 0 to 7 are 45 degree sectors counter-clockwise from right, as the stick readers cast them.
/// </summary>
public enum StickDir
{
    Right,
    UpRight,
    Up,
    UpLeft,
    Left,
    DownLeft,
    Down,
    DownRight,
    None = -1
}
