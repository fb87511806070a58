/*
 * Drives a ceiling light's Animator. The "On" bool follows isOn and is re-sent only when isOn
 * changes. While flicker is set, a roll happens about once a second and fires the "Flicker"
 * trigger with probability flickerChance.
 */
using UnityEngine;

namespace Selmenex
{
    public class CeilingLight : MonoBehaviour
    {
        public bool isOn = true;               // Controls light state
        bool _lastPowerState = true;     // Used to trigger animations when power state changes

        public bool flicker;  // Animates light constantly flickering
        [Range(0, 1)] public float flickerChance = 0.25f;  // Keeps light from flickering all the time
        /// <summary>
        /// Seconds left until the next flicker roll, counted down in scaled time.
        /// </summary>
        float _flickerTimer = 1.0f;

        Animator _anim;
        Sprite _sprite;
        GameObject _light;

        void Start ()
        {
            _anim = GetComponent<Animator>();
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            _sprite = spriteRenderer != null ? spriteRenderer.sprite : null;
            // The first child is taken as the light object, so the light needs at least one child
            // transform.
            _light = transform.GetChild(0).gameObject;
            _anim.SetBool("On", isOn);
        }

        void Update ()
        {
            if (isOn != _lastPowerState)
            {
                _lastPowerState = isOn;
                _anim.SetBool("On", isOn);
            }
            
            if (flicker)
            {
                _flickerTimer -= Time.deltaTime;
                if(_flickerTimer <= 0.0f)
                {
                    // The next roll comes in 0.9 to 1.1 seconds, and a flicker adds one more
                    // second. With flickerChance 0.25 about one roll in four flickers, and the
                    // roll after it waits 1.9 to 2.1 seconds.
                    _flickerTimer = Random.Range(0.9f, 1.1f);
                    if (Random.Range(0.0f, 1.0f) < flickerChance)
                    {
                        _flickerTimer += 1;
                        _anim.SetTrigger("Flicker");
                    }
                }
            }
        }
    }
}
