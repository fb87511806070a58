/*
 * Moves a layer along with a target transform, by default the TargetCamera, and adds a parallax
 * shift that wraps at the tile size. It also runs in edit mode, and it positions in LateUpdate,
 * after the target has moved.
 */
using UnityEngine;

namespace Selmenex.Decor
{
    [ExecuteInEditMode]
    public class ParallaxLayer : MonoBehaviour
    {
        public Transform targetTransform;

        public Vector2 tileValues;
        public Vector2 parallaxValues;
        public Vector2 offset;

        private void Start()
        {
            if (targetTransform == null && TargetCamera.instance)
            {
                targetTransform = TargetCamera.instance.transform;
            }
        }

        private void LateUpdate()
        {
            SetPosition();
        }

        private void SetPosition()
        {
            if (targetTransform != null)
            {
                float newX = 0f;
                float newY = 0f;

                // With x 30, parallax 0.5 and tile 10, the shift is -15 % 10 = -5, so the layer
                // sits at offset.x + 25. The C# remainder keeps the sign of its left side.
                newX = offset.x + targetTransform.position.x + (targetTransform.position.x * -parallaxValues.x) % tileValues.x;
                newY = offset.y + targetTransform.position.y + (targetTransform.position.y * -parallaxValues.y) % tileValues.y;
                transform.position = new Vector3(newX, newY, transform.position.z);
            }
        }
    }
}
