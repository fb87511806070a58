// Stands in for UnityEngine.UI's CanvasScaler, layout groups, ScrollRect and mesh effects (values only; no layout is computed).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// This only holds what is set; Unity's ScrollRect also changes the velocity while dragging
        /// and decelerating.
        /// </summary>
        public Vector2 velocity { get; set; }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect { }

    public class Outline : Shadow { }
}
