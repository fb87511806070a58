/*
 * Works like a signed-state toggle (1 on, -1 off, 0 unset) that drives a whole array of
 * behaviours. Start applies startActive only while the state is still 0, and recorded changes are
 * logged before this object is handed to the level controller.
 */
using UnityEngine;

namespace Selmenex
{
    public class MonoBehaviourToggle : MonoBehaviour, ILevelStateObject
    {
        public bool startActive;
        public MonoBehaviour[] behaviours;
        protected bool _active = true;
        protected int _state;
        public bool DO_NOT_RECORD;
        public int id { get; set; }
        public int state => _state;
    
        protected virtual void Start()
        {
            if(!Application.isPlaying)
                return;

            if(_state == 0)
                m_SetActive(startActive);
        }
        
        void m_SetActive(bool active)
        {
            _active = active;
            // The Unity truthiness check skips array entries that are unassigned or destroyed, so
            // stale references don't throw.
            for (var i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i])
                {
                    behaviours[i].enabled = _active;
                }
            }
        }

        public void SetActive(bool active)
        {
            SetState(active ? 1 : -1, !DO_NOT_RECORD);
        }

        /// <summary>
        /// A state of 1 enables every live behaviour in the array; any other value disables them.
        /// </summary>
        public void SetState(int state, bool record)
        {
            _state = state;
            m_SetActive(_state == 1);
            
            if (record && LevelController.instance)
            {
                Debug.Log(name + " recording state: " + _state);
                LevelController.instance.RecordStateObject(this);
            }
        }

    }
}
