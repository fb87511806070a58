/*
 * Evaluates a cubic Bezier curve from four serializable control points and draws it as debug lines
 * with the points marked. Draw samples CalculatePoint, so both use the same curve, shifted by the
 * offset passed in.
 */
using System;
using UnityEngine;

[Serializable]
public class BezierCurve
{
    public Vector2 p0;
    public Vector2 p1;
    public Vector2 p2;
    public Vector2 p3;

    /// <summary>
    /// Cubic Bernstein form: t = 0 returns p0 and t = 1 returns p3, while p1 and p2 pull the curve
    /// without lying on it; at t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125.
    /// </summary>
    public Vector2 CalculatePoint(float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        float oneMinusOne = 1.0f - t;
        float oneMinusOne2 = oneMinusOne * oneMinusOne;

        return oneMinusOne2 * oneMinusOne * p0 + 3f * oneMinusOne2 * t * p1 + 3f * oneMinusOne * t2 * p2 + t3 * p3;
    }

    public void Draw(Vector2 offset, Color color)
    {
        // Each marker's color is two parts the given color and one part a fixed hue, so the four
        // control points can be told apart.
        float t = 0.0f;
        ((Vector3)(offset + p0)).DrawX(0.125f, (color * 2.0f + Color.green) / 3.0f, 0.03f);
        ((Vector3)(offset + p1)).DrawX(0.125f, (color * 2.0f + Color.red) / 3.0f, 0.03f);
        ((Vector3)(offset + p2)).DrawX(0.125f, (color * 2.0f + Color.yellow) / 3.0f, 0.03f);
        ((Vector3)(offset + p3)).DrawX(0.125f, (color * 2.0f + Color.blue) / 3.0f, 0.03f);

        while (t < 1.0f)
        {
            float tNext = t + 0.1f;
            // Steps of 0.1 can add up to slightly over 1 in float, so the last step is clamped so
            // the final segment ends exactly at p3.
            if (tNext > 1.0f)
                tNext = 1.0f;

            Debug.DrawLine(offset + CalculatePoint(t), offset + CalculatePoint(tNext), color);
            t = tNext;
        }
    }
}
