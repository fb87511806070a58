/*
 * Water calls OnEnterLiquid, and sets inLiquid only when that call returns true.
 */
using UnityEngine;

namespace Selmenex
{
    public interface ILiquidSensitive
    {
        GameObject gameObject { get; }
        bool inLiquid { get; set; }
        bool OnEnterLiquid(Water water);
        void OnExitLiquid();
    }
}
