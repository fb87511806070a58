/*
 * Serializable settings for moving the camera into a new zone: the target zone, an easing curve, a
 * duration and a move window size and offset, exposed read-only through the
 * ICameraTransitionConfig properties.
 */
using System;
using UnityEngine;

namespace Selmenex
{
	[Serializable]
	public class CameraTransition : ICameraTransitionConfig
	{
		public CameraZone newZone;

		public AnimationCurve transition;

		public float time;

		public Vector2 moveWindowSize = new Vector2(3f, 2.5f);

		public Vector2 moveWindowOffset = new Vector2(0f, -1.25f);

		public CameraZone m_newZone => newZone;

		public AnimationCurve m_transition => transition;

		public float m_time => time;

		public Vector2 m_moveWindowSize => moveWindowSize;

		public Vector2 m_moveWindowOffset => moveWindowOffset;
	}
}
