/*
 * Offsets an object from its starting local position by effectAmount times the camera's distance
 * from the object's parent, on x and optionally on y. The fixedUpdate flag chooses whether this
 * runs in LateUpdate or in FixedUpdate.
 */
using UnityEngine;

namespace Selmenex.Decor
{
    public class ParallaxObject : MonoBehaviour
    {
        public float effectAmount = 1f;
        private Vector3 _defaultPosition;

        public bool affectY;

        public Camera targetCamera;

        public bool fixedUpdate;

        private void Start()
        {
            _defaultPosition = transform.localPosition;

            if (targetCamera == null)
            {
                targetCamera = Camera.main;
            }
        }

        private void LateUpdate()
        {
            if (!fixedUpdate)
            {
                UpdatePosition();
            }
        }

        private void FixedUpdate()
        {
            if (fixedUpdate)
            {
                UpdatePosition();
            }
        }

        public void UpdatePosition()
        {
            // Needs a parent transform. With effectAmount 0.5 and the camera 4 units right of the
            // parent, the object shifts 2 units right of its start.
            transform.localPosition = _defaultPosition + new Vector3((effectAmount * (targetCamera.transform.position.x - transform.parent.position.x)), affectY ? effectAmount * (targetCamera.transform.position.y - transform.parent.position.y) : 0f, 0f);
        }
    }
}
