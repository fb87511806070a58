/*
 * Lets a scene object or UI event grant an achievement, either the one set in the inspector or one
 * passed in.
 */
using Selmenex.Achievements;
using UnityEngine;

public class AchievementHelper : MonoBehaviour {
    public AchievementID achievementID;

    public void TryEarn() {
        AchievementManager.EarnAchievement(achievementID);
    }
    public void TryEarn(AchievementID id) {
        AchievementManager.EarnAchievement(id);
    }
}
