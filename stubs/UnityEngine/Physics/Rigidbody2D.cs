// Stands in for UnityEngine.Rigidbody2D, Rigidbody, ConstantForce2D, ForceMode2D and RigidbodyType2D (bodies hold their values; no simulation).
namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool freezeRotation { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0f, 0f, value); }

        // Mass 1: an impulse adds to the velocity at once, a force over one physics step.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (bodyType == RigidbodyType2D.Dynamic) velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
        }

        /// <summary>
        /// Sets the position at once; Unity moves the body there during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position) { this.position = position; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }

    /// <summary>
    /// Holds no force and does nothing, unlike Unity's, which pushes its body every physics step.
    /// </summary>
    public class ConstantForce2D : Behaviour
    {
    }
}
