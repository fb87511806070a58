/*
 * Keeps this object only in New Game Plus while the save holds fewer than requiredChips chips,
 * labelled with the shortfall: 71 required with 60 collected shows 11; otherwise it deactivates.
 */
using TMPro;
using UnityEngine;

namespace Selmenex
{
    public class NewGamePlusGate : MonoBehaviour
    {
        public int requiredChips = 71;
        public TextMeshPro text;

        private void Start()
        {
            if (SaveGameManager.activeSlot == null || !SaveGameManager.activeSlot.newGamePlus ||
                SaveGameManager.activeSlot.totalChipsCollect >= requiredChips)
            {
                gameObject.SetActive(false);
                return;
            }

            text.text = (requiredChips - SaveGameManager.activeSlot.totalChipsCollect).ToString();
        }
    }
}
