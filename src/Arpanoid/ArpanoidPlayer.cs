/*
 * Moves the paddle sideways: Update samples the horizontal axis and FixedUpdate steps the paddle
 * at a constant speed in that direction, clamped to Arpanoid's x bounds, with disableControl
 * stopping both. Respawn, run as a coroutine, hides the paddle for a second and glides it up from
 * y -4 to -2.25 while respawning is true.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace Arpanoid
{
    public class ArpanoidPlayer : MonoBehaviour
    {
        public Arpanoid arpanoid;
        public float speed = 1.0f;
        public bool disableControl = false;
        
        private SpriteRenderer _spriteRenderer;
        private Player _controller;

        private float _xAxis = 0.0f;
        public bool respawning { get; private set; }

        private void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _controller = ReInput.players.SystemPlayer;
        }

        private void Update()
        {
            if(disableControl) return;
            
            _xAxis = _controller.GetAxis("Horizontal");
        }

        private void FixedUpdate()
        {
            if(disableControl) return;

            // Past the 0.2 dead zone only the stick's sign matters: speed 1 with a 0.02 fixed step
            // moves 0.02 units per step.
            if (Mathf.Abs(_xAxis) > .2)
            {
                var p = transform.localPosition;
                p.x += Mathf.Sign(_xAxis) * Time.fixedDeltaTime * speed;
                p.x = Mathf.Clamp(p.x, arpanoid.min.x, arpanoid.max.x);
                transform.localPosition = p;
            }
        }

        public IEnumerator Respawn()
        {
            respawning = true;
            _spriteRenderer.enabled = false;
            yield return new WaitForSeconds(1f);
            _spriteRenderer.enabled = true;
            transform.localPosition = new Vector3(0f, -4f);
            var target = new Vector3(0, -2.25f);
            // MoveTowards lands exactly on the target, so the loop ends.
            while (transform.localPosition != target)
            {
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, speed * Time.deltaTime);
                yield return null;
            }
            respawning = false;
        }
    }
}
