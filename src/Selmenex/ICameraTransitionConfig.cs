/*
 * Getters only: m_newZone, the m_transition curve, m_time, and the move window's size and offset
 * used by a camera transition.
 */
using UnityEngine;

namespace Selmenex
{
    public interface ICameraTransitionConfig
    {
        CameraZone m_newZone { get; }
        AnimationCurve m_transition { get; }
        float m_time { get; }
        Vector2 m_moveWindowSize { get; }
        Vector2 m_moveWindowOffset { get; }
    }
}
