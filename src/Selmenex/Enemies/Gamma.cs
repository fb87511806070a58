/*
 * Drives a boss enemy built from separate head, hand, foot and body transforms, running a fixed
 * 20-step attack rotation from Update. Each attack is a coroutine started through
 * SafeStartCoroutine, which stores it in _currentAction. The scheduler does nothing until that
 * coroutine clears the field, then counts down actionWait before picking the next step. Whether
 * the boss stands on the floor or hangs from the ceiling follows the active state of the
 * GravFlipZone object, which SetRotation, MoveToPlayer and GravFlip read or set. On the Enemy's
 * death event, Die lets a running spin finish, plays the death cutscene, drops the parts to the
 * floor and ends with BossChipSpawner.Spawn and enemy.ScriptedDeath.
 */
using Selmenex;
using Selmenex.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Selmenex.Achievements;

namespace Selmenex.Enemies {
    public class Gamma : MonoBehaviour {
        /// <summary>
        /// Replaced in Awake by the Enemy component on the same GameObject, so any inspector
        /// assignment is overwritten.
        /// </summary>
        public Enemy enemy;
        /// <summary>
        /// Only their y positions serve as ground lines: floor while upright, ceil while gravity is
        /// flipped. Spin also walks to and blends between their full positions.
        /// </summary>
        public Transform floor, ceil;
        /// <summary>
        /// Its active state is the single upside-down flag. GravFlip sets it, SetRotation and
        /// MoveToPlayer read it, and OnDeath switches it off.
        /// </summary>
        public GravFlipZone gravZone;
        public ProjectileStats projectileStats;

        public Cutscene deathCutscene;

        [Header("Body Parts")]
        public SimpleAnimator headAnimator;
        public SimpleAnimation defaultHead, laserHead;
        /// <summary>
        /// SetRotation sets flipX on these sprites to face the player, with the value inverted
        /// while upside down.
        /// </summary>
        public SpriteRenderer[] flipRenders;
        /// <summary>
        /// These objects are toggled off and on to flash during the death sequence, and hidden once
        /// the parts start falling.
        /// </summary>
        public GameObject[] limbs;
        public Transform foot1, foot2;
        /// <summary>
        /// Walking speed in world units per second. MoveTo divides each stride length by it to get
        /// the time of each foot swing.
        /// </summary>
        public float speed = 8f;
        [Tooltip("The preferred distance of the feet from the body on the x-axis")]
        public float footDistance = 0.5f;
        /// <summary>
        /// Vertical distance between the body centre and the feet. It also offsets the hands' slam
        /// point in GravFlip and the landing line in Die.
        /// </summary>
        private const float footY = 1.25f;
        public Gyrator head, handRed, handBlue;
        public SpriteRenderer body;

        [Header("Sounds")]
        public AudioClip step1;
        public AudioClip step2, punchWindUp, punchRelease, laserShoot, spinBegin, spinRelease, punchGround, bodyPartLand;

        /// <summary>
        /// The attack coroutine the scheduler is waiting on; null means idle. Actions started with
        /// asAction true set it back to null as their last step, which is what lets UpdateAutomated
        /// move on.
        /// </summary>
        IEnumerator _currentAction;
        /// <summary>
        /// Position in the 20-step rotation. It is incremented before each use.
        /// </summary>
        int actionCounter;
        /// <summary>
        /// Seconds still to wait after an action ends before the next one starts. It counts down
        /// only while _currentAction is null.
        /// </summary>
        float actionWait;
        /// <summary>
        /// _dead stops the scheduler. _spinning tells OnDeath to leave a running Spin alive so it
        /// can finish.
        /// </summary>
        bool _dead, _spinning;

        /// <summary>
        /// Health captured in Awake. UpdateAutomated divides current health by it to give the HP
        /// bar a fraction, e.g. 150 of 300 gives 0.5.
        /// </summary>
        float _maxHealth;

        void Awake() {
            enemy = GetComponent<Enemy>();
            enemy.onDeath.AddListener(OnDeath);

            _maxHealth = enemy.health;

            // Initial pause of 0.75 s before the first attack.
            actionWait = 0.75f;
        }

        void Start() {
            FacePlayer();
        }

