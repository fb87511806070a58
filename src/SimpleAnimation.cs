/*
 * Asset holding a frame rate and a sprite sequence, created from the Assets menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SimpleAnimation", menuName = "Simple Animation", order = 1)]
public class SimpleAnimation : ScriptableObject
{
    public float fps;
    public Sprite[] sprites;
}
