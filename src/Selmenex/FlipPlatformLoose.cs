/*
 * Flips a platform between upright and upside down in response to the camera's rotation. Update
 * compares the camera's z angle with the previous frame's. A change in one direction starts Flip
 * toward upright and the other toward upside down, and no new check runs while a flip is in
 * progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class FlipPlatformLoose : MonoBehaviour
    {
        private readonly Quaternion flipped = Quaternion.Euler(0, 0, 180);

        private float _t;
        private bool _flipping;
        private float _lastRot;

        void Update()
        {
            if (_flipping) return;

            float camZRot = TargetCamera.instance.transform.rotation.eulerAngles.z;
            // Maps angles into the range -180 to 180, so 270 becomes -90.
            if (camZRot > 180)
                camZRot -= 360;

            // Find where we should be flipped towards
            float deltaRot = _lastRot - camZRot;
            // When the camera did not move (delta 0), the platform keeps its current
            // orientation.
            if (deltaRot > 0 && transform.rotation != Quaternion.identity ||
                deltaRot < 0 && transform.rotation != flipped)
            {
                StartCoroutine(Flip());
            }

            // Not updated during a flip, so camera rotation that happens meanwhile is measured
            // against the pre-flip angle.
            _lastRot = camZRot;
        }

        IEnumerator Flip()
        {
            _flipping = true;

            float timer = 0;
            float time = 1.5f;

            Quaternion curRot = transform.rotation;
            Quaternion endRot = (curRot == Quaternion.identity) ? flipped : Quaternion.identity;

            while (timer < time)
            {
                float i = timer / time;
                // Raising the progress to the fourth power eases in: halfway through the time,
                // only 1/16 of the turn is done.
                transform.rotation = Quaternion.Lerp(curRot, endRot, Mathf.Pow(i, 4));
                timer += Time.deltaTime;
                yield return null;
            }

            transform.rotation = endRot;

            _flipping = false;
        }
    }
}
