using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// Draws a cross size units wide at point in the scene view.
    /// </summary>
    public static void DrawX(this Vector3 point, float size, Color color, float duration = 0f)
    {
        Vector3 a = new Vector3(size, size) * 0.5f, b = new Vector3(size, -size) * 0.5f;
        Debug.DrawLine(point - a, point + a, color, duration);
        Debug.DrawLine(point - b, point + b, color, duration);
    }

    public static void DrawSquare(Rect rect, Color color, float duration = 0f)
    {
        Vector3 bl = new Vector3(rect.xMin, rect.yMin), br = new Vector3(rect.xMax, rect.yMin);
        Vector3 tl = new Vector3(rect.xMin, rect.yMax), tr = new Vector3(rect.xMax, rect.yMax);
        Debug.DrawLine(bl, br, color, duration);
        Debug.DrawLine(br, tr, color, duration);
        Debug.DrawLine(tr, tl, color, duration);
        Debug.DrawLine(tl, bl, color, duration);
    }

    /// <summary>
    /// The dominant axis of v; a tie goes to the vertical.
    /// </summary>
    public static Direction GetCardinalDirection(Vector3 v)
    {
        if (Mathf.Abs(v.x) > Mathf.Abs(v.y))
            return v.x > 0 ? Direction.Right : Direction.Left;
        return v.y > 0 ? Direction.Up : Direction.Down;
    }

    public static Direction Opposite(this Direction d)
    {
        switch (d)
        {
            case Direction.Up: return Direction.Down;
            case Direction.Down: return Direction.Up;
            case Direction.Left: return Direction.Right;
            default: return Direction.Left;
        }
    }

    public static Vector2Int ToVector2Int(this Direction d)
    {
        switch (d)
        {
            case Direction.Up: return new Vector2Int(0, 1);
            case Direction.Down: return new Vector2Int(0, -1);
            case Direction.Left: return new Vector2Int(-1, 0);
            default: return new Vector2Int(1, 0);
        }
    }

    /// <summary>
    /// Fisher-Yates shuffle in place.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T t = list[i];
            list[i] = list[j];
            list[j] = t;
        }
    }

    /// <summary>
    /// The track's name split into words, e.g. VIPLounge gives "VIP Lounge" and Chapter1A "Chapter 1A".
    /// </summary>
    public static string TrackName(this Selmenex.MusicTrack track)
    {
        return Regex.Replace(track.ToString(), "(?<=[a-z])(?=[A-Z0-9])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
    }
}
