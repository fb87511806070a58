/*
 * Plays a rimshot once the dialog panel reports finished: music pauses, the clip plays after a
 * short gap, then the music fades back in.
 */
using System.Collections;
using System.Collections.Generic;
using Selmenex.UI;
using UnityEngine;

namespace Selmenex
{
    public class RimshotManager : MonoBehaviour
    {
        public AudioClip rimshotSFX;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void Rimshot()
        {
            StartCoroutine(RimmingRoutine());
        }

        IEnumerator RimmingRoutine()
        {
            // Polled once per frame; the realtime waits below keep running even while
            // Time.timeScale is 0.
            while (!UIManager.instance.dialogPanel.IsFinished)
            {
                yield return null;
            }
            
            MusicManager.Pause();

            yield return new WaitForSecondsRealtime(0.5f);

            MusicManager.InterruptOneShot(rimshotSFX);

            yield return new WaitForSecondsRealtime(1.5f);

            MusicManager.FadeIn(1f);
            
        }
    }
}
