// Stands in for UnityEngine.Events.UnityEventBase and UnityEvent (listeners added in code; no persistent, scene-wired calls).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Always 0 and null here: no inspector-wired listeners exist, unlike Unity's serialized
        /// persistent calls.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }
        public Object GetPersistentTarget(int index) { return null; }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        [System.NonSerialized] readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        public void Invoke() { foreach (var l in _listeners.ToArray()) l(); }
    }
}
