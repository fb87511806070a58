/*
 * Singleton for the hub that picks where the player reappears after a level and can refresh NPC
 * positions. GetActiveEntrance maps LevelController's most recent level name to a return point. It
 * checks robot-arm outcomes first, then Office levels, then chapter-numbered names, then a
 * LevelEntrance in the scene with a matching level.
 */
using UnityEngine;

namespace Selmenex
{
	public class HubManager : MonoBehaviour
	{
		public HubEntryPoint[] chapterReturnPoints = new HubEntryPoint[4];
		public static HubManager instance;
		public HubEntryPoint dumpChute;
		public static bool AllowFetchQuest = true;

		private void Awake()
		{
			// A second instance destroys its own GameObject, and the first instance stays
			// registered.
			if (instance && instance != this)
			{
				 Destroy(base.gameObject);
			}
			else
			{
				instance = this;
			}
		}

		public ILevelEntrance GetActiveEntrance()
		{
			string recentLevel = LevelController.instance.mostRecentLevel;
			// RobotArms is turned into a fail or pass result by the saved ReEntryFall flag.
			if (recentLevel == "RobotArms")
			{
				recentLevel = (SaveGameManager.GetBool("ReEntryFall") ? "ArmsFail" : "ArmsPass");
			}
			if (!string.IsNullOrEmpty(recentLevel))
			{
				switch (recentLevel)
				{
				case "ArmsFail":
					// Only this case and a LevelEntrance match clear mostRecentLevel; the other
					// paths leave it set.
					LevelController.instance.mostRecentLevel = null;
					return chapterReturnPoints[4];
				case "ArmsPass":
					return chapterReturnPoints[5];
				default:
				{
					if (recentLevel.StartsWith("Office"))
					{
						return dumpChute;
					}
					// The chapter comes from the last character before the first '-'. For example,
					// "2-3" gives "2", which maps to index 1, and "Boss3" gives "3", which maps to
					// index 2. A failed parse leaves 0, which falls through to the scene search.
					string s = recentLevel.Split('-')[0];
					int.TryParse(s.Substring(s.Length - 1), out var result);
					if (result != 0)
					{
						int chapterIndex = result - 1;
						if (chapterIndex < 0 || chapterIndex > chapterReturnPoints.Length - 1)
						{
							return null;
						}
						return chapterReturnPoints[chapterIndex];
					}
					LevelEntrance[] entrances = Object.FindObjectsOfType<LevelEntrance>();
					for (int i = 0; i < entrances.Length; i++)
					{
						Debug.Log("Checking " + entrances[i].level + " against " + recentLevel);
						if (entrances[i].level == recentLevel)
						{
							LevelController.instance.mostRecentLevel = null;
							return entrances[i];
						}
					}
					break;
				}
				}
			}
			return null;
		}

		/// <summary>
		/// Does nothing when no hub instance exists.
		/// </summary>
		public static void UpdateAllNPCPositions()
		{
			if (instance)
			{
				DialogueSwitcher[] array = Object.FindObjectsOfType<DialogueSwitcher>();
				foreach (DialogueSwitcher dialogueSwitcher in array)
				{
					dialogueSwitcher.ForceUpdatePosition();
				}
			}
		}
	}
}
