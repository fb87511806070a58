/*
 * Drives one enemy ship through its life: Spawn parents it to the level and starts a fly-in along
 * Bezier curves, and the ship then homes into its slot in a moving formation. While the ship is
 * seated, Update keeps it pinned to that slot every frame. Dive takes it out of the formation
 * along a looping path while it fires aimed shots. If the dive leaves it below the play area, it
 * is moved above the top, and then it flies back to its slot. The flying flag separates
 * coroutine-driven motion from the Update pinning. Subclasses reshape the ship by overriding
 * GetFormationTarget and GetDivePath.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selmenex;

namespace Carlaga
{
    public class CarlagaEnemy : MonoBehaviour, IDamageable
    {
        /// <summary>
        /// Base speeds in units per second. FlyIn and DiveRoutine both use base - 0.5 +
        /// currentLevel / 2, so a diveSpeed of 3 on level 2 gives 3.5.
        /// </summary>
        public float flyInSpeed = 5f;
        public float diveSpeed = 3f;

        /// <summary>
        /// True while a coroutine is moving the ship along a path or back to its slot. While it is
        /// false, Update overwrites the position every frame.
        /// </summary>
        public bool flying { get; protected set; }

        protected Carlaga _carlaga;
        protected BezierCurve[] _flyIn;
        protected int _index;
        protected CarlagaEnemyFormation _formation;

        protected virtual void Update()
        {
            if(!flying)
            {
                // The slot is re-read each frame because the formation's gridSize grows and
                // shrinks with its spread offset, so a seated ship moves with it.
                transform.localPosition = GetFormationTarget();
            }
        }

        public virtual void Spawn(Carlaga carlaga, int index, BezierCurve[] flyIn)
        {
            _carlaga = carlaga;
            transform.parent = _carlaga.level.transform;
            _index = index;
            _flyIn = flyIn;
            _formation = carlaga.formation;
            // Activation must come before StartCoroutine, because Unity cannot start a coroutine
            // on an inactive object.
            gameObject.SetActive(true);
            StartCoroutine(FlyIn());
        }


        private void OnTriggerEnter2D(Collider2D collision)
        {
            // _carlaga stays null until Spawn has run, so contacts before then are ignored.
            if (!_carlaga)
                return;
            if (collision.gameObject == _carlaga.player.gameObject)
            {
                _carlaga.player.Damage(1f, DamageType.Generic);
            }
        }

        Transform IDamageable.transform => transform;

        public virtual void Damage(float amount, DamageType damageType)
        {
            // A ship that is already deactivated scores nothing, so a second hit in the same frame
            // adds no points. Deactivating the object also stops its coroutines, which cuts off
            // any fly-in or dive in progress.
            if (gameObject.activeInHierarchy)
            {
                _carlaga.AddPoints(100);
                flying = false;
                gameObject.SetActive(false);
                _carlaga.GetSplode().Spawn(transform.position);
            }
        }

        public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
        {
            // The ignoreInvincible flag has no effect on this ship.
            Damage(amount, damageType);
        }

        IEnumerator FlyIn()
        {
            flying = true;
            float trueSpeed = flyInSpeed + (-0.5f) + (_carlaga.currentLevel / 2f);
            yield return StartCoroutine(FollowPath(_flyIn, trueSpeed));
            yield return StartCoroutine(JoinFormationRoutine(trueSpeed));
        }

        public void FireLaser(Vector3 dir)
        {
            _carlaga.GetEnemyLaser().Fire(transform.localPosition, dir);
        }

        public virtual void Dive()
        {
            StartCoroutine(DiveRoutine());
        }

        IEnumerator DiveRoutine()
        {
            flying = true;
            transform.parent = _formation.transform.parent;
            BezierCurve[] divePath = GetDivePath();
            // Level 0 gives 2 shots and level 5 gives 4 (integer division). From level 8 on, the
            // count is capped at 6.
            int shots = 2 + (_carlaga.currentLevel / 2);
            if (shots > 6) shots = 6;
            StartCoroutine(Shoot(shots));
            float trueSpeed = diveSpeed + (-0.5f) + (_carlaga.currentLevel / 2f);
            yield return StartCoroutine(FollowPath(divePath, trueSpeed));
            // Once the path ends, a ship that has fallen below min.y is moved to max.y + 1, so it
            // flies back down into its slot from above.
            if (transform.localPosition.y < _carlaga.min.y)
            {
                Vector3 p = transform.localPosition;
                p.y = _carlaga.max.y + 1;
                transform.localPosition = p;
            }
            yield return StartCoroutine(JoinFormationRoutine(trueSpeed));
        }

        IEnumerator Shoot(int shots)
        {
            // The aim is taken once, toward where the player is when the dive starts. Every shot
            // follows that same line, each fired after a 0.25 s wait.
            Vector3 dir = (_carlaga.player.transform.position - transform.position).normalized;
            for(int i = 0; i < shots; i++)
            {
                yield return new WaitForSeconds(0.25f);
                FireLaser(dir);
            }
        }

        /// <summary>
        /// Builds four chained cubic curves, each starting at the previous one's end, all relative
        /// to the current local position p. The endpoints are p+(x,0), p+(0,-1), p+(-1.5x,-2.5) and
        /// p+(0,-2.5): a small loop, then a swing to the side and back.
        /// </summary>
        public virtual BezierCurve[] GetDivePath()
        {
            Vector3 p = transform.localPosition;
            // x is +1 for even indices (slots on the negative-x side) and -1 for odd ones, so
            // mirrored slots loop in mirrored directions.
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
            curves[2].p3 = curves[1].p3; curves[2].p3.x -= (1.5f * x); curves[2].p3.y -= 1.5f;
            curves[2].p1 = curves[2].p0; curves[2].p1.x -= (0.75f * x);
            curves[2].p2 = curves[2].p3; curves[2].p2.y += 0.75f;

            curves[3] = new BezierCurve();
            curves[3].p0 = curves[2].p3;
            curves[3].p3 = curves[2].p3; curves[3].p3.x += (1.5f * x);
            curves[3].p1 = curves[3].p0; curves[3].p1.y--;
            curves[3].p2 = curves[3].p3; curves[3].p2.y--;

            return curves;
        }

        protected IEnumerator FollowPath(BezierCurve[] path, float speed)
        {
            // Samples every curve into one list of points first, then walks the ship through them
            // at a fixed speed, one MoveTowards step per frame.
            Vector2 p = path[0].CalculatePoint(0);
            transform.localPosition = p;
            List<Vector3> points = new List<Vector3>();
            points.Add(p);
            foreach (BezierCurve b in path)
            {
                // t advances in steps of 0.1, and the last step is clamped to 1, so every curve
                // contributes its exact end point.
                float t = 0;
                while(t < 1)
                {
                    t += 0.1f;
                    if (t > 1) t = 1;
                    points.Add(b.CalculatePoint(t));
                }
            }
            foreach(Vector3 point in points)
            {
                while (transform.localPosition != point)
                {
                    // The ship is turned so that its local up faces the next point, which points
                    // it along its direction of travel.
                    transform.rotation = Quaternion.FromToRotation(Vector2.up, (point - transform.localPosition).normalized);
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, point, speed * Time.deltaTime);
                    yield return null;
                }
            }
        }

        public void JoinFormation(float speed)
        {
            StartCoroutine(JoinFormationRoutine(speed));
        }

        protected IEnumerator JoinFormationRoutine(float speed)
        {
            // The slot's world position is recomputed every frame because the formation sways and
            // spreads while the ship is flying to it.
            Vector3 target = _formation.transform.TransformPoint(GetFormationTarget());
            while(transform.position != target)
            {
                transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
                transform.rotation = Quaternion.FromToRotation(Vector2.up, (target - transform.position).normalized);
                yield return null;
                target = _formation.transform.TransformPoint(GetFormationTarget());
            }
            // Reparenting to the formation and snapping to the local slot hands control back to
            // Update once flying is false.
            transform.parent = _formation.transform;
            transform.localPosition = GetFormationTarget();
            transform.rotation = Quaternion.identity;
            flying = false;
        }

        protected virtual Vector3 GetFormationTarget()
        {
            Vector3 pos = Vector3.zero;
            // _index / 4 picks the column pair, and the parity of _index picks the side. With a
            // gridSize of (1,1), index 5 gives x = (1+2*1)*(-1)^2 = 3 and index 4 gives -3.
            // (_index % 4) / 2 picks the row: index 5 lands at y = -2 and index 6 at y = -3.
            pos.x = (_formation.gridSize.x + (_formation.gridSize.x * 2 * (_index / 4))) * Mathf.Pow(-1, (float)_index % 2 + 1);
            pos.y = (_formation.gridSize.y * -2f) -( _formation.gridSize.y * ((_index % 4) / 2));
            return pos;
        }

        private void OnDrawGizmosSelected()
        {
            // In the editor this previews the dive path from the current position, offset by the
            // parent's world position.
            foreach (BezierCurve b in GetDivePath())
            {
                if (transform.parent)
                    b.Draw(transform.parent.position, Color.white);
            }
        }
    }
}
