// Stands in for UnityEngine.Texture, Texture2D (holding real pixels), RenderTexture, FilterMode and Sprite.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        protected Texture() { }

        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        readonly Color[] m_Pixels;

        public Texture2D(int width, int height) { this.width = width; this.height = height; m_Pixels = new Color[width * height]; }

        // Coordinates outside the texture repeat (Unity's default wrap mode).
        int Index(int x, int y) => (y % height + height) % height * width + (x % width + width) % width;

        public Color GetPixel(int x, int y) => m_Pixels[Index(x, y)];
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public void SetPixel(int x, int y, Color color) { m_Pixels[Index(x, y)] = color; }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++) m_Pixels[i] = colors[i]; }
        /// <summary>
        /// Does nothing, as there is no GPU copy; in Unity, Apply uploads the changed pixels.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        Sprite() { }

        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Texture2D texture { get; private set; }
        public Bounds bounds => new Bounds((rect.size * 0.5f - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit);

        // No physics shapes are authored here, so shape 0 is the sprite's rectangle (Unity's fallback shape).
        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            physicsShape.Clear();
            if (shapeIdx != 0) return 0;
            Vector2 lo = bounds.min, hi = bounds.max;
            physicsShape.AddRange(new[] { lo, new Vector2(hi.x, lo.y), hi, new Vector2(lo.x, hi.y) });
            return physicsShape.Count;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot * rect.size, pixelsPerUnit = pixelsPerUnit };
        }
    }
}
