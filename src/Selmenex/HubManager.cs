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
			if (instance && instance != this)
			{
				 Destroy(base.gameObject);
			}
			else
			{
				instance = this;
			}
		}

		/// <summary>
		/// Picks the hub spot that matches the most recent level, or null when none fits.
		/// </summary>
		public ILevelEntrance GetActiveEntrance()
		{
			string text = LevelController.instance.mostRecentLevel;
			if (text == "RobotArms")
			{
				text = (SaveGameManager.GetBool("ReEntryFall") ? "ArmsFail" : "ArmsPass");
			}
			if (!string.IsNullOrEmpty(text))
			{
				switch (text)
				{
				case "ArmsFail":
					// Clears the recent level so this fall-back entry is used once.
					LevelController.instance.mostRecentLevel = null;
					return chapterReturnPoints[4];
				case "ArmsPass":
					return chapterReturnPoints[5];
				default:
				{
					if (text.StartsWith("Office"))
					{
						return dumpChute;
					}
					// Takes the chapter digit as the last character before the first dash: "3-2"
					// gives chapter 3 and point index 2. A name with no digit there parses to 0
					// and goes to the level entrance search.
					string s = text.Split('-')[0];
					int.TryParse(s.Substring(s.Length - 1), out var result);
					if (result != 0)
					{
						int num = result - 1;
						// Chapter numbers beyond the array give null rather than an index error.
						if (num < 0 || num > chapterReturnPoints.Length - 1)
						{
							return null;
						}
						return chapterReturnPoints[num];
					}
					LevelEntrance[] array = Object.FindObjectsOfType<LevelEntrance>();
					for (int num2 = 0; num2 < array.Length; num2++)
					{
						Debug.Log("Checking " + array[num2].level + " against " + text);
						if (array[num2].level == text)
						{
							LevelController.instance.mostRecentLevel = null;
							return array[num2];
						}
					}
					break;
				}
				}
			}
			return null;
		}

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
