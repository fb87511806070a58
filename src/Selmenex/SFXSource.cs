/*
 * Plays indexed clips from soundEffects through a pool of AudioSource components on this object.
 * Each play takes the first source that is not playing and adds a new one when all are busy, so
 * overlapping sounds do not cut each other off. PlayClip can be limited to when the object is
 * inside the camera's screen rect; the looping variant has no such check. Stop, which also runs on
 * disable, halts and clears every source.
 */
using UnityEngine;

namespace Selmenex
{
    [RequireComponent(typeof(AudioSource))]
    public class SFXSource : MonoBehaviour
    {
        private AudioSource[] _audioSources;
        public AudioClip[] soundEffects;
        public bool onScreenOnly;

        private void Awake()
        {
            // RequireComponent ensures at least one AudioSource is found here.
            _audioSources = GetComponents<AudioSource>();
        }

        public void PlayClip(int index, float volume = 1.0f, float pitch = 1.0f)
        {
            // Without a camera instance the on-screen check is skipped and the clip plays.
            if(onScreenOnly && TargetCamera.instance)
            {
                if (!TargetCamera.instance.screenRect.Contains(transform.position))
                    return;
            }

            // Out-of-range indices and empty slots are ignored without error.
            if (index >= 0 && index < soundEffects.Length && soundEffects[index] != null)
            {
                AudioSource source = GetUnusedSource();
                source.clip = soundEffects[index];
                source.pitch = pitch;
                source.volume = volume;
                source.loop = false;
                source.Play();
            }
        }

        public void PlayClipLooping(int index, float volume = 1.0f, float pitch = 1.0f)
        {
            if (index >= 0 && index < soundEffects.Length && soundEffects[index] != null)
            {
                AudioSource source = GetUnusedSource();
                source.clip = soundEffects[index];
                source.pitch = pitch;
                source.volume = volume;
                source.loop = true;
                source.Play();
            }
        }

        //For the Unity event editor
        public void PlayClipByIndex(int i)
        {
            PlayClip(i, 1.0f, 1.0f);
        }

        public void PlayLoopingByIndex(int i)
        {
            PlayClipLooping(i, 1.0f, 1.0f);
        }

        public void Stop()
        {
            foreach(AudioSource source in _audioSources)
            {
                source.Stop();
                // Clearing the clip and the loop flag means a source stopped mid-loop starts fresh
                // when it is reused.
                source.clip = null;
                source.loop = false;
            }
        }

        private AudioSource GetUnusedSource()
        {
            for(int i = 0; i < _audioSources.Length; i++)
            {
                if (!_audioSources[i].isPlaying)
                    return _audioSources[i];
            }

            //If no sources are available, add one.
            AudioSource newSource = gameObject.AddComponent<AudioSource>();
            // The array is copied into one a slot longer. The pool grows to the largest number of
            // sounds ever played at once and does not shrink.
            AudioSource[] temp = new AudioSource[_audioSources.Length + 1];
            for (int i  = 0; i < _audioSources.Length; i++)
            {
                temp[i] = _audioSources[i];
            }
            temp[temp.Length - 1] = newSource;
            _audioSources = temp;
            return newSource;
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}
