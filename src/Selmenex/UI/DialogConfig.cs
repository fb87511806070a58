/*
 * Holds the serializable settings for one dialog box: its text, sounds, layout, timing, player
 * options and events. GetRandom picks one line from a set of alternates. DialogPanel layers copies
 * of these configs over default and NPC styles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex.UI
{
    [Serializable]
    public class DialogConfig
    {
        [TextArea(4, 5)]
        public string text = "Text goes here.";

        [Tooltip("This is for making a bunch of dialogue options that are randomly picked from")]
        public string[] randomAlts;
        private int randomIndex = 0;

        public bool pseudoRandom = false;

        /// <summary>
        /// Returns one entry of randomAlts, which must hold at least one entry. With pseudoRandom
        /// set, entries come out in order and randomIndex wraps. For three entries, calls return 0,
        /// 1, 2, and the third call resets randomIndex to 0 and fires onRandomExhausted before
        /// returning entry 2.
        /// </summary>
        public string GetRandom()
        {
            string altToUse = randomAlts[0];
            int index = UnityEngine.Random.Range(0, randomAlts.Length);

            if (!pseudoRandom)
            {
                index = UnityEngine.Random.Range(0, randomAlts.Length);
            }
            else
            {
                index = this.randomIndex;
                this.randomIndex++;
                if (this.randomIndex >= this.randomAlts.Length)
                {
                    this.randomIndex = 0;

                    if (this.onRandomExhausted != null)
                    {
                        this.onRandomExhausted.Invoke();
                    }
                }
            }

            altToUse = this.randomAlts[index];
            return altToUse;
        }
        public AudioClip[] speechSounds;
        public SpeechStyle speechStyle;

        public bool pauseGame = true;
        public AudioClip playOnShow;

        public Sprite itemSprite;

        public NPCEmotion emotion;

        public DialogPosition position = DialogPosition.Bottom;

        public float typeSpeed;

        public List<DialogOption> playerOptions;

        public UnityEvent onShow, onDismiss, onRandomExhausted;

        public bool allowDismissal = true;

        /// <summary>
        /// This is a shallow copy: arrays, lists and UnityEvents stay shared with the source, while
        /// value fields, including randomIndex, are copied.
        /// </summary>
        public DialogConfig Copy()
        {
            return (DialogConfig)MemberwiseClone();
        }

    }
}
