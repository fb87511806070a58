/*
 * Moves an object each frame toward a point half a unit above the player. It either moves at a
 * fixed speed or builds up a velocity that is capped at the absolute value of speed. When a
 * Controller2D is present the movement goes through it; otherwise the transform is moved directly.
 * Setting wait stops all movement, and DelayEnable clears wait after a delay. Reverse negates
 * speed, which makes the same code move the object away from the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class MoveTorwardsPlayer : MonoBehaviour
    {
        public float speed = 5;
        /// <summary>
        /// While true, Update returns early and the object stays where it is.
        /// </summary>
        public bool wait;
        public bool useVelocity;
        public bool facePlayer;
        public bool wrapPlayerY;

        /// <summary>
        /// Carried between frames only in velocity mode.
        /// </summary>
        private Vector3 _velocity;
        private bool _awaitingEnable;

        private Controller2D _controller2D;

        private void Start()
        {
            _controller2D = GetComponent<Controller2D>();
        }

        // Update is called once per frame
        void Update()
        {
            // Also stops when there is no player instance, and while the level is paused.
            if (wait || !Player.instance)
                return;

            if (LevelController.instance && LevelController.instance.paused)
                return;

            // The target sits half a unit above the player's position, and the direction is
            // normalized to length one.
            Vector3 direction = (Player.instance.transform.position + Vector3.up * 0.5f - transform.position).normalized;

            if (wrapPlayerY)
            {
                if (direction.y > 3.75f)
                    direction.y = 3.75f - direction.y;
                if (direction.y < -3.75f)
                    direction.y = -3.75f - direction.y;
            }

            Vector3 velocity = Vector3.zero;

            if(!useVelocity)
            {
                // Fixed mode moves speed units per second straight along the current direction.
                velocity = direction * speed * Time.deltaTime;
               
            }
            else if(useVelocity)
            {
                // Velocity mode accelerates by speed units per second squared. For example, speed
                // 5 at dt 0.02 adds 0.1 per frame until the magnitude reaches the cap of 5.
                _velocity += (direction * speed * Time.deltaTime);

                // Abs keeps the cap positive after Reverse has made speed negative.
                if(_velocity.magnitude > Mathf.Abs(speed))
                {
                    _velocity = _velocity.normalized * Mathf.Abs(speed);
                }

                velocity = _velocity * Time.deltaTime;
            }
            if(_controller2D)
                _controller2D.Move(velocity, true);
            else
                transform.position += velocity;
            if(facePlayer)
            {
                // Faces right when the player is to the right; otherwise uses the shared flipped
                // rotation.
                transform.rotation = direction.x > 0 ? Quaternion.identity : Constants.flippedFacing;
            }
            
        }

        public void DelayEnable(float time)
        {
            // Starts only while waiting and when no delay is already pending, so repeated calls do
            // not stack timers.
            if(wait && !_awaitingEnable)
                StartCoroutine(WaitEnable(time));
        }

        private IEnumerator WaitEnable(float time)
        {
            _awaitingEnable = true;
            yield return new WaitForSeconds(time);
            wait = false;
            _awaitingEnable = false;
        }

        public void SetWait(bool value)
        {
            wait = value;
        }

        public void Reverse()
        {
            speed = -speed;
        }
    }
}
