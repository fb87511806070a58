/*
 * Plays Closed on Awake when startClosed is set and plays Open on request; SetBPM passes this
 * door's BPM value to MusicManager.
 */
using UnityEngine;

namespace Selmenex {
    public class BPMDoor : MonoBehaviour {

        Animator _animator;
        public bool startClosed;
        public float BPM;

        private void Awake() {
            _animator = GetComponent<Animator>();
            if (startClosed)
                _animator.Play("Closed");
        }

        public void Open() {
            _animator.Play("Open");
        }

        public void SetBPM() {
            MusicManager.UpdateBPM(BPM);
        }
    }
}
