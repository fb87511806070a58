using UnityEngine;

namespace Selmenex.Utilities
{
    /// <summary>
    /// For destroying objects after a certain time has passed
    /// </summary>
    public class DestroyAfterTime : MonoBehaviour
    {
        /// <summary>
        /// The time left in seconds. It counts down each frame, and the object is destroyed when it
        /// reaches 0 or less.
        /// </summary>
        public float lifetime = 5f;

        private void Update()
        {
            lifetime -= Time.deltaTime;

            if (lifetime <= 0)
                Destroy(gameObject);
        }
    }
}
