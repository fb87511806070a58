/*
 * Prepares a scene that skips the normal level flow. On Start it applies the optional camera
 * bounds, fades in or force-shows the render camera, sets the camera's material mode, and enables
 * player input and physics as configured. SetRenderCameraResolution lets events switch the
 * material mode later.
 */
using UnityEngine;
using Selmenex.Utilities;
using Rewired;

namespace Selmenex
{
    public class FakeLevel : MonoBehaviour
    {
        public CameraZone enterBounds;
        public bool fadeInCamera = true;
        public bool enableInput = true;
        public bool enablePhysics = true;
        public bool camera2X;

        private void Start()
        {
            if (enterBounds != null)
                TargetCamera.instance.SetCameraBounds(enterBounds.bounds);
            if (fadeInCamera)
                RenderCamera.Transition(TransitionType.Fade, TransitionDirection.In, true);
            else
                RenderCamera.ForceShow();
            RenderCamera.instance.SetMaterial(camera2X);
            
            if (enableInput)
                Player.instance.EnableInput();
            if (enablePhysics)
                Player.instance.EnablePhysics();
        }

        private void Update()
        {
            return;
        }

        public void SetRenderCameraResolution(bool cam2x)
        {
            RenderCamera.instance.SetMaterial(cam2x);
        }
    }
}
