/*
 * Fires onEnemiesDestroyed once, when every enemy in its list has been destroyed. If the list is
 * empty, it falls back to the Enemy components in its children; if there are none at all, the
 * event never fires.
 */
using Selmenex.Enemies;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    public class EnemySensitiveTrigger : MonoBehaviour
    {
        public List<Enemy> enemies;
        public UnityEvent onEnemiesDestroyed;

        bool _triggered;
        bool _ready;

        IEnumerator Start()
        {
            // Waits one frame before reading the list, and Update does nothing until then.
            yield return null;
            if(enemies.Count == 0)
            {
                enemies = new List<Enemy>(GetComponentsInChildren<Enemy>());
            }

            if(enemies.Count == 0)
            {
                _triggered = true;
            }

            _ready = true;
        }

        void Update()
        {
            if(_triggered || !_ready)
            {
                return;
            }

            // Destroyed Unity objects compare equal to false, so this drops enemies that have been
            // destroyed.
            enemies.RemoveAll((Enemy e) => { return e == false; });

            if(enemies.Count <= 0)
            {
                onEnemiesDestroyed.Invoke();
                enabled = false;
                _triggered = true;
            }
        }
    }
}
