// Stands in for UnityEngine.RectTransform (anchors, pivot and size held as values; sizes follow Unity's anchor math).
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        protected internal RectTransform() { }

        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        Vector2 ParentSize()
        {
            var p = parent as RectTransform;
            // A rect with no RectTransform parent counts as size zero here, so stretched anchors
            // under it add nothing; in Unity a screen-space root canvas takes the screen's size.
            if (p == null) return Vector2.zero;
            Vector2 s = p.ParentSize();
            return new Vector2(s.x * (p.anchorMax.x - p.anchorMin.x) + p.sizeDelta.x, s.y * (p.anchorMax.y - p.anchorMin.y) + p.sizeDelta.y);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize(), d = sizeDelta;
            if (axis == Axis.Horizontal) d.x = size - ps.x * (anchorMax.x - anchorMin.x);
            else d.y = size - ps.y * (anchorMax.y - anchorMin.y);
            sizeDelta = d;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1f : 0f;
            Vector2 min = anchorMin, max = anchorMax, d = sizeDelta, pos = anchoredPosition;
            if (edge == Edge.Left || edge == Edge.Right)
            {
                min.x = max.x = a; d.x = size;
                pos.x = end ? -inset - size * (1f - pivot.x) : inset + size * pivot.x;
            }
            else
            {
                min.y = max.y = a; d.y = size;
                pos.y = end ? -inset - size * (1f - pivot.y) : inset + size * pivot.y;
            }
            anchorMin = min; anchorMax = max; sizeDelta = d; anchoredPosition = pos;
        }
    }
}
