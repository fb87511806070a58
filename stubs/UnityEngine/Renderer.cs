// Stands in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer, LineRenderer and TextMesh (they hold their values; drawing does nothing).
namespace UnityEngine
{
    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Renderer : Component
    {
        Material m_Material;
        [System.NonSerialized] bool m_Instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        // Seen by an enabled camera: its bounds overlap that camera's view.
        public bool isVisible => enabled && gameObject.activeInHierarchy && System.Array.Exists(FindObjectsOfType<Camera>(), c => c.enabled && Seen(c.WorldToViewportPoint(bounds.min), c.WorldToViewportPoint(bounds.max)));

        static bool Seen(Vector3 min, Vector3 max) => min.x <= 1f && max.x >= 0f && min.y <= 1f && max.y >= 0f;

        // Reading the material gives this renderer its own copy, as in Unity.
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Material = m_Material == null ? new Material("Sprites-Default") : new Material(m_Material);
                    m_Material.name += " (Instance)";
                    m_Instanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; m_Instanced = false; }
        }

        /// <summary>
        /// Always one entry here; Unity returns one material per material slot.
        /// </summary>
        public Material[] materials => new[] { material };

        internal virtual Bounds localBounds => default;

        public Bounds bounds
        {
            get
            {
                var b = localBounds;
                var s = transform.lossyScale;
                // Rotation is ignored: a sprite turned 45° keeps its unrotated size here, while
                // Unity's world bounds grow to enclose it.
                return new Bounds(transform.TransformPoint(b.center), new Vector3(Mathf.Abs(b.size.x * s.x), Mathf.Abs(b.size.y * s.y), Mathf.Abs(b.size.z * s.z)));
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set { m_Sprite = value; if (value != null && drawMode == SpriteDrawMode.Simple) size = value.bounds.size; }
        }

        public Vector2 size { get; set; } = Vector2.one;
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }

        internal override Bounds localBounds => sprite == null ? default : drawMode == SpriteDrawMode.Simple ? sprite.bounds : new Bounds(Vector3.zero, size);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        public Gradient colorGradient { get; set; } = new Gradient();
        public int positionCount { get; set; } = 2;

        /// <summary>
        /// Keeps no positions, unlike Unity, which stores them for drawing.
        /// </summary>
        public void SetPositions(Vector3[] positions) { }
    }

    public class TextMesh : Component
    {
        public Font font { get; set; }
        public string text { get; set; } = "";
    }
}