        /// <summary>
        /// Faces the player by comparing x positions, and shows the boss HP bar with the name
        /// looked up for TradingCardID.GAMMA. Punch and Lasers call this too, so Show runs again at
        /// each of those attacks.
        /// </summary>
        public void FacePlayer() {
            Vector3 dif = Player.instance.transform.position - transform.position;
            SetRotation(dif.x > 0f);

            BossHPBar.Show(TradingCardConfig.NPCNames.GetValueOrDefault(TradingCardID.GAMMA));
        }

        public void Update() {
            UpdateAutomated();
        }

        /// <summary>
        /// Per-frame scheduler, and the order of checks matters. Death stops everything, and the HP
        /// bar is refreshed even while an action runs. A running action blocks scheduling, and the
        /// wait only counts down once that action has cleared itself.
        /// </summary>
        void UpdateAutomated() {
            if(_dead)
            {
                return;
            }

            BossHPBar.UpdateHP(enemy.health / _maxHealth);

            if(_currentAction != null) {
                return;
            }

            if(actionWait > 0f) {
                actionWait -= Time.deltaTime;
                return;
            }

            // The counter starts at 0 and is incremented first, so the first attack is case 1, the
            // red punch. After case 19, (19 + 1) % 20 = 0 reaches the walk in case 0, and the
            // cycle repeats.
            actionCounter = (actionCounter + 1) % 20;

            // Each case starts one action and sets the pause that follows its completion.
            // MoveToPlayer only starts a walk when the downward ray under the player hits
            // something. Otherwise _currentAction stays null and the next case runs once the wait
            // has elapsed.
            switch(actionCounter) {
                case 0:
                    MoveToPlayer(true);
                    actionWait = 0.5f;
                    break;
                case 1:
                    SafeStartCoroutine(Punch(handRed.transform, true));
                    actionWait = 0.15f;
                    break;
                case 2:
                    SafeStartCoroutine(Punch(handBlue.transform, true));
                    actionWait = 0.33f;
                    break;

                case 3:
                    MoveToPlayer(true);
                    actionWait = 0.15f;
                    break;
                case 4:
                    SafeStartCoroutine(Spin(true));
                    actionWait = 0.5f;
                    break;
                case 5:
                    SafeStartCoroutine(GravFlip(true));
                    actionWait = 0.15f;
                    break;

                case 6:
                    MoveToPlayer(true);
                    actionWait = 0.1f;
                    break;
                case 7:
                    SafeStartCoroutine(Punch(handBlue.transform, true));
                    actionWait = 0.3f;
                    break;
                case 8:
                    SafeStartCoroutine(Punch(handRed.transform, true));
                    actionWait = 0.5f;
                    break;

                case 9:
                    SafeStartCoroutine(Spin(true));
                    actionWait = 0.15f;
                    break;
                case 10:
                    MoveToPlayer(true);
                    actionWait = 0.5f;
                    break;
                case 11:
                    SafeStartCoroutine(Punch(handRed.transform, true));
                    actionWait = 0.15f;
                    break;

                case 12:
                    MoveToPlayer(true);
                    actionWait = 0.33f;
                    break;
                case 13:
                    SafeStartCoroutine(Lasers(6, true));
                    actionWait = 0.5f;
                    break;

                case 14:
                    MoveToPlayer(true);
                    actionWait = 0.33f;
                    break;
                case 15:
                    SafeStartCoroutine(GravFlip(true));
                    actionWait = 0.15f;
                    break;

                case 16:
                    SafeStartCoroutine(Punch(handBlue.transform, true));
                    actionWait = 0.1f;
                    break;
                case 17:
                    SafeStartCoroutine(Lasers(6, true));
                    actionWait = 0.25f;
                    break;

                case 18:
                    SafeStartCoroutine(Lasers(6, true));
                    actionWait = 0.5f;
                    break;
                case 19:
                    SafeStartCoroutine(GravFlip(true));
                    actionWait = 0.15f;
                    break;
            }
        }

        void UpdateDebug() {
            if(Input.GetKeyDown(KeyCode.M)) {
                MoveToPlayer(true);
            }

            if(Input.GetKeyDown(KeyCode.G)) {
                SafeStartCoroutine(GravFlip(true));
            }

            if(Input.GetKeyDown(KeyCode.O)) {
                SafeStartCoroutine(Punch(handRed.transform, true));
            }

            if(Input.GetKeyDown(KeyCode.P)) {
                SafeStartCoroutine(Punch(handBlue.transform, true));
            }

            if(Input.GetKeyDown(KeyCode.L)) {
                SafeStartCoroutine(Lasers(6, true));
            }

            if(Input.GetKeyDown(KeyCode.M)) {
                SafeStartCoroutine(Spin(true));
            }
        }

