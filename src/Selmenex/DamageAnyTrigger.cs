/*
 * Damages IDamageable colliders either once when they enter or steadily while they stay inside;
 * perSecond picks the mode. ignorePlayer skips objects tagged Player in both cases, and
 * destroyScrap recycles Scrap found under entering objects.
 */
using UnityEngine;

namespace Selmenex
{
    public class DamageAnyTrigger : MonoBehaviour
    {
        public float damage = 1f;

        public DamageType damageType;

        public bool perSecond;

        public bool ignorePlayer;
        public bool ignoreInvincible;

        public bool destroyScrap;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (ignorePlayer && collision.CompareTag("Player"))
            {
                return;
            }

            IDamageable dmg = collision.GetComponent<IDamageable>();

            if (dmg != null && !perSecond)
            {
                dmg.Damage(damage, damageType, ignoreInvincible);
            }

            if (destroyScrap)
            {
                Scrap s = collision.GetComponentInChildren<Scrap>();
                if (s)
                    s.Recycle();
            }
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            if (ignorePlayer && collision.CompareTag("Player"))
            {
                return;
            }

            IDamageable dmg = collision.GetComponent<IDamageable>();

            if (dmg != null && perSecond)
            {
                // Scaling by the fixed timestep makes damage add up to about damage per second.
                // This path always passes true for ignoreInvincible, whatever the field holds.
                dmg.Damage(damage * Time.fixedDeltaTime, damageType, true);
            }
        }
    }
}
