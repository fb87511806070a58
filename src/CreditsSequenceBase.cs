/*
 * Shared contract for credits sequences: boxes, entries, a finished flag and total length.
 */
using UnityEngine;

public abstract class CreditsSequenceBase : MonoBehaviour
{
    public bool finished;

    public CreditsBox[] creditsBoxes;

    public NPCInfo[] creditsInfos;

    public abstract float duration { get; }
}
