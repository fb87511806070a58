/*
 * Trigger area that damages the player and Breakable-tagged objects, either once on entry or
 * continuously. With perSecond off, entry deals damage once. With perSecond on, damage is scaled
 * by frame time: Breakable objects take it in OnTriggerStay2D, and the player takes it in Update
 * through an overlap query on the Player layer. In both modes, destroyScrap recycles Scrap on any
 * entering collider.
 */
using UnityEngine;

namespace Selmenex
{
    public class DamagePlayerTrigger : MonoBehaviour
    {
        public float damage = 1f;
        public DamageType damageType;
        public bool perSecond;
        public bool destroyScrap;

        Collider2D _collider2D;
        ContactFilter2D _contactFilter2D;
        /// <summary>
        /// Has one slot, so only the first Player-layer overlap the query returns is compared with
        /// the player's collider.
        /// </summary>
        Collider2D[] _results = new Collider2D[1];

        private void Awake()
        {
            _collider2D = GetComponent<Collider2D>();
            _contactFilter2D = new ContactFilter2D();
            _contactFilter2D.useLayerMask = true;
            _contactFilter2D.layerMask = LayerMask.GetMask("Player");
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (destroyScrap)
            {
                Scrap scrap = collision.GetComponentInChildren<Scrap>();
                if (scrap)
                {
                    scrap.Recycle();
                }
            }

            if (perSecond)
            {
                return;
            }

            if (collision.CompareTag("Player"))
            {
                collision.GetComponent<Player>().Damage(damage, damageType);
            }
            else if (collision.CompareTag("Breakable"))
            {
                collision.GetComponent<IDamageable>().Damage(damage, damageType);
            }
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            if (!perSecond)
            {
                return;
            }

            if (collision.CompareTag("Breakable"))
            {
                collision.GetComponent<IDamageable>().Damage(damage * Time.deltaTime, damageType, true);
            }
        }

        private void Update()
        {
            if(perSecond && _collider2D && Player.instance)
            {
                // Cleared each frame so a hit from an earlier frame isn't read again when nothing
                // overlaps now.
                _results[0] = null;
                Physics2D.OverlapCollider(_collider2D, _contactFilter2D, _results);

                if(_results[0] == Player.instance.collider)
                {
                    Player.instance.Damage(damage * Time.deltaTime, damageType, true);
                }
            }
        }
    }
}
