/*
 * Stores an object's state as 1 for active, -1 for inactive, or 0 for never set. SetState applies
 * the state and reports it to LevelController unless recording is off.
 */
using UnityEngine;

namespace Selmenex
{
	public class LevelStateObject : MonoBehaviour, ILevelStateObject
	{
		public int id
		{
			get;
			set;
		}

		public int state => _state;

		GameObject ILevelStateObject.gameObject => base.gameObject;

		[Tooltip("Set for objects that use components that normally record but shouldn\'t under the circumstances.")]
		public bool DO_NOT_RECORD;
		protected int _state;
		protected bool _active = true;

		public bool startActive;

		protected virtual void Start()
		{
			if (!Application.isPlaying)
			{
				return;
			}
			// startActive applies only while the state is still 0, so a state set through SetState
			// before Start takes priority.
			if (_state == 0)
			{
				m_SetActive(startActive);
			}
		}

		protected virtual void m_SetActive(bool active)
		{
			_active = active;
		}

		public void SetActive(bool active)
		{
			SetState(active ? 1 : (-1), !DO_NOT_RECORD);
		}

		public void ToggleActive()
		{
			SetActive(!_active);
		}

		public void SetState(int state, bool record)
		{
			_state = state;
			m_SetActive(_state == 1);
			if (record && LevelController.instance)
			{
				LevelController.instance.RecordStateObject(this);
			}
		}
	}
}
