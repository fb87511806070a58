/// <summary>
/// How fast a pathfinding agent moves (units per second) and how tall it is.
/// </summary>
[System.Serializable]
public class AgentStats
{
    public float maxSpeed = 3f;
    public float height = 1f;
}
