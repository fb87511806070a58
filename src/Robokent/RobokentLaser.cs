using Selmenex;
using UnityEngine;

namespace Robokent
{
    /// <summary>
    /// Pooled player shot: flies along one of the eight stick directions and hits "Enemy"-tagged
    /// objects.
    /// </summary>
    public class RobokentLaser : MonoBehaviour
    {
        public Robotkent2084 robokent2084;
        public float speed = 8f;

        private Vector3 _direction;

        private void Update()
        {
            Vector3 pos = transform.localPosition;
            // Shots leaving the arena go back to the pool by deactivating.
            if (pos.x < robokent2084.min.x || pos.x > robokent2084.max.x || pos.y < robokent2084.min.y || pos.y > robokent2084.max.y)
                gameObject.SetActive(false);
        }

        private void FixedUpdate()
        {
            transform.localPosition += _direction * speed * Time.fixedDeltaTime;
        }

        public void Fire(Vector3 origin, StickDir dir)
        {
            transform.localPosition = origin;
            // Normalized, so diagonal shots are no faster than straight ones.
            _direction = Robotkent2084.StickDirToVectorDir(dir, true);
            // The sprite points along +x.
            transform.rotation = Quaternion.FromToRotation(Vector3.right, _direction);
            gameObject.SetActive(true);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            IDamageable d = collision.GetComponent<IDamageable>();
            if (d != null && collision.CompareTag("Enemy"))
            {
                d.Damage(1, DamageType.Generic);
                gameObject.SetActive(false);
            }
        }
    }
}
