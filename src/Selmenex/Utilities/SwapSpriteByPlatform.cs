/*
 * Chooses a sprite once in Start: PC by default, or XboxOne when Rewired's system player has a
 * joystick. Controller changes after Start are not picked up.
 */
using UnityEngine;
using Rewired;

namespace Selmenex.Utilities
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class SwapSpriteByPlatform : MonoBehaviour
    {
        public Sprite PC;

        public Sprite XboxOne;
        public Sprite WiiU;

        


        private SpriteRenderer _sprite;

        private Rewired.Player _controller;

        private void Start()
        {
            _controller = ReInput.players.GetSystemPlayer();

            _sprite = GetComponent<SpriteRenderer>();

            _sprite.sprite = PC;

            if (_controller.controllers.Joysticks.Count > 0)
            {
                _sprite.sprite = XboxOne;
            }
        }
    }
}
