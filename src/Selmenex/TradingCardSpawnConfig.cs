/*
 * One spawn entry: a card, its chance threshold, and conditions that must all hold, or any one
 * when or is set.
 */
using System;
using UnityEngine;

namespace Selmenex
{
    [Serializable]
    public class TradingCardSpawnConfig
    {
        public DialogueConditional[] spawnConditions;
        public bool or;

        public TradingCardID cardID = TradingCardID.none;

        [Range(0f, 1f)] public float spawnChance = 0.05f;
    }
}
