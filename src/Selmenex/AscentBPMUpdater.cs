/*
 * Sets the music tempo from the player's height. Start zeroes the BPM, then each frame maps y from
 * 7 to 19 onto 130 to 210 BPM.
 */
using UnityEngine;

namespace Selmenex
{
    public class AscentBPMUpdater : MonoBehaviour
    {
        [Range(0f, 1f)] public float BPMScale;

        private float _minBPM = 130f;
        private float _maxBPM = 210f;

        private void Start()
        {
            MusicManager.UpdateBPM(0d);
        }

        private void Update()
        {
            if (Player.instance)
            {
                BPMScale = Mathf.Clamp((Player.instance.transform.position.y - 7f) / 12f, 0f, 1f);
                MusicManager.UpdateBPM(Mathf.Lerp(_minBPM, _maxBPM, BPMScale));
            }
        }
    }
}
