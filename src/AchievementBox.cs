/*
 * Fills one achievement tile from the save file: the icon, title and description, using a locked
 * icon, a grey title and "???" text until the achievement is earned.
 */
using Selmenex.Achievements;
using UnityEngine;
using UnityEngine.UI;

public class AchievementBox:MonoBehaviour {
	public Image achievementIcon;
	public Text titleText;
	public Text descText;

	public void SetAchievement(AchievementInfo info) {
		gameObject.SetActive(true);
		bool achieved=SaveGameManager.instance.saveFileData.achievements.Contains(info.achievementID);
		// The icon path is the lower-cased ID, with "_unachieved" added for locked entries.
		string resource="Sprites/AchievementIcons/"+info.achievementID.ToString().ToLowerInvariant();
		if(!achieved) resource+="_unachieved";
		achievementIcon.sprite=Resources.Load<Sprite>(resource);
		// Replaces the passed info with the manager's entry for the same ID, so the text shown
		// comes from the registered achievement.
		AchievementManager.achievements.TryGetValue(info.achievementID,out info);

		titleText.text=info.name;
		titleText.color=achieved?Color.white:Color.gray;
		titleText.fontSize=5;
		descText.text=achieved?info.description:"???";
	}
}
