/*
 * Exposes the inspector zone, curve and time through ICameraTransitionConfig. The move window size
 * (3 by 2.5) and offset (0, −1.25) are fixed for every instance.
 */
using UnityEngine;

namespace Selmenex
{
    public class CameraTransitionConfig : MonoBehaviour, ICameraTransitionConfig
    {
        public CameraZone newZone;
        public AnimationCurve transition;
        public float time;

        #region Accessors
        public CameraZone m_newZone => newZone;
        public AnimationCurve m_transition => transition;
        public float m_time => time;
        public Vector2 m_moveWindowSize => new Vector2(3f, 2.5f);
        public Vector2 m_moveWindowOffset => new Vector2(0, -1.25f);
        #endregion
    }
}
