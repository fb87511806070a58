/*
 * Shakes the shared TargetCamera with this object's duration and strength, skipped when the object
 * is off screen unless executeOffScreen is set.
 */
using UnityEngine;

namespace Selmenex
{
    public class CameraShake : MonoBehaviour
    {
        public float duration = 0.3f;
        public float strength = 0.1f;
        public bool executeOffScreen;

        public void Shake()
        {
            if(executeOffScreen || (TargetCamera.instance && TargetCamera.instance.screenRect.Contains(transform.position)))
                TargetCamera.instance.Shake(duration, strength);
        }
    }
}
