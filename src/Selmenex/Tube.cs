/*
 * Carries the player through a chain of tube piece transforms: entering at the first piece runs
 * forward, and entering at the last runs backward. CarrySequence checks that the entrance is
 * clear, takes away input and physics, and lerps the player from piece to piece while LateUpdate
 * feeds the player animator the travel direction. It then eases the player out, restores control
 * and launches them along the exit direction. Entrance vectors built in Start point outward from
 * each end and serve both the blocking raycasts and the exit launch. Prohibit flags stop entry in
 * one direction and raise their own events.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;

using UnityEngine.Events;

using Selmenex.Utilities;



namespace Selmenex

{

    public class Tube : MonoBehaviour

    {

        /// <summary>
        /// Set to the player's transform on every carry; this is the object moved by the carry and
        /// watched by LateUpdate.
        /// </summary>
        public Transform target;

        /// <summary>
        /// On tubes longer than 20 pieces, hides a skip over most of the pieces behind a fade.
        /// </summary>
        public bool quickTravel;

        /// <summary>
        /// The path, in order. When left empty, Start fills it with the children tagged "Tube" in
        /// hierarchy order. At least two pieces are needed for the entrance vectors.
        /// </summary>
        public Transform[] tubePieces;

        /// <summary>
        /// Divides every leg time, so doubling it halves the trip. It also scales the exit launch.
        /// </summary>
        public float speed = 1;

        /// <summary>
        /// Caps only the launch factor. For example, speed 15 with the default cap of 10 launches
        /// at 5 × 10 = 50 along the exit vector.
        /// </summary>
        public float maxExitSpeed = 10;

        /// <summary>
        /// Non-trigger colliders on these layers block entry, and they turn the player around at
        /// the far end.
        /// </summary>
        public LayerMask blockingLayers;

        public UnityEvent tubeEnterForward;

        public UnityEvent tubeExitForward;

        public UnityEvent tubeEnterBackward;

        public UnityEvent tubeExitBackward;

        public UnityEvent onProhibitForward;

        public UnityEvent onProhibitBackward;



        public AudioClip tubeEnterSound;

        public AudioClip tubeTravelSound;

        public AudioClip tubeExitSound;



        /// <summary>
        /// True from a clear entry until after the exit event; LateUpdate animates the player only
        /// while it is set.
        /// </summary>
        private bool _carrying;

        /// <summary>
        /// +1 walks the pieces forward and -1 walks them backward; the value can flip mid-trip.
        /// </summary>
        private int _dir = 1;

        /// <summary>
        /// Player position on the previous frame, used to get the travel direction.
        /// </summary>
        private Vector3 _lastPos;



        public bool resetCameraOnEnter;



        public bool prohibitEnterForward;

        public bool prohibitEnterBackward;



        /// <summary>
        /// Index 0 describes the first piece's end and index 1 the last piece's end.
        /// </summary>
        private CardinalDirection[] _entranceDirections;

        private Vector2[] _entranceVectors;



        void Start()

        {

            if (tubePieces == null || tubePieces.Length == 0)

            {

                List<Transform> tubeChildren = new List<Transform>();

                foreach (Transform child in transform)

                {

                    if (child.gameObject.CompareTag("Tube"))

                    {

                        tubeChildren.Add(child);

                    }

                }

                tubePieces = tubeChildren.ToArray();

            }



            SetUpEntrances();

        }



        void SetUpEntrances()

        {

            _entranceDirections = new CardinalDirection[2];

            _entranceVectors = new Vector2[2];



            // First piece minus second points out of the tube at the start. For example, pieces at
            // (0,0) and (1,0) give (-1,0), which is West.
            _entranceVectors[0] = (tubePieces[0].transform.position - tubePieces[1].transform.position).normalized;

            _entranceDirections[0] = GetDirFromVector(_entranceVectors[0]);



            _entranceVectors[1] = (tubePieces[tubePieces.Length - 1].transform.position - tubePieces[tubePieces.Length - 2].transform.position).normalized;

            _entranceDirections[1] = GetDirFromVector(_entranceVectors[1]);

        }



        /// <summary>
        /// Picks the dominant axis: (0.6, 0.8) gives North and (-1, 0.2) gives West. Equal
        /// magnitudes go to the vertical axis, and a zero vector stays None.
        /// </summary>
        public static CardinalDirection GetDirFromVector(Vector2 vector)

        {

            Vector2 direction = vector.normalized;

            direction.Normalize();

            CardinalDirection entranceDir = CardinalDirection.None;

            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))

            {

                if (direction.x > 0)

                {

                    entranceDir = CardinalDirection.East;

                }

                if (direction.x < 0)

                {

                    entranceDir = CardinalDirection.West;

                }

            }

            else

            {

                if (direction.y > 0)

                {

                    entranceDir = CardinalDirection.North;

                }

                if (direction.y < 0)

                {

                    entranceDir = CardinalDirection.South;

                }

            }

            return entranceDir;

        }



        void LateUpdate()

        {

            if (_carrying)

            {

                // While `_lastPos` still holds the zero vector, the frame only records the
                // position.
                if (_lastPos == default)

                {

                    _lastPos = target.transform.position;

                    return;

                }



                Vector3 normal = target.transform.position - _lastPos;

                normal.Normalize();



                // A frame with no movement leaves the animator untouched.
                if (normal == Vector3.zero) return;



                bool facingRight = Player.instance.GetFacing() == 1;

                // Facing follows horizontal motion and keeps its current value on purely vertical
                // motion. Any upward component is set to a full 1 for the animator.
                if (normal.x != 0) facingRight = normal.x > 0;

                if (normal.y > 0) normal.y = 1;



                Player.instance.SetAnimatorInfo(facingRight, false, normal.x, normal.y);

                _lastPos = target.transform.position;

            }

        }



        /// <summary>
        /// Maps the touched end piece to a direction: the first piece goes forward and the last
        /// goes backward. Any other object does nothing.
        /// </summary>
        public void CarryPlayer(GameObject start)

        {

            if (start.transform == tubePieces[0])

            {

                CarryPlayer(1);

            }

            if (start.transform == tubePieces[tubePieces.Length - 1])

            {

                CarryPlayer(-1);

            }

        }



        public void CarryPlayer(int direction = 1)

        {

            // A blocked direction invokes its prohibit event and returns before any carry state
            // changes.
            if (prohibitEnterBackward && direction == -1)

            {

                if (onProhibitBackward != null)

                {

                    onProhibitBackward.Invoke();

                }

                return;

            }

            if (prohibitEnterForward && direction == 1)

            {

                if (onProhibitForward != null)

                {

                    onProhibitForward.Invoke();

                }

                return;

            }

            _dir = direction;

            target = Player.instance.transform;

            StartCoroutine(CarrySequence());

        }



        IEnumerator CarrySequence()

        {

            // Casts 1.25 units outward from half a unit above the entrance piece. A solid,
            // non-trigger, non-player hit cancels the carry before any state changes.
            Vector3 spawnPos = tubePieces[_dir == 1 ? 0 : tubePieces.Length - 1].transform.position + Vector3.up * 0.5f;

            Vector3 dirToTube = _entranceVectors[_dir == 1 ? 0 : 1];

            RaycastHit2D pathBlockedCast = Physics2D.Raycast(spawnPos, dirToTube, 1.25f, blockingLayers);

            Debug.DrawLine(spawnPos, spawnPos + dirToTube * 1.25f);

            if (pathBlockedCast.collider != null && !pathBlockedCast.collider.isTrigger && !pathBlockedCast.collider.CompareTag("Player"))

            {

                Debug.DrawLine(pathBlockedCast.point, pathBlockedCast.point + (Vector2.up * 0.2f));

                Debug.Log(pathBlockedCast.collider.name);

                yield break;

            }



            _carrying = true;

            Player.instance.DisableInput();

            Player.instance.DisablePhysics(false);



            AudioManager.PlayClip(tubeEnterSound, 1f, 1f, 128);



            float timer = 0;

            // The first leg, from wherever the player stands to the entrance piece, takes 0.1 /
            // speed seconds. Every later leg takes 0.2 / speed.
            float time = 0.1f / speed;

            // The looping travel sound starts after 0.25 s of travel.
            float soundTimer = 0.25f;



            int startIndex = _dir == 1 ? 0 : tubePieces.Length - 1;

            int iterator = _dir;



            UnityEvent evt = _dir == 1 ? tubeEnterForward : tubeEnterBackward;

            if (evt != null)

            {

                evt.Invoke();



                // The camera reset sits inside the event check, so it runs only when the enter
                // event object exists.
                if (resetCameraOnEnter)

                {

                    TargetCamera.instance.ResetCameraZone();

                }

            }



            bool fading = false;

            bool fadeComplete = false;

            bool teleported = false;

            int counter = 0;

            // The loop condition keeps i inside the array in both directions. The loop therefore
            // ends after the last piece in the current direction, even when `_dir` flips midway.
            for (int i = startIndex; i < tubePieces.Length && i >= 0; i += iterator)

            {

                Vector3 start = target.transform.position;

                Vector3 end = tubePieces[i].transform.position;

                end.z = start.z;



                // Travel from point to point

                while (timer < time)

                {

                    timer += Time.deltaTime;



                    // Lerp clamps its fraction, so the frame that passes the leg time lands
                    // exactly on the piece.
                    target.transform.position = Vector3.Lerp(start, end, timer / time);



                    if (soundTimer > 0) 

                    {

                        soundTimer -= Time.deltaTime;

                        if (soundTimer <= 0)

                        {

                            _loop = AudioManager.PlayClipLooping(tubeTravelSound, 1f, 1f);

                        }

                    }



                    yield return null;

                }

                // Leftover time is discarded, so each leg starts from zero.
                timer = 0;

                time = 0.2f / speed;



                // Entry/exit extra check

                if (i == 0 && _dir == -1 || i == tubePieces.Length - 1 && _dir == 1)

                {

                    // At the final piece, a solid collider within 1.25 units outward from the exit
                    // reverses `_dir`. The player then travels back and leaves by the entrance;
                    // for example, 10 pieces run forward and blocked at i = 9 continue from 8 down
                    // to 0.
                    RaycastHit2D raycast = Physics2D.Raycast(target.transform.position, _entranceVectors[_dir == 1 ? 1 : 0], 1.25f, blockingLayers);



                    if (raycast.collider != null && !raycast.collider.isTrigger)

                    {

                        _dir = -_dir;

                        iterator = _dir;

                    }

                }



                // Fast travel teleportation effect

                if (quickTravel)

                {

                    // Fading starts on the seventh leg (counter 6) and the jump happens on the
                    // tenth (counter 9). For example, 30 pieces run forward set i to 25, so the
                    // next leg goes from piece 9 straight to piece 26 while the screen is faded,
                    // and the fade-in follows that leg.
                    if (!fading && !fadeComplete && tubePieces.Length > 20 && counter > 5)

                    {

                        RenderCamera.FadeOut();

                        fading = true;

                    }

                    else if (fading && counter > 8 && !teleported)

                    {

                        i = startIndex + iterator * (tubePieces.Length - 5);

                        teleported = true;

                    }

                    else if (fading && teleported)

                    {

                        yield return new WaitForEndOfFrame();

                        RenderCamera.FadeIn();

                        fading = false;

                        fadeComplete = true;

                    }

                }



                counter++;

            }



            // Stops the looping sound if it was started; a trip shorter than 0.25 s never starts
            // it.
            if (_loop)

            {

                _loop.Stop();

                _loop = null;

            }

            AudioManager.PlayClip(tubeExitSound, 1f, 1f, 128);



            // The exit uses the outward vector of the end being left, taking any reversal into
            // account.
            Vector3 exitVector = _entranceVectors[_dir == 1 ? 1 : 0];



            // Ease player out of exit

            {

                // Eases the player one unit outward over 0.05 / speed seconds.
                Vector3 start = target.transform.position;

                Vector3 end = target.transform.position + exitVector;

                end.z = start.z;



                timer = 0;

                time = 0.05f / speed;

                while (timer < time)

                {

                    timer += Time.deltaTime;



                    target.transform.position = Vector3.Lerp(start, end, timer / time);



                    yield return null;

                }

            }



            Player.instance.EnablePhysics();

            Player.instance.EnableInput();



            // The launch vector is exitVector × 5 × min(maxExitSpeed, speed), which is 5 units
            // long at speed 1.
            Player.instance.ScriptedJump(exitVector * 5 * Mathf.Min(maxExitSpeed, speed), true);



            evt = _dir == 1 ? tubeExitForward : tubeExitBackward;

            if (evt != null)

            {

                evt.Invoke();

            }



            // Cleared last, after the exit event, so LateUpdate keeps animating through the exit
            // ease.
            _carrying = false;

        }



        /// <summary>
        /// Returns the compass direction of the touched end piece, or None for any other object.
        /// </summary>
        public CardinalDirection GetEntranceDirection(GameObject collidingEntrance)

        {

            if (collidingEntrance.transform == tubePieces[0])

            {

                return _entranceDirections[0];

            }

            if (collidingEntrance.transform == tubePieces[tubePieces.Length - 1])

            {

                return _entranceDirections[1];

            }



            return CardinalDirection.None;

        }



        public void SetProhibitEnterForward(bool prohibit)

        {

            prohibitEnterForward = prohibit;

        }



        public void SetProhibitEnterBackward(bool prohibit)

        {

            prohibitEnterBackward = prohibit;

        }



        public void SetQuickTravel(bool quick)

        {

            quickTravel = quick;

        }



        /// <summary>
        /// Looping travel sound of the current trip. It is stopped at the end of the trip or when
        /// the tube is destroyed.
        /// </summary>
        private AudioSource _loop;

        void OnDestroy()

        {

            if (_loop)

            {

                _loop.Stop();

                _loop = null;

            }

        }

    }

}
