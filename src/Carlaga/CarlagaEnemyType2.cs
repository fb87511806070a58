/*
 * Gives the base enemy a different slot layout and a deeper dive path; all other behavior is
 * inherited unchanged.
 */
using UnityEngine;

namespace Carlaga
{
    public class CarlagaEnemyType2 : CarlagaEnemy
    {
        protected override Vector3 GetFormationTarget()
        {
            Vector3 pos = Vector3.zero;
            pos.x = (_formation.gridSize.x + (_formation.gridSize.x * 2 * (_index / 4))) * Mathf.Pow(-1, (float)_index % 2 + 1);
            // Unlike the base, rows start at y = 0, so with a gridSize of (1,1) indices 0 and 1
            // sit at y = 0 and indices 2 and 3 at y = -1.
            pos.y = -_formation.gridSize.y * ((_index % 4) / 2);
            return pos;
        }

        public override BezierCurve[] GetDivePath()
        {
            Vector3 p = transform.localPosition;
            int x = (_index % 2 == 0) ? 1 : -1;
            BezierCurve[] curves = new BezierCurve[4];
            curves[0] = new BezierCurve();
            curves[0].p0 = p;
            curves[0].p1 = p; curves[0].p1.y++;
            curves[0].p2 = p; curves[0].p2.x += x; curves[0].p2.y++;
            curves[0].p3 = p; curves[0].p3.x += x;

            curves[1] = new BezierCurve();
            curves[1].p0 = curves[0].p3;
            curves[1].p3 = curves[0].p3; curves[1].p3.x -= x; curves[1].p3.y--;
            curves[1].p1 = curves[1].p0; curves[1].p1.y -= 0.5f;
            curves[1].p2 = curves[1].p3; curves[1].p2.x += 0.5f * x;


            curves[2] = new BezierCurve();
            curves[2].p0 = curves[1].p3;
            // The last two curves weave out by 1.25x and back while dropping 2.5 each. The path
            // therefore ends at p+(0,-3.5) and then p+(0,-6), far enough down that it usually
            // trips the wrap to the top in DiveRoutine.
            curves[2].p3 = curves[1].p3; curves[2].p3.y -= 2.5f;
            curves[2].p1 = curves[2].p0; curves[2].p1.x -= (1.25f * x);
            curves[2].p2 = curves[2].p3; curves[2].p2.x -= (1.25f * x);

            curves[3] = new BezierCurve();
            curves[3].p0 = curves[2].p3;
            curves[3].p3 = curves[2].p3; curves[3].p3.y -= 2.5f;
            curves[3].p1 = curves[3].p0; curves[3].p1.x += (1.25f * x);
            curves[3].p2 = curves[3].p3; curves[3].p2.x += (1.25f * x);

            return curves;
        }
    }
}
