using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Selmenex.Enemies;
using Selmenex.UI;
using System.Linq;

namespace Selmenex
{
    /// <summary>
    /// Charlotte is the final boss.
    /// Dev Notes: Charlotte is a walker robot that has legs around
    /// all edges of her large body. They move between footholds in order to climb around the provided enviornment.
    /// Charlotte will move around the boss battle area toward a spot near the player. Once she has reached her destination,
    /// or periodically, she will activate the dive bomb routine, in which she dashes across the area dropping bombs.
    /// </summary>
    [ExecuteInEditMode]
    public class Charlotte : MonoBehaviour
    {
        /* very under the hood, this controlls how often legs move */
        public float legTime = 1f / 6f;
        /// <summary>
        /// Holds indices into legs, visited one by one by GetCurrentLeg; every entry must be below
        /// legs.Length, and it needs at least as many entries as legs has, since legIndex runs up
        /// to legs.Length - 1.
        /// </summary>
        public int[] legOrder;
        public Transform leftLimit;
        public Transform rightLimit;
        public CharlotteLeg[] legs;
        public LayerMask layerMask;

        /* side dash paths, used by the dive bomb */
        public Transform tubeTopLeft;
        public Transform tubeTopRight;
        public Transform tubeBottomLeft;
        public Transform tubeBottomRight;

        /* rise target and descend target around the dive bomb */
        public Transform riseTarget;
        public Transform descendTarget;
        
        /* stats for the bombs dropped during the dive bomb */
        public ProjectileStats projectileStats;

        public AudioSource sideDash;
        public AudioClip laugh;
        public AudioClip fall;
        public AudioClip confused;

        private Enemy _enemy;
        private GridStarAgent _agent;
        /* index into legOrder for the current leg */
        private int legIndex = 0;
        private float _legTimer = 0;
        private Vector3 _lastPos;
        private bool _coroutineControl;
        private Rigidbody2D _rigidbody2D;
        /* the timer between dive bombs */
        private float _diveBombTimer;
        public float diveBombInterval = 8f;
        private float _maxHealth;

        /* set up components, layermask and legs */
        private void Awake()
        {
            /* make sure we dont roll when we impact the ground */
            _rigidbody2D = GetComponent<Rigidbody2D>();
            _rigidbody2D.freezeRotation = true;
            layerMask = LayerMask.GetMask("Default", "Static");
            /* spread all legs between the limits */
            for (int i = 0; i < legs.Length; i++)
            {
                // Leg i sits at i / (legs.Length - 1) of the way from left to right, so with 5
                // legs they land at 0, 0.25, 0.5, 0.75 and 1. A single leg divides by zero here.
                legs[i].SetTarget(Vector3.Lerp(leftLimit.position, rightLimit.position, (float)i / (legs.Length - 1)));
            }
            _enemy = GetComponent<Enemy>();
            // Without an Enemy the death listener is never added and _maxHealth stays 0, yet
            // Update still reads _enemy.health every frame.
            if (_enemy) 
            {
                _enemy.onDeath.AddListener(new UnityAction(OnDeath));
                _maxHealth = _enemy.health;
            }
            _agent = GetComponent<GridStarAgent>();
            //create the leg curve for visual effect
            _legDangle.p0 = new Vector3(-1, -3);
            _legDangle.p1 = new Vector3(0, -4);
            _legDangle.p2 = new Vector3(0, -4);
            _legDangle.p3 = new Vector3(1, -3);
        }

        /* play the intro when we start with our legs disabled */
        public void Start()
        {
            // The intro only runs in play mode, because ExecuteInEditMode also calls Start in the
            // editor, and only when the first leg begins disabled.
            if (Application.isPlaying && !legs[0].isActiveAndEnabled)
            {
                StartCoroutine(IntroRoutine());
            }
        }

        public void StartFight()
        {
            /* engage the AI and show the boss health bar.
             * */
            _agent.enabled = true;
            _coroutineControl = false;
            BossHPBar.Show(TradingCardConfig.NPCNames.GetValueOrDefault(TradingCardID.CHARLOTTE));
        }

        public void OnDeath()
        {
            /* kill everything about Charlotte		 
             */
            BossHPBar.Hide();
            _agent.enabled = false;
            _coroutineControl = true;
            StopAllCoroutines();
        }

