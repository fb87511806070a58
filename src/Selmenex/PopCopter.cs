/*
 * Implements an enemy that stays hidden until the player comes within triggerRange horizontally
 * with no terrain in the way. It then pops upward, overshoots, and settles, and afterwards hovers
 * up and down while facing and shooting at the player. Update chooses its phase from two flags:
 * before _triggered it runs detection, between _triggered and _activated it does nothing while
 * PopUp runs, and after _activated it hovers and shoots. The Shoot coroutine sets _shooting, which
 * freezes Update for the length of the shot.
 */
using System.Collections;
using UnityEngine;

namespace Selmenex
{
    public class PopCopter : MonoBehaviour
    {
        public ProjectileStats projectileStats;
        public float popUpSpeed = 7;
        public float hoverSpeed = 3;
        public float triggerRange = 4f;
        public float shootRange = 6f;
        public float warningTime = 0.5f;
        public bool shoot = true;
        [Range(0, 12)] public float maxFlyHeight = 5;
        public float popUpOverShoot;
        public float shootCooldown = 1;
        public GameObject damageBounds;
        public PopCopterMode popCopterMode = PopCopterMode.ToMaxY;
        private Animator _animator;
        private LayerMask _collisionMask, _playerCollisionMask;
        private bool _activated, _movingUp;
        /// <summary>
        /// This is the world-space hover ceiling, fixed in Awake as the spawn height plus
        /// maxFlyHeight, so later changes to maxFlyHeight don't move it.
        /// </summary>
        private float _maxY;                 
        private Vector3 _originalPos;
        private BoxCollider2D _boxCollider2D;
        /// <summary>
        /// This is set the moment PopUp starts, which keeps detection from firing again while the
        /// rise is still running and _activated is false.
        /// </summary>
        private bool _triggered;
        private float _shootTimer;
        private bool _shooting;

        private float _shootWarmUp = 0.2f;
        private float _shootRecovery = 0.5f;
        
        void Awake()
        {
            _animator = GetComponent<Animator>();
            _boxCollider2D = GetComponent<BoxCollider2D>();
            // The collider stays off until PopUp finishes and sets _activated, so the hidden
            // copter has no collision.
            _boxCollider2D.enabled = false;
            _collisionMask = LayerMask.GetMask("Default", "Static");
            _playerCollisionMask = LayerMask.GetMask("Default", "Static", "Player");
            _originalPos = transform.position;
            _maxY = transform.position.y + maxFlyHeight;
        }
        
        void Update()
        {
            // While a shot is in progress the copter neither moves nor counts down its cooldown.
            if (_shooting || !Player.instance)
                return;
            var player = Player.instance;
            var playerPos = player.transform.position;
            
            //check for player proximity
            var distance = playerPos - transform.position;
            var direction = distance.x < 0 ? Vector3.left : Vector3.right;
            var distX = Mathf.Abs(distance.x);
            
            if (_activated)
            {
                //hover
                var speed = hoverSpeed * Time.deltaTime;
                var upDown = _movingUp ? Vector3.up : Vector3.down;

                // Casting from the centre over the step plus half the box height catches terrain
                // that the top or bottom edge would reach this frame.
                var ray = Physics2D.Raycast(transform.position, upDown, speed + _boxCollider2D.bounds.extents.y, _collisionMask);
                if (ray.collider)
                {
                    // The step is shortened so the edge stops flush with the hit, and the
                    // direction reverses. For example, with extents.y 0.5 and a hit at 0.6, the
                    // step becomes 0.1.
                    speed = ray.distance - _boxCollider2D.bounds.extents.y;
                    _movingUp = !_movingUp;
                }
                transform.position += upDown * speed;
                // Above the ceiling the copter only turns downward, so it can sit up to one step
                // above _maxY.
                if (transform.position.y > _maxY)
                    _movingUp = false;
                
                //rotation
                if(playerPos.x < transform.position.x)
                    transform.rotation = Constants.flippedFacing;
                else
                    transform.rotation = Quaternion.identity;
                
                if (shoot)
                {
                    // During cooldown the method returns here, after hover and facing have already
                    // run this frame.
                    if (_shootTimer > 0)
                    {
                        _shootTimer -= Time.deltaTime;
                        return;
                    }

                    // The copter fires only when the player is within shootRange horizontally and
                    // the player's weapon is within 0.25 units vertically. A ray then confirms
                    // that the first collider hit on the mask is tagged Player, so terrain in
                    // between blocks the shot.
                    if (distX <= shootRange &&
                        Mathf.Abs(transform.position.y - player.weapon.transform.position.y) < 0.25f)
                    {
                        //is player in range, try a ray
                        var hit = Physics2D.Raycast(transform.position, direction, shootRange, _playerCollisionMask);
                        if (hit.collider && hit.transform.CompareTag("Player"))
                        {
                            StartCoroutine(Shoot(direction));
                        }
                    } 
                }
            }
            else if(!_triggered)
            {
                // Detection runs only before the first trigger, and only when the player is within
                // triggerRange horizontally.
                if(distX > triggerRange)
                    return;
                
                //check for terrain between me and player
                var ray = Physics2D.Raycast(transform.position, Vector3.up, distance.y, _collisionMask);
                if(ray.collider)
                    return;

                // The second ray runs horizontally at the player's height toward the player, so a
                // wall on the player's row also prevents triggering.
                var ray2 = Physics2D.Raycast(new Vector3(transform.position.x, playerPos.y), direction, triggerRange, _collisionMask);
                if(ray2.collider)
                    return;

                // In ToPlayerY mode the copter rises by the vertical offset to the player; in
                // ToMaxY mode it rises the full maxFlyHeight. Any other mode starts nothing, and
                // detection repeats next frame.
                switch (popCopterMode)
                {
                    case PopCopterMode.ToPlayerY:
                        StartCoroutine(PopUp(distance.y, popUpOverShoot));
                        break;
                    case PopCopterMode.ToMaxY:
                        StartCoroutine(PopUp(maxFlyHeight, popUpOverShoot));
                        break;
                }
            }
        }

