/*
 * Makes hub buildings flash and flags NPCs when the active save slot holds counts that are newer
 * than the ones last recorded at each NPC. Start hooks each NPC's interact event to a matching
 * Track method, then runs disc collection checks for finished boss levels and for a beaten game.
 * Update polls the slot every frame to pulse outlines and set needAlert. Each Track method copies
 * the current count into the slot's last-seen field, which ends the flashing on the next Update.
 * OnDestroy removes the listeners that Start added.
 */
using Selmenex.Achievements;
using Selmenex.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
	public class HUBAlertController : MonoBehaviour
	{
		public HiddenCollectible boss1Disc;
		public HiddenCollectible boss2Disc;
		public HiddenCollectible boss3Disc;
		public HiddenCollectible boss4Disc;
		public HiddenCollectible[] gameBeatenDiscs;
		public SpriteRenderer hospital;
		public SpriteRenderer armory;
		public SpriteRenderer robobar;
		public NPC duke;
		public NPC arpa;
		public NPC sarge;
		public NPC doc;
		public NPC doug;
		/// <summary>
		/// Pulse frequency in cycles per second. At 0.5 the outline goes from green to clear and
		/// back once every 2 seconds.
		/// </summary>
		private float freq = 0.5f;
		/// <summary>
		/// These flags record that an outline was set, so that it is cleared only once, on the
		/// first frame its condition stops holding.
		/// </summary>
		private bool _hospitalFlash;
		private bool _armoryFlash;
		private bool _robobarFlash;

		/// <summary>
		/// Runs as a coroutine so it can wait on dialogs between checks. When there is no active
		/// slot it does nothing and subscribes nothing.
		/// </summary>
		private IEnumerator Start()
		{
			SaveSlotData activeSlot = global::SaveGameManager.activeSlot;
			if (activeSlot != null)
			{
				if (doc)
				{
					doc.onInteract.AddListener(TrackHealthCount);
				}
				if (arpa)
				{
					arpa.onInteract.AddListener(TrackArcadeCount);
				}
				if (duke)
				{
					duke.onInteract.AddListener(TrackDiscCount);
				}
				if (sarge)
				{
					sarge.onInteract.AddListener(TrackMedalCount);
				}
				if (doug)
				{
					doug.onInteract.AddListener(TrackCardCount);
				}
				// Before each disc check it yields frame by frame while the dialog panel is
				// showing. This runs the checks one at a time, with no panel open at the moment of
				// each call.
				if (activeSlot.levelResults.ContainsKey("1-B"))
				{
					while (global::Selmenex.UI.UIManager.instance.dialogPanel.showing)
					{
						yield return null;
					}
					boss1Disc.CheckForCollect();
				}
				if (activeSlot.levelResults.ContainsKey("2-B"))
				{
					while (global::Selmenex.UI.UIManager.instance.dialogPanel.showing)
					{
						yield return null;
					}
					boss2Disc.CheckForCollect();
				}
				if (activeSlot.levelResults.ContainsKey("3-B"))
				{
					while (global::Selmenex.UI.UIManager.instance.dialogPanel.showing)
					{
						yield return null;
					}
					boss3Disc.CheckForCollect();
				}
				if (activeSlot.levelResults.ContainsKey("4-B"))
				{
					while (global::Selmenex.UI.UIManager.instance.dialogPanel.showing)
					{
						yield return null;
					}
					boss4Disc.CheckForCollect();
				}
				// Applies the same dialog wait before every disc in gameBeatenDiscs, in array
				// order.
				if (activeSlot.gameBeaten)
				{
					HiddenCollectible[] array = gameBeatenDiscs;
					foreach (HiddenCollectible hiddenCollectible in array)
					{
						while (global::Selmenex.UI.UIManager.instance.dialogPanel.showing)
						{
							yield return null;
						}
						hiddenCollectible.CheckForCollect();
					}
				}
				// The achievement check runs only after all the disc checks above have finished.
				if (AchievementManager.instance)
				{
					AchievementManager.instance.CheckForCollectibleAchievements(SpecialCollectableType.Disc);
				}
			}
		}

		private void Update()
		{
			SaveSlotData activeSlot = global::SaveGameManager.activeSlot;
			if (activeSlot != null)
			{
				if (hospital)
				{
					int blueprintsAvailable = activeSlot.blueprintsAvailable;
					// The hospital flashes while any health module is available, or while
					// blueprints exceed the count recorded at the last talk with doc.
					if (activeSlot.healthModulesAvailable > 0 || (blueprintsAvailable > 0 && blueprintsAvailable > activeSlot.lastBlueprintCountAtHospital))
					{
						// Sin ranges over -1..1, so pulse ranges over 0..1. At 0 the outline is
						// full green and at 1 it is clear. With freq 0.5: Time.time 0 gives 0.5,
						// Time.time 0.5 gives 1 (clear), and Time.time 1.5 gives 0 (green).
						float pulse = 0.5f * (1f + Mathf.Sin(Time.time * 2f * (float)Math.PI * freq));
						hospital.material.SetColor("_OutlineColor", Color.Lerp(Color.green, Color.clear, pulse));
						_hospitalFlash = true;
						doc.needAlert = true;
					}
					else if (_hospitalFlash)
					{
						_hospitalFlash = false;
						hospital.material.SetColor("_OutlineColor", Color.clear);
					}
				}
				if (armory)
				{
					int medalsAvailable = activeSlot.medalsAvailable;
					// Medals flash only when the count has grown beyond the one recorded at the
					// armory.
					if (medalsAvailable > 0 && medalsAvailable > activeSlot.lastMedalCountAtArmory)
					{
						float pulse = 0.5f * (1f + Mathf.Sin(Time.time * 2f * (float)Math.PI * freq));
						armory.material.SetColor("_OutlineColor", Color.Lerp(Color.green, Color.clear, pulse));
						sarge.needAlert = true;
						_armoryFlash = true;
					}
					else if (_armoryFlash)
					{
						_armoryFlash = false;
						armory.material.SetColor("_OutlineColor", Color.clear);
					}
				}
				if (robobar)
				{
					int discsCount = activeSlot.discsCount;
					int arcadeModuleCount = activeSlot.arcadeModuleCount;
					bool newDisc = discsCount > 0 && discsCount > activeSlot.lastDiscCountAtBar;
					bool newArcade = arcadeModuleCount > 0 && arcadeModuleCount > activeSlot.lastArcadeCountAtBar;
					if (newDisc || newArcade)
					{
						float pulse = 0.5f * (1f + Mathf.Sin(Time.time * 2f * (float)Math.PI * freq));
						robobar.material.SetColor("_OutlineColor", Color.Lerp(Color.green, Color.clear, pulse));
						_robobarFlash = true;
						// While the bar flashes, both alerts are rewritten every frame from the
						// two checks. The NPC whose count is not new therefore has its alert
						// turned off.
						arpa.needAlert = newArcade;
						duke.needAlert = newDisc;
					}
					else if (_robobarFlash)
					{
						_robobarFlash = false;
						robobar.material.SetColor("_OutlineColor", Color.clear);
					}
				}
				// Any difference in card count raises doug's alert, whether higher or lower.
				// Update never clears it; only TrackCardCount does.
				if (doug && activeSlot.lastCardCountAtDougs != activeSlot.cardCount)
				{
					doug.needAlert = true;
				}
			}
		}

		/// <summary>
		/// Called when doug is interacted with. It saves only when the recorded count actually
		/// changes, so repeated talks do not save again. Example: cardCount 5 and last 3 sets last
		/// to 5, saves, and clears the alert; Update then finds them equal.
		/// </summary>
		public void TrackCardCount()
		{
			if (SaveGameManager.activeSlot.lastCardCountAtDougs != SaveGameManager.activeSlot.cardCount)
			{
				SaveGameManager.activeSlot.lastCardCountAtDougs = SaveGameManager.activeSlot.cardCount;
				SaveGameManager.instance.Save(skipScreenShot: false);
			}
			if (doug)
			{
				doug.needAlert = false;
			}
		}

		/// <summary>
		/// This records only the blueprint count. While healthModulesAvailable is above 0, Update
		/// sets doc.needAlert back to true on the next frame and the hospital keeps flashing.
		/// </summary>
		public void TrackHealthCount()
		{
			if (SaveGameManager.activeSlot.lastBlueprintCountAtHospital != SaveGameManager.activeSlot.blueprintsAvailable)
			{
				SaveGameManager.activeSlot.lastBlueprintCountAtHospital = SaveGameManager.activeSlot.blueprintsAvailable;
				SaveGameManager.instance.Save(skipScreenShot: false);
			}
			if (doc)
			{
				doc.needAlert = false;
			}
		}

		public void TrackDiscCount()
		{
			if (SaveGameManager.activeSlot.lastDiscCountAtBar != SaveGameManager.activeSlot.discsCount)
			{
				SaveGameManager.activeSlot.lastDiscCountAtBar = SaveGameManager.activeSlot.discsCount;
				SaveGameManager.instance.Save(skipScreenShot: false);
			}
			if (duke)
			{
				duke.needAlert = false;
			}
		}

		public void TrackArcadeCount()
		{
			if (SaveGameManager.activeSlot.lastArcadeCountAtBar != SaveGameManager.activeSlot.arcadeModuleCount)
			{
				SaveGameManager.activeSlot.lastArcadeCountAtBar = SaveGameManager.activeSlot.arcadeModuleCount;
				SaveGameManager.instance.Save(skipScreenShot: false);
			}
			if (arpa)
			{
				arpa.needAlert = false;
			}
		}

		public void TrackMedalCount()
		{
			if (SaveGameManager.activeSlot.lastMedalCountAtArmory != SaveGameManager.activeSlot.medalsAvailable)
			{
				SaveGameManager.activeSlot.lastMedalCountAtArmory = SaveGameManager.activeSlot.medalsAvailable;
				SaveGameManager.instance.Save(skipScreenShot: false);
			}
			if (sarge)
			{
				sarge.needAlert = false;
			}
		}

		/// <summary>
		/// Removes exactly the method listeners that Start added, one per NPC.
		/// </summary>
		private void OnDestroy()
		{
			if (doc)
			{
				doc.onInteract.RemoveListener(TrackHealthCount);
			}
			if (arpa)
			{
				arpa.onInteract.RemoveListener(TrackArcadeCount);
			}
			if (duke)
			{
				duke.onInteract.RemoveListener(TrackDiscCount);
			}
			if (sarge)
			{
				sarge.onInteract.RemoveListener(TrackMedalCount);
			}
			if (doug)
			{
				doug.onInteract.RemoveListener(TrackCardCount);
			}
		}
	}
}
