/*
 * CameraZone exposes a box collider's bounds as a camera area. CameraZonePlayerTrigger switches
 * the camera to its config's zone when the player enters. On exit it sends the camera to
 * manualRelease's bounds if that is set, or else to the bounds active at first entry, using the
 * config's curve and time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
    public class CameraZone : MonoBehaviour
    {
        public BoxCollider2D boundsTrigger;
        public virtual Bounds bounds => boundsTrigger.bounds;

        protected virtual void Start()
        {
            this.boundsTrigger = GetComponent<BoxCollider2D>();
        }
    }

    [RequireComponent(typeof(PlayerTrigger))]
    [RequireComponent(typeof(CameraTransitionConfig))]
    public class CameraZonePlayerTrigger : MonoBehaviour
    {
        #region Variables
        public CameraZone manualRelease;

        private CameraTransitionConfig _zoneConfig;
        private PlayerTrigger _trigger;

        private Bounds? _originalZone = null;
        #endregion

        private void Start()
        {
            _zoneConfig = GetComponent<CameraTransitionConfig>();
            _trigger = GetComponent<PlayerTrigger>();

            _trigger.OnPlayerEnter += SetCameraZone;
            _trigger.OnPlayerExit += ReleaseCameraZone;
        }

        #region Trigger Methods
        private void SetCameraZone()
        {
            // The bounds are captured only on the first entry, so entering again does not
            // overwrite the area to return to.
            if (_originalZone == null)
            {
                _originalZone = TargetCamera.instance.activeBounds;
            }

            TargetCamera.instance.SetCameraZone(_zoneConfig);
        }

        private void ReleaseCameraZone()
        {
            // An exit while the level is paused leaves the camera where it is.
            if (LevelController.instance && LevelController.instance.paused)
                return;

            if (manualRelease != null)
            {
                TargetCamera.instance.SetCameraBounds(manualRelease.bounds, _zoneConfig.m_transition, _zoneConfig.m_time);
            }
            else
            {
                // If an exit comes before any entry, GetValueOrDefault gives a zero-sized Bounds
                // at the origin.
                TargetCamera.instance.SetCameraBounds(_originalZone.GetValueOrDefault(), _zoneConfig.m_transition, _zoneConfig.m_time);
            }
        }
        #endregion
    }
}