        /* handle the leg movement and the AI
         * */
        public void Update()
        {
            // The health bar is updated before the coroutine check, so it keeps tracking health
            // during the intro, dive bombs and Legless.
            BossHPBar.UpdateHP(_enemy.health / _maxHealth);

            if (_coroutineControl)
            {
                return;
            }
            //if we have standing ground, and we have waited until we are supposed to move
            CharlotteLeg currentLeg = GetCurrentLeg();

            // A leg only steps once legTime has passed and position has changed; a disabled
            // current leg skips the wait so the index moves on at once.
            if (_legTimer < legTime && currentLeg.isActiveAndEnabled)
            {
                _legTimer += Time.deltaTime;
            }
            //only act when we have moved
            else if (_lastPos != transform.position)
            {
                /* the fewer legs are enabled, the quicker the legs move */
                float percentDisabled = ((float)legs.Count(l => l.isActiveAndEnabled)) / (float)legs.Length;
                float t = legTime + Mathf.Lerp(legTime * -0.75f, legTime, percentDisabled);
                if (currentLeg.isActiveAndEnabled)
                {
                    MoveLeg(currentLeg, t); //select new point
                    _legTimer = 0;
                }
                //increase our iterator to look at the next leg
                legIndex = ++legIndex % legs.Length;
                int currentIndex = legIndex;
                //get the next one that is enabled
                while (!GetCurrentLeg().isActiveAndEnabled)
                {
                    legIndex = ++legIndex % legs.Length;
                    //if we hit our current index then start coroutine
                    if (legIndex == currentIndex)
                    {
                        StartCoroutine(Legless(4));
                        break;
                    }
                }
            }
            // _lastPos is recorded every frame, so the move direction in MoveLeg is only a
            // one-frame delta.
            _lastPos = transform.position;
            //let all legs know they can move if they can
            for (int i = 0; i < legs.Length; i++)
            {
                CharlotteLeg leg = legs[i];
                // A leg that is not part of the step order but has stretched too far from its foot
                // is moved right away with the base legTime.
                if (leg.isActiveAndEnabled && !leg.moving && leg.OverStretched())
                {
                    MoveLeg(leg, legTime);
                }
            }

            //if we are not doing something important, and it is past time to dive-bomb
            _diveBombTimer += Time.deltaTime;
            // The interval timer is checked before UpdateAI, so a dive bomb can also begin when
            // UpdateAI itself reaches the target node.
            if (!_coroutineControl && _diveBombTimer > diveBombInterval)
            {
                //overwrite time so we can move again
                _diveBombTimer = 0;
                StartCoroutine(DiveBomb());
            }
            else
            {
                UpdateAI();
            }
        }

        public CharlotteLeg GetCurrentLeg()
        {
            return legs[legOrder[legIndex]];
        }

        public void UpdateAI()
        {
            /* Charlotte moves toward the node nearest to a spot three quarters of the way
             * from the floor to the ceiling around the player. Once she is there, she dive bombs. */
            if (!_agent)
            {
                return;
            }
            Player player = Player.instance;
            if (!player)
            {
                return;
            }
            Vector3 target = player.transform.position;
            GravStarNode node;
            // Both rays reach at most 3 units. With a floor hit 1 below the player and no ceiling,
            // the target is floor + 0.75 * 4, which is 2 above the player.
            RaycastHit2D ceilingRay = Physics2D.Raycast(target, Vector3.up, 3, layerMask);
            RaycastHit2D floorRay = Physics2D.Raycast(target, Vector3.down, 3, layerMask);
            Vector3 ceilingPoint = ceilingRay ? (Vector3)ceilingRay.point : target + (Vector3.up * 3);
            target = Vector3.Lerp(floorRay ? (Vector3)floorRay.point : target + (Vector3.down * 3), ceilingPoint, 0.75f);
            // Only nodes with enough clearance for Charlotte's height are considered.
            node = _agent.pathFinder.GetClosestNode(target, (GravStarNode g) => 
            {
                return g.verticalClearance >= _agent.stats.height;
            });
            //if we are directly on top of the target, start the dive bomb!
            if (((Vector3)node.position - transform.position).magnitude < 0.5f)
            {
                _agent.Stop();
                StartCoroutine(DiveBomb());
                return;
            }
            _agent.MoveTo(node, 0);
        }

