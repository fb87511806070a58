using UnityEngine;

/// <summary>
/// An object whose int state a level records and restores from checkpoints.
/// </summary>
public interface ILevelStateObject
{
    int id { get; set; }
    int state { get; }
    GameObject gameObject { get; }
    void SetState(int state, bool record);
}