        IEnumerator Shoot(Vector3 direction)
        {
            _shooting = true;
            // The cooldown doesn't tick while _shooting freezes Update, so it runs in full after
            // recovery. With the defaults, projectiles leave at least 0.5 + 1 + 0.2 = 1.7 s apart.
            _shootTimer = shootCooldown;
            // The projectile spawns at the side edge of the collider that faces the player.
            var shootPos = transform.position + direction * _boxCollider2D.bounds.extents.x;
            _animator.Play("Shoot");
            yield return new WaitForSeconds(_shootWarmUp);
            ProjectileManager.instance.Shoot(projectileStats, shootPos, direction);
            yield return new WaitForSeconds(_shootRecovery);
            _shooting = false;
        }
        
        IEnumerator PopUp(float height, float overShoot)
        {
            _triggered = true;
            _animator.Play("Triggered");
            yield return new WaitForSeconds(warningTime);
            var originalPosition = transform.position;
            // The copter rises straight up by height, continues past that point by overShoot, and
            // then drops back to target.
            var target = originalPosition + Vector3.up * height;
            var overShootTarget = target + Vector3.up * overShoot;
            var timer = 0f;

            // The duration is total distance over popUpSpeed. For example, height 5, overShoot 1
            // and speed 7 give about 0.86 s.
            var time = (height + overShoot) / popUpSpeed;
            
            damageBounds.SetActive(true);
            _animator.Play("Appear");
            while (timer < time)
            {
                timer += Time.deltaTime;
                // Clamping makes the final eased sample exactly 1, so the copter ends on
                // overShootTarget.
                if (timer > time)
                    timer = time;

                var trueValue = TweenTools.SmoothStop(timer / time);
                transform.position = Vector3.Lerp(originalPosition, overShootTarget, trueValue);
                yield return null;
            }
            transform.position = overShootTarget;
            var velocity = 0f;
            // The copter falls back with speed growing by the magnitude of the 2D physics gravity.
            // MoveTowards can't pass target, so the loop ends exactly at target.y, and it is
            // skipped entirely when overShoot is 0.
            while (transform.position.y > target.y)
            {
                velocity += Mathf.Abs(Physics2D.gravity.y) * Time.deltaTime;
                transform.position = Vector3.MoveTowards(transform.position, target, velocity * Time.deltaTime);
                yield return null;
            }

            _boxCollider2D.enabled = true;
            _activated = true;
        }
        
        void OnDrawGizmosSelected()
        {
            if (!Application.isPlaying)
            {
                // In edit mode the gizmo follows the object; in play mode it stays at the spawn
                // point recorded in Awake.
                _originalPos = transform.position;
            }
            var p = _originalPos;
            p.y += maxFlyHeight;
            // A white tick marks the hover ceiling, red lines mark the trigger range on both sides
            // up to that height, and a green tick above marks the overshoot peak.
            Debug.DrawLine(p + Vector3.left * 0.25f, p + Vector3.right * 0.25f);
            Debug.DrawLine(_originalPos + Vector3.left * triggerRange, p + Vector3.left * triggerRange, Color.red);
            Debug.DrawLine(_originalPos + Vector3.right * triggerRange, p + Vector3.right * triggerRange, Color.red);
            
            p.y += popUpOverShoot;
            Debug.DrawLine(p + Vector3.left * 0.25f, p + Vector3.right * 0.25f, Color.green);
        }
    }
}
