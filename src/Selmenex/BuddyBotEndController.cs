/*
 * Plays a one-time exit scene for the buddy robot. Once the player stands in the child trigger,
 * both are grounded and the buddy is above y 82, Update sets _triggered and starts BuddyBotLeave.
 * That coroutine disables the buddy and silences its audio, drops a tube from y 92 to one unit
 * above it, lifts the buddy to y 92, then raises the tube back to 92, all at 5 units per second.
 */
using System.Collections;
using UnityEngine;

namespace Selmenex
{
    public class BuddyBotEndController : MonoBehaviour
    {
        public FakeSELMENEX buddyBot;
        public Transform tube;
        
        private bool _triggered;
        private PlayerTrigger _playerTrigger;
        
        private void Awake()
        {
            // Update reads this trigger every frame, so a PlayerTrigger must exist in the
            // children.
            _playerTrigger = GetComponentInChildren<PlayerTrigger>();
            if (!buddyBot)
            {
                buddyBot = FindObjectOfType<FakeSELMENEX>();
            }
        }

        private void Update()
        {
            if (_triggered) return;
            
            if (_playerTrigger.playerIsPresent && Player.instance.IsGrounded && buddyBot.IsGrounded)
            {
                if (buddyBot.transform.position.y > 82)
                {
                    _triggered = true;
                    StartCoroutine(BuddyBotLeave());
                }
            }
        }

        private IEnumerator BuddyBotLeave()
        {
            buddyBot.DisablePhysics(false);
            buddyBot.enabled = false;
            var audioSource = buddyBot.GetComponentInChildren<AudioSource>();
            if (audioSource)
            {
                audioSource.volume = 0;
                audioSource.enabled = false;
            }
            
            // The tube is placed at the buddy's x, so the later vertical moves keep them aligned.
            tube.transform.position = new Vector3(buddyBot.transform.position.x, 92, 0);
            tube.gameObject.SetActive(true);

            const int speed = 5;
            while (tube.position.y > buddyBot.transform.position.y + 1)
            {
                tube.transform.position += Vector3.down * speed * Time.deltaTime;
                yield return null;
            }

            while (buddyBot.transform.position.y < 92)
            {
                buddyBot.transform.position += Vector3.up * speed * Time.deltaTime;
                yield return null;
            }

            while (tube.position.y < 92)
            {
                tube.transform.position += Vector3.up * speed * Time.deltaTime;
                yield return null;
            }
        }
    }
}
