using UnityEngine;

namespace Selmenex
{
    /// <summary>
    /// Liquid volume (a trigger). An ILiquidSensitive body that enters is told, and counts as in
    /// liquid if it accepts; on leaving it is told again.
    /// </summary>
    public class Water : MonoBehaviour
    {
        void OnTriggerEnter2D(Collider2D other)
        {
            var liquidSensitive = other.GetComponent<ILiquidSensitive>();
            if (liquidSensitive != null && !liquidSensitive.inLiquid && liquidSensitive.OnEnterLiquid(this))
                liquidSensitive.inLiquid = true;
        }

        void OnTriggerExit2D(Collider2D other)
        {
            var liquidSensitive = other.GetComponent<ILiquidSensitive>();
            if (liquidSensitive != null && liquidSensitive.inLiquid)
            {
                liquidSensitive.inLiquid = false;
                liquidSensitive.OnExitLiquid();
            }
        }
    }
}
