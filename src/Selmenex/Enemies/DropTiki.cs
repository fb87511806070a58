/*
 * Controls an enemy that slides between the two points of a TriggeredPlatform and fires four shots
 * at the spot where the player stood when the burst began. Move sets needToShoot when it starts
 * from point 0, and Shoot clears the flag and runs the burst. On death it shows a crying sprite,
 * sets the platform speed to 1 and blinks its tear until the object is destroyed.
 */
using UnityEngine;
using Selmenex;
using System.Collections;

namespace Selmenex.Enemies
{
    public class DropTiki : MonoBehaviour
    {
        public ProjectileStats stats;
        public SimpleAnimation shoot;
        public SpriteRenderer tear;
        public Sprite crySprite;
        public TriggeredPlatform mover;
        public Transform shootPoint;
        public AudioClip shootSound;
        public AudioClip moveSound;
        public bool needToShoot;
        private Enemy _enemy;

        private SimpleAnimator _simpleAnimator;
        
        
        public float health => _enemy.health;

        public int currentPosition
        {
            get
            {
                // Reports whichever platform point is nearer; a tie counts as point 1.
                float dist0 = Vector3.Distance(mover.transform.position, mover.points[0].position);
                float dist1 = Vector3.Distance(mover.transform.position, mover.points[1].position);

                return dist0 < dist1 ? 0 : 1;
            }
        }

        public bool exposed
        {
            get
            {
                float dist = Vector3.Distance(mover.transform.position, mover.points[1].position);

                return dist < 0.125f;
            }
        }

        private void Awake()
        {
            _enemy = GetComponent<Enemy>();
            _enemy.onDeath.AddListener(OnDeath);

            _simpleAnimator = GetComponentInChildren<SimpleAnimator>();
        }

        public void OnDeath()
        {
            _simpleAnimator.enabled = false;
            _simpleAnimator.sprite.sprite = crySprite;
            mover.speed = 1f;
            // Stops any running burst before the blink loop starts.
            StopAllCoroutines();
            StartCoroutine(DeathRoutine());
        }

        public IEnumerator DeathRoutine()
        {
            // The loop runs until the GameObject is destroyed, toggling the tear every 0.125 s.
            while (gameObject)
            {
                tear.enabled = !tear.enabled;

                yield return new WaitForSeconds(0.125f);
            }
        }

        // This function is called on beat in the shooting animation
        public void Move()
        {
            if (currentPosition == 0)
                needToShoot = true;

            mover.TriggerMovement();
            AudioManager.PlayClip(moveSound);
        }

        // This function is called at the shooting animation's last frame
        public void Shoot()
        {
            needToShoot = false;
            StartCoroutine(ShootRoutine());
        }

        private IEnumerator ShootRoutine()
        {
            // The gap between shots comes from BPM divided by 960. The target is captured once, so
            // all four shots aim at the same point even if the player moves.
            float delay = (float)(MusicManager.instance.BPM / 960);
            Vector3 target = Player.instance.transform.position + Vector3.up * 0.5f;
            
            // Face Animation loop
            _simpleAnimator.reverse = false;
            _simpleAnimator.simpleAnimation = shoot;
            _simpleAnimator.ResetAndSetFrame();

            delay -= 0.0625f; // Offesting for the animation
            yield return new WaitForSeconds(0.25f);
            // There are three waits for four shots and none after the last, so the reverse
            // animation starts right after the fourth shot.
            for (int i = 0; i < 4; i++)
            {
                Vector3 direction = target - shootPoint.position;
                AudioManager.PlayClip(shootSound);
                ProjectileManager.instance.Shoot(stats, shootPoint.position, direction);
                if (i < 3)
                    yield return new WaitForSeconds(delay);
                
            }
            
            // Do the half animation loop
            _simpleAnimator.reverse = true;
            _simpleAnimator.ResetAndSetFrame();
        }

    }
}
