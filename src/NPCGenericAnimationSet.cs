/*
 * Holds the idle, talk-idle and talk-active animations of an NPC, serializable for Unity.
 */
using System;
using UnityEngine;

// Basic NPC Animation Set...
[Serializable]
public class NPCGenericAnimationSet {
    public SimpleAnimationIndexed idle;
    public SimpleAnimationIndexed talk_idle;
    public SimpleAnimationIndexed talk_active;
}
