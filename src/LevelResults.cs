/// <summary>
/// Per-level record kept in save data; bestTime starts at -1 until assigned.
/// </summary>
public class LevelResults
{
    public string id;
    public float bestTime = -1f;
}
