/*
 * Lets the recorded active state turn the fan's animation and its child wind zone on or off
 * together.
 */
using UnityEngine;

namespace Selmenex
{
	public class Fan : LevelStateObject
	{
		private WindZone _windZone;
		private Animator _animator;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
			_windZone = GetComponentInChildren<WindZone>();
		}

		protected override void m_SetActive(bool active)
		{
			base.m_SetActive(active);
			_animator.enabled = _active;
			_windZone.gameObject.SetActive(_active);
		}
	}
}
