/*
 * Handles the player ship: it reads horizontal input and fire from the system player, shoots
 * player-team lasers on a cooldown, and loses a life when hit or captured, respawning unless lives
 * run out. The respawning flag blocks shooting, damage and capture, but not movement.
 * disableControl lets CarlagaEnemyType3 freeze the ship during a capture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Selmenex;

namespace Carlaga
{
    public class CarlagaPlayer : MonoBehaviour, IDamageable
    {
        public float speed = 1;
        public bool respawning { get; private set; }
        public Carlaga carlaga;
        public AudioClip laser;
        public AudioClip die;

        public bool disableControl;
        public bool invincible;

        private Rewired.Player _controller;
        private float _xAxis = 0;
        private float _shootDelay = 0;
        private SpriteRenderer _spriteRenderer;

        // Start is called before the first frame update
        void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _controller = ReInput.players.SystemPlayer;
        }

        // Update is called once per frame
        void Update()
        {
            if (disableControl)
                return;

            _xAxis = _controller.GetAxis("Horizontal");
            if (!respawning)
            {
                _shootDelay -= Time.deltaTime;
                // While Fire is held, shots repeat every 0.3333 s. Releasing the button resets the
                // delay, so the next press fires at once.
                if (_controller.GetButton("Fire"))
                {
                    if (_shootDelay <= 0)
                    {
                        var laser = carlaga.GetPlayerLaser();
                        // When no laser is returned, nothing fires and the delay stays at or below
                        // zero, so it tries again next frame.
                        if (laser != null)
                        {
                            _shootDelay = 0.3333f;
                            laser.team = 0;
                            laser.Fire(transform.localPosition, Vector2.up);
                            AudioManager.instance.PlayOneShot(this.laser, 1f, 1f);
                        }
                    }
                }
                else
                    _shootDelay = 0;
            }
        }

        private void FixedUpdate()
        {
            if (disableControl)
                return;

            // Inputs within 0.2 of centre are ignored. Beyond that, the ship moves at full speed
            // in the stick's direction, whatever the stick's magnitude.
            if (Mathf.Abs(_xAxis) > 0.2)
            {
                Vector3 pos = transform.localPosition;
                pos.x += Mathf.Sign(_xAxis) * Time.fixedDeltaTime * speed;
                pos.x = Mathf.Clamp(pos.x, carlaga.min.x, carlaga.max.x);
                transform.localPosition = pos;
            }
        }

        Transform IDamageable.transform => transform;

        public void Damage(float amount, DamageType damageType)
        {
            Damage(amount, damageType, false);
        }

        public void Capture()
        {
            // Unlike Damage, this ignores invincible, because the capture calls it while the
            // player is still marked invincible. It also plays no explosion or sound.
            if (respawning)
                return;

            carlaga.lives--;

            // lives is decremented first, so the game ends only when a life is lost at 0 lives. At
            // 0 the player is still on their last ship.
            if (carlaga.lives < 0)
                carlaga.GameOver();
            else
                StartCoroutine(Respawn());
        }

        public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
        {
            if (respawning || (invincible && !ignoreInvincible))
                return;

            carlaga.lives--;
            carlaga.GetSplode().Spawn(transform.position);
            AudioManager.instance.PlayOneShot(this.die, 1f, 1f);
            if (carlaga.lives < 0)
                carlaga.GameOver();
            else
                StartCoroutine(Respawn());
        }

        /// <summary>
        /// Hides the ship for one second, then places it at (0, -4) and flies it up to (0, -2.25)
        /// at the normal speed.
        /// </summary>
        public IEnumerator Respawn()
        {
            respawning = true;
            _spriteRenderer.enabled = false;
            yield return new WaitForSeconds(1);
            _spriteRenderer.enabled = true;
            transform.localPosition = new Vector3(0, -4f);
            Vector3 target = new Vector3(0, -2.25f);
            while (transform.localPosition != target)
            {
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * Time.deltaTime);
                yield return null;
            }
            respawning = false;
        }
    }
}
