/*
 * Shows Message on the HUD tutorial line while a Player-tagged collider is inside this trigger and
 * hides it on exit. DestroySelf removes the zone, for example when called from an event.
 */
using UnityEngine;

namespace Selmenex
{
    public class TutorialZone : MonoBehaviour
    {
        public string Message;

        private Selmenex.UI.HUD.GameHUD _hud;

        private void Start()
        {
            _hud = Selmenex.UI.UIManager.instance.HUD;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                _hud.ShowTutorial(Message);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                _hud.HideTutorial();
            }
        }

        public void DestroySelf()
        {
            Destroy(gameObject);
        }
    }
}
