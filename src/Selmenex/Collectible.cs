/*
 * A trigger pickup that runs when the Player-tagged collider enters it and subclasses allow
 * pickup. It spawns an optional effect, fires onCollected, and marks itself collected by setting
 * state -1.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    public class Collectible : MonoBehaviour, ILevelStateObject
    {
        public bool destroyOnCollected = true;
        public GameObject spawnOnCollected;
        public bool ignoreState;

        public UnityEvent onCollected;
        private int _state;

        public int id { get; set; }

        public int state {
            get
            {
                return _state;
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (AllowPickup() && other.CompareTag("Player"))
            {
                OnCollected();
            }
        }

        protected virtual bool AllowPickup()
        {
            return true;
        }

        protected virtual void OnCollected()
        {
            if (spawnOnCollected != null)
            {
                Instantiate(spawnOnCollected).transform.position = this.transform.position;
            }
            if (this.onCollected != null)
            {
                this.onCollected.Invoke();
            }
            // State -1 means collected, both here and when it is restored through SetState.
            SetState(-1, true);
        }

        public void SetState(int state, bool record)
        {
            _state = state;
            if (_state == -1 && destroyOnCollected)
            {
                // Destroy is deferred to the end of the frame, so the recording below still runs
                // on this object.
                Destroy(gameObject);
            }

            // ignoreState keeps the pickup out of the level's recorded state.
            if (record && !ignoreState)
            {
                LevelController.instance.RecordStateObject(this);
            }
        }

        GameObject ILevelStateObject.gameObject
        {
            get
            {
                return this.gameObject;
            }
        }
    }
}
