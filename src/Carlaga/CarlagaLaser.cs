/*
 * Moves a single shot in a straight line until it leaves the Carlaga bounds or hits an opposing
 * damageable, and then deactivates it. team 0 shots fly up and hit objects tagged Enemy. Any other
 * team faces down and hits objects tagged Player.
 */
using UnityEngine;
using Selmenex;

namespace Carlaga
{
    public class CarlagaLaser : MonoBehaviour
    {
        public Carlaga carlaga;
        public float speed;
        public int team;

        private SpriteRenderer _spriteRenderer;
        private Vector3 _direction;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            Vector3 pos = transform.localPosition;
            // The bounds check is made against the laser's local position.
            if (pos.x < carlaga.min.x || pos.x > carlaga.max.x || pos.y < carlaga.min.y || pos.y > carlaga.max.y)
                gameObject.SetActive(false);
        }

        private void FixedUpdate()
        {
            transform.localPosition += _direction * speed * Time.fixedDeltaTime;
        }

        public void Fire(Vector3 origin, Vector3 dir)
        {
            transform.localPosition = origin;
            _direction = dir;
            // Only the sprite's facing depends on team. Movement follows _direction, so an angled
            // enemy shot still appears straight down.
            transform.rotation = Quaternion.FromToRotation(Vector3.right, (team == 0) ? Vector3.up : Vector3.down);
            gameObject.SetActive(true);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            IDamageable d = collision.GetComponent<IDamageable>();
            string otherTag = team == 0 ? "Enemy" : "Player";
            // The laser deactivates on its first valid hit, so one shot deals damage once.
            if (d != null && collision.CompareTag(otherTag))
            {
                d.Damage(1, DamageType.Generic);
                gameObject.SetActive(false);
            }
        }
    }
}
