/*
 * While a LevelEnterTube exists, this records the player's position each frame. Once none is left,
 * it hides the player and the HUD and moves the hidden player by panVector per second. If reset is
 * set, the player first snaps back to the recorded spot on each of those frames.
 */
using UnityEngine;

namespace Selmenex
{
    public class TrailerPanner : MonoBehaviour
    {
        private Player p;
        private Selmenex.UI.HUD.GameHUD hud;

        public Vector2 panVector;

        public bool reset;
        private bool found;

        public Vector3 resetVector;

        private void Start()
        {
            p = FindObjectOfType<Player>();
            hud = FindObjectOfType<Selmenex.UI.HUD.GameHUD>();
        }

        private void Update()
        {
            if (FindObjectOfType<LevelEnterTube>() != null)
            {
                found = true;
                resetVector = p.transform.position;
                return;
            }

            if (!found)
                return;

            if (reset)
            {
                p.transform.position = resetVector;
            }

            if (p.gameObject.activeSelf)
                p.gameObject.SetActive(false);
            else
                p.transform.position += (Vector3)(panVector * Time.deltaTime);

            if (hud && hud.gameObject.activeInHierarchy)
                hud.gameObject.SetActive(false);
        }
    }
}
