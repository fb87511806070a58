/*
 * Shows a level title card whose counters spell out the level string, with its Animator running
 * only while the card is shown. Show fades the camera in and reads level one character at a time:
 * each digit becomes one counter value, and any 'B' asks for a boss icon.
 */
using System.Collections.Generic;
using Selmenex.UI.HUD;
using Selmenex.Utilities;
using UnityEngine;

namespace Selmenex.UI
{
    public class LevelIntro : MonoBehaviour
    {
        public string level = "Error";
        public SpriteCounter[] counters;
        public Sprite bossIcon;
        
        private Animator _anim;
        
        /// <summary>
        /// The Animator stays off until Show, so the intro doesn't play on load.
        /// </summary>
        private void Awake()
        {
            _anim = GetComponent<Animator>();
            _anim.enabled = false;
        }
        
        public void Show()
        {
            gameObject.SetActive(true);
            _anim.enabled = true;
            RenderCamera.FadeIn();
            
            List<int> numbers = new List<int>();
            bool boss = false;
            
            for(int i = 0; i < level.Length; i ++) 
            {
                string s = level.Substring(i, 1);
                if(s == "B")
                    boss = true;
                else if(int.TryParse(s, out int n))
                    numbers.Add(n);
            }

            // Example: "3-B" gives numbers [3] and boss, so counter 0 shows 3, counter 1 shows the
            // boss icon and the rest are hidden. "12" fills two counters, 1 and 2. Other
            // characters are skipped, and several B's still give one icon.
            for (int i = 0; i < counters.Length; i++)
            {
                if (i < numbers.Count)
                {
                    counters[i].gameObject.SetActive(true);
                    counters[i].SetValue(numbers[i]);
                }
                else if(boss)
                {
                    boss = false;
                    counters[i].gameObject.SetActive(true);
                    counters[i].SetSprite(bossIcon);
                }
                else
                {
                    counters[i].gameObject.SetActive(false);
                }
            }
        }

        private void FadeOut()
        {
            RenderCamera.FadeOut();
        }

        private void Hide()
        {
            gameObject.SetActive(false);
            _anim.enabled = false;
        }
    }
}