        /// <summary>
        /// Walks toward the ground point below the player, kept at least one unit from any
        /// Default-layer collider within 10 units left or right of the boss. Example: a wall hit at
        /// x = 8 with the player standing at x = 9.5 gives target x = 7.
        /// </summary>
        void MoveToPlayer(bool asAction) {
            RaycastHit2D hit1 = Physics2D.Raycast(transform.position, Vector2.right, 10f, LayerMask.GetMask("Default"));
            RaycastHit2D hit2 = Physics2D.Raycast(transform.position, Vector2.left, 10f, LayerMask.GetMask("Default"));
            RaycastHit2D hit3 = Physics2D.Raycast(Player.instance.transform.position, Vector2.down, 10f, LayerMask.GetMask("Default"));

            if(hit3) {
                Vector2 target = hit3.point;

                if(hit1 && target.x > hit1.point.x - 1f) {
                    target.x = hit1.point.x - 1f;
                }

                if(hit2 && target.x < hit2.point.x + 1f) {
                    target.x = hit2.point.x + 1f;
                }

                // The target y is the active ground line rather than the hit point, so the walk
                // stays on whichever surface the boss is on.
                target.y = (gravZone.gameObject.activeInHierarchy ? ceil.position.y : floor.position.y);

                SafeStartCoroutine(MoveTo(target, asAction));
            }
        }

        /// <summary>
        /// Replaces whatever action is running: the previous coroutine is stopped before the new
        /// one is stored and started. Coroutines started with plain StartCoroutine, such as the
        /// walk inside Spin, are not tracked here.
        /// </summary>
        void SafeStartCoroutine(IEnumerator newRoutine) {
            if(_currentAction != null) {
                StopCoroutine(_currentAction);
            }

            _currentAction = newRoutine;
            StartCoroutine(_currentAction);
        }

        /// <summary>
        /// Runs on the Enemy death event, and the gravity zone goes off first. A running Spin is
        /// left alone so its parts return to place. Any other action is stopped and _currentAction
        /// is cleared, which makes Die skip its first flashing loop.
        /// </summary>
        void OnDeath() {
            gravZone.gameObject.SetActive(false);

            if(!_spinning) {
                StopAllCoroutines();
                _currentAction = null;
            }

            StartCoroutine(Die());

            BossHPBar.Hide();
        }

