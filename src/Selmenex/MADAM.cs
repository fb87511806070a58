/*
 * Builds dialogue menus at runtime for an NPC. ChooseAdvice offers chapters unlocked in the active
 * save, ChooseChapter then lists that chapter's levels whose chip requirement is met, and picking
 * a level stores it and starts the accept sequence. ChooseFuture clears the choice instead, and
 * RevealPrediction has MADAMPrediction match the stored level, or the future when none is stored,
 * before playing its sequence. The where and howFar assets have their messages replaced on every
 * call.
 */
using System.Collections.Generic;
using Selmenex.UI;
using UnityEngine;

namespace Selmenex
{
    public class MADAM : MonoBehaviour
    {
        public DialogueSequence where;
        public DialogueSequence howFar;
        public DialogueSequence accept;

        private NPC _npc;
        private MADAMPrediction _madamPrediction;
        /// <summary>
        /// Set by a level option or cleared by ChooseFuture; RevealPrediction reads it.
        /// </summary>
        private string _selectedLevel;

        private void Awake()
        {
            _npc = GetComponent<NPC>();
            _madamPrediction = GetComponentInChildren<MADAMPrediction>();
        }

        public void ChooseAdvice()
        {
            var questionConfig = new DialogConfig
            {
                position = DialogPosition.Auto
            };
            questionConfig.text = "Where do you think your life is headed?";
            var chapterOptions = new List<DialogOption>();
            var factoryOption = new DialogOption 
            {
                text = "The Factory Floor"
            };
            factoryOption.onChosen.AddListener(()=>
            {
                ChooseChapter(1);
            });
            chapterOptions.Add(factoryOption);
            // The factory floor is always offered; chapters 2, 3 and 4 appear only once double
            // jump, ground pound and side dash are unlocked respectively.
            if (SaveGameManager.activeSlot.allowDoubleJump)
            {
                var trainingOption = new DialogOption 
                {
                    text = "The Training Grounds"
                };
                trainingOption.onChosen.AddListener(()=>
                {
                    ChooseChapter(2);
                });
                chapterOptions.Add(trainingOption);
            }
            if (SaveGameManager.activeSlot.allowGroundPound)
            {
                var repairOption = new DialogOption 
                {
                    text = "The Repair Bay"
                };
                repairOption.onChosen.AddListener(()=>
                {
                    ChooseChapter(3);
                });
                chapterOptions.Add(repairOption);
            }
            if (SaveGameManager.activeSlot.allowSideDash)
            {
                var researchOption = new DialogOption 
                {
                    text = "Research & Development"
                };
                researchOption.onChosen.AddListener(()=>
                {
                    ChooseChapter(4);
                });
                chapterOptions.Add(researchOption);
            }
            questionConfig.playerOptions = chapterOptions;
            where.messages = new [] 
            {
                questionConfig
            };
            // The options hang off a single message that replaces the where sequence's content
            // before it starts.
            _npc.StartDialogue(where);
        }

        public void ChooseChapter(int chapter)
        {
            var questionConfig = new DialogConfig
            {
                position = DialogPosition.Auto
            };
            questionConfig.text = "And how far do you plan to go?";
            var levelOptions = new List<DialogOption>();
            // Chapter 2 yields 2-1 through 2-4 and 2-B.
            foreach (var levelID in new[]
            {
                $"{chapter}-1",
                $"{chapter}-2",
                $"{chapter}-3",
                $"{chapter}-4",
                $"{chapter}-B"
            })
            {
                // IDs absent from chipsNeeded are skipped; a level needing 10 chips shows with 12
                // collected but not with 9.
                if (SaveConstants.chipsNeeded.TryGetValue(levelID, out var needed) && needed <= SaveGameManager.activeSlot.totalChipsCollect)
                {
                    var levelOption = new DialogOption 
                    {
                        text = $"Level {levelID}"
                    };
                    // Each foreach iteration has its own levelID, so every option stores its own
                    // ID.
                    levelOption.onChosen.AddListener(()=>
                    {
                        _selectedLevel = levelID;
                        _npc.StartDialogue(accept);
                    });
                    levelOptions.Add(levelOption);
                }
            }
            questionConfig.playerOptions = levelOptions;
            howFar.messages = new [] 
            {
                questionConfig
            };
            _npc.StartDialogue(howFar);
        }

        public void ChooseFuture()
        {
            // Clearing the level makes RevealPrediction call MatchFuture.
            _selectedLevel = null;
            _npc.StartDialogue(accept);
        }

        public void RevealPrediction()
        {
            if (string.IsNullOrEmpty(_selectedLevel))
            {
                _madamPrediction.MatchFuture();
            }
            else
            {
                _madamPrediction.MatchLevel(_selectedLevel);
            }
            _npc.StartDialogue(_madamPrediction.sequence);
        }
    }
}
