/*
 * Acts as a pickup that refills the player's double jump on contact, then hides itself for
 * rechargeTime seconds before it can be used again. OnTriggerEnter2D starts the cooldown, and
 * Update counts it down and shows the sprite again once it reaches zero.
 */
using UnityEngine;
using Selmenex.UI;

namespace Selmenex
{
    public class DoubleJumpRecharge : MonoBehaviour
    {
        public float rechargeTime = 3;

        public AudioClip collectSound;

        private SpriteRenderer _spriteRenderer;
        private float _rechargeTimer;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        private void Update()
        {
            if(_rechargeTimer > 0)
            {
                _rechargeTimer -= Time.deltaTime;
            } else
            {
                // Runs every frame once the cooldown has ended, so the sprite reappears as soon as
                // the timer drops to zero or below.
                _spriteRenderer.enabled = true;
            }
            
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Touches during the cooldown are ignored.
            if(_rechargeTimer > 0)
            {
                return;
            }

            if (collision.CompareTag("Player"))
            {
                collision.GetComponent<Player>().RechargeDoubleJump();
                _rechargeTimer = rechargeTime;
                _spriteRenderer.enabled = false;

                if(AudioManager.instance)
                {
                    AudioManager.instance.PlayOneShot(collectSound, 1f, 1f);
                }
            }
        }
    }
}