        IEnumerator Die() {
            // Setting _dead first halts UpdateAutomated, so no new action can start during the
            // sequence. Every DamagePlayerTrigger and ChildDamageable component under the boss is
            // then removed.
            _dead = true;

            foreach(DamagePlayerTrigger trigger in GetComponentsInChildren<DamagePlayerTrigger>()) {
                Destroy(trigger);
            }

            foreach(ChildDamageable child in GetComponentsInChildren<ChildDamageable>()) {
                Destroy(child);
            }

            float flashInterval = 1f / 30f;

            // This is only non-null when OnDeath left a Spin running. The limbs flash off and on
            // every 1/30 s until Spin clears _currentAction at its end.
            while(_currentAction != null) {
                foreach(GameObject limb in limbs) {
                    limb.SetActive(false);
                }

                yield return new WaitForSeconds(flashInterval);

                foreach(GameObject limb in limbs) {
                    limb.SetActive(true);
                }

                yield return new WaitForSeconds(flashInterval);
            }

            yield return null;

            // The head and hand Gyrators are disabled here and never re-enabled, because the parts
            // are about to be dropped.
            head.enabled = false;
            handBlue.enabled = false;
            handRed.enabled = false;

            deathCutscene.Play();

            // Same flashing, but using WaitForSecondsRealtime, which ignores Time.timeScale, for
            // as long as the cutscene controller reports that it is showing.
            while(CutsceneController.instance.showing) {
                foreach(GameObject limb in limbs) {
                    limb.SetActive(false);
                }

                yield return new WaitForSecondsRealtime(flashInterval);

                foreach(GameObject limb in limbs) {
                    limb.SetActive(true);
                }

                yield return new WaitForSecondsRealtime(flashInterval);
            }

            foreach(GameObject limb in limbs) {
                limb.SetActive(false);
            }

            // Base landing line for the fallen parts: the floor line minus footY, where the feet
            // rest when upright.
            float floorY = floor.position.y - footY;

            float fallVelocity = 0f;
            List<SpriteRenderer> parts = new List<SpriteRenderer>() {
                head.GetComponent<SpriteRenderer>(),
                foot1.GetComponent<SpriteRenderer>(),
                foot2.GetComponent<SpriteRenderer>(),
                body.GetComponent<SpriteRenderer>(),
                handBlue.GetComponent<SpriteRenderer>(),
                handRed.GetComponent<SpriteRenderer>()
            };

            // Reparent the head to this object so its position can be used for the chip emitter
            head.transform.parent = this.transform;

            List<SpriteRenderer> toRemove = new List<SpriteRenderer>();
            while(parts.Count > 0) {
                // One shared fall speed grows by 18 units/s every second, so all parts accelerate
                // together; after 0.5 s it is 9 units/s.
                fallVelocity += 18f * Time.deltaTime;

                toRemove.Clear();
                foreach(SpriteRenderer part in parts) {
                    part.transform.rotation = Quaternion.identity;

                    // Each part lands when its position reaches the base line raised by its sprite
                    // pivot height in world units. Example: a pivot.y of 16 pixels at 32 pixels
                    // per unit lands that part 0.5 above floorY.
                    float bottom = floorY + part.sprite.pivot.y / part.sprite.pixelsPerUnit;

                    // A part already at or below its line is dropped from the list silently. A
                    // part that crosses the line this frame is snapped onto it, plays the landing
                    // sound and is then dropped. Removal goes through toRemove because the list
                    // cannot change while it is being enumerated.
                    if(part.transform.position.y > bottom) {
                        part.transform.position += Vector3.down * fallVelocity * Time.deltaTime;

                        if(part.transform.position.y < bottom) {
                            part.transform.position = new Vector3(part.transform.position.x, bottom);
                            AudioManager.PlayClip(bodyPartLand, 1f, 1f, 128);
                            toRemove.Add(part);
                        }
                    } else {
                        toRemove.Add(part);
                    }
                }

                foreach(var part in toRemove) {
                    parts.Remove(part);
                }

                yield return null;
            }

            // The achievement and the save happen only when a save slot is active.
            if(SaveGameManager.activeSlot != null) {
                AchievementManager.EarnAchievement(AchievementID.Chapter4);
                SaveGameManager.instance.Save(false);
            }

            // After a one-second pause, chips spawn at the head's position, and then
            // enemy.ScriptedDeath finishes the death.
            yield return new WaitForSeconds(1f);

            GetComponent<BossChipSpawner>().Spawn(head.transform.position);

            enemy.ScriptedDeath();
        }

