/*
 * Fires a ProjectileStats through ProjectileManager from this transform, either as a single shot
 * or as a spread across an arc. Each shot starts a cooldown that Update counts down, and it can
 * also play particles and a sound. CanShoot refuses while the component is disabled, while cooling
 * down, or when no active player exists; Shoot(true) bypasses those checks. With autoFire on,
 * Update fires as soon as the timer drops to zero or below.
 */
using UnityEngine;

namespace Selmenex
{/// <summary>
 /// Used to wrap around the representation of a ProjectileStats, makes it a bit more usable/switchable
 /// </summary>
    public class ProjectileWeapon : MonoBehaviour
    {
        public ProjectileStats stats;
        public float shotDelay = 0.3f;
        public ParticleSystem shotParticles;
        public AudioClip shootSound;
        public bool shootRight;
        public bool autoFire;
        
        [Range(1, 99)]
        public int arcShots = 1;
        [Range(0, 360)]
        public float fireArc;
        private float _shotTimer;
        /// <summary>
        /// This is the fraction of the cooldown remaining. For example, 0.15 s left of a 0.3 s
        /// delay gives 0.5.
        /// </summary>
        public float shotDelayRatio => _shotTimer / shotDelay;

        public virtual void Shoot()
        {
            Shoot(false);
        }
        
        public virtual void Shoot(bool force)
        {
            if (CanShoot() || force)
            {
                // When shootRight is set the weapon fires along its local right axis; otherwise it
                // fires along local forward.
                var dir = shootRight ? transform.right : transform.forward;
                
                // An arc spread needs both a positive angle and more than one shot; otherwise a
                // single straight shot is fired.
                if (fireArc > 0 && arcShots > 1)
                {
                    ProjectileManager.instance.ArcShoot(stats, transform.position, dir, arcShots, fireArc);
                }
                else
                {
                    ProjectileManager.instance.Shoot(stats, transform.position, dir);
                }
                
                if (shotParticles)
                {
                    // Stopping before playing restarts the effect even if it is still running.
                    shotParticles.Stop();
                    shotParticles.Play();
                }

                // Forced shots start the cooldown too.
                _shotTimer = shotDelay;
                
                if (shootSound)
                {
                    AudioManager.PlayClipAtPoint(shootSound, transform.position);
                }
            }
        }

        protected virtual void Update()
        {
            if (_shotTimer > 0)
            {
                _shotTimer -= Time.deltaTime;
            }
            else
            {
                if (autoFire)
                {
                    Shoot();
                }
            }
        }

        public virtual bool CanShoot()
        {
            // A missing or inactive player blocks firing even for weapons that don't belong to the
            // player, such as autoFire turrets.
            if (!enabled || _shotTimer > 0 || !Player.instance || !Player.instance.gameObject.activeInHierarchy)
                return false;

            return true;
        }

        public virtual void ResetTimer()
        {
            _shotTimer = 0;
        }

        public void SetAutoFire(bool on)
        {
            autoFire = on;
        }
    }
}
