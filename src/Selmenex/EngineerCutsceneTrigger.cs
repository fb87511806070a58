/*
 * Shows or hides its object at Start from save progress for the configured chapter. The object
 * stays active only when that chapter's ability is not yet allowed and the matching level key is
 * in levelResults. Example: chapter 2, with ground pound not allowed and '2-B' recorded, stays
 * active. Chapters other than 1 to 4 leave it unchanged.
 */
using UnityEngine;

namespace Selmenex
{
    public class EngineerCutsceneTrigger : MonoBehaviour
    {
        public int chapter = 1;
        private void Start()
        {
            switch(chapter)
            {
                case 1:
                    gameObject.SetActive(!SaveGameManager.activeSlot.allowDoubleJump && SaveGameManager.activeSlot.levelResults.ContainsKey("1-B"));
                    break;
                case 2:
                    gameObject.SetActive(!SaveGameManager.activeSlot.allowGroundPound && SaveGameManager.activeSlot.levelResults.ContainsKey("2-B"));
                    break;
                case 3:
                    gameObject.SetActive(!SaveGameManager.activeSlot.allowSideDash && SaveGameManager.activeSlot.levelResults.ContainsKey("3-B"));
                    break;
                case 4:
                    gameObject.SetActive(!SaveGameManager.activeSlot.allowRocketBoost && SaveGameManager.activeSlot.levelResults.ContainsKey("4-B"));
                    break;
            }
        }
    }
}