        /// <summary>
        /// Slams both hands onto the current ground line and toggles the gravity zone. It then
        /// carries the body to the opposite ground line while turning it 180 degrees.
        /// </summary>
        IEnumerator GravFlip(bool asAction) {
            handBlue.enabled = false;
            handRed.enabled = false;

            Vector3 origPos = transform.position;
            Vector3 targetPos = origPos;

            // Upright means transform.up equals world up under Unity's approximate Vector3
            // equality; in that case the boss flips to the ceiling, otherwise it returns to the
            // floor.
            bool gravFlip = transform.up == Vector3.up;

            targetPos.y = (gravFlip ? ceil.position.y : floor.transform.position.y);

            float t = 0f;
            float time;
            float w;

            // The hands hit where the feet will rest, footY beyond the target line. Each hand
            // lands 0.25 units to its own side of the target x: a red hand at x = -2 with target x
            // = 0 goes to x = -0.25.
            float bling = targetPos.y + (gravFlip ? footY : -footY);
            Vector3 oRed = handRed.transform.position;
            Quaternion oRedRot = handRed.transform.localRotation;
            Vector3 tRed = new Vector3(targetPos.x + 0.25f * Mathf.Sign(oRed.x - targetPos.x), bling);
            Vector3 oBlue = handBlue.transform.position;
            Quaternion oBlueRot = handBlue.transform.localRotation;
            Vector3 tBlue = new Vector3(targetPos.x + 0.25f * Mathf.Sign(oBlue.x - targetPos.x), bling);
            Quaternion tRot = Quaternion.Euler(0f, 0f, 180f);

            time = 0.5f;
            while(t < time) {
                t += Time.deltaTime;
                w = TweenTools.SmoothStart(t / time);

                handRed.transform.position = Vector3.Lerp(oRed, tRed, w);
                handRed.transform.localRotation = Quaternion.Lerp(oRedRot, tRot, w);

                handBlue.transform.position = Vector3.Lerp(oBlue, tBlue, w);
                handBlue.transform.localRotation = Quaternion.Lerp(oBlueRot, tRot, w);

                yield return null;
            }

            TargetCamera.instance.Shake(0.5f, 0.25f);
            AudioManager.PlayClip(punchGround, 1f, 1f, 128);

            // The zone turns on when flipping to the ceiling and off when returning, at the moment
            // the hands hit.
            gravZone.gameObject.SetActive(gravFlip);

            t = 0f;
            time = 0.25f;
            while(t < time) {
                t += Time.deltaTime;
                w = TweenTools.SmoothStop(t / time);

                handRed.transform.position = Vector3.Lerp(tRed, oRed, w);
                handRed.transform.localRotation = Quaternion.Lerp(tRot, oRedRot, w);

                handBlue.transform.position = Vector3.Lerp(tBlue, oBlue, w);
                handBlue.transform.localRotation = Quaternion.Lerp(tRot, oBlueRot, w);

                yield return null;
            }

            Quaternion origRot = transform.rotation;
            Vector3 euler = origRot.eulerAngles;
            Quaternion targetRot = Quaternion.Euler(euler.x, euler.y, (euler.z + 180f));

            // The body move lasts one second, with t used directly as the blend. Lerp clamps t
            // above 1, and the position is snapped once the loop ends.
            t = 0f;
            while(t < 1f) {
                t += Time.deltaTime;

                transform.position = Vector3.Lerp(origPos, targetPos, t);
                transform.rotation = Quaternion.Lerp(origRot, targetRot, t);

                yield return null;
            }

            transform.position = targetPos;

            // SetRotation then applies the final 0 or 180 degree rotation from the zone state set
            // above, replacing whatever the quaternion blend ended on.
            Vector3 dif = Player.instance.transform.position - transform.position;
            SetRotation(dif.x > 0f);

            handBlue.enabled = true;
            handRed.enabled = true;

            if(asAction) {
                _currentAction = null;
            }
        }

        /// <summary>
        /// Applies the standing orientation from the gravity zone: 180 degrees about z when it is
        /// active, identity otherwise. That turn mirrors the sprites horizontally, so flipX is
        /// inverted in that case. Facing right gives flipX false when upright and true when upside
        /// down.
        /// </summary>
        void SetRotation(bool right) {
            if(gravZone.isActiveAndEnabled) {
                transform.rotation = Quaternion.Euler(0f, 0f, 180f);

                foreach(var render in flipRenders) {
                    render.flipX = right;
                }
            } else {
                transform.rotation = Quaternion.identity;

                foreach(var render in flipRenders) {
                    render.flipX = !right;
                }
            }
        }

