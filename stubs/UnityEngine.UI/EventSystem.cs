// Stands in for UnityEngine.EventSystems.UIBehaviour and EventSystem (holds the selected object).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// This only stores the object; Unity also sends deselect and select events to the old and
        /// new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
    }
}
