/*
 * Runs a scripted chase scene. Start builds a Bezier arc for a later jump, fades the view in,
 * eases Selmenex to a set spot and plays a cutscene, and hands control back only after that
 * cutscene ends. Meanwhile Update scrolls the ground and three tree layers left at different
 * speeds, wrapping each one back for an endless parallax. It also fires two camera shakes with a
 * boom on every loop of a timer. Once the player jumps from the trigger zone while grounded,
 * TheBigJump takes over, flies him along the arc in slowing time and loads the hub scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Selmenex.Utilities;

namespace Selmenex
{
    public class MechaKentPostController : MonoBehaviour
    {
        //Animators
        public Animator mechaKent;

        //References
        public Player selmenex;
        public Transform cameraFocus;
        public Transform foreGroundTrees;
        public Transform foreGroundTrees2;
        public Transform midTrees;
        public Transform backTrees;
        public Transform ground;

        //Positions
        public Transform selmenexDest;
        public Transform bigJumpStart;
        public Transform bigJumpEnd;
        public Transform van;

        //Trigger
        public PlayerTrigger bigJumpTrigger;

        public AudioClip boom;
        public AudioClip brake;

        public Cutscene hermanPanic;

        /// <summary>
        /// The length of one shake cycle, measured in _shakeTimer units.
        /// </summary>
        private float _clipLength;
        /// <summary>
        /// Counts the booms already fired in the current cycle, so each of the two fires only once
        /// per loop.
        /// </summary>
        private int _shakes;
        private float _shakeTimer;

        private BezierCurve bCurve;

        void Awake()
        {
            // Set in Awake as well as in Start, so the material is already in place before Start
            // runs.
            RenderCamera.instance.SetMaterial(true);
        }

        // Start is called before the first frame update
        IEnumerator Start()
        {
            bCurve = new BezierCurve();
            // The arc leaves one unit straight above the start point and comes in from two units
            // left of and two units above the end point, which gives an upward launch and a
            // landing from above.
            bCurve.p0 = bigJumpStart.position;
            bCurve.p1 = bigJumpStart.position + Vector3.up;
            bCurve.p2 = bigJumpEnd.position + Vector3.left * 2 + Vector3.up * 2;
            bCurve.p3 = bigJumpEnd.position;
            RenderCamera.instance.SetMaterial(true);
            RenderCamera.FadeIn();
            RenderCamera.ForceShow();
            UI.UIManager.ShowHUD(false, false);
            mechaKent.Play("RunSlow");
            // _shakeTimer grows at half of scaled time, so one 1.333 cycle lasts about 2.67
            // seconds. The first boom comes at timer 1/6, about 0.33 s, and the second at 5/6,
            // about 1.67 s.
            _clipLength = 1.3333333333f;
            selmenex.DisableInput();
            selmenex.DisablePhysics(false);
            yield return new WaitForSeconds(1f);
           
            // Selmenex is moved to selmenexDest over one second with SmoothStep easing before the cutscene
            // begins.
            Vector3 selmenexStart = selmenex.transform.localPosition;
            float riseTimer = 0;
            float riseTime = 1f;
            while(riseTimer < riseTime)
            {
                riseTimer += Time.deltaTime;
                float relTime = riseTimer / riseTime;
                selmenex.transform.localPosition = Vector3.Lerp(selmenexStart, selmenexDest.localPosition, TweenTools.SmoothStep(relTime));
                yield return null;
            }

            // The cutscene starts only after the one-second move has finished.
            hermanPanic.Play();

            // Polls the controller until it has no active cutscene. Any cutscene still active
            // keeps this wait going.
            while(CutsceneController.instance.activeCutscene != null)
            {
                yield return null;
            }

            selmenex.EnableInput();
            selmenex.EnablePhysics();
        }

        // Update is called once per frame
        void Update()
        {
            _shakeTimer += Time.deltaTime * 0.5f;
            // Each check passes only while _shakes is below its order number, so the first and
            // second booms happen once each per cycle.
            if (_shakeTimer > 1f/6 && _shakes < 1)
            {
                _shakes ++;
                TargetCamera.instance.Shake(0.5f, 0.25f);
                AudioManager.PlayClip(boom, 1, Time.timeScale, 128);
            }
            if (_shakeTimer > 5 * 1f / 6 && _shakes < 2)
            {
                _shakes++;
                TargetCamera.instance.Shake(0.5f, 0.25f);
                AudioManager.PlayClip(boom, 1, Time.timeScale, 128);
            }
            // Once the timer passes the cycle length, both counters reset and the next cycle can
            // shake again.
            if (_shakeTimer > _clipLength)
            {
                _shakeTimer = 0;
                _shakes = 0;
            }
            // The ground moves 20 units per second and snaps back to zero once it passes -1, so it
            // loops over one unit.
            ground.localPosition += Vector3.left * Time.deltaTime * 20;
            if(ground.localPosition.x < -1)
            {
                ground.localPosition = Vector3.zero; 
            }
            // Foreground layers move faster (18 and 16) than the mid trees (12). Any tree that
            // passes x = -6 jumps to x = 22, keeping its height and depth.
            for(int i = 0; i < foreGroundTrees.childCount; i++)
            {
                var tree = foreGroundTrees.GetChild(i);
                tree.localPosition += Vector3.left * Time.deltaTime * 18;
                if (tree.localPosition.x < -6)
                {
                    tree.localPosition = new Vector3(22, tree.localPosition.y, tree.localPosition.z);
                }
            }

            for (int i = 0; i < foreGroundTrees2.childCount; i++)
            {
                var tree = foreGroundTrees2.GetChild(i);
                tree.localPosition += Vector3.left * Time.deltaTime * 16;
                if (tree.localPosition.x < -6)
                {
                    tree.localPosition = new Vector3(22, tree.localPosition.y, tree.localPosition.z);
                }
            }

            for (int i = 0; i < midTrees.childCount; i++)
            {
                var tree = midTrees.GetChild(i);
                tree.localPosition += Vector3.left * Time.deltaTime * 12;
                if (tree.localPosition.x < -6)
                {
                    tree.localPosition = new Vector3(22, tree.localPosition.y, tree.localPosition.z);
                }
            }

            // The back trees move as a single group at 6 units per second and return to 0 after
            // moving 12.78125 units.
            backTrees.localPosition += Vector3.left * Time.deltaTime * 6;
            if(backTrees.localPosition.x < -12.78125f)
            {
                backTrees.localPosition = new Vector3(0, backTrees.localPosition.y, backTrees.localPosition.z);
            }

            // The jump starts only when three things are true in the same frame: the player is
            // inside the trigger, is grounded and is holding Jump.
            if(bigJumpTrigger.playerIsPresent && selmenex.IsGrounded && selmenex.controller.GetButton("Jump"))
            {
                selmenex.DisableInput();
                selmenex.DisablePhysics(false);
                StartCoroutine(TheBigJump());
            }
        }

        /// <summary>
        /// Walks Selmenex to the start of the arc, waits until the robot's run cycle reaches a set
        /// phase, then flies him along the curve in slow motion and loads the hub.
        /// </summary>
        public IEnumerator TheBigJump()
        {
            // Slow motion begins before the walk, so the walk to the arc start also runs at 0.75
            // speed.
            Time.timeScale = 0.75f;
            bool inPosition = false;
            // ScriptedWalk reports arrival through the callback, which flips the local flag the
            // loop below polls.
            selmenex.ScriptedWalk(bCurve.p0, 1, () => { inPosition = true;  }, 0);
            while (!inPosition)
                yield return null;
            selmenex.SetFacing(true);
            // normalizedTime % 1 is the phase within the current loop of the robot's run
            // animation.
            float time = mechaKent.GetCurrentAnimatorStateInfo(0).normalizedTime % 1;
            
            double targetTime = 0.122;
            float window = 0.005f;
            // Only phases in 0.122–0.127 or 0.622–0.627 are accepted, which gives two chances per
            // run cycle. For example, a phase of 0.624 passes the second test and ends the wait.
            while ((time > targetTime && time < targetTime + window) == false &&
                   (time > targetTime + 0.5f && time < targetTime + 0.5f + window) == false)
            {
                Debug.Log(time);
                yield return null;
                time = mechaKent.GetCurrentAnimatorStateInfo(0).normalizedTime % 1;
            }
            
            Animator selmenexAnimator = selmenex.GetComponent<Animator>();
            selmenex.PlayClipByIndex(0);
            selmenexAnimator.SetBool("OnGround", false);
            selmenexAnimator.SetFloat("Vert", 1f);
            AudioManager.PlayClip(brake, 1, 1, 128);
            float timer = 0;
            // The variable now holds the flight time of 1.5 scaled seconds.
            time = 1.5f;
            while (timer < time)
            {
                van.position += Vector3.left * 14f * Time.deltaTime;
                // The zoom moves toward 5.25 by at most one unit per real second, so it does not
                // depend on the slowing time scale.
                TargetCamera.instance.camera.orthographicSize = Mathf.MoveTowards(TargetCamera.instance.orthographicSize, 5.25f, Time.unscaledDeltaTime);
                // The time scale falls by the real frame time each frame until it is 0.25 or less.
                if (Time.timeScale > 0.25f)
                    Time.timeScale -= Time.unscaledDeltaTime;
                // The timer advances in scaled time, so as the time scale drops the same
                // 1.5-second arc takes longer in real time.
                timer += Time.deltaTime;
                Vector2 p = bCurve.CalculatePoint(TweenTools.SmoothStep(timer/time));
                selmenex.transform.position = p;
                yield return null;
            }
            // Time is frozen first, so the wait uses WaitForSecondsRealtime; a scaled wait would
            // never finish at a time scale of 0.
            Time.timeScale = 0;
            RenderCamera.FadeOut();
            yield return new WaitForSecondsRealtime(1);
            RenderCamera.instance.SetMaterial(false);
            // The time scale goes back to 1 before the level completes and the hub scene loads.
            Time.timeScale = 1;
            LevelController.instance.LevelComplete(true);
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(Constants.scenes_HubReentry);
        }
    }
}
