/*
 * Implements a reusable projectile. Shoot configures an instance from a ProjectileStats (layer,
 * scale, heading, collider outline taken from the sprite, and animation) and activates it. Update
 * then counts down lifeSpan and places the projectile each frame on a closed-form path from its
 * origin. A trigger hit damages a target whose tag matches the shooting team, and Recycle
 * deactivates the object. Penetrating shots keep a list of targets already damaged, so each target
 * takes damage only once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class Projectile : MonoBehaviour
    {
        private Vector3 _direction = Vector3.right;
        private SimpleAnimator _simpleAnimator;
        private bool _shooting;
        private ProjectileStats _stats;
        private float _lifeSpan;
        private Vector3 _origin;
        private float _speed;
        /// <summary>
        /// This holds the targets already damaged by the current shot; Shoot clears it so a reused
        /// instance starts fresh.
        /// </summary>
        private List<IDamageable> _penetrated = new List<IDamageable>();
        private Rigidbody2D _rigidbody2D;
        private PolygonCollider2D _collider2D;

        void Awake()
        {
            _simpleAnimator = GetComponentInChildren<SimpleAnimator>();
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _collider2D = GetComponent<PolygonCollider2D>();
        }

        public virtual void Shoot(ProjectileStats stats, Vector3 origin, Vector3 direction)
        {
            _stats = stats;
            _penetrated.Clear();
            gameObject.SetActive(true);
            // The origin is kept because Move computes every position from it rather than adding
            // per-frame steps.
            _origin = transform.position = origin;  
            _speed = _stats.speed;
            transform.localScale = Vector3.one * _stats.scale;
            switch (stats.team)
            {
                case ProjectileSource.Player:
                    gameObject.layer = LayerMask.NameToLayer("PlayerFire");
                    gameObject.tag = "PlayerFire";
                    break;
                case ProjectileSource.Enemy:
                    gameObject.layer = LayerMask.NameToLayer("EnemyFire");
                    break;
            }
            
            _direction = direction.normalized;
            // The projectile is rotated so its local right axis points along the flight direction.
            transform.rotation = Quaternion.FromToRotation(Vector3.right, direction);
            
            if (stats.animation != null)
            {
                //collider
                if (_collider2D)
                {
                    // The collider outline is replaced by the first physics shape of the first
                    // animation frame. If that sprite has no shape, the previous points stay.
                    var sprite = stats.animation.sprites[0];
                    var points = new List<Vector2>();
                    if (sprite.GetPhysicsShape(0, points) > 0)
                    {
                        _collider2D.points = points.ToArray();
                    }
                }
                
                _simpleAnimator.simpleAnimation = stats.animation;
                _simpleAnimator.ResetAndSetFrame();
            }
            _lifeSpan = stats.lifeSpan;
            _shooting = true;
        }
        
        protected virtual void Update()
        {
            if (_shooting)
            {
                _lifeSpan -= Time.deltaTime;

                // Move multiplies the current _speed by the whole elapsed time. For example, a
                // shot whose speed has risen from 10 to 12 after 1 s is placed 12 units out, not
                // 11.
                if (_stats.acceleration != 0)
                {
                    _speed += _stats.acceleration * Time.deltaTime;
                }
                
                Move();
            }

            // This check runs even when the projectile isn't shooting. An instance that was never
            // shot has _lifeSpan 0, so it recycles on its first Update.
            if (CheckShouldDestroy())
            {
                Recycle();
            }
        }

        protected virtual void Move()
        {
            // Elapsed time since firing is derived from the remaining lifespan.
            var time = _stats.lifeSpan - _lifeSpan;
            // The position is origin + direction·speed·t, minus ½·gravity·t² on Y. For example,
            // speed 10, gravity 4 and t = 0.5 give 5 units forward and 0.5 down.
            var targetPos = _origin + _direction * _speed * time + Vector3.down * _stats.gravity * 0.5f * time * time;
            targetPos.z = 0;
            
            if (_stats.sin > 0)
            {
                // The path weaves one full sine cycle per second with amplitude sin, applied
                // perpendicular to the direction in the XY plane.
                var sinM = Mathf.Sin(time * Mathf.PI * 2f) * _stats.sin;              
                targetPos += Vector3.Cross(_direction, Vector3.forward) * sinM;
            }
            
            // When a Rigidbody2D is present the move also goes through MovePosition; the transform
            // is set directly in either case.
            if (_rigidbody2D)
            {
                _rigidbody2D.MovePosition(targetPos);
            }
            transform.position = targetPos;
        }
        
        protected virtual bool CheckShouldDestroy()
        {
            return _lifeSpan <= 0;
        }

        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            // Trigger colliders are ignored, so the projectile reacts only to solid colliders.
            if (other.isTrigger)
                return;
            
            var damageable = other.GetComponent<IDamageable>();
            if (damageable != null)
            {
                // Without penetration, every damageable hit is considered. With penetration,
                // targets already in the list are skipped.
                if (_stats.penetration <= 0 || !_penetrated.Contains(damageable))
                {
                    switch (_stats.team)
                    {
                        case ProjectileSource.Player:
                            if (other.CompareTag("Enemy") || other.CompareTag("Breakable"))
                            {
                                damageable.Damage(_stats.damage, _stats.damageType);
                                if (_stats.penetration > 0)
                                {
                                    _penetrated.Add(damageable);
                                }
                            }
                            break;
                        case ProjectileSource.Enemy:
                            if (other.CompareTag("Player"))
                            {
                                damageable.Damage(_stats.damage, _stats.damageType);
                                if (_stats.penetration > 0)
                                {
                                    _penetrated.Add(damageable);
                                }
                            }
                            break;
                    }
                }
                
                // The projectile keeps flying while penetration remains. With penetration 2 it
                // survives the first two damaged targets and is recycled on the third, once the
                // count reaches 3. Hitting a ShootTrigger ends it regardless, and a damageable
                // with a non-matching tag is passed through.
                if (_stats.penetration > 0 &&  _penetrated.Count <= _stats.penetration  
                && !damageable.transform.GetComponent<ShootTrigger>())
                    return;
            }

            // A solid that isn't damageable ends the shot here, as does a damageable once
            // penetration is zero or used up. The optional hit effect spawns first.
            if (_stats.spawnOnHit)
            {
                Instantiate(_stats.spawnOnHit, transform.position, Quaternion.identity);
            }
            Recycle();
        }

        public void Recycle()
        {
            _shooting = false;
            gameObject.SetActive(false);
        }
    }
}
