/*
 * Keeps an enemy disguised until the player comes within 1.5 units, or until Alert is called. It
 * then turns its light red, waits half a second, plays the appear animation, and after another
 * half second turns on the NewPongerBehavior movement and switches to the move animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class ModuleMimic : MonoBehaviour
    {

        public SimpleAnimation appear;
        public SimpleAnimation move;
        public SpriteRenderer light;

        private NewPongerBehavior _pongerBehavior;
        private SimpleAnimator _simpleAnimator;

        private bool _alert = false;

        void Awake()
        {
            _pongerBehavior = GetComponent<NewPongerBehavior>();
            _simpleAnimator = GetComponent<SimpleAnimator>();
        }

        // Update is called once per frame
        void Update()
        {
            // Stops checking distance once alerted, or once the movement behaviour has been
            // enabled by something else.
            if (_alert || _pongerBehavior.enabled)
                return;
            if(Vector2.Distance(Player.instance.transform.position, transform.position) < 1.5)
            {
                Alert();
            }
        }

        public void Alert()
        {
            // Alert is public, so other objects can trigger it too, but the flag means the appear
            // sequence only ever starts once.
            if (_alert)
                return;
            _alert = true;
            StartCoroutine(Appear());
        }

        public IEnumerator Appear()
        {
            light.color = Color.red;
            yield return new WaitForSeconds(0.5f);
            _simpleAnimator.SetAnimation(appear);
            yield return new WaitForSeconds(0.5f);
            _pongerBehavior.enabled = true;
            _simpleAnimator.SetAnimation(move);
        }
    }
}
