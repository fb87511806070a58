/*
 * Shows the HUD health bar, chip counter and scrap counter once the player has stood still inside
 * a rectangle around this object for two seconds, and hides them when the player moves. While the
 * dialog panel is open the idle count resets. In that state, an NPC offering purchases causes only
 * the scrap counter to be shown, once; otherwise any displays shown here are hidden. _HARVSpecial
 * marks the purchase case, so everything is hidden on the next frame the player is inside the
 * rectangle.
 */
using Selmenex.UI;
using UnityEngine;

namespace Selmenex
{
    public class ShowUIOnIdleBounds : MonoBehaviour
    {
        public Vector2 size;
        private Vector3 _lastPos;
        private float _idleTime;
        private const float _showTime = 2f;
        private bool _showing;
        private bool _HARVSpecial;
    
        void Update()
        {
            if (UIManager.instance.dialogPanel.showing)
            {
                if (UIManager.instance.dialogPanel.activeNPC != null && UIManager.instance.dialogPanel.activeNPC.offersPurchases)
                {
                    // The flag makes the scrap-only layout apply once per dialog rather than every
                    // frame.
                    if (!_HARVSpecial)
                    {
                        _HARVSpecial = true;
                        UIManager.instance.HUD.ShowHealthBar(false, false);
                        UIManager.instance.HUD.ShowChipCounter(false, false);
                        UIManager.instance.HUD.ShowScrapCounter(true, false);
                    }
                }
                else if (_showing)
                {
                    Show(false); 
                }
                
                // Time spent in dialog never counts toward idling.
                _idleTime = 0;
                
                return;
            }
            
            if(!Player.instance)
                return;

            var playerPos = Player.instance.transform.position;
            // The rectangle is centred on this object. For example, a size of (4, 2) spans 2 units
            // to each side and 1 unit up and down.
            var rect = new Rect((Vector2)transform.position - size * 0.5f, size);
            
            // Outside the rectangle nothing updates, not even _lastPos, so shown displays stay up
            // until the player returns and moves.
            if(!rect.Contains(playerPos))
                return;

            if (_HARVSpecial)
            {
                _HARVSpecial = false;
                Show(false);
            }

            // Movement of less than 0.01 units between frames counts as standing still.
            if (Vector3.Distance(playerPos, _lastPos) < 0.01f)
            {
                if (_idleTime < _showTime)
                {
                    _idleTime += Time.deltaTime;
                }
                else if (!_showing)
                {
                    Show(true);
                }
            }
            else
            {
                if (_showing)
                {
                    Show(false);
                }

                _idleTime = 0;
            }

            _lastPos = playerPos;
        }
        
        void OnDrawGizmos()
        {
            Extensions.DrawSquare(new Rect((Vector2)transform.position - size * 0.5f, size), Color.blue);
        }

        public void Show(bool show)
        {
            _showing = show;
            UIManager.instance.HUD.ShowHealthBar(_showing, false);
            UIManager.instance.HUD.ShowChipCounter(_showing, false);
            UIManager.instance.HUD.ShowScrapCounter(_showing, false);
        }
    }

}
