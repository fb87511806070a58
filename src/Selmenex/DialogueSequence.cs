/*
 * Stores one NPC conversation as an inspector-edited array of dialog configs and hands it out with
 * unset fields filled from defaultTemplate. Reading messages merges into a fresh array on every
 * call, while assigning it replaces the stored array outright. TryStartSequence passes this
 * component to an NPC on this object or a parent.
 */
using Selmenex.UI;
using System;
using UnityEngine;
namespace Selmenex
{
    public class DialogueSequence : MonoBehaviour
    {
        // The template configuration
        public DialogConfig defaultTemplate = new DialogConfig
        {
            text = null,
            typeSpeed = 2f,
            pauseGame = true,
            position = DialogPosition.Auto
        };
        // The actual dialog sequence editable in the inspector
        [SerializeField] private DialogConfig[] _messages;
        public DialogConfig[] messages
        {
            // Each read builds new configs, so editing value fields like text on the result never
            // reaches _messages; onDismiss and other reference fields are the stored or template
            // objects themselves, so listeners added through the result stick to those.
            get
            {
                // Nulls take the template value, and a typeSpeed of zero or less takes the
                // template speed (0 becomes 2 with the defaults); pauseGame is ORed, so while the
                // template holds true every message pauses.
                DialogConfig[] messages = new DialogConfig[_messages.Length];
                // Iterate through each element in the array
                for (int i = 0; i < _messages.Length; i++)
                {
                    // Create a new element with all default values
                    messages[i] = new DialogConfig
                    {
                        text = _messages[i].text ?? this.defaultTemplate.text,
                        speechSounds = (_messages[i].speechSounds != null) ? _messages[i].speechSounds : this.defaultTemplate.speechSounds,
                        itemSprite = _messages[i].itemSprite,
                        emotion = _messages[i].emotion,
                        typeSpeed = _messages[i].typeSpeed > 0 ? _messages[i].typeSpeed : this.defaultTemplate.typeSpeed,
                        pauseGame = _messages[i].pauseGame || this.defaultTemplate.pauseGame,
                        position = _messages[i].position,
                        onShow = _messages[i].onShow ?? this.defaultTemplate.onShow,
                        onDismiss = _messages[i].onDismiss ?? this.defaultTemplate.onDismiss,
                        playerOptions = _messages[i].playerOptions ?? this.defaultTemplate.playerOptions,
                        playOnShow = (_messages[i].playOnShow != null) ? _messages[i].playOnShow : this.defaultTemplate.playOnShow
                    };
                    // Evaluate the randomAlts array to pick a random string, if applicable
                    if (_messages[i].randomAlts != null && _messages[i].randomAlts.Length > 0)
                    {
                        // A non-empty randomAlts overrides text with GetRandom's result, even when
                        // text is set.
                        messages[i].text = _messages[i].GetRandom();
                    }
                    // If the position is not set (i.e. auto), use the default
                    if (_messages[i].position == DialogPosition.Auto)
                    {
                        messages[i].position = this.defaultTemplate.position;
                    }
                }
                return messages;
            }
            set => _messages = value;
        }
        public void TryStartSequence()
        {
            try
            {
                // With no NPC found the call does nothing; an exception from the lookup or from
                // StartDialogue is logged, not thrown.
                var npc = GetComponentInParent<NPC>();
                if (npc)
                {
                    npc.StartDialogue(this);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }
}