        /* try to go the right direction depending on the leg index.
         * */
        public void MoveLeg(CharlotteLeg leg, float time)
        {
            /* gather all available footholds around us */
            List<Vector3> locs = new List<Vector3>();
            float  length = leg.length;
            //number of rays to cast around us
            const int segments = 32;
            for (int i = 0; i < segments; i++)
            {
                // 32 rays 11.25 degrees apart, each 12 units long; every hit becomes a possible
                // foothold.
                Vector3 dir = Quaternion.Euler(0, 0, i * 360f / segments) * Vector3.up;
                RaycastHit2D hit = Physics2D.Raycast(transform.position, dir.normalized, 12, layerMask);
                if (hit.collider)
                {
                    locs.Add(hit.point);
                }
            }
            /* now we should try and make sure the leg wont stretch itself too far 
             * the trick is to follow the basic direction the enemy was going, but offset by what
             * leg we are */
            float slm = length * length;
            float t = 0.5f; //divide by zero if only one leg, so default to 0.5
            List<CharlotteLeg> enabledLegs = legs.Where(l => l.isActiveAndEnabled).ToList();
            if (enabledLegs.Count > 1)
            {
                // A leg takes its spot between the limits from its rank among the enabled legs, so
                // the spots spread out again as legs are lost.
                t = (float)enabledLegs.IndexOf(leg) / (enabledLegs.Count - 1);
            }
            /* now we should adjust the target based on the agents "facing"
             - first direction is where enemy last moved */
            Vector3 direction = (transform.position - _lastPos).normalized;
            //spot between the limits + the direction we moved
            Vector3 originTarget = (Vector3.Lerp(leftLimit.position, rightLimit.position, t)) + (direction * _agent.stats.maxSpeed);
            //if we find no target, use the default
            Vector3 target = leg.transform.position + (Vector3.down * length);
            //find the best candidate for a new foothold
            float min = float.MaxValue;
            foreach (Vector3 loc in locs)
            {
                float d = (loc - originTarget).sqrMagnitude;
                float d2 = (loc - leg.transform.position).sqrMagnitude;
                // Picks the foothold nearest the aim spot, but only from those inside the leg's
                // length, compared as squared distances. If none qualify, the leg drops straight
                // down by its length.
                if (d < min)
                {
                    if (d2 < slm)
                    {
                        min = d;
                        target = loc;
                    }
                }
            }
            locs.Remove(target);
            leg.MoveTarget(target, time);
        }


        private IEnumerator Legless(float wait)
        {
            _coroutineControl = true;
            /* with no legs left, fall down, wait, then put the legs back on the ground
             */
            //enable rigidbody
            _rigidbody2D.isKinematic = false;
            _agent.Stop();
            _agent.enabled = false;
            AudioManager.PlayClip(confused);
            //wait some time
            yield return new WaitForSeconds(wait);
            //disable rigidbody
            _rigidbody2D.isKinematic = true;
            //move legs to ground
            for (int i = 0; i < legs.Length; i++)
            {
                // The sample spacing is i / legs.Length, skipping one slot after index 2, so the
                // rightmost slot is never used.
                Vector3 pos = Vector3.Lerp(leftLimit.position, rightLimit.position, (float)(i + (i > 2 ? 1 : 0)) / legs.Length);
                pos.y = transform.position.y;
                // Without a hit within 8 units the point is zero, so the leg would be placed at y
                // 0.
                pos.y = (Physics2D.Raycast(pos, Vector2.down, 8, layerMask)).point.y;
                legs[i].Respawn(pos);
                // Legs come back one at a time, all of them within about one second.
                yield return new WaitForSeconds(1 / (float)legs.Length);
            }
            //wait some time
            yield return new WaitForSeconds(2);
            //laugh before we start moving again
            AudioManager.PlayClip(laugh);

            _agent.enabled = true;
            _coroutineControl = false;
        }

