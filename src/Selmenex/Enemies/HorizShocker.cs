/*
 * Switches a Tank between a shocking mode and a normal mode on numbered enemy note events. Awake
 * subscribes ShockStart to one of the Tank's four note events and ShockEnd to another. Each of
 * these swaps animations and sets the Tank's speed to 4 or 1. Update fades the shock sound in
 * while shocking and visible, and fades it out otherwise.
 */
using UnityEngine;
using UnityEngine.Events;
using Selmenex;

namespace Selmenex.Enemies
{
    public class HorizShocker : MonoBehaviour
    {
        public int note;
        public int duration = 1;
        public SimpleAnimation defaultAnim;
        public SimpleAnimation shockAnim;
        public AudioClip shockStartSound;
        private Animator _shockAnimator;
        private Tank _tank;
        private SimpleAnimator _simpleAnimator;
        private AudioSource _shockSound;
        private bool _shocking;

        private void Awake()
        {
            _shockAnimator = GetComponentInChildren<Animator>();
            _simpleAnimator = GetComponentInChildren<SimpleAnimator>();
            _shockSound = GetComponentInChildren<AudioSource>();
            _tank = GetComponent<Tank>();

            // note % 4 picks the start event, with 0 meaning onEnemyNote01. A negative note gives
            // a negative remainder that matches no case, so no listener is added.
            switch (note % 4)
            {
                case 0:
                    _tank.onEnemyNote01.AddListener(ShockStart);
                    break;
                case 1:
                    _tank.onEnemyNote02.AddListener(ShockStart);
                    break;
                case 2:
                    _tank.onEnemyNote03.AddListener(ShockStart);
                    break;
                case 3:
                    _tank.onEnemyNote04.AddListener(ShockStart);
                    break;
            }

            // The end event lies duration notes later and wraps at four: note 3 with duration 2
            // ends on (3 + 2) % 4 = 1, which is onEnemyNote02.
            switch ((note + duration) % 4)
            {
                case 0:
                    _tank.onEnemyNote01.AddListener(ShockEnd);
                    break;
                case 1:
                    _tank.onEnemyNote02.AddListener(ShockEnd);
                    break;
                case 2:
                    _tank.onEnemyNote03.AddListener(ShockEnd);
                    break;
                case 3:
                    _tank.onEnemyNote04.AddListener(ShockEnd);
                    break;
            }
        }

        private void Update()
        {
            if (_shocking && _simpleAnimator.sprite.isVisible)
            {
                // Volume changes by 8 per second, so a full fade takes about 0.125 s.
                if (_shockSound.volume < 1f)
                    _shockSound.volume += Time.deltaTime * 8f;
                
            }
            else
            {
                if (_shockSound.volume > 0f)
                    _shockSound.volume -= Time.deltaTime * 8f;
            }
        }

        public void ShockStart()
        {
            _shocking = true;
            _shockAnimator.Play("Start");
            _simpleAnimator.simpleAnimation = shockAnim;
            _simpleAnimator.ResetAndSetFrame();
            _tank.speed = 4f;
            
            // The start sound plays only while the sprite is visible to some camera.
            if (_simpleAnimator.sprite.isVisible)
                AudioManager.PlayClip(shockStartSound, 1f, 1f, 64);
            
        }

        public void ShockEnd()
        {
            _shocking = false;
            _shockAnimator.Play("End");
            _simpleAnimator.simpleAnimation = defaultAnim;
            _simpleAnimator.ResetAndSetFrame();
            _tank.speed = 1f;
        }
    }
}
