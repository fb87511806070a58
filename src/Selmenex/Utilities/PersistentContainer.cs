using UnityEngine;

namespace Selmenex.Utilities
{
    /// <summary>
    /// Container for any objects that should persist between scene loads
    /// </summary>
    public class PersistentContainer : MonoBehaviour
    {
        public static PersistentContainer instance;

        private void Awake()
        {
            // The first container wins. Later copies, such as those from reloading a scene that
            // holds one, destroy themselves.
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
