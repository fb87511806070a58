/*
 * Registers its MusicCallback list with MusicManager while enabled and removes it on disable.
 * OnEnable runs before Start and may find no manager yet, so Start waits frame by frame until one
 * exists and then registers. The _callbacksAdded flag stops a double registration when both paths
 * succeed, and lets OnDisable remove only what was actually added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class MusicEvent : MonoBehaviour
    {
        public MusicCallback[] callbacks;
        private bool _callbacksAdded = false;

        IEnumerator Start()
        {
            while(!MusicManager.instance)
            {
                yield return null;
            }
            if(!_callbacksAdded)
            {
                foreach(MusicCallback m in callbacks)
                {
                    MusicManager.AddCallback(m);
                }
                _callbacksAdded = true;
            }
        }

        void OnEnable()
        {
            if(MusicManager.instance && !_callbacksAdded)
            {
                foreach (MusicCallback m in callbacks)
                {
                    MusicManager.AddCallback(m);
                }
                _callbacksAdded = true;
            }
        }

        /// <summary>
        /// If no manager exists at disable time the flag stays set, and a later OnEnable will not
        /// add the callbacks again.
        /// </summary>
        void OnDisable()
        {
            if (MusicManager.instance && _callbacksAdded)
            {
                foreach (MusicCallback m in callbacks)
                {
                    MusicManager.RemoveCallback(m);
                }
                _callbacksAdded = false;
            }
        }
    }
}
