/*
 * HUD scrap counter whose visibility follows the states of its Animator. ShowCollect refreshes the
 * number, plays a collect or update animation and starts a timer that hides it after three
 * seconds. Show keeps it up with no timer, and Hide plays the hide animation. The number comes
 * from the save slot in hubs and non-core levels, and from the current level's run state
 * otherwise.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Selmenex.UI
{
    public class ScrapCounter : MonoBehaviour
    {
        [SerializeField]
        private Animator _anim;
        [SerializeField]
        private TextMeshProUGUI _text;
        /// <summary>
        /// Seconds that HideRoutine waits before hiding the counter after a pickup.
        /// </summary>
        private float _showTime = 3f;
        /// <summary>
        /// False only between Show and the next Hide or ShowCollect.
        /// </summary>
        private bool _autoDismiss = true;

        public bool autoDismiss
        {
            get
            {
                return _autoDismiss;
            }
        }

        public void UpdateScrap()
        {
            // Hubs and levels not listed in coreLevelIDs show the saved total; core levels show
            // only what was gathered in the current run. With no active slot the text is left
            // unchanged.
            if (LevelController.instance.currentLevel.isHub || !Constants.coreLevelIDs.Contains(LevelController.instance.currentLevelID))
            {
                SaveSlotData data = SaveGameManager.activeSlot;
                if (data != null)
                {
                    _text.text = Format(data.scrapCollected.ToString());
                }
            }
            else
            {
                _text.text = Format(LevelController.instance.currentState.scrapCollected.ToString());
            }
        }

        public void ShowCollect()
        {
            UpdateScrap();
            // If the counter is already visible, the Update state restarts from its beginning
            // instead of replaying the entrance.
            if (isShowing())
            {
                _anim.Play("Update", 0, 0f);
            }
            else
            {
                _anim.Play("ShowCollect");
            }
            // Cancels any pending auto-hide, so every pickup restarts the three-second countdown.
            StopAllCoroutines();
            _autoDismiss = true;
            StartCoroutine(HideRoutine());
        }

        public void Show()
        {
            // Show cancels any pending auto-hide and refreshes the text only if the counter was
            // hidden.
            StopAllCoroutines();
            _autoDismiss = false;
            if (!isShowing())
            {
                UpdateScrap();
                _anim.Play("Show");
            }
        }

        public void Hide(bool force = false)
        {
            if (isShowing() || force)
            {
                // Forcing starts Hide at normalized time 1, its end, so the counter disappears
                // immediately instead of animating out.
                _anim.Play("Hide", 0, force ? 1 : 0);
                _autoDismiss = true;
            }
        }

        /// <summary>
        /// Visible means layer 0 is in one of these four states; any other state, such as Hide,
        /// counts as hidden.
        /// </summary>
        private bool isShowing()
        {
            return _anim.GetCurrentAnimatorStateInfo(0).IsName("Showing") ||
                _anim.GetCurrentAnimatorStateInfo(0).IsName("Show") ||
                _anim.GetCurrentAnimatorStateInfo(0).IsName("ShowCollect") ||
                _anim.GetCurrentAnimatorStateInfo(0).IsName("Update");
        }

        private string Format(string count)
        {
            // Every zero digit becomes the letter O, e.g. 1050 shows as "1O5O".
            return count.Replace('0', 'O');
        }

        private IEnumerator HideRoutine()
        {
            yield return new WaitForSeconds(_showTime);
            Hide();
        }
    }
}
