using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    /// <summary>
    /// Fires onEnter when a collider tagged triggerTag enters. Unity still sends trigger messages
    /// to a disabled behaviour, so disabling it is checked here.
    /// </summary>
    public class TagEventTrigger : MonoBehaviour
    {
        public string triggerTag = "Player";
        public UnityEvent onEnter;

        void OnTriggerEnter2D(Collider2D other)
        {
            if (enabled && other.CompareTag(triggerTag))
                onEnter.Invoke();
        }
    }
}
