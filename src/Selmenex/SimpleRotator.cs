/*
 * Spins its object about z at rate degrees per second, independent of frame rate.
 */
using UnityEngine;

namespace Selmenex
{
    public class SimpleRotator : MonoBehaviour
    {
        public float rate = 15f;
        private void Update()
        {
            transform.Rotate(0, 0, rate * Time.deltaTime);
        }
    }
}
