/*
 * Provides short public actions for the reveal scene, which an outside sequence calls: camera
 * shake on and off, a decaying burst of impact shakes, the robot's run trigger, fades, a glass
 * particle burst and loading the next scene. Start releases the letterbox and forces the render
 * camera to show before any of these actions run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Selmenex.Utilities;

namespace Selmenex
{
    public class MechaKentRevealAnimation : MonoBehaviour
    {
        private bool over = false;
        public Animator mechaKent;
        public Shaker camShake;
        public ParticleSystem glassParticles;

        void Start()
        {
            UI.UIManager.ReleaseLetterbox();
            RenderCamera.instance.SetMaterial(true);
            RenderCamera.ForceShow();
        }

        public void StartReveal()
        {
            StartCoroutine(RevealSequence());
        }

        private IEnumerator RevealSequence()
        {
            CamShakeOn();
            yield return new WaitForSeconds(1);
        }

        public void CamShakeOn()
        {
            camShake.shake = true;
            // Reset comes after setting the flag so the shake starts over even if one was already
            // running.
            camShake.Reset();
        }

        public void CamShakeOff()
        {
            // Turns on the shaker's fade instead of clearing shake, so the shake winds down rather
            // than stopping dead.
            camShake.fade = true;
        }

        public void MechaKentRun()
        {
            mechaKent.SetTrigger("Run");
        }

        public void ImpactShake()
        {
            StartCoroutine(ImpactShakeRoutine());
        }

        private IEnumerator ImpactShakeRoutine()
        {
            // Five shakes 0.7 seconds apart, with per-axis magnitude going 5, 4, 3, 2, 1.
            for(int i = 0; i < 5; i++)
            {
                camShake.shake = true;
                camShake.shakeMagnitude = Vector3.one * (5 - i);
                camShake.Reset();
                yield return new WaitForSeconds(0.7f);
            }
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void FadeIn()
        {
            RenderCamera.FadeIn();
        }

        public void FadeOut()
        {
            RenderCamera.FadeOut();
            over = true;
        }

        public void NextScene()
        {
            // Loads asynchronously, so the current scene stays active until the load completes.
            SceneManager.LoadSceneAsync(Constants.scenes_PreMechaChase);
        }

        public void EmitParticles()
        {
            // Emits 50 glass particles at once, separate from any emission the particle system
            // does on its own.
            glassParticles.Emit(50);
        }
    }

}