        /// <summary>
        /// Walks to point in equal strides. Each stride is two foot swings along a Bezier arc, with
        /// the body kept halfway between the swinging foot and the planted foot.
        /// </summary>
        IEnumerator MoveTo(Vector3 point, bool asAction = true) {
            Vector3 delta = point - transform.position;
            float distance = delta.magnitude;
            Vector3 direction = delta / distance;
            // The stride count truncates distance / 1.5, and the distance is then split evenly
            // among the strides. Example: a distance of 7 gives 4 strides of 1.75 units. Each
            // swing takes 1.75 / 8 = 0.21875 s at the default speed, so 8 swings last 1.75 s.
            int steps = (int)(distance / 1.5f);
            float stepDistance = distance / (float)steps;
            float stepTime = stepDistance / speed;

            SetRotation(delta.x > 0f);

            yield return null;

            float step;

            // The foot farther from the point swings first and remains the lead foot for the whole
            // walk, after which the feet alternate.
            bool f1FarFromPoint = Mathf.Abs(point.x - foot1.position.x) > Mathf.Abs(point.x - foot2.position.x);
            Transform leadFoot = (f1FarFromPoint ? foot1 : foot2);
            Transform activeFoot = leadFoot;
            Transform inactiveFoot = (f1FarFromPoint ? foot2 : foot1);
            BezierCurve stepCurve = new BezierCurve();
            Vector3 up = transform.up;
            Vector3 origPos = transform.position;
            for(int i = 1; i <= steps; i++) {
                Vector3 stepTarget = origPos + direction * stepDistance * i;
                for(int j = 0; j < 2; j++) {
                    AudioManager.PlayClip(j == 0 ? step1 : step2, 1f, 1f, 128);

                    Vector3 bTarget = stepTarget;
                    // The foot target sits footY below the stride point when upright and above it
                    // when upside down, because up.y is then negative.
                    bTarget.y -= up.y * footY;

                    // The lead foot lands footDistance behind the stride point in the walking
                    // direction and the other foot footDistance ahead, so the feet straddle the
                    // point.
                    if(delta.x > 0f) {
                        bTarget.x += activeFoot == leadFoot ? -footDistance : footDistance;
                    } else {
                        bTarget.x += activeFoot == leadFoot ? footDistance : -footDistance;
                    }

                    Vector3 inactivePos = inactiveFoot.position;

                    // The arc's control points are lifted one unit along the body's up, so the
                    // foot rises and comes back down.
                    stepCurve.p0 = activeFoot.position;
                    stepCurve.p1 = activeFoot.position + up;
                    stepCurve.p2 = bTarget + up;
                    stepCurve.p3 = bTarget;

                    float timer = 0f;
                    while(timer < stepTime) {
                        timer += Time.deltaTime;
                        step = TweenTools.SmoothStep(timer / stepTime);

                        Vector2 point2 = stepCurve.CalculatePoint(step);
                        // The body follows the midpoint of the two feet, offset by footY along up.
                        // The planted foot is put back at its recorded world position every frame
                        // while the body moves.
                        transform.position = Vector3.Lerp(point2, inactiveFoot.position, 0.5f) + up * footY;
                        activeFoot.position = point2;
                        inactiveFoot.position = inactivePos;

                        yield return null;
                    }

                    inactiveFoot = activeFoot;
                    activeFoot = (activeFoot == foot1 ? foot2 : foot1);
                }
            }

            // Only walks run as actions release the scheduler; the walk nested in Spin leaves
            // _currentAction alone.
            if(asAction) {
                _currentAction = null;
            }
        }

        /// <summary>
        /// Animates one hand in four timed phases. It draws back for 0.25 s away from the player,
        /// then circles for 0.5 s to wind up, strikes in a straight line over 0.33 s, and returns
        /// to its start over 0.25 s.
        /// </summary>
        public IEnumerator Punch(Transform hand, bool asAction) {
            SpriteRenderer sr = hand.GetComponent<SpriteRenderer>();

            FacePlayer();

            handBlue.enabled = false;
            handRed.enabled = false;

            AudioManager.instance.PlayOneShot(punchWindUp);

            Vector3 targetPos = Player.instance.transform.position;

            // Draw back
            Vector3 origPos = hand.position;
            Vector3 delta = (targetPos - hand.position).normalized;
            Vector3 drawbackPos = hand.position - delta * 0.25f;
            // At this point targetPos lies one unit past the player along the punch direction, and
            // it only feeds the flipY choice below.
            targetPos = targetPos + delta;

            // flipY is true when the target is to the right while upright, or to the left while
            // upside down.
            sr.flipY = (targetPos.x > transform.position.x) == transform.up.y > 0f;

            float t = 0f;
            float time = 0.25f;
            float w;
            while (t < time) {
                t += Time.deltaTime;
                w = TweenTools.SmoothStart(t / time);

                hand.position = Vector3.Lerp(origPos, drawbackPos, w);

                yield return null;
            }
            // The strike aims at where the player is after the draw-back, not where they stood
            // when the punch began.
            targetPos = Player.instance.transform.position;
            // Wind up
            t = 0f;
            time = 0.5f;
            Vector3 oPos = hand.position;
            while (t < time) {
                t += Time.deltaTime;
                w = t / time;

                // The hand circles at radius 0.5 around its drawn-back position, and w * 4π makes
                // two full turns in 0.5 s.
                hand.position = oPos + new Vector3(Mathf.Sin(w * Mathf.PI * 4f), Mathf.Cos(w * Mathf.PI * 4f)) * 0.5f;

                yield return null;
            }

            // Strike
            Vector3 start = hand.position;

            AudioManager.instance.PlayOneShot(punchRelease);

            t = 0f;
            time = 0.33f;
            while(t < time) {
                t += Time.deltaTime;
                w = t / time;

                hand.position = Vector3.Lerp(start, targetPos, w);

                yield return null;
            }           

            // Return to origin
            t = 0f;
            time = 0.25f;
            while(t < time) {
                t += Time.deltaTime;
                w = TweenTools.SmoothStop(t / time);

                hand.position = Vector3.Lerp(targetPos, origPos, w);

                yield return null;
            }
            // flipY is recomputed from the side of the body the hand ended on.
            sr.flipY = (hand.position.x > transform.position.x) == transform.up.y > 0f;

            handBlue.enabled = true;
            handRed.enabled = true;

            if(asAction) {
                _currentAction = null;
            }
        }

