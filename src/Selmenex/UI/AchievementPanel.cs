/*
 * Pops up an achievement: Show activates the panel, loads the icon from Resources by the
 * lower-cased achievement ID, takes title and description from AchievementManager's registered
 * entry, and fires the Animator's Show trigger, while a coroutine clears visible four seconds
 * later.
 */
using Selmenex.Achievements;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI
{
    public class AchievementPanel : MonoBehaviour
    {

        public Image achievementIcon;
        public Text titleText;
        public Text descText;

        public bool visible { get; private set; }

        private Animator _anim;

        public void Show(AchievementInfo info)
        {
            visible = true;
            gameObject.SetActive(true);
            achievementIcon.sprite = Resources.Load<Sprite>("Sprites/AchievementIcons/" + info.achievementID.ToString().ToLowerInvariant());

            AchievementManager.achievements.TryGetValue(info.achievementID, out info);
            titleText.text = info.name;
            // Names over 12 characters get font size 5 and shorter ones 10, so a 13-character
            // title drops to 5.
            titleText.fontSize = info.name.Length > 12 ? 5 : 10;
            descText.text = info.description;
            if (!_anim)
            {
                _anim = GetComponent<Animator>();
            }

            _anim.SetTrigger("Show");

            StartCoroutine(WaitHide());
        }

        private IEnumerator WaitHide()
        {
            yield return new WaitForSeconds(4f);
            visible = false;
        }

    }
}
