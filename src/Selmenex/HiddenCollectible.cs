/*
 * Awards a hidden collectible, identified by type and saveID, when the last message of an attached
 * Sign is dismissed. If the active save slot already lists the ID, nothing happens. Otherwise
 * collectMessages play as a chain, and once they are done the ID is written to the level state and
 * the save slot, achievements are checked, and the game is saved.
 */
using System.Collections.Generic;
using Selmenex.Achievements;
using Selmenex.UI;
using UnityEngine;

namespace Selmenex
{
	public class HiddenCollectible : MonoBehaviour
	{
		public SpecialCollectableType type;
		public AudioClip firstCollectSound;
		public string saveID;
		public DialogConfig[] collectMessages;
		private int _messageIndex;

		private void Start()
		{
			Sign component = GetComponent<Sign>();
			if (component)
			{
				component.messages[component.messages.Length - 1].onDismiss.AddListener(CheckForCollect);
			}
		}

		public void CheckForCollect()
		{
			SaveSlotData activeSlot = SaveGameManager.activeSlot;
			if (activeSlot != null)
			{
				// A collectible already recorded in the slot is not awarded again.
				if (activeSlot.specialCollectables.TryGetValue(type, out var value) && value.Contains(saveID))
				{
					return;
				}
				// Trading cards are held back until the SELMENEX card is owned.
				if (type == SpecialCollectableType.TradingCard)
				{
					if (!TradingCard.HasCard(TradingCardID.SELMENEX))
					{
						return;
					}
					SaveGameManager.SetBool("Hub.NeedsToSeeDoug", true);
				}
			}
			// Each message's dismissal advances the chain, so ShowNextDialog also runs once after
			// the final message is dismissed.
			for (int i = 0; i < collectMessages.Length; i++)
			{
				collectMessages[i].onDismiss.AddListener(ShowNextDialog);
			}
			ShowNextDialog();
		}

		private void ShowNextDialog()
		{
			// The sound plays when the last message is shown. With two messages, the first call
			// shows message 0, the next dismissal plays the sound and shows message 1, and the
			// dismissal after that resets the index and saves.
			if (_messageIndex == collectMessages.Length - 1)
			{
				MusicManager.InterruptOneShot(firstCollectSound);
			}
			if (collectMessages.Length > _messageIndex)
			{
				UIManager.ShowDialog(collectMessages[_messageIndex]);
				_messageIndex++;
			}
			else
			{
				_messageIndex = 0;
				SaveCollected();
			}
		}

		private void SaveCollected()
		{
			if (LevelController.instance)
			{
				LevelController.instance.currentState.specialCollectables[type] = saveID;
			}
			SaveSlotData activeSlot = SaveGameManager.activeSlot;
			if (activeSlot != null)
			{
				if (!activeSlot.specialCollectables.TryGetValue(type, out var _))
				{
					activeSlot.specialCollectables[type] = new List<string>();
				}
				// The Contains check keeps the saved list free of duplicate IDs.
				if (!activeSlot.specialCollectables[type].Contains(saveID))
				{
					activeSlot.specialCollectables[type].Add(saveID);
				}
			}
			if (AchievementManager.instance)
			{
				AchievementManager.instance.CheckForCollectibleAchievements(type);
			}
			if (activeSlot != null)
			{
				SaveGameManager.instance.Save(compress: false);
			}
		}
	}
}
