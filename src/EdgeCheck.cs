using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[System.Serializable]
public class EdgeCheck
{
    //Is the player close to the edge (about to jump off or just walking by)
    public bool near;

    //The general state of the ground under us
    public bool touching;

    //Was this edge check touching last frame
    public bool lastTouching;

    //What's the angle of our characters up vector
    public float angle;

    //How far is the ground under our character (in units)
    public float distance;

    //What's the angle of the closest edge
    public float nearAngle;

    public bool justTouched => touching && !lastTouching;

    public HashSet<string> tileParams;

    /// <summary>
    /// Must run before each ground test: it carries touching into lastTouching for justTouched and
    /// clears the rest, with distance -1 meaning no ground found.
    /// </summary>
    public void PrepareForTest()
    {
        tileParams = new HashSet<string>();
        lastTouching = touching;
        near = touching = false;
        angle = 0;
        distance = -1;
    }
}