        /// <summary>
        /// Walks to the current ground line, then gathers the parts into a small ring while
        /// floating up and turning once. It flings them out, spins, pulls them back and drops to
        /// the ground line again. _spinning stays true throughout, so OnDeath lets it finish.
        /// </summary>
        public IEnumerator Spin(bool asAction) {
            _spinning = true;

            Vector3 moveTarget = (transform.up.y > 0f ? floor.position : ceil.position);

            // The walk runs as a separate coroutine with asAction false, so it neither clears
            // _currentAction nor replaces Spin as the tracked action.
            yield return StartCoroutine(MoveTo(moveTarget, false));

            head.enabled = false;
            handRed.enabled = false;
            handBlue.enabled = false;

            yield return null;

            // The float height is 40% of the way from floor to ceiling when upright and 60% when
            // upside down.
            float baseValue = (transform.up.y > 0f ? 0.4f : 0.6f);
            Vector3 floatTarget = Vector3.Lerp(floor.position, ceil.position, baseValue);

            // The local positions of the parts are saved so that the last phase can put each one
            // back.
            Vector3 hO = head.transform.localPosition;
            Vector3 hrO = handRed.transform.localPosition;
            Vector3 hbO = handBlue.transform.localPosition;
            Vector3 f1O = foot1.localPosition;
            Vector3 f2O = foot2.localPosition;

            Vector3 oPos = transform.position;

            // Get prepared
            float spinRadius = 0.5f;
            // Ring slots sit 72 degrees apart at radius 0.5: the head at 0, the red hand at 72,
            // the feet at 144 and 216, and the blue hand at 288.
            Vector3 targetH = Vector3.up * spinRadius;
            Vector3 targetHr = Quaternion.Euler(0f, 0f, 72f) * Vector3.up * spinRadius;

            // The foot with the smaller local x takes the 144 degree slot at lower left, about
            // (-0.29, -0.40), and the other foot takes the lower-right slot at 216, so the feet do
            // not cross.
            bool f1First = f1O.x < f2O.x;

            Vector3 targetF1;
            Vector3 targetF2;

            if(f1First) {
                targetF1 = Quaternion.Euler(0f, 0f, 144f) * Vector3.up * spinRadius;
                targetF2 = Quaternion.Euler(0f, 0f, 216f) * Vector3.up * spinRadius;
            } else {
                targetF1 = Quaternion.Euler(0f, 0f, 216f) * Vector3.up * spinRadius;
                targetF2 = Quaternion.Euler(0f, 0f, 144f) * Vector3.up * spinRadius;
            }

            Vector3 targetHb = Quaternion.Euler(0f, 0f, 288f) * Vector3.up * spinRadius;

            Vector3 euler = transform.eulerAngles;
            float startRotation = euler.z;
            // The body turns through one full rotation. The % 360 keeps the blended angle in
            // range: starting from 180 with w = 0.5, Lerp gives 360, which is stored as 0.
            float endRotation = startRotation + 360f;

            AudioManager.PlayClip(spinBegin, 1f, 1f, 128);

            float t = 0f;
            float time = 0.5f;
            while (t < time) {
                t += Time.deltaTime;

                float w = TweenTools.SmoothStart(t / time);

                head.transform.localPosition = Vector3.Lerp(hO, targetH, w);
                handRed.transform.localPosition = Vector3.Lerp(hrO, targetHr, w);
                handBlue.transform.localPosition = Vector3.Lerp(hbO, targetHb, w);

                foot1.localPosition = Vector3.Lerp(f1O, targetF1, w);
                foot2.localPosition = Vector3.Lerp(f2O, targetF2, w);

                transform.position = Vector3.Lerp(oPos, floatTarget, w);

                float rotation = Mathf.Lerp(startRotation, endRotation, w) % 360f;
                transform.eulerAngles = new Vector3(euler.x, euler.y, rotation);

                yield return null;
            }

            // Lock to perfect position and rotation
            transform.position = floatTarget;
            // After a whole turn, the body is set back to its exact starting rotation.
            transform.eulerAngles = new Vector3(euler.x, euler.y, euler.z);

            // Strike!
            float span = 5f;
            // The strike pushes the same five slots out from radius 0.5 to radius 5.
            Vector3 headTarget = Vector3.up * span;
            Vector3 handRedTarget = Quaternion.Euler(0f, 0f, 72f) * Vector3.up * span;

            Vector3 targFoot1;
            Vector3 targFoot2;

            if(f1First) {
                targFoot1 = Quaternion.Euler(0f, 0f, 144f) * Vector3.up * span;
                targFoot2 = Quaternion.Euler(0f, 0f, 216f) * Vector3.up * span;
            } else {
                targFoot1 = Quaternion.Euler(0f, 0f, 216f) * Vector3.up * span;
                targFoot2 = Quaternion.Euler(0f, 0f, 144f) * Vector3.up * span;
            }

            Vector3 handBlueTarget = Quaternion.Euler(0f, 0f, 288f) * Vector3.up * span;

            t = 0f;
            time = 0.25f;

            AudioManager.PlayClip(punchRelease, 1f, 1f, 128);

            while(t < time) {
                t += Time.deltaTime;

                float w = TweenTools.SmoothStart(t / time);

                head.transform.localPosition = Vector3.Lerp(targetH, headTarget, w);
                handRed.transform.localPosition = Vector3.Lerp(targetHr, handRedTarget, w);
                handBlue.transform.localPosition = Vector3.Lerp(targetHb, handBlueTarget, w);

                foot1.localPosition = Vector3.Lerp(targetF1, targFoot1, w);
                foot2.localPosition = Vector3.Lerp(targetF2, targFoot2, w);

                yield return null;
            }

            AudioManager.PlayClip(spinRelease, 1f, 1f, 128);

            t = 0f;
            // Two seconds of one steady turn while the parts are held out.
            time = 2f;
            while(t < time) {
                t += Time.deltaTime;

                float w = t / time;

                float rotation = Mathf.Lerp(startRotation, endRotation, w) % 360f;
                transform.eulerAngles = new Vector3(euler.x, euler.y, rotation);

                yield return null;
            }

            t = 0f;
            time = 0.5f;
            while(t < time) {
                t += Time.deltaTime;

                float w = TweenTools.SmoothStart(t / time);

                head.transform.localPosition = Vector3.Lerp(headTarget, hO, w);
                handRed.transform.localPosition = Vector3.Lerp(handRedTarget, hrO, w);
                handBlue.transform.localPosition = Vector3.Lerp(handBlueTarget, hbO, w);

                foot1.localPosition = Vector3.Lerp(targFoot1, f1O, w);
                foot2.localPosition = Vector3.Lerp(targFoot2, f2O, w);

                yield return null;
            }

            // The boss drops back to moveTarget with an acceleration of 144 / 16 = 9 units/s², so
            // after one second the speed is 9 units/s. This local variable hides the speed field.
            // MoveTowards never overshoots, so the loop ends on reaching moveTarget.
            float speed = 0f;
            while (transform.position != moveTarget) {
                speed += 144f / 16f * Time.deltaTime;

                transform.position = Vector3.MoveTowards(transform.position, moveTarget, speed * Time.deltaTime);
                yield return null;
            }

            head.enabled = true;
            handRed.enabled = true;
            handBlue.enabled = true;

            _spinning = false;
            
            if(asAction) {
                _currentAction = null;
            }
        }

        /// <summary>
        /// Fires count projectiles from the head, all along one direction sampled at the start,
        /// 0.06125 s apart, with the laser head animation shown meanwhile. Six shots take about
        /// 0.37 s.
        /// </summary>
        public IEnumerator Lasers(int count, bool asAction) {
            FacePlayer();

            Vector3 origDelta = (Player.instance.transform.position - head.transform.position).normalized;

            headAnimator.SetAnimation(laserHead);

            for(int i = 0; i < count; i++) {
                AudioManager.PlayClipAtPoint(laserShoot, head.transform.position, 1f, 1f, 128);

                ProjectileManager.instance.Shoot(projectileStats, head.transform.position, origDelta);

                yield return new WaitForSeconds(0.06125f);
            }

            headAnimator.SetAnimation(defaultHead);

            if(asAction) {
                _currentAction = null;
            }
        }
    }
}
