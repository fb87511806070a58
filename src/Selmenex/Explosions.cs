/*
 * Spawns a fixed number of explosion prefabs at random points over a collider after StartSploding
 * is called, then raises onFinish and optionally destroys itself. Update places each explosion in
 * a circle around the collider's center, with a radius of half the collider's width, and waits
 * time / amount between spawns.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    public class Explosions : MonoBehaviour
    {
        public float time;
        public int amount;
        public GameObject explosion;
        public UnityEvent onFinish;
        public bool destroyOnFinish;
        public bool irregular;
        public Collider2D altCollider;

        Collider2D _collider2D;
        float _timer = 0;
        float _expTimer;
        int _explosions;
        bool _on;
        float _intervalMod;

        private void Awake()
        {
            // altCollider, when set, takes the place of this object's own collider.
            if(altCollider)
            {
                _collider2D = altCollider;
                return;
            }

            _collider2D = GetComponent<Collider2D>();
        }

        private void Update()
        {
            if (!_on) return;

            _timer += Time.deltaTime;

            if(_expTimer > 0)
            {
                _expTimer -= Time.deltaTime;
            }
            else
            {
                // Summon explosion (sigh)
                _explosions++;
                Vector3 pos = _collider2D.bounds.center + (Vector3)(Random.insideUnitCircle * _collider2D.bounds.size.x * 0.5f);
                Instantiate(explosion, pos, Quaternion.identity);

                // Example: time 2 and amount 4 give 0.5 seconds between explosions.
                float intervalTime = time / amount;
                if(irregular)
                {
                    // Irregular spacing pairs the intervals: even counts draw a random factor, and
                    // the following odd count uses 2 minus that factor, so each pair averages the
                    // base interval. Example: a factor of 0.5 gives 0.25 s, then 1.5 gives 0.75 s.
                    // The first explosion mirrors whatever factor is left over, which is 0 on a
                    // first run, so the first interval is double the base.
                    if(_explosions % 2 == 0)
                    {
                        _intervalMod = Random.Range(0.125f, 1.5f);
                    } else
                    {
                        _intervalMod = 1 + (1 - _intervalMod);
                    }

                    intervalTime *= _intervalMod;
                }

                _expTimer = intervalTime;
            }

            // Checked right after the last spawn in the same frame, so no wait follows the final
            // explosion.
            if(_explosions==amount)
            {
                _on = false;
                onFinish?.Invoke();
                if(destroyOnFinish)
                {
                    Destroy(gameObject);
                }
            }
        }

        public void StartSploding()
        {
            // Resetting _expTimer to 0 makes the first explosion spawn on the next Update.
            _on = true;
            _explosions = 0;
            _timer = 0;
            _expTimer = 0;
        }
    }
}
