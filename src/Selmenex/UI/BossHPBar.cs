/*
 * Runs a single boss health bar: the static Show, Hide and UpdateHP calls act on the one surviving
 * instance, whose Animator layer 1 holds the Show and Hide states.
 */
using UnityEngine;
using TMPro;

namespace Selmenex.UI
{
    public class BossHPBar : MonoBehaviour
    {

        public static BossHPBar instance;
        private Animator _anim;
        private TextMeshProUGUI _bossName;

        void Awake()
        {
            if (instance && this != instance)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            _anim = GetComponent<Animator>();
            _bossName = GetComponentInChildren<TextMeshProUGUI>();
            Hide(true);
        }

        public void Hide(bool force = false)
        {
            // Unforced calls return if layer 1 is already in Hide, and otherwise replay it from
            // the start; forcing jumps to the clip's end and deactivates the object.
            if (!force && _anim.GetCurrentAnimatorStateInfo(1).IsName("Hide")) return;

            _anim.Play("Hide", 1, force ? 1f : 0f);
            gameObject.SetActive(gameObject.activeSelf && !force);
        }

        public void Show(bool force = false)
        {
            gameObject.SetActive(true);
            if (!force && _anim.GetCurrentAnimatorStateInfo(1).IsName("Show")) return;
            _anim.Play("Show", 1, force ? 1f : 0f);
        }

        void SetName(string bossName)
        {
            string temp = bossName;
            // Needs at least two characters; when the second is a dot, every dot gains a trailing
            // space, so "A.B" becomes "A. B" before upper-casing.
            if (temp.ToCharArray()[1] == '.')
            {
                temp = temp.Replace(".", ". ");
            }

            _bossName.text = temp.ToUpper();
        }

        public static void UpdateHP(float normalizedHealth)
        {
            instance._anim.SetFloat("HP", normalizedHealth);
            // Speed is 2 minus health: full health plays at 1, and a quarter left plays at 1.75.
            instance._anim.speed = 1f + (1f - normalizedHealth);
        }

        public static void Show(string bossName)
        {
            instance._anim.speed = 1f;
            UpdateHP(1f);
            instance.SetName(bossName);
            instance.Show(false);
        }

        public static void Hide()
        {
            instance._anim.speed = 1f;
            instance.Hide(false);
        }

    }
}
