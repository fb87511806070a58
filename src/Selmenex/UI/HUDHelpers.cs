/*
 * Each public method takes no arguments and turns one element of the HUD held by
 * UIManager.instance on or off: the scrap counter, the health bar or the chip counter, which the
 * tech-unit methods control. Only the scrap methods log.
 */
using UnityEngine;

namespace Selmenex.UI
{
    public class HUDHelpers : MonoBehaviour
    {
        public void ShowScrap()
        {
            UIManager.instance.HUD.ShowScrapCounter(true);
            Debug.Log("ShowScrap");
        }

        public void HideScrap()
        {
            UIManager.instance.HUD.ShowScrapCounter(false);
            Debug.Log("HideScrap");
        }

        public void ShowHealthMeter()
        {
            UIManager.instance.HUD.ShowHealthBar(true);
        }

        public void HideHealthMeter()
        {
            UIManager.instance.HUD.ShowHealthBar(false);
        }

        public void ShowTechUnitCounter()
        {
            UIManager.instance.HUD.ShowChipCounter(true);
        }

        public void HideTechUnitCounter()
        {
            UIManager.instance.HUD.ShowChipCounter(false);
        }
    }
}
