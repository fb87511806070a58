using System;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// Allows BOSS Node to give out hints for secret collectibles in the current planet.
	/// </summary>
	public class BOSSHintHelper : MonoBehaviour 
	{
		[Serializable]
		public struct BOSSHint   // We'll use this serializable struct so that we can configure these via Inspector.
		{
			public SpecialCollectableType collectibleType;
			public string collectibleID;
			public Selmenex.UI.DialogConfig[] hintDialogue;
		}

		NPC _BOSS;
		BOSSHint? _currentHint;
		public BOSSHint[] hints;    // Each planet will have a set of hints for secret collectibles, including the brain chips.

		public DialogueSequence offerHints; // Dialogue that tries to offer hints to the player.
		public DialogueSequence noMoreHints;    // Dialogue that plays when there are no more hints.

		private void Start() 
		{
			_BOSS = GetComponent<NPC>();
			_currentHint = null;
		}

		private void Update() { }

		BOSSHint? GetAClue()
		{
			List<BOSSHint> unusedHints = new List<BOSSHint>();
			for (int i=0; i<hints.Length; i++)
			{
				// A hint counts as used once its collectible is in the active save slot.
				if (!(SaveGameManager.activeSlot.specialCollectables.TryGetValue(hints[i].collectibleType, out var found) && found.Contains(hints[i].collectibleID)))
				{
					unusedHints.Add(hints[i]);
				}
			}

			if (unusedHints.Count > 0)
				return unusedHints[UnityEngine.Random.Range(0, unusedHints.Count)];
			// Null means every hint's collectible has been found.
			return null;
		}

		/// <summary>
		/// Tries to give the hint associated with a clue when the player accepts it.
		/// </summary>
		public void TryGiveHint()
		{
			// Nothing happens until TryOfferHint has stored a hint.
			if (_currentHint != null)
			{
				_BOSS.StartDialogue(_currentHint.Value.hintDialogue);
			}
		}

		/// <summary>
		/// Tries to offer a hint to the player through a dialogue option. Player can accept or pass
		/// </summary>
		public void TryOfferHint()
		{
			var clueDetected = GetAClue();
			if (clueDetected != null)
			{
				// The chosen hint is kept so TryGiveHint can play it if the player accepts.
				_currentHint = clueDetected;
				_BOSS.StartDialogue(offerHints);
			}
			else
				_BOSS.StartDialogue(noMoreHints);
		}
	}
}
