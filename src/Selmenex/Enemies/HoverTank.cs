/*
 * Turret enemy that turns its turret toward the player's side and fires every ready weapon when
 * the player is at roughly its height.
 */
using UnityEngine;

namespace Selmenex.Enemies
{
    public class HoverTank : Enemy
    {
        public ProjectileWeapon[] weapons;

        private float _reactTimer = 0f;
        public Transform turretTransform;

        protected void Update()
        {
            if (!LevelController.instance || LevelController.instance.paused)
            {
                return;
            }
            // Measured from half a unit above the origin.
            Vector3 thePosition = transform.position + Vector3.up * 0.5f;

            Vector3 delta = (Player.instance.transform.position - thePosition);
            int dir = (delta.x > 0 ? 1 : -1);

            if (turretTransform)
            {
                turretTransform.rotation = Quaternion.Euler(0f, 90f * dir, 0f);
            }

            // Fires only within 1.25 units vertically. Leaving that band re-arms a 0.5 s reaction
            // delay, while the first entry with the initial zero timer fires at once.
            if (Mathf.Abs(delta.y) < 1.25f)
            {
                if (_reactTimer > 0f)
                {
                    _reactTimer -= Time.deltaTime;
                }
                else
                {
                    foreach (ProjectileWeapon w in weapons)
                    {
                        if (w.CanShoot())
                        {
                            w.Shoot();
                        }
                    }
                }
            }
            else
            {
                _reactTimer = 0.5f;
            }
        }

    }
}
