/*
 * Damages the player on first contact and again on every physics step the contact lasts, so the
 * damage adds up per step rather than per second. With destroyScrap set, any Scrap found under a
 * colliding object is recycled, whatever its tag.
 */
using UnityEngine;

namespace Selmenex
{
    public class DamagePlayerOnCollision : MonoBehaviour
    {
        public float damage = 1f;
        public DamageType damageType;

        public bool destroyScrap;

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.collider.CompareTag("Player"))
            {
                Player.instance.Damage(damage, damageType);
            }

            if (!destroyScrap)
            {
                return;
            }

            Scrap scrap = collision.collider.GetComponentInChildren<Scrap>();

            if (scrap)
            {
                scrap.Recycle();
            }
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            if (collision.collider.CompareTag("Player"))
            {
                Player.instance.Damage(damage, damageType);
            }
        }
    }

}
