/*
 * Sends a radar pulse out from the player's position that reaches every TechUnit in order of
 * distance, spawning a circle effect at the start and at each unit. Detect starts the sequence,
 * and ticking test in the inspector calls it once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class ChipRadar : MonoBehaviour
    {
        public GameObject circleEffect;

        public bool test;

        private SFXSource _sfx;

        private void Start()
        {
            _sfx = GetComponent<SFXSource>();
        }
        private void Update()
        {
            if (test)
            {
                test = false;
                Detect();
            }
        }


        public void Detect()
        {
            StartCoroutine(DetectionSequence());
        }

        private IEnumerator DetectionSequence()
        {
            yield return null;

            Vector3 startPos = Player.instance.transform.position;

            _sfx.PlayClip(0);
            CircleEffect(startPos);

            List<Vector3> chipPositions = new List<Vector3>();

            foreach (TechUnit tu in FindObjectsOfType<TechUnit>())
            {
                chipPositions.Add(tu.transform.position);
            }

            // The list is sorted nearest first, so the waits in the loop below are never negative.
            chipPositions.Sort((a, b) => Vector3.Magnitude(startPos - a).CompareTo(Vector3.Magnitude(startPos - b)));

            float travelled = 0f;

            for (int i = 0; i < chipPositions.Count; i++)
            {
                // Waits only for the distance beyond the previous chip, at 0.1 s per unit: a chip
                // 5 units out after one at 3 units fires 0.2 s later.
                float waitTime = (Vector3.Distance(startPos, chipPositions[i]) - travelled) * 0.1f;
                yield return new WaitForSeconds(waitTime);

                CircleEffect(chipPositions[i]);

                travelled = Vector3.Distance(startPos, chipPositions[i]);
            }
        }

        /// <summary>
        /// The Vector3 is taken as a Vector2, so the effect always spawns at z 0.
        /// </summary>
        private void CircleEffect(Vector2 pos)
        {
            Instantiate(circleEffect, pos, Quaternion.identity);
        }
    }
}
