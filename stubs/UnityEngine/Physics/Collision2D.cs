// Stands in for UnityEngine.Collision2D, ContactPoint2D, ContactFilter2D, ColliderDistance2D and RaycastHit2D (plain data; settable so the host or a test can build them).
namespace UnityEngine
{
    public class Collision2D
    {
        /// <summary>
        /// Settable here so a collision can be built by hand; in Unity these are read-only and only
        /// the physics engine fills them.
        /// </summary>
        public Collider2D collider { get; set; }
        public Collider2D otherCollider { get; set; }
        public Vector2 relativeVelocity { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
        public GameObject gameObject => collider != null ? collider.gameObject : null;

        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    public struct ContactPoint2D
    {
        public ContactPoint2D(Vector2 point, Vector2 normal) { this.point = point; this.normal = normal; }

        public Vector2 point { get; }
        public Vector2 normal { get; }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
    }

    public struct ColliderDistance2D
    {
        public float distance { get; set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
}
