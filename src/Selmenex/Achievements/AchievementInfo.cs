/*
 * Serializable record of one achievement's ID, display name, description and hidden flag.
 */
using UnityEngine;

namespace Selmenex.Achievements
{
	[System.Serializable]
	public class AchievementInfo
	{
		public AchievementID achievementID;
		
		public string name;
		public string description;
		public bool hidden;
	}
}
