/*
 * Implements a two-hit enemy that sits in its own row above the others and can capture the player.
 * When the game allows a capture and the ship holds no fighter, Dive runs a capture dive. That
 * dive stops below the grid, points a tractor beam down for up to three seconds, and pulls in a
 * player found in range. The player then loses a life, and a captured fighter is spawned under
 * this ship's index. Otherwise the ship dives normally, taking any held fighter along. If the ship
 * dies mid-capture, Damage itself undoes the pull, because deactivation stops the capture
 * coroutine before its own cleanup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Carlaga
{
    public class CarlagaEnemyType3 : CarlagaEnemy
    {
        public Material defaultMat;
        public Material hurtMat;
        public GameObject tractorBeam;

        /// <summary>
        /// Reset to 2 on every Spawn. The first hit only swaps the material, and the second hit
        /// destroys the ship.
        /// </summary>
        private int _health = 2;
        private SpriteRenderer _spriteRenderer;
        private CarlagaCapturedFighter _capturedFighter;
        private bool _pullingIn;
        /// <summary>
        /// The player's y position when the pull began, so an interrupted capture can put the
        /// player back on their lane.
        /// </summary>
        private float _pullStartY;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Pooled ships are reused, so health, the captured fighter and the material are all reset
        /// before the base Spawn starts the fly-in.
        /// </summary>
        public override void Spawn(Carlaga carlaga, int index, BezierCurve[] flyIn)
        {
            _health = 2;
            _capturedFighter = null;
            _spriteRenderer.material = defaultMat;
            base.Spawn(carlaga, index, flyIn);
        }

        public override void Damage(float amount, DamageType damageType)
        {
            _health--;
            if (_health <= 0)
            {
                // The base Damage deactivates this object, which stops CapturePlayer before it
                // restores the player. This branch undoes the pull by hand instead: it resets
                // position and rotation, turns off the beam, and clears the invincible and
                // disableControl flags.
                if (_pullingIn)
                {
                    _pullingIn = false;
                    CarlagaPlayer player = _carlaga.player;
                    Vector3 pp = player.transform.position;
                    pp.y = _pullStartY;
                    player.transform.position = pp;
                    player.transform.rotation = Quaternion.identity;
                    tractorBeam.gameObject.SetActive(false);
                    player.invincible = false;
                    player.disableControl = false;
                }
                if (_capturedFighter)
                {
                    // Clearing the owner detaches the fighter. It is released only while this ship
                    // is flying; a seated ship's fighter is just left ownerless.
                    _capturedFighter.owner = null;
                    if (flying)
                        _capturedFighter.Release();
                    _capturedFighter = null;
                }
                base.Damage(amount, DamageType.Generic);
            }
            else
                _spriteRenderer.material = hurtMat;
        }

        protected override Vector3 GetFormationTarget()
        {
            Vector3 pos = Vector3.zero;
            // Slots are laid out in pairs: _index / 2 picks the pair and parity picks the side.
            // With a gridSize of (1,1), index 3 sits at (3, 1), one row above y = 0.
            pos.x = (_formation.gridSize.x + (_formation.gridSize.x * 2 * ((_index / 2)))) * Mathf.Pow(-1, (float)_index % 2 + 1);
            pos.y = _formation.gridSize.y;
            return pos;
        }

        public override void Dive()
        {
            // A capture dive is chosen only when the game allows it and this ship is not already
            // holding a fighter. Otherwise a held fighter dives alongside the ship.
            if (_carlaga.AllowCapture() && !_capturedFighter)
            {
                StartCoroutine(CaptureRoutine());
            }
            else
            {
                if (_capturedFighter)
                {
                    _capturedFighter.Dive();
                }
                base.Dive();
            }
        }

        IEnumerator CaptureRoutine()
        {
            flying = true;
            transform.parent = _formation.transform.parent;
            // Same flow as DiveRoutine, but there is no shooting, and the path stops short so the
            // beam can be used before rejoining.
            BezierCurve[] divePath = GetCapturePath();
            float trueSpeed = diveSpeed + (-0.5f) + (_carlaga.currentLevel / 2f);
            yield return StartCoroutine(FollowPath(divePath, trueSpeed));
            if (transform.localPosition.y < _carlaga.min.y)
            {
                Vector3 p = transform.localPosition;
                p.y = _carlaga.max.y + 1;
                transform.localPosition = p;
            }
            yield return StartCoroutine(TryCapture());
            if(_capturedFighter)
                _capturedFighter.JoinFormation(trueSpeed);
            yield return StartCoroutine(JoinFormationRoutine(trueSpeed));
        }

        IEnumerator TryCapture()
        {
            // Turns the ship upside down so the beam points at the player's row.
            transform.rotation = Quaternion.FromToRotation(Vector3.up, Vector3.down);
            tractorBeam.gameObject.SetActive(true);

            CarlagaPlayer player = _carlaga.player;
            // The capture window is fixed at ±0.65 around where the ship stopped, in world x, and
            // does not follow the ship afterwards.
            float min = transform.position.x - 0.65f;
            float max = transform.position.x + 0.65f;
            float timer = 0;
            while(timer < 3)
            {
                timer += Time.deltaTime;
                // A player who is respawning, invincible or already being pulled is skipped, so
                // only one capture can hold the player at a time.
                if (!player.respawning && !player.invincible && !player.disableControl && player.transform.position.x < max && player.transform.position.x > min)
                {
                    yield return StartCoroutine(CapturePlayer());
                    // CapturePlayer turns the beam off itself, so this exits without reaching the
                    // shutdown below.
                    yield break;
                }
                yield return null;
            }

            tractorBeam.gameObject.SetActive(false);
        }

        IEnumerator CapturePlayer()
        {
            CarlagaPlayer player = _carlaga.player;
            // While the pull runs, input is locked and damage is ignored, so other lasers and
            // contacts cannot interrupt it.
            player.disableControl = true;
            player.invincible = true;
            _pullingIn = true;
            _pullStartY = player.transform.position.y;
            // The player is drawn to 0.5 above this ship: first sideways at 8 units/s, then
            // vertically at 2 units/s, spinning 360 degrees per second all the while.
            Vector3 target = transform.position + new Vector3(0, 0.5f);
            while(player.transform.position.x != target.x)
            {
                Vector3 p = player.transform.position;
                p.x = Mathf.MoveTowards(p.x, target.x, 8f * Time.deltaTime);
                player.transform.position = p;
                player.transform.Rotate(new Vector3(0, 0, 360 * Time.deltaTime));
                yield return null;
            }
            while(player.transform.position.y != target.y)
            {
                Vector3 p = player.transform.position;
                p.y = Mathf.MoveTowards(p.y, target.y, 2f * Time.deltaTime);
                player.transform.position = p;
                player.transform.Rotate(new Vector3(0, 0, 360 * Time.deltaTime));
                yield return null;
            }

            Quaternion targetRotation = Quaternion.FromToRotation(Vector3.up, Vector3.down);
            while(player.transform.rotation != targetRotation)
            {
                player.transform.rotation = Quaternion.RotateTowards(player.transform.rotation, targetRotation, 360 * Time.deltaTime);
                yield return null;
            }

            // The fighter copies the player's pose before the player is reset. player.Capture
            // costs a life and starts the respawn, and it bypasses the invincible flag, which is
            // still set at this point.
            _capturedFighter = _carlaga.GetCapturedFighter();
            _capturedFighter.owner = this;
            _capturedFighter.transform.position = player.transform.position;
            _capturedFighter.transform.rotation = player.transform.rotation;
            player.Capture();
            player.transform.rotation = Quaternion.identity;
            tractorBeam.gameObject.SetActive(false);
            player.invincible = false;
            player.disableControl = false;
            _pullingIn = false;
            // The fighter is given this ship's index, tying it to this ship's slot.
            _capturedFighter.Spawn(_carlaga, _index);
        }

        /// <summary>
        /// Uses the same opening loop as the dive, then a shallower drop: the endpoints are
        /// p+(0,-2.5) and finally p+(x,-3.25), leaving the ship hovering below the grid for the
        /// beam.
        /// </summary>
        public BezierCurve[] GetCapturePath()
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
            curves[2].p3 = curves[1].p3; curves[2].p3.y -= 1.5f;
            curves[2].p1 = curves[2].p0; curves[2].p1.x -= (1.25f * x);
            curves[2].p2 = curves[2].p3; curves[2].p2.x -= (1.25f * x);

            curves[3] = new BezierCurve();
            curves[3].p0 = curves[2].p3;
            curves[3].p3 = curves[2].p3; curves[3].p3.x += x; curves[3].p3.y -= 0.75f;
            curves[3].p1 = curves[3].p0; curves[3].p1.x += (0.5f * x);
            curves[3].p2 = curves[3].p3; curves[3].p2.y += 0.5f;

            return curves;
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
