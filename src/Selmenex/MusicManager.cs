/*
 * Singleton music player. It plays each stem of a track on its own AudioSource, with all sources
 * on the same GameObject. It turns the first source's sample position into a 32nd-note grid and
 * calls registered callbacks on chosen beats. Play sets up the sources, and fades, pausing and
 * mixer crossfades run as coroutines on the instance. Track tempo comes from a table, except
 * Ascent, which uses a temporary BPM that UpdateBPM sets while swapping the single playing clip
 * for one at a matching tempo. Play, UpdateBPM and the callback methods check for an instance; the
 * other static members assume one exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Selmenex
{
    [RequireComponent(typeof(AudioSource))]
    public class MusicManager : MonoBehaviour
    {
        public AudioMixerGroup masterMixer;
        public AudioMixerGroup pauseMixer;
        #region Declarations
        /// <summary>
        /// Tempo per track. Tracks missing from the table fall back to 150 in the BPM property.
        /// </summary>
        public static readonly Dictionary<MusicTrack, double> BPMDictionary = new Dictionary<MusicTrack, double>()
        {
            { MusicTrack.Title, 157.9 },
            { MusicTrack.Chapter1A, 139.2573 },
            { MusicTrack.Chapter1B, 140 },
            { MusicTrack.Chapter2A, 149.8127 },
            { MusicTrack.Chapter2B, 150 },
            { MusicTrack.Chapter3A, 150 },
            { MusicTrack.Chapter3B, 135 },
            { MusicTrack.Chapter4A, 172 },
            { MusicTrack.Chapter4B, 130 },
            { MusicTrack.Hub, 112 },
            { MusicTrack.Ascent, 130 },
            { MusicTrack.Armory, 126.79 },
            { MusicTrack.Bar, 119 },
            { MusicTrack.Doc, 139.35 },
            { MusicTrack.Fortune, 107 },
            { MusicTrack.HermansTheme, 100 },
            { MusicTrack.HermansThemeLofi, 100 },
            { MusicTrack.BossIntro, 91},
            { MusicTrack.Boss1, 180 },
            { MusicTrack.Boss2, 180},
            { MusicTrack.Boss3, 180},
            { MusicTrack.Boss4, 180},
            { MusicTrack.HerbsTheme, 190},
            { MusicTrack.HermansLament, 80},
            { MusicTrack.Office, 90},
            { MusicTrack.Outside, 111},
            {MusicTrack.Somber, 158 },
            {MusicTrack.VIPLounge, 83 }

        };

        public static MusicManager instance;

        /// <summary>
        /// Every AudioSource on this object. Index i plays stem i, and the last one is also used
        /// for one-shots.
        /// </summary>
        private AudioSource[] _audioSources;

        //Each playable stem of the clip, each layer on top of each other for a dynamic effect
        [SerializeField]
        private List<ClipList> _tracks;

        //Current stems in the selected track
        private List<AudioClip> _clipList;

        //Current Track
        public MusicTrack currentTrack { get; private set; }
        /// <summary>
        /// Saved by Play so PlayPrevious can return to it.
        /// </summary>
        private MusicTrack _previousTrack;
        private double _temporaryBPM = 130;

        #region BPMStuff
        private List<MusicCallback> _musicCallbacks = new List<MusicCallback>();

        /// <summary>
        /// Both start at -1 before the first Play, which resets them to 0.
        /// </summary>
        private int _current32Note = -1;
        private int _currentMeasure = -1;

        /// <summary>
        /// Static and shared by all sources. Every fade scales relative to it, and RefreshVolume
        /// overwrites it from the save file.
        /// </summary>
        public static float volume = 0.5f;

        #endregion

        private static float _pauseFadeTime = 0.1f;
        /// <summary>
        /// Ascent returns the temporary BPM; other tracks return the table value, or 150 when none
        /// is listed.
        /// </summary>
        public double BPM
        {
            get
            {
                if (currentTrack == MusicTrack.Ascent)
                    return _temporaryBPM;
                else
                    if (!BPMDictionary.TryGetValue(currentTrack, out double value))
                    return 150;
                else
                    return value;
            }
        }

        public static bool IsPlaying
        {
            get
            {
                // Reports on the first source only.
                return instance._audioSources[0].isPlaying;
            }
        }

        private double _lastSamples;

        #endregion

        #region Unity Functions

        void Awake()
        {
            // A second manager destroys its own GameObject, so the first one found remains the
            // instance.
            if (instance)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            _audioSources = GetComponents<AudioSource>();
            RefreshVolume();
        }

        void Start()
        {
            // Repeating the refresh in Start picks up the saved volume if SaveGameManager.instance
            // was not yet set during Awake.
            RefreshVolume();
        }

        public void RefreshVolume()
        {
            if (SaveGameManager.instance)
            {
                volume = SaveGameManager.instance.saveFileData.musicVolume;
            }
            foreach (AudioSource source in _audioSources)
            {
                // Ignoring listener volume means music loudness depends only on this volume.
                source.ignoreListenerVolume = true;
                source.volume = volume;
            }
        }

        void Update()
        {
            if (_audioSources == null || _audioSources.Length == 0 || _audioSources[0].clip == null)
                return;
            int totalSamples = _audioSources[0].clip.samples;
            int currentSample = _audioSources[0].timeSamples;
            int frequency = _audioSources[0].clip.frequency;
            double seconds = (double)currentSample / frequency;
            double bpm = BPM;
            // One 32nd note lasts an eighth of a beat. At 120 BPM a beat is 0.5 s and a 32nd note
            // is 0.0625 s, so 1.0 s falls on slot 16 of 32.
            double thirty2 = (.125 * (60 / bpm));

            // A slot number from 0 to 31, with 32 slots making one four-beat measure.
            int current32NoteLocation = (int)((seconds / thirty2) % 32);

            // A drop in sample position means the clip has looped. When a loop point is set,
            // every playing stem jumps forward to it, changing the seconds into samples.
            if (currentSample < _lastSamples && _audioSources[0].loop)
            {
                float loopPoint = _tracks[(int)currentTrack].loopPoint;
                if (loopPoint > 0)
                {
                    float clipTime = _audioSources[0].clip.length;
                    // Converts the loop point from seconds to samples in proportion to the clip. A
                    // 10 s loop point in a 100 s clip of 4,410,000 samples skips 441,000 samples.
                    float loopSamples = loopPoint / clipTime * totalSamples;
                    foreach (AudioSource source in _audioSources)
                    {
                        if (source.isPlaying)
                            source.timeSamples += (int)loopSamples;
                    }
                }
            }

            // All callback work happens only when the slot changes, and _lastSamples is updated in
            // the same block.
            if (_current32Note != current32NoteLocation)
            {
                // A wrap back to slot 0 counts as a new measure.
                if (current32NoteLocation == 0)
                    _currentMeasure++;
                // A copy is iterated so callbacks can add or remove callbacks without breaking the
                // loop.
                foreach (MusicCallback m in _musicCallbacks.ToArray())
                {

                    if (m.measureMod > 1)
                    {
                        // With measureMod above 1, only measures offset, offset + mod and so on
                        // qualify. For example, mod 2 with offset 1 allows measures 1, 3, 5 and so
                        // on.
                        int measureTest = _currentMeasure - m.measureOffset;
                        if (measureTest < 0 || measureTest % m.measureMod != 0)
                            continue;
                    }
                    int shiftedStep, shiftedTestStep;
                    shiftedStep = shiftedTestStep = 0;

                    // Both the old and the new slot are divided down to the callback's grid. A
                    // callback fires when the coarse step changes and its beats contain the new
                    // step. For quarter notes, moving from slot 7 to 8 goes from step 0 to 1 and
                    // fires if beats contains 1.
                    switch (m.interval)
                    {
                        case Note.ThirtySecondNote:
                            shiftedStep = _current32Note;
                            shiftedTestStep = current32NoteLocation;
                            break;
                        case Note.SixteenthNote:
                            shiftedStep = _current32Note / 2;
                            shiftedTestStep = current32NoteLocation / 2;
                            break;
                        case Note.EightNote:
                            shiftedStep = _current32Note / 4;
                            shiftedTestStep = current32NoteLocation / 4;
                            break;
                        case Note.QuarterNote:
                            shiftedStep = _current32Note / 8;
                            shiftedTestStep = current32NoteLocation / 8;
                            break;
                        case Note.HalfNote:
                            shiftedStep = _current32Note / 16;
                            shiftedTestStep = current32NoteLocation / 16;
                            break;
                        case Note.WholeNote:
                            // Whole notes fire only on an exact 31→0 step, with 0 as the test
                            // step. A frame that jumps from, say, 30 straight to 1 produces no
                            // whole-note callback.
                            if (_current32Note == 31 && current32NoteLocation == 0)
                            {
                                shiftedStep = 1;
                                shiftedTestStep = 0;
                            }
                            else
                            {
                                shiftedStep = 0;
                                shiftedTestStep = 0;
                            }
                            break;
                    }
                    if (shiftedStep != shiftedTestStep)
                    {
                        if (m.beats.Contains(shiftedTestStep))
                        {
                            // While the time scale is 0 the grid still advances, but no callbacks
                            // are invoked.
                            if (m != null && m.callback != null && Time.timeScale != 0)
                                m.callback.Invoke();
                        }
                    }
                }
                _current32Note = current32NoteLocation;
                _lastSamples = currentSample;
            }

        }
        #endregion

        #region Public Functions
        public static void Play(MusicTrack track, bool loop = true)
        {
            if (!instance)
                return;

            instance.StopAllCoroutines();
            instance._previousTrack = instance.currentTrack;
            instance.currentTrack = track;
            // The counters reset even when the early return below keeps the current playback
            // going.
            instance._currentMeasure = 0;
            instance._current32Note = 0;
            instance._lastSamples = 0;

            // A negative track value stops all music instead.
            if ((int)track >= 0)
            {
                instance._clipList = instance._tracks[(int)track].clips;

                AudioClip start = instance._clipList[0];
                // Returns without restarting when the first stem is already playing, or when
                // Ascent is replayed, so playback continues without a gap.
                if (instance._audioSources[0].isPlaying && (instance._audioSources[0].clip == start || (instance._previousTrack == MusicTrack.Ascent && track == MusicTrack.Ascent)))
                {
                    return;
                }
                else
                {
                    for (int i = 0; i < instance._clipList.Count; i++)
                    {
                        // Stems beyond the number of sources are never played.
                        if (i >= instance._audioSources.Length)
                            return;

                        instance._audioSources[i].clip = instance._clipList[i];
                        instance._audioSources[i].loop = loop;
                        instance._audioSources[i].Play();
                        instance._audioSources[i].volume = volume;
                        instance._audioSources[i].timeSamples = 0;
                        // Ascent sets up only the first source, because UpdateBPM swaps that
                        // single clip.
                        if (track == MusicTrack.Ascent)
                            return;
                    }
                }
            }
            else
            {
                Stop();
            }
        }

        public static void PlayOneShot(AudioClip clip)
        {
            // One-shots use the last source, the same one OneShotInterrupt uses.
            instance._audioSources[instance._audioSources.Length - 1].PlayOneShot(clip);
        }

        public static void Stop()
        {
            foreach (AudioSource a in instance._audioSources)
            {
                a.Stop();
                a.clip = null;
            }
        }

        public static void PlayPrevious()
        {
            // Fades to the track that was current before the most recent Play.
            FadeToTrack(instance._previousTrack);
        }

        public static void FadeOut(bool stop = true)
        {
            // Passing stop = false pauses instead of stopping, so FadeIn can resume from the same
            // place.
            instance.StartCoroutine(instance.FadeToZero(stop));
        }
        public static void FadeOutTemp()
        {
            FadeOut(false);
        }

        public static void FadeIn(float time = 1)
        {
            instance.StartCoroutine(instance.FadeToMax(time));
        }

        public static void FadeToTrack(MusicTrack newTrack)
        {
            instance.StartCoroutine(instance.Fade(newTrack));
        }

        public static AudioSource GetAudioSource(int index)
        {
            return instance._audioSources[index];
        }

        public static void Pause()
        {
            foreach (AudioSource a in instance._audioSources)
            {
                a.Pause();
            }
        }

        public static void Resume()
        {
            foreach (AudioSource a in instance._audioSources)
            {
                a.UnPause();
            }
        }

        public static void AddCallback(MusicCallback callback)
        {
            if (!instance)
                return;
            instance._musicCallbacks.Add(callback);
        }

        public static void RemoveCallback(MusicCallback callback)
        {
            if (!instance)
                return;
            instance._musicCallbacks.Remove(callback);
        }

        public static void ClearCallbacks()
        {
            if (!instance)
                return;
            instance._musicCallbacks.Clear();
        }

        //Nope, it's not what you think
        public static void UpdateBPM(double newBPM = 0)
        {
            // Clip tempos are spread evenly from 130 to 210 BPM across the current clip list.
            int loBPM = 130;
            int hiBPM = 210;
            if (!instance || instance._clipList == null)
                return;
            if (newBPM == 0)
            {
                // This value is replaced below by the tempo of the chosen clip.
                instance._temporaryBPM = BPMDictionary.TryGetValue(instance.currentTrack, out double value) ? value : 130;

            }
            else
            {
                instance._temporaryBPM = newBPM;
            }

            AudioSource source = instance._audioSources[0];
            AudioClip[] clips = instance._clipList.ToArray();
            List<double> BPMs = new List<double>();
            for (int i = 0; i < clips.Length; i++)
            {
                // With 5 clips, the tempos come out as 130, 150, 170, 190 and 210.
                BPMs.Add(Mathf.Lerp(loBPM, hiBPM, i / (clips.Length - 1f)));
            }
            // Picks a clip from the requested BPM, using newBPM itself, so 0 points at the first
            // clip. For example 170 with 5 clips gives 0.5 × 4 = 2.
            int currClip = Mathf.Clamp(Mathf.RoundToInt((((float)newBPM - loBPM) / (hiBPM - loBPM)) * (clips.Length - 1)), 0, clips.Length - 1);
            instance._temporaryBPM = BPMs[currClip];
            if (source.clip != clips[currClip])
            {
                // Keeps the relative position when swapping, so a point halfway through the old
                // clip resumes halfway through the new one.
                double currTime = (double)source.timeSamples / source.clip.samples;
                source.clip = clips[currClip];
                source.Play();
                source.timeSamples = (int)(currTime * source.clip.samples);
                Debug.Log("Weird if inside update BPM");
            }
        }
        #endregion
 
        #region IEnumerators

        private IEnumerator Fade(MusicTrack newTrack)
        {
            // Fades out and stops the current music, waits half a second of scaled time, then
            // starts the new track.
            yield return StartCoroutine(FadeToZero());
            yield return new WaitForSeconds(.5f);
            Play(newTrack);
        }

        private IEnumerator FadeToZero(bool stop = true)
        {
            float time = 1;
            float timer = time;
            while (timer > 0)
            {
                // Uses unscaled time, so fades still progress while the game is paused at a time
                // scale of 0.
                timer -= Time.unscaledDeltaTime;
                foreach (AudioSource source in _audioSources)
                {
                    source.volume = volume * (timer / time);
                }
                yield return null;
            }
            if (stop)
                Stop();
            else
                Pause();
            // Volumes go back to full after stopping or pausing, so the next Play or Resume is not
            // silent.
            foreach (AudioSource source in _audioSources)
            {
                source.volume = volume;
            }
        }

        private IEnumerator FadeToMax(float time = 1)
        {
            float timer = 0;
            // Resumes paused sources first, then ramps them from 0 up to volume over the given
            // time.
            Resume();
            while (timer < time)
            {
                timer += Time.unscaledDeltaTime;
                foreach (AudioSource source in _audioSources)
                {
                    // Min caps the final frame at volume when the timer overshoots.
                    source.volume = Mathf.Min(volume, volume * (timer / time));
                }
                yield return null;
            }
        }

        public static void InterruptOneShot(AudioClip clip)
        {
            instance.StartCoroutine(instance.OneShotInterrupt(clip));
        }

        public IEnumerator OneShotInterrupt(AudioClip clip)
        {
            // All music pauses, the clip plays on the last source, and every source resumes once
            // that source stops playing.
            Pause();
            AudioSource source = _audioSources[_audioSources.Length - 1];
            source.PlayOneShot(clip);
            while(source.isPlaying)
            {
                yield return null;
            }
            Resume();
        }

        public void OnPause()
        {
            // Crossfades from the master mixer to the pause mixer over 0.1 s of real time;
            // OnUnpause runs the same crossfade in reverse.
            StartCoroutine(FadeToMixer(masterMixer, pauseMixer, _pauseFadeTime));
        }

        public void OnUnpause()
        {
            StartCoroutine(FadeToMixer(pauseMixer, masterMixer, _pauseFadeTime));
        }

        public void SetMixer(AudioMixerGroup mixer)
        {
            foreach(AudioSource source in _audioSources)
            {
                source.outputAudioMixerGroup = mixer;
            }
        }

        public IEnumerator FadeToMixer(AudioMixerGroup mixer1, AudioMixerGroup mixer2, float fadeTime)
        {
            // Each source gets a clone on a new GameObject that plays the same clip from the same
            // sample through mixer1 at full volume. The original is rerouted to mixer2 and starts
            // at zero volume.
            List<AudioSource> clones = new List<AudioSource>();
            foreach(AudioSource source in _audioSources)
            {
                AudioSource newSource = new GameObject().AddComponent<AudioSource>();
                newSource.ignoreListenerVolume = true;
                newSource.clip = source.clip;
                newSource.timeSamples = source.timeSamples;
                newSource.Play();
                newSource.volume = volume;
                source.volume = 0;
                source.outputAudioMixerGroup = mixer2;
                newSource.outputAudioMixerGroup = mixer1;
                clones.Add(newSource);
            }

            float t = 0;
            while(t < fadeTime)
            {
                t += Time.unscaledDeltaTime;
                // Linear crossfade: the originals rise to volume while the clones fall to zero
                // over fadeTime.
                float prop = (t / fadeTime);
                for(int i = 0; i < _audioSources.Length; i ++)
                {
                    // Skips any source or clone that has been destroyed during the fade.
                    if (_audioSources[i])
                        _audioSources[i].volume = volume * prop;
                    if(clones[i])
                        clones[i].volume = volume * (1 - prop);
                }
                yield return null;
            }

            // The clones are destroyed once the fade is done, leaving only the originals on
            // mixer2.
            foreach(AudioSource clone in clones)
            {
                if (clone)
                    Destroy(clone.gameObject);
            }
            clones.Clear();
        }

        #endregion
    }
}
