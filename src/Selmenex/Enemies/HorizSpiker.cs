/*
 * Makes a Tank-driven enemy charge when it sees the player ahead. A forward raycast spots the
 * player, a timer keeps the charge going for a minimum time, and speed and animation rate ease
 * between the normal and charge values.
 */
using UnityEngine;

namespace Selmenex.Enemies
{
    public class HorizSpiker : MonoBehaviour
    {
        public float defaultSpeed = 1f;
        public float chargeSpeed = 3f;
        public float accelerationSpeed = 3f;
        public float chargeRange = 5f;
        public float minChargeTime = 2f;
        public SimpleAnimation defaultAnim, chargeAnim;

        private SimpleAnimator _animator;
        private Tank _tank;
        private LayerMask _layerMask;
        private float _chargeTimer, _maxFPS;

        private void Awake()
        {
            _animator = GetComponent<SimpleAnimator>();
            _tank = GetComponent<Tank>();
            _layerMask = LayerMask.GetMask("Default", "Player", "Static");
            // Animation rate scales from 12 fps by the speed ratio, e.g. speeds of 1 and 3 give 36
            // fps at full charge.
            _maxFPS = 12f * (chargeSpeed / defaultSpeed);
        }

        private void Update()
        {
            Vector3 dir = transform.right * _tank.direction;

            // The ray follows the current travel direction; walls on these layers block it, and
            // only a first hit tagged Player refreshes the charge.
            RaycastHit2D hit = Physics2D.Raycast(transform.position, dir, chargeRange, _layerMask);
            if (hit.collider && hit.collider.CompareTag("Player"))
            {
                _chargeTimer = minChargeTime;
            }

            if (_chargeTimer > 0f)
            {
                _chargeTimer -= Time.deltaTime;
                if  (_tank.speed != chargeSpeed)
                {
                    // Frame rate follows progress between the two speeds, e.g. speed 2 on a 1 to 3
                    // range gives 24 fps. It is computed before the speed step, so it lags by one
                    // frame.
                    _animator.fps = Mathf.Lerp(12f, _maxFPS, (_tank.speed - defaultSpeed) / (chargeSpeed - defaultSpeed));
                    _tank.speed = Mathf.MoveTowards(_tank.speed, chargeSpeed, accelerationSpeed * Time.deltaTime);
                }
                if (_animator.simpleAnimation != chargeAnim)
                {
                    _animator.simpleAnimation = chargeAnim;
                    _animator.ResetAndSetFrame();
                }
            }
            else
            {
                if (_tank.speed != defaultSpeed)
                {
                    _animator.fps = Mathf.Lerp(12f, _maxFPS, (_tank.speed - defaultSpeed) / (chargeSpeed - defaultSpeed));
                    // The same easing runs in reverse once the charge timer runs out.
                    _tank.speed = Mathf.MoveTowards(_tank.speed, defaultSpeed, accelerationSpeed * Time.deltaTime);
                }
                if (_animator.simpleAnimation != defaultAnim)
                {
                    _animator.simpleAnimation = defaultAnim;
                    _animator.ResetAndSetFrame();
                }
            }
        }
    }
}
