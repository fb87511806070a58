/*
 * Tracks whether the player is inside this trigger and raises enter and exit events. The static
 * active field lets only one non-overlapping trigger hold the player at a time. Entry happens in
 * OnTriggerStay2D when no trigger is active, when this trigger has a higher priority, or when
 * allowOverlap is set. Exit comes from OnTriggerExit2D or from a counter.
 */
using UnityEngine;

namespace Selmenex
{
    public class PlayerTrigger : MonoBehaviour
    {
        public delegate void PlayerEnterDelegate();
        public event PlayerEnterDelegate OnPlayerEnter;

        public delegate void PlayerExitDelegate();
        public event PlayerExitDelegate OnPlayerExit;

        public bool allowOverlap;
        public bool playerIsPresent;
        public int priority;
        /// <summary>
        /// Reset to 2 on each stay callback and counted down in FixedUpdate. Two fixed steps
        /// without a stay callback release the player even if no exit callback arrives.
        /// </summary>
        private int _absenceCounter;

        public static PlayerTrigger active;

        private void OnTriggerStay2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                //enter
                if (!playerIsPresent)
                {
                    if (!active || priority > active.priority || allowOverlap)
                    {
                        playerIsPresent = true;
                        if (OnPlayerEnter != null)
                        {
                            OnPlayerEnter();
                        }

                        // Overlapping triggers never take active, so they don't block other
                        // triggers.
                        if (!allowOverlap)
                        {
                            active = this;
                        }

                        Player.instance.EnterTrigger(this);
                    }
                }
                _absenceCounter = 2;
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            //exit
            if (playerIsPresent && other.CompareTag("Player"))
            {
                ReleasePlayer();
            }
        }

        private void FixedUpdate()
        {
            if (_absenceCounter > 0)
            {
                _absenceCounter--;
                if (_absenceCounter == 0 && playerIsPresent)
                {
                    ReleasePlayer();
                }
            }
        }

        public void ReleasePlayer()
        {
            playerIsPresent = false;
            if (OnPlayerExit != null)
            {
                OnPlayerExit();
            }
            if (active == this)
            {
                active = null;
            }

            // Runs even when the player wasn't present, for example when an Interactable leaves
            // its zone.
            Player.instance.ExitTrigger(this);
        }
    }
}
