/*
 * A health pickup whose idle animation follows the music tempo. Start waits for a MusicManager
 * with a nonzero BPM before it scales the animator speed, stores the idle state and registers a
 * half-note callback. Update rescales the speed when the BPM changes. Collecting it adds health
 * before the base pickup logic runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    public class HealthPickup : Collectible
    {
        public int amount = 4;

        private Animator _anim;
        private int _idle;
        private double _cachedBPM;
        private SpriteRenderer _renderer;
        private IEnumerator Start()
        {
          while (!MusicManager.instance || MusicManager.instance.BPM == 0.0) { yield return null; }
          _cachedBPM = MusicManager.instance.BPM;
          if (_cachedBPM != 0)
          {
            _anim = GetComponent<Animator>();
            if (_anim)
            {
                // The speed is BPM divided by 120: at 120 BPM the speed is 1, and at 90 BPM it is
                // 0.75.
                _anim.speed = (float)(_cachedBPM / 60 / 2);
                // The state current at this moment is taken as the idle state that OnHalfNote
                // restarts.
                _idle = _anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
            }
            // The callback is only added when a nonzero BPM was found.
            MusicManager.AddCallback(new MusicCallback(OnHalfNote, Note.HalfNote, new int[] { 0 }));
          }
          _renderer = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            if (MusicManager.instance && MusicManager.instance.BPM != 0 && _cachedBPM != MusicManager.instance.BPM)
            {
                _cachedBPM = MusicManager.instance.BPM;
                if (_anim)
                {
                    _anim.speed = (float)(_cachedBPM / 60 / 2);
                    _idle = _anim.GetCurrentAnimatorStateInfo(0).shortNameHash;
                }
            }
        }

        protected override void OnCollected()
        {
            // Health is added and the UI refreshed before base.OnCollected, which may destroy the
            // object.
            Player.instance.health += amount;
            Player.instance.UpdateUI();
            base.OnCollected();
        }

        public void OnHalfNote()
        {
            // Only off-screen pickups are restarted from time 0, so on-screen ones keep playing.
            if (_anim && _renderer && !_renderer.isVisible)
            {
                _anim.Play(_idle, 0, 0);
            }
        }
    }
}
