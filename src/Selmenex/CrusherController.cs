/*
 * An animator-driven crusher that is switched through LevelStateObject. Each activation change
 * toggles its MusicEvent and forces the animator back to the "Retracted" state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    /// <summary>
    /// This is a simple script for a bossfight-style crusher. There is no AI involved, the boss simply
    /// plays an animation.
    /// </summary>
    public class CrusherController : LevelStateObject
    {
        private Animator _animator;
        private MusicEvent _musicEvent;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _musicEvent = GetComponent<MusicEvent>();
        }

        protected override void m_SetActive(bool active)
        {
            base.m_SetActive(active);
            if (_musicEvent)
            {
                // _active is the flag the base call has just updated.
                _musicEvent.enabled = _active;
            }
            // This starts on every activation change, whether the crusher is turned on or off.
            StartCoroutine(ForceReset());
        }

        private IEnumerator ForceReset()
        {
            AnimatorStateInfo state = _animator.GetCurrentAnimatorStateInfo(0);
            // The Retract trigger is set again every frame until layer 0 reports "Retracted". It
            // is then cleared, so a leftover trigger cannot retract the crusher later.
            while (!state.IsName("Retracted"))
            {
                _animator.SetTrigger("Retract");
                yield return null;
                state = _animator.GetCurrentAnimatorStateInfo(0);
            }
            _animator.ResetTrigger("Retract");
        }
    }
}