        private IEnumerator IntroRoutine()
        {
            _coroutineControl = true;
            _rigidbody2D.isKinematic = false;
            _agent.Stop();
            _agent.enabled = false;
            // Kinematic is switched on right after being switched off, so physics never acts on
            // her during the intro.
            _rigidbody2D.isKinematic = true;
            //move legs to ground
            for (int i = 0; i < legs.Length; i++)
            {
                Vector3 pos = Vector3.Lerp(leftLimit.position, rightLimit.position, (float)(i + (i > 2 ? 1 : 0)) / legs.Length);
                pos.y = transform.position.y;
                pos.y = (Physics2D.Raycast(pos, Vector2.down, 8, layerMask)).point.y;
                legs[i].Respawn(pos);
                yield return new WaitForSeconds(1 / (float)legs.Length);
            }
            //wait some time
            yield return new WaitForSeconds(2);
            //laugh before we move up
            AudioManager.PlayClip(laugh);
            //up quickly with smoothstep
            yield return StartCoroutine(Move(new Vector3(0, 1, 0), 1, TweenTools.SmoothStep));
        }

        /// <summary>
        /// The tween takes normalized time. The last frame can overshoot past 1, so the tween has
        /// to accept values a little above 1.
        /// </summary>
        private IEnumerator Move(Vector3 offset, float time, Func<float, float> tween)
        {
            float timer = 0;
            Vector3 originalPosition = transform.position;
            Vector3 targetPositon = originalPosition + offset;
            while (timer < time)
            {
                timer += Time.deltaTime;
                float t = tween(timer / time);
                transform.position = Vector3.Lerp(originalPosition, targetPositon, t);
                yield return null;
            }
        }

        private IEnumerator MoveTo(Vector3 target, float initialVelocity, float acceleration, Action action = null)
        {
            float velocity = initialVelocity;
            // Loops until within 0.001 units, gaining speed every frame. A target that cannot be
            // reached would keep it running forever.
            while (Vector3.Distance(transform.position, target) > 0.001f)
            {
                velocity += acceleration * Time.deltaTime;
                transform.position = Vector3.MoveTowards(transform.position, target, velocity * Time.deltaTime);
                if (action != null)
                {
                    action();
                }
                yield return null;
            }
            Debug.Log("Move To Finished!");
        }

        private IEnumerator RiseUp()
        {
            _lastPos = transform.position;
            /* first, move each enabled leg */
            foreach (CharlotteLeg leg in legs)
            {
                if (!leg.isActiveAndEnabled)
                {
                    continue;
                }
                MoveLeg(leg, 0.2f);
                yield return new WaitForSeconds(0.1f);
            }
            //go down just a little, like the leg is reaching for a platform
            AudioManager.PlayClip(laugh);
            // A short dip of one unit before the rise.
            yield return StartCoroutine(Move(Vector3.down, 0.33f, TweenTools.SmoothStep));

            /* move up to the height of the rise target */
            Vector3 target = transform.position;
            target.y = riseTarget.position.y;
            float t = 0;
            // t is held in the closure and passed by ref, so the legs ease into the dangle pose
            // over 3 seconds of the rise.
            IEnumerator rise = MoveTo(target, 2f, 14f, () => { LegRiseDescend(ref t); });
            yield return StartCoroutine(rise);
            Debug.Log("Rise up finished");
        }

        private BezierCurve _legDangle = new BezierCurve();
        /// <summary>
        /// The dangle curve spreads the legs below the body, from (-1,-3) through -4 to (1,-3). Leg
        /// i is placed at i / (legs.Length - 1) along it.
        /// </summary>
        private void LegRiseDescend(ref float t)
        {
            //position legs in a dangle pose behind boss
            t += Time.deltaTime;
            for (int i = 0; i < legs.Length; i++)
            {
                //long, then dangle lower, then up
                Vector3 legPos = (Vector3)_legDangle.CalculatePoint((float)i / (legs.Length - 1));
                //offset by our position
                Vector3 pos = transform.position + legPos;
                //add rise towards target
                Vector3 lerp = Vector3.Lerp(legs[i].target, pos, Mathf.Clamp01(t / 3f));
                legs[i].SetTarget(lerp);
            }
        }

