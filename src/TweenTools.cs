/*
 * Easing curves that map t from 0–1 onto 0–1.
 */
using UnityEngine;

public static class TweenTools
{
    public static float SmoothStart(float t)
    {
        return t * t;
    }

    public static float SmoothStop(float t)
    {
        return 1f - (1 - t) * (1 - t);
    }

    public static float SmoothStep (float t) {
        float c = t * t;
        // Blends SmoothStart into SmoothStop by t; at 0.5 this gives 0.25 + (0.75 − 0.25)·0.5 =
        // 0.5.
        t = c + (SmoothStop(t) - c) * t;
        return t;
    }
}
