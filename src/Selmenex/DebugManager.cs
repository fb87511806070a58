/*
 * Keeps a single DebugManager alive across scene loads and destroys any later copy.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex
{
    public class DebugManager : MonoBehaviour
    {
        public static DebugManager instance;

        void Awake ()
        {
            if (instance == null)
            {
                // Detaching first makes this a root object, which DontDestroyOnLoad requires.
                transform.parent = null;
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }

        void Update ()
        {
        }
    }
}
