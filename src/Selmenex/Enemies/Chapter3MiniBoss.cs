/*
 * Fires at the player in a repeating cycle of three single volleys followed by one triple volley,
 * each preceded by an Alarm and then a Shoot animation. Update picks the next volley and sets the
 * cooldown, while _inCoroutine pauses both the choice and the countdown until the running volley
 * ends. The gravity flag switches every shot between lobbed projectile-motion shots and straight
 * shots along transform.right.
 */
using UnityEngine;
using Selmenex;
using System.Collections;

namespace Selmenex.Enemies
{
    public class Chapter3MiniBoss : MonoBehaviour
    {
        public ProjectileStats pStats;
        public Transform shootOrigin;
        public float shoot3Spacing = 2f;
        public float shoot3Offset = -3f;
        public bool gravity = true;
        public float shootWait = 2f;
        public float shoot3Wait = 4f;

        private Collider2D _collider2D;
        private float _timer;
        private int _shotsCounter = 0;
        private Animator _animator;
        private Vector3 _playerPos;
        private bool _inCoroutine;
        
        private void Awake()
        {
            // Cache components
            _collider2D = GetComponent<Collider2D>();
            _animator = GetComponent<Animator>();
        }

        private void Update()
        {
            // PLayer feet position will be default target
            _playerPos = Player.instance.transform.position + Vector3.up * 0.25f;
            
            // Returning here means the cooldown only counts after a volley ends. A default single
            // volley lasts about 2.14 s (0.72 + 0.5 + 0.92), and then shootWait adds 2 s more.
            if (_inCoroutine)
                return;

            if (_timer > 0)
            {
                _timer -= Time.deltaTime;
                return;
            }

            // The counter reads 0, 1 and 2 on the three single volleys, climbing to 3. On the
            // fourth pass it is 3, so it resets and the triple fires.
            if (_shotsCounter >= 3)
            {
                _shotsCounter = 0;
                StartCoroutine(ShootThree());
                _timer = shoot3Wait;
            }
            else
            {
                _shotsCounter++;
                StartCoroutine(ShootOne());
                _timer = shootWait;
            }
        }

        private IEnumerator ShootOne()
        {
            // The coroutine's first step runs inside StartCoroutine, so the very next Update
            // already sees this flag.
            _inCoroutine = true;
            
            _animator.Play("Alarm");
            yield return new WaitForSeconds(6.5f / 9f);
            
            _animator.Play("Shoot");
            yield return new WaitForSeconds(0.5f);
            
            if (gravity){
                // && binds tighter than ||, and || short-circuits. When the player is within 1.5
                // units of the collider's horizontal span, the aimed lob is never tried. The
                // fallback shot then targets 2 units ahead and shoot3Offset units vertically. The
                // fallback also fires whenever the aimed call returns false.
                if (_playerPos.x < _collider2D.bounds.max.x + 1.5f && _playerPos.x > _collider2D.bounds.min.x - 1.5f || 
                    !ProjectileManager.instance.ProjectileMotionShoot( pStats, shootOrigin.position, _playerPos )){
                    
                    Vector3 target = shootOrigin.position + transform.right * 2f;
                    target.y += shoot3Offset;
                    ProjectileManager.instance.ProjectileMotionShoot(pStats, shootOrigin.position, target);
                }
            }
            else
                ProjectileManager.instance.Shoot(pStats, shootOrigin.position, transform.right);
                

            yield return new WaitForSeconds(5.5f / 6);
            _inCoroutine = false;
        }

        private IEnumerator ShootThree()
        {
            _inCoroutine = true;

            if (gravity)
            {
                _animator.Play("Alarm");
                yield return new WaitForSeconds(2.1666666666666666f);
                
                _animator.Play("Shoot");
                yield return new WaitForSeconds(0.5f);
                
                for(int i = 0; i < 3; i++){
                    // With defaults, the three lobs target 2, 4 and 6 units ahead along
                    // transform.right, all 3 units below the shoot origin.
                    Vector3 target = shootOrigin.position + transform.right * (i+1) * shoot3Spacing;
                    target.y += shoot3Offset;
                    ProjectileManager.instance.ProjectileMotionShoot( pStats, shootOrigin.position, target );
                }
                
            }
            else
            {
                for(int i = 0; i < 3; i++){
                    _animator.Play("Alarm");
                    yield return new WaitForSeconds(6.5f / 9f);
                    _animator.Play("Shoot");
                    yield return new WaitForSeconds(0.5f);
                    ProjectileManager.instance.Shoot(pStats, shootOrigin.position, transform.right);
                }
            }
            
            yield return new WaitForSeconds(5.5f/6);
            _inCoroutine = false;
        }
    }
}
