/*
 * Enables or disables one target behaviour through a signed state: 1 means on, -1 off, and 0 means
 * nothing has been set yet. Start applies startActive only while the state is still 0, so a state
 * set before Start (such as a restored one) takes precedence.
 */
using UnityEngine;

namespace Selmenex
{
    public class BehaviourToggle : MonoBehaviour, ILevelStateObject
    {
        public MonoBehaviour targetBehaviour;
        public bool startActive;
        [Tooltip("Set for objects that use components that normally record but shouldn't under the circumstances.")]
        public bool DO_NOT_RECORD;

        protected bool _active = true;
        protected int _state;

        public int id { get; set; }

        public int state => _state;

        protected virtual void Start()
        {
            if(!Application.isPlaying)
                return;

            if(_state == 0)
                m_SetActive(startActive);
        }

        private void m_SetActive(bool active)
        {
            _active = active;
            targetBehaviour.enabled = _active;
        }

        public void SetActive(bool active)
        {
            SetState(active ? 1 : -1, !DO_NOT_RECORD);
        }

        public void ToggleActive()
        {
            SetActive(!_active);
        }

        /// <summary>
        /// Any state other than 1, including 0, disables the target. Recording is skipped when
        /// there is no LevelController instance; otherwise this object is passed to
        /// RecordStateObject with its new state.
        /// </summary>
        public void SetState(int state, bool record)
        {
            _state = state;
            m_SetActive(_state == 1);
            
            if (record && LevelController.instance)
                LevelController.instance.RecordStateObject(this);
        }
    }
}
