/*
 * Turns GameObjects on and off as part of level state. GameObjectsToggle sets its target objects
 * to the given value and its inverse objects to the opposite, then passes the value on to its base
 * class. GameObjectToggle keeps a state of 0 (never set), 1 (active) or -1 (inactive). SetActive
 * and ToggleActive both go through SetState, which applies the state and, unless DO_NOT_RECORD is
 * set, reports the object to LevelController.
 */
using UnityEngine;

namespace Selmenex
{
    public class GameObjectsToggle : LevelStateObject
    {
        public GameObject []targetGameObjects;

        public GameObject []inverseGameObjects;

        override protected void m_SetActive(bool active)
        {
            foreach(GameObject go in targetGameObjects)
            {
                go.SetActive(active);
            }

            foreach(GameObject go2 in inverseGameObjects)
            {
                go2.SetActive(!active);
            }

            base.m_SetActive(active);
        }
    }

    public class GameObjectToggle : MonoBehaviour, ILevelStateObject
    {
        public GameObject targetGameObject;

        protected bool _active = true;

        public bool startActive;

        [Tooltip("Set for objects that use components that normally record but shouldn't under the circumstances.")]
        public bool DO_NOT_RECORD;

        /// <summary>
        /// 0 means no state was set yet, so Start falls back to startActive. A SetState call before
        /// Start leaves 1 or -1 here, and Start then keeps it.
        /// </summary>
        protected int _state = 0;

        GameObject ILevelStateObject.gameObject => gameObject;

        public int id { get; set; }

        public int state => _state;

        virtual protected void Start()
        {
            //don't do this on edit mode changes
            if (!Application.isPlaying)
            {
                return;
            }

            //if state isn't set then set to startActive;
            if (_state == 0)
            {
                m_SetActive(startActive);
            }
        }

        private void m_SetActive(bool active)
        {
            _active = active;
            targetGameObject.SetActive(_active);
        }

        public void SetActive(bool active)
        {
            SetState(active ? 1 : -1, !DO_NOT_RECORD);
        }

        public void ToggleActive()
        {
            SetActive(!_active);
        }

        public void SetState(int state, bool record)
        {
            _state = state;
            // Only 1 activates the target; -1, 0 and any other value deactivate it.
            m_SetActive(_state == 1);

            if (record && LevelController.instance)
            {
                Debug.Log(name + " recording state: " + _state);
                LevelController.instance.RecordStateObject(this);
            }
        }
    }
}
