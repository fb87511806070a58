/*
 * Shifts this object from its starting local position toward the player, by up to bounds on each
 * axis. It then snaps the world position to a 1/32 grid.
 */
using UnityEngine;

namespace Selmenex
{
    public class FollowPlayer : MonoBehaviour
    {
        public Vector2 bounds;

        private Vector2 _home;

        private void Start()
        {
            _home = transform.localPosition;
        }

        private void LateUpdate()
        {
            Vector2 offset = Player.instance.transform.position - transform.parent.position;
            // Only the direction is kept, so the shift doesn't grow with distance.
            offset.Normalize();
            offset *= bounds;

            transform.localPosition = _home + offset;

            double grid = (1.0 / 32.0);
            double camX = (transform.position.x / grid);
            double camY = (transform.position.y / grid);
            // Rounds half away from zero. For example, x 0.30 is 9.6 cells, which becomes 10,
            // giving 0.3125. The z position is always set to 0.
            camX = (int)(camX + (camX < 0 ? -0.5 : 0.5)) * grid;
            camY= (int)(camY + (camY < 0 ? -0.5 : 0.5)) * grid;
            transform.position = new Vector3((float)camX, (float)camY, 0);
        }
    }
}
