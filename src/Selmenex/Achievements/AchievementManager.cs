/*
 * Grants achievements by reporting them to Steam, recording them in the save file and showing a
 * popup, and holds the static catalogue of display text for each ID. A single instance persists
 * across scene loads. Gameplay code calls EarnAchievement, the collectible checks or the delayed
 * variant, and all of them lead to TryEarnAchievement. While the achievement panel is showing, new
 * grants wait in a queue that Update drains one per frame once the panel hides, passing each back
 * through TryEarnAchievement. SyncAchievements pushes achievements already stored in the save file
 * to Steam, pausing after each one it sets.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Selmenex.UI;

namespace Selmenex.Achievements
{
	[DisallowMultipleComponent]
	public class AchievementManager : MonoBehaviour
	{
		/// <summary>
		/// Catalogue that TryEarnAchievement reads to fill the popup. Entries that leave hidden
		/// unset get the bool default, false. Every ID granted locally needs an entry here, or the
		/// dictionary indexer throws KeyNotFoundException.
		/// </summary>
		public static Dictionary<AchievementID, AchievementInfo> achievements = new Dictionary<AchievementID, AchievementInfo>
		{
			{
				AchievementID.Tutorial,
				new AchievementInfo
				{
					achievementID = AchievementID.Tutorial,
					name = "Clean Boot",
					description = "Complete the tutorial",
					hidden = false
				}
			},
			{
				AchievementID.Chapter1,
				new AchievementInfo
				{
					achievementID = AchievementID.Chapter1,
					name = "Built for Success",
					description = "Defeat C.H.U.C.K.",
					hidden = false
				}
			},
			{
				AchievementID.Chapter2,
				new AchievementInfo
				{
					achievementID = AchievementID.Chapter2,
					name = "Heavyweight Champion",
					description = "Defeat B.I.G.G.S."
				}
			},
			{
				AchievementID.Chapter3,
				new AchievementInfo
				{
					achievementID = AchievementID.Chapter3,
					name = "Professional Exterminator",
					description = "Defeat C.H.A.R.L.O.T.T.E."
				}
			},
			{
				AchievementID.Chapter4,
				new AchievementInfo
				{
					achievementID = AchievementID.Chapter4,
					name = "Landmark Experiment",
					description = "Defeat G.A.M.M.A."
				}
			},
			{
				AchievementID.TASS,
				new AchievementInfo
				{
					achievementID = AchievementID.TASS,
					name = "Employee No. 427",
					description = "Bypass Kent’s security defense system"
				}
			},
			{
				AchievementID.HERB,
				new AchievementInfo
				{
					achievementID = AchievementID.HERB,
					name = "Broken Mirror",
					description = "Defeat H.E.R.B.",
					hidden = true
				}
			},
			{
				AchievementID.MechaKent,
				new AchievementInfo
				{
					achievementID = AchievementID.MechaKent,
					name = "It’s How You Play the Game",
					description = "Reach the top of MechaKent",
					hidden = true
				}
			},
			{
				AchievementID.Kent,
				new AchievementInfo
				{
					achievementID = AchievementID.Kent,
					name = "The Sins of the Father",
					description = "Defeat Kent"
				}
			},
			{
				AchievementID.YouWin,
				new AchievementInfo
				{
					achievementID = AchievementID.YouWin,
					name = "B.S.O.D.",
					description = "Beat the game"
				}
			},
			{
				AchievementID.EnemiesDefeated1,
				new AchievementInfo
				{
					achievementID = AchievementID.EnemiesDefeated1,
					name = "A Mountain of Scrap",
					description = "Defeat 100 enemies"
				}
			},
			{
				AchievementID.Speedrun1,
				new AchievementInfo
				{
					achievementID = AchievementID.Speedrun1,
					name = "Overclocked",
					description = "Complete a level in under 1 minute"
				}
			},
			{
				AchievementID.AllMedals,
				new AchievementInfo
				{
					achievementID = AchievementID.AllMedals,
					name = "Medal Master",
					description = "Find all hidden medals"
				}
			},
			{
				AchievementID.AllDiscs,
				new AchievementInfo
				{
					achievementID = AchievementID.AllDiscs,
					name = "Disc Collector",
					description = "Find all hidden music tracks"
				}
			},
			{
				AchievementID.AllArcades,
				new AchievementInfo
				{
					achievementID = AchievementID.AllArcades,
					name = "Arcade Addict",
					description = "Find all hidden arcade modules"
				}
			},
			{
				AchievementID.AllBlueprints,
				new AchievementInfo
				{
					achievementID = AchievementID.AllBlueprints,
					name = "Upgrade Guru",
					description = "Find all hidden blueprints"
				}
			},
			{
				AchievementID.AllHealth,
				new AchievementInfo
				{
					achievementID = AchievementID.AllHealth,
					name = "Health Kick",
					description = "Find all hidden health modules"
				}
			},
			{
				AchievementID.NPCRescue1,
				new AchievementInfo
				{
					achievementID = AchievementID.NPCRescue1,
					name = "Thanks, Broski!",
					description = "Save B.L.E.E.M."
				}
			},
			{
				AchievementID.NPCRescue2,
				new AchievementInfo
				{
					achievementID = AchievementID.NPCRescue2,
					name = "Having a Ball",
					description = "Save B.O.B."
				}
			},
			{
				AchievementID.NPCRescue3,
				new AchievementInfo
				{
					achievementID = AchievementID.NPCRescue3,
					name = "Hidden Workshop",
					description = "Find H.A.R.V.’s secret room"
				}
			},
			{
				AchievementID.NPCRescue4,
				new AchievementInfo
				{
					achievementID = AchievementID.NPCRescue4,
					name = "Inverted Expectations",
					description = "Save F.L.I.P."
				}
			},
			{
				AchievementID.Punny,
				new AchievementInfo
				{
					achievementID = AchievementID.Punny,
					name = "Unusual Pun-ishment",
					description = "Listen to every one of C.R.A.I.G.’s jokes"
				}
			},
			{
				AchievementID.Speakeasy,
				new AchievementInfo
				{
					achievementID = AchievementID.Speakeasy,
					name = "What’s the Password?",
					description = "Find the hidden speakeasy"
				}
			},
			{
				AchievementID.BonusChips,
				new AchievementInfo
				{
					achievementID = AchievementID.BonusChips,
					name = "Sequence Breaker",
					description = "Collect 3 bonus tech units"
				}
			},
			{
				AchievementID.ArcadeScore1,
				new AchievementInfo
				{
					achievementID = AchievementID.ArcadeScore1,
					name = "Classically Trained",
					description = "Beat the high score on Dummy Kent"
				}
			},
			{
				AchievementID.BadEnding,
				new AchievementInfo
				{
					achievementID = AchievementID.BadEnding,
					name = "Rebellious Phase",
					description = "Find the Bad Ending"
				}
			}
		};
		/// <summary>
		/// Set by the first Awake and cleared in OnDestroy; EarnAchievement needs it to be
		/// non-null.
		/// </summary>
		public static AchievementManager instance;

		/// <summary>
		/// Number of grants still waiting for the panel to close.
		/// </summary>
		public int queuedAchievements => _achievementQueue.Count;

		/// <summary>
		/// IDs deferred while the achievement panel was visible, kept only in memory in arrival
		/// order.
		/// </summary>
		private List<AchievementID> _achievementQueue = new List<AchievementID> ();

		public void Awake ()
		{
			// The first manager keeps the static slot; any later copy destroys its own GameObject.
			if (instance == null)
			{
				// Unparented first because DontDestroyOnLoad applies only to root GameObjects.
				transform.parent = null;
				DontDestroyOnLoad (gameObject);
				
				instance = this;
			}
			else if (instance != this)
				Destroy (gameObject);
		}

		public void OnDestroy ()
		{
			// Only the owning instance clears the static, so destroying a duplicate cannot wipe
			// it.
			if (instance == this)
				instance = null;
		}

		public void Update ()
		{
			if (_achievementQueue.Count > 0)
			{
				// Waits while the panel is still up, and handles at most one queued ID per frame.
				AchievementPanel panel = UIManager.instance.achievementPanel;
				if (panel && panel.visible)
					return;

				// Remove drops the first match, which is index 0, so IDs leave in the order they
				// were queued. If the same ID was queued twice, the second pass finds it already
				// in the save and is skipped, except on the debug slot.
				AchievementID achievementID = _achievementQueue [0];
				_achievementQueue.Remove (achievementID);

				TryEarnAchievement (achievementID);
			}
		}

		public void SyncAchievements ()
		{
			// Needs a loaded slot, but the list it sends comes from saveFileData rather than from
			// the slot.
			if (SaveGameManager.activeSlot != null)
				StartCoroutine (SyncAchievementsRoutine (SaveGameManager.instance.saveFileData.achievements));
		}
		
		public IEnumerator SyncAchievementsRoutine (List<AchievementID> achievements)
		{
			if (!SteamManager.Initialized)
			{
				Debug.LogError ("SteamManager is Not Initialized");
				yield break;
			}

			// Only IDs that Steam does not yet report as achieved are set, each followed by a
			// 0.75-second pause; already-achieved ones cost one frame. Example: three stored IDs
			// of which one is new take about 0.75 s plus two frames.
			for (int i=0; i<achievements.Count; i++)
			{
				string achievement = achievements [i].ToString ();
				bool achieved = false;
				
				SteamUserStats.GetAchievement (achievement, out achieved);
				
				if (!achieved)
				{
					SteamUserStats.SetAchievement (achievement);
					yield return new WaitForSeconds (0.75f);
				}
				else
					yield return null;
			}
		}

		public void CheckSpecialTech ()
		{
			SaveSlotData saveData = SaveGameManager.activeSlot;
			if (saveData == null)
				return;
			
			int bonusTechCount = 0;
			
			// Counts the levels whose collected list contains 99 and skips null lists. If levels
			// A, B and C each hold 99, the count is 3 and BonusChips is attempted.
			foreach (KeyValuePair<string, List<int>> levelCollectables in saveData.chipsCollected)
				if (levelCollectables.Value != null && levelCollectables.Value.Contains (99))
					bonusTechCount++;

			if (bonusTechCount >= 3)
				TryEarnAchievement (AchievementID.BonusChips);
		}
		
		public void CheckForCollectibleAchievements (SpecialCollectableType t)
		{
			if (SaveGameManager.activeSlot == null)
				return;

			// Returns unless the slot has a non-null list for this type that is at least as long
			// as SaveConstants.allCollectables[t]. For example, with 10 medals defined and 9
			// recorded it returns. Only the counts are compared, not which entries are present.
			if (!SaveGameManager.activeSlot.specialCollectables.TryGetValue (t, out List<string> collectables) || collectables == null || collectables.Count < SaveConstants.allCollectables [t].Count)
				return;
			
			// Types without a case earn nothing.
			switch (t)
			{
				case SpecialCollectableType.Arcade:
					TryEarnAchievement (AchievementID.AllArcades);
					break;
				case SpecialCollectableType.Blueprint:
					TryEarnAchievement (AchievementID.AllBlueprints);
					break;
				case SpecialCollectableType.Disc:
					TryEarnAchievement (AchievementID.AllDiscs);
					break;
				case SpecialCollectableType.HealthModule:
					TryEarnAchievement (AchievementID.AllHealth);
					break;
				case SpecialCollectableType.Medal:
					TryEarnAchievement (AchievementID.AllMedals);
					break;
			}
		}

		/// <summary>
		/// Static entry point that returns TryEarnAchievement's result; it needs a live instance.
		/// </summary>
		public static bool EarnAchievement (AchievementID achievementID)
		{
			return instance.TryEarnAchievement (achievementID);
		}

		/// <summary>
		/// Steam is told on every call, even if the save already holds the ID. The Steam name is
		/// the enum name lower-cased, and StoreStats runs only when SetAchievement returns true.
		/// </summary>
		private bool TryEarnAchievement (AchievementID achievementID)
		{
			// Report to Steam when it is available
			if (SteamManager.Initialized && SteamUserStats.SetAchievement (achievementID.ToString ().ToLowerInvariant ()))
				SteamUserStats.StoreStats ();

			// The local grant runs unconditionally for the debug slot, or for any other loaded
			// slot that lacks the ID; otherwise the method returns false. If the panel is visible,
			// the ID is only queued and true is returned although nothing is saved yet. Otherwise
			// the ID is added, the data is marked dirty and saved, and the popup is shown.
			if (SaveGameManager.activeSlot == SaveGameManager.debugSlot || (SaveGameManager.activeSlot != null && !SaveGameManager.instance.saveFileData.achievements.Contains (achievementID)))
			{
				// Tolerates a missing UIManager here; in that case the grant proceeds straight to
				// saving.
				AchievementPanel panel = UIManager.instance ? UIManager.instance.achievementPanel : null;
				if (panel && panel.visible)
				{
					_achievementQueue.Add (achievementID);
					return true;
				}

				SaveGameManager.instance.saveFileData.achievements.Add (achievementID);
				SaveGameManager.instance.saveFileData.dirty = true;
				SaveGameManager.instance.Save (false);
				UIManager.ShowAchievement (achievements [achievementID]);
				
				return true;
			}

			return false;
		}

		/// <summary>
		/// The delay runs as a coroutine on this component, so the grant does not happen if this
		/// GameObject is deactivated or destroyed before the delay ends.
		/// </summary>
		public void WaitTryEarnAchievement (float delay, AchievementID achievement)
		{
			StartCoroutine (WaitEarnAchievement (delay, achievement));
		}
		
		private IEnumerator WaitEarnAchievement (float delay, AchievementID achievement)
		{
			yield return new WaitForSeconds (delay);
			TryEarnAchievement (achievement);
		}
	}
}
