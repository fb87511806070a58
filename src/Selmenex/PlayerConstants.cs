/*
 * Holds tuning values for player movement: jump speed and hold effect, run speed and momentum,
 * gravity, side-dash scaling, input timing windows, and per-axis terminal velocity.
 */
using UnityEngine;

namespace Selmenex
{
    public static class PlayerConstants
    {
        public const float JumpSpeed = 9.5f;
        public const float JumpHoldEffect = 2.8f;
        public const float MoveSpeed = 15, MomentumDecay = 20, ReversingModifier = 2;
        public const float Gravity = 3;
        public const float SideDashModifier = 1.3f;
        
        public const float jumpBuffer = 0.125f;
        public const float jumpGracePeriod = 0.15f;

        /// <summary>
        /// This is a static field rather than a const because a Vector2 can't be a compile-time
        /// constant in C#.
        /// </summary>
        public static Vector2 TerminalVelocity = new Vector2(6f, 12f);
    }
}
