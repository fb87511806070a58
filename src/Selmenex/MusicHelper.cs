/*
 * Exposes MusicManager's static playback controls as instance methods, so scene objects and
 * UnityEvents can pause, resume, fade, stop or play one-shot clips. Each method only forwards its
 * call, and Resume also logs.
 */
using UnityEngine;

namespace Selmenex
{
    public class MusicHelper : MonoBehaviour
    {
        public void Pause()
        {
            MusicManager.Pause();
        }

        public void Resume()
        {
            Debug.Log("resume music");
            MusicManager.Resume();
        }

        public void PlayOneShot(AudioClip clip)
        {
            MusicManager.PlayOneShot(clip);
        }

        public void InteruptOneShot(AudioClip clip)
        {
            MusicManager.InterruptOneShot(clip);
        }

        public void FadeOut()
        {
            MusicManager.FadeOut();
        }

        public void FadeIn()
        {
            MusicManager.FadeIn();
        }

        public void Stop()
        {
            MusicManager.Stop();
        }
    }
}
