/*
 * Asset holding a frame rate and indices that SimpleAnimatorIndexed maps into its sprites array.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SimpleAnimationIndexed", menuName = "Simple Animation (indexed)", order = 1)]
public class SimpleAnimationIndexed : ScriptableObject
{
    public float fps;
    public int[] indices;
}
