/*
 * A SimpleAnimator whose frames and frame rate come from an indexed animation asset, with each
 * index picking a sprite from the inherited sprites array.
 */
using UnityEngine;

public class SimpleAnimatorIndexed : SimpleAnimator
{
    public SimpleAnimationIndexed simpleAnimationIndexed;

    protected override Sprite[] GetFrames()
    {
        // Builds a new array on each call, and every index must lie within sprites; for example,
        // indices {2, 2, 0} give sprites[2], sprites[2], sprites[0].
        Sprite[] frames = new Sprite[simpleAnimationIndexed.indices.Length];

        for (int i = 0; i < simpleAnimationIndexed.indices.Length; i++)
        {
            frames[i] = sprites[simpleAnimationIndexed.indices[i]];
        }

        return frames;
    }

    protected override float GetFPS()
    {
        return simpleAnimationIndexed.fps;
    }

    public void SetAnimation(SimpleAnimationIndexed anim)
    {
        // ResetAndSetFrame runs only when the asset actually changes, so setting the same
        // animation again does not reset it.
        if (simpleAnimationIndexed != anim)
        {
            simpleAnimationIndexed = anim;

            ResetAndSetFrame();
        }
    }
}
