/*
 * Builds the achievement list screen: one tile per registered achievement, refreshed from the save
 * file each time the screen is shown. The vertical axis scrolls the list, and Cancel returns to
 * the title screen or the pause screen, depending on the active scene.
 */
using System;
using System.Collections.Generic;
using Selmenex.Achievements;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AchievementScreen:ScreenState {
	public AchievementBox achievementBoxPrefab;
	public RectTransform grid;
	public ScrollRect scrollRect;
	public GameObject pauseScreen;
	public GameObject titleScreen;
	public AudioClip cancelSound;
	public AudioClip optionChangeSound;

	List<AchievementBox> _boxes=new List<AchievementBox>();

	protected override void Start() {
		base.Start();
		// One tile is created per dictionary entry, and OnEnable relies on this same order to
		// match tiles to entries.
		foreach(KeyValuePair<AchievementID,AchievementInfo> a in AchievementManager.achievements) {
			AchievementBox box=Instantiate(
				achievementBoxPrefab,
				grid
			);
			box.SetAchievement(a.Value);
			_boxes.Add(box);
		}
    }

    public override void OnEnable() {
        base.OnEnable();
		// Unity calls OnEnable before Start, so on the first show no tiles exist yet and the loop
		// returns at once.
		int i=0;
		foreach(KeyValuePair<AchievementID,AchievementInfo> a in AchievementManager.achievements) {
			if(i>=_boxes.Count) return;
            _boxes[i].SetAchievement(a.Value);
			i++;
		}
    }

    public override void ReadyUpdate() {
        float axis = _controller.GetAxis("Vertical");
        // Sets the scroll velocity directly each frame, for example an axis of 1 gives a velocity
        // of (0, -150).
        scrollRect.velocity = Vector3.up * axis * -150;

        if (_controller.GetButtonDown("Cancel")) {
            AudioManager.PlayClip(cancelSound);
            if (SceneManager.GetActiveScene().name == Constants.scenes_TitleScreen) GoToState(titleScreen);
            else GoToState(pauseScreen);
        }
    }
}
