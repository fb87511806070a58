/*
 * Moves the enemy grid and supplies the spacing that enemies read through gridSize. Until
 * formationComplete is set, the grid sways from side to side one step per second. After that, once
 * the sway counter is back at 4, the grid sways no further. From then on it breathes instead,
 * widening both grid axes by spreadDistance per second and then narrowing them again.
 */
using UnityEngine;

namespace Carlaga
{
    public class CarlagaEnemyFormation : MonoBehaviour
    {
        public float leftRightDistance = 0.15625f;
        private float _leftRightDirection = 1;
        private float _leftRightTimer;
        private float _leftRightDelay = 1;
        /// <summary>
        /// Starts at 4 so the switch to the spread phase can happen right away if the formation is
        /// already complete.
        /// </summary>
        private int _leftRightCounter = 4;
        public float spreadDistance = 0.03125f;
        public float spreadDirection = 1;
        private float _spreadDelay = 1;
        private float _spreadTimer;
        private int _spreadCounter;

        [SerializeField]
        private Vector2 _gridSize;
        public Vector2 gridSize
        {
            get
            {
                return _gridSize + _spreadOffset;
            }
            private set
            {
                _gridSize = value;
            }
        }

        public bool formationComplete;
        private Vector2 _spreadOffset = Vector2.zero;

        public Color32 debugDrawColor;
        public int debugDrawEnemyCount = 16;

        public void Update()
        {
            // The spread phase begins only while the sway counter reads 4. Once it has begun, the
            // counter no longer changes, so the grid stays in this phase while formationComplete
            // stays true.
            if (formationComplete && _leftRightCounter == 4)
            {
                if (_spreadTimer < _spreadDelay)
                {
                    _spreadTimer += Time.deltaTime;
                }
                else
                {
                    // Three steps out and then three back: with spreadDistance 0.03125, the offset
                    // goes 0, 0.03125, 0.0625, 0.09375, then back down to 0.
                    _spreadOffset += spreadDistance * spreadDirection * Vector2.one;
                    _spreadTimer = 0;
                    _spreadCounter++;
                    if(_spreadCounter > 2)
                    {
                        _spreadCounter = 0;
                        spreadDirection = -spreadDirection;
                    }
                }
            }
            else
            {
                if (_leftRightTimer < _leftRightDelay)
                {
                    _leftRightTimer += Time.deltaTime;
                }
                else
                {
                    transform.position += Vector3.right * leftRightDistance * _leftRightDirection;
                    _leftRightTimer = 0;
                    _leftRightCounter++;
                    // The direction flips each time the counter passes 8. The first leg is 5 steps
                    // (counter 5 to 9), and each later leg is 9 steps.
                    if (_leftRightCounter > 8)
                    {
                        _leftRightCounter = 0;
                        _leftRightDirection = -_leftRightDirection;
                    }
                }
            }
        }

        public Vector3 GetPosition(int index)
        {
            Vector3 pos = Vector3.zero;
            pos.x = (_gridSize.x + (_gridSize.x * 2 * (index / 4))) * Mathf.Pow(-1, (float)index % 2 + 1);
            // Uses the raw _gridSize without the spread offset, so the gizmo crosses show the
            // layout without the spread.
            pos.y = -_gridSize.y * ((index % 4) / 2);
            return pos;
        }

        private void OnDrawGizmos()
        {
            for (int i = 0; i < debugDrawEnemyCount; i++)
            {
                Extensions.DrawX(transform.TransformPoint(GetPosition(i)), 0.25f, debugDrawColor, 0.03f);
            }
        }

    }
}
