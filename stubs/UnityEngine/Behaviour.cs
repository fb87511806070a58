// Stands in for UnityEngine.Behaviour: a component that can be enabled or disabled (OnEnable/OnDisable).
namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { if (_enabled == value) return; _enabled = value; if ((object)go != null && !destroyed) Engine.Sync(this); }
        }

        public bool isActiveAndEnabled { get { return _enabled && (object)go != null && go.activeInHierarchy; } }
    }
}
