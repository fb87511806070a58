/*
 * Plays sounds through a single AudioManager: the first one to wake becomes the static instance
 * and later ones destroy themselves. Plain one-shots use one 2D source made in Awake. Positional,
 * flat and looping clips borrow from a pool of child AudioSources, which is searched for a source
 * that is not playing and grows only when all are busy. The static wrappers do nothing when there
 * is no instance.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    void Awake()
    {
        if (instance)
        {
            // A duplicate removes its whole GameObject and returns before it can touch instance.
            Destroy(gameObject);
            return;
        }

        instance = this;
        _audioSource = gameObject.AddComponent<AudioSource>();
        // A spatial blend of zero makes this source fully 2D, so its sounds ignore the listener's
        // position.
        _audioSource.spatialBlend = 0;
        _audioSource.dopplerLevel = 0;
    }

    public void PlayOneShot(AudioClip audioClip, float volumeScale = 1, float pitchScale = 1)
    {
        _audioSource.pitch = pitchScale;
        _audioSource.PlayOneShot(audioClip, volumeScale);
    }

    public static void PlayClipAtPoint(AudioClip audioClip, Vector3 position, float volume = 1, float pitch = 1, int priority = 128)
    {
        if (instance)
            instance.m_PlayClipAtPoint(audioClip, position, volume, pitch, priority);
    }

    void m_PlayClipAtPoint(AudioClip audioClip, Vector3 position, float volume, float pitch, int priority)
    {
        var player = GetFreeAudioSource();
        player.spatialBlend = 1;
        player.transform.position = position;
        player.priority = priority;
        player.volume = volume;
        player.pitch = pitch;
        player.PlayOneShot(audioClip);
    }

    public static void PlayClip(AudioClip audioClip, float volume = 1, float pitch = 1, int priority = 128)
    {
        if (instance)
            instance.m_PlayClip(audioClip, volume, pitch, priority);
    }

    void m_PlayClip(AudioClip audioClip, float volume, float pitch, int priority)
    {
        var player = GetFreeAudioSource();
        player.spatialBlend = 0;
        player.transform.localPosition = Vector3.zero;
        player.priority = priority;
        player.volume = volume;
        player.pitch = pitch;
        player.PlayOneShot(audioClip);
    }

    public static AudioSource PlayClipLooping(AudioClip audioClip, float volume = 1, float pitch = 1)
    {
        if (instance)
            return instance.m_PlayClipLooping(audioClip, volume, pitch);
        // Callers get null when no manager exists and must check for it.
        return null;
    }

    AudioSource m_PlayClipLooping(AudioClip audioClip, float volume = 1, float pitch = 1)
    {
        var player = GetFreeAudioSource();
        player.spatialBlend = 0;
        player.clip = audioClip;
        player.pitch = pitch;
        player.volume = volume;
        player.loop = true;
        // A looping source keeps isPlaying true, so the pool will not hand it out again until the
        // caller stops it.
        player.Play();
        return player;
    }

    public AudioSource GetFreeAudioSource()
    {
        var player = _clipAtPointPlayers.FirstOrDefault(a => !a.isPlaying);
        if (!player)
        {
            // Count is read before Add, so the third source created is named AudioSource2.
            player = new GameObject("AudioSource" + _clipAtPointPlayers.Count).AddComponent<AudioSource>();
            player.transform.parent = transform;
            player.minDistance = 3;
            player.maxDistance = 18;
            player.rolloffMode = UnityEngine.AudioRolloffMode.Linear;
            player.dopplerLevel = 0;
            _clipAtPointPlayers.Add(player);
        }
        // Clearing clip and loop undoes any state left from an earlier looping use.
        player.clip = null;
        player.loop = false;
        return player;
    }

    public ScrapAudio scrapAudio;
    public AudioSource checkPointSound;

    public void PlayCheckPointSound()
    {
        // Stopping first restarts the sound from the beginning if it is still playing.
        checkPointSound.Stop();
        checkPointSound.Play();
    }

    AudioSource _audioSource;
    List<AudioSource> _clipAtPointPlayers = new List<AudioSource>();
}
