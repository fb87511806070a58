/*
 * Off-like states all equal -1; on-like states all equal 1.
 */
using UnityEngine;

public class ObjectStates
{
    public const int
        Off = -1,
        On = 1,
        Closed = -1,
        Open = 1,
        Destroyed = -1,
        Activated = 1;
}