        private IEnumerator DiveBomb()
        {
            // _coroutineControl stops Update from stepping legs or starting another dive bomb
            // until ReturnToScreen has finished.
            _coroutineControl = true;
            _agent.Stop();
            _agent.enabled = false;
            // Rise up
            yield return StartCoroutine(RiseUp());
            yield return null;

            /* now we begin what is basically an attack pattern. Charlotte teleports, and dashes sideways
             * across the top and the bottom, dropping bombs */
            BezierCurve legDangle = new BezierCurve();
            legDangle.p0 = new Vector3(5, 0.5f);
            legDangle.p1 = new Vector3(4.5f, 0.5f);
            legDangle.p2 = new Vector3(4.5f, -0.5f);
            legDangle.p3 = new Vector3(5, -0.5f);
            float t = 0;
            // Sideways dash across the top
            int bombsDropped = 0;
            // Shared by both dashes; t and bombsDropped are reset between them.
            Action action = () =>
            {
                t += Time.deltaTime;
                /* set the leg offset via a sinewave */
                for (int i = 0; i < legs.Length; i++)
                {
                    if (legs[i].isActiveAndEnabled)
                    {
                        //long, then dangle lower, then up
                        Vector3 legPos = (Vector3)legDangle.CalculatePoint((float)i / (legs.Length - 1));
                        //flip x by our facing
                        legPos.x *= transform.up.x;
                        const float frequency = 2f;
                        // Bobs the legs by 0.5 units at 2 cycles per second.
                        float yoff = 0.5f * Mathf.Sin(t * frequency * 360f * Mathf.Deg2Rad);
                        Vector3 pos = transform.position + legPos + ((Vector3)transform.up * yoff);
                        legs[i].SetTarget(pos);
                    }
                }

                /* now we should handle the dive bomb - drop a bomb every fallTime seconds
                 * */
                const float fallTime = 0.25f;
                int step = (int)(t / fallTime);
                // Each frame drops at most one bomb; with a 0.25 s spacing that is about 4 bombs
                // per second.
                if (step > bombsDropped)
                {
                    //drop a bomb
                    Vector3 p0 = transform.position;
                    // The bomb is aimed one unit down and one unit against the facing, which flips
                    // with the rotation.
                    Vector3 p1 = p0 + Vector3.down - (Vector3)transform.up;
                    bombsDropped++;
                    AudioManager.PlayClip(fall);
                    ProjectileManager.instance.ProjectileMotionShoot(projectileStats, p0, p1);
                }
            };
            transform.position = tubeTopRight.transform.position + (Vector3.right * 1);
            // A rotation of -90 turns transform.up to face +x, so the dangle x and the bomb
            // direction follow that.
            transform.rotation = Quaternion.Euler(0, 0, -90);

            sideDash.Play();

            // Each dash starts 10 units per second faster than it will reach, then speeds up by 1
            // per second to 9 units past the far tube.
            yield return StartCoroutine(MoveTo(tubeTopLeft.transform.position + (Vector3.left * 9), 10f, 1f, action));
            sideDash.Stop();
            yield return null;
            // Sideways dash across the bottom
            transform.position = tubeBottomLeft.transform.position + (Vector3.left * 1);
            transform.rotation = Quaternion.Euler(0, 0, 90);
            /* reset values*/
            t = 0;
            bombsDropped = 0;
            sideDash.Play();
            yield return StartCoroutine(MoveTo(tubeBottomRight.transform.position + (Vector3.right * 9), 10f, 1f, action));
            sideDash.Stop();
            yield return null;
            /* return to the screen */
            yield return StartCoroutine(ReturnToScreen());
            //hand control back to the AI
            _agent.enabled = true;
            _coroutineControl = false;
            yield break;
        }

        public IEnumerator ReturnToScreen()
        {
            /* teleport to the rise target */
            transform.position = riseTarget.position;
            transform.rotation = Quaternion.identity;
            // Resetting _lastPos here keeps the teleport from counting as a movement direction in
            // MoveLeg.
            _lastPos = transform.position;
            /* descend to the target position */
            Vector3 target = descendTarget.position;
            float t = 0;
            IEnumerator rise = MoveTo(target, 2f, 12f, () => { LegRiseDescend(ref t); });
            yield return StartCoroutine(rise);
            //pop the legs back in
            _lastPos = transform.position;
            foreach (CharlotteLeg leg in legs)
            {
                if (!leg.isActiveAndEnabled)
                {
                    continue;
                }
                MoveLeg(leg, 0.2f);
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
