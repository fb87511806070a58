/*
 * Sets the Animator's Playing bool each frame from whether a MusicManager channel is audible. It
 * averages 1024 spectrum bins from that channel's AudioSource and compares the mean with
 * threshold.
 */
using UnityEngine;
using System.Linq;

namespace Selmenex
{
    [RequireComponent(typeof(Animator))]
    public class SetAnimatorByAudio : MonoBehaviour
    {
        public int targetChannel;
        public float threshold = 0.0001f;

        private float[] clipSampleData = new float[1024];

        Animator _anim;
        AudioSource _target;

        private void Start()
        {
            _anim = GetComponent<Animator>();
            _target = MusicManager.GetAudioSource(targetChannel);
        }

        private void Update()
        {
            _target.GetSpectrumData(clipSampleData, 0, FFTWindow.Rectangular);

            float avg = clipSampleData.Average();

            // With the default threshold, any mean above 0.0001 counts as playing.
            _anim.SetBool("Playing", avg > threshold);
        }
    }
}
