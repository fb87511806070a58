/*
 * Turns a platform upside down and back again when Flip is called. FlipRoutine waits half a
 * second, rotates to 180 degrees over half a second (toward -180 when counterClockwise), and holds
 * for waitTime. It then rotates back, snaps to identity and deactivates the pressure plate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class FlipPlatform : MonoBehaviour
    {
        readonly Quaternion flipped = Quaternion.Euler(0, 0, 180);
        /// <summary>
        /// One degree away from identity; it is the end of the return rotation, before the final
        /// snap to identity.
        /// </summary>
        readonly Quaternion nearIdentity = Quaternion.Euler(0, 0, -359);

        public PressurePlate plate;
        public float waitTime = 3;
        public bool counterClockwise;

        void Awake()
        {
            // Overwrites the inspector value with the first PressurePlate on this object or its
            // children, which may be none; the end of FlipRoutine checks for that.
            plate = GetComponentInChildren<PressurePlate>();
        }

        public void Flip()
        {
            StartCoroutine(FlipRoutine());
        }

        public IEnumerator FlipRoutine()
        {
            yield return new WaitForSeconds(0.5f);

            float timer = 0;
            float time = 0.5f;
            var targetRotation = counterClockwise ? Quaternion.Euler(0, 0, -180) : flipped;

            while (timer < time)
            {
                transform.rotation = Quaternion.Lerp(Quaternion.identity, targetRotation, timer / time);
                timer += Time.deltaTime;
                yield return null;
            }

            transform.rotation = flipped;
            yield return new WaitForSeconds(waitTime);

            timer = 0;
            while (timer < time)
            {
                transform.rotation = Quaternion.Lerp(targetRotation, nearIdentity, timer / time);
                timer += Time.deltaTime;
                yield return null;
            }

            transform.rotation = Quaternion.identity;
            if(plate)
            {
                plate.SetActive(false);
            }
        }
    }
}
