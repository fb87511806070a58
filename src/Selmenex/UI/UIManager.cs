/*
 * Keeps one scene-wide UI instance and offers static helpers that show or hide panels through it.
 * Awake switches every panel off and keeps the HUD object active but hidden. Pausing sets
 * timeScale and opens a 0.2 s input buffer counted down in unscaled time, so toggles too close
 * together are ignored. Letterbox records which HUD parts were visible and hides them;
 * ReleaseLetterbox brings back only those parts, and a forced HUD hide drops the record. Most
 * static helpers read instance without a null check, so they need Awake to have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selmenex.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Selmenex.UI.HUD;
using System.Linq;
using Selmenex.Achievements;

namespace Selmenex.UI
{
	public class UIManager : MonoBehaviour
	{
		public static UIManager instance;

		public GameHUD HUD;
		public DialogPanel dialogPanel;
		public PauseMenu pauseMenu;
		public LevelIntro levelIntro;
		public LevelStatsPanel levelStats;
		public TitleScreenPanel titleScreenPanel;
		public CanvasScaler canvasScaler;
		public HUDAlert alert;

		public Animator letterbox;
		public Animator comicFX;
		public GameObject goldenChipAnim;
		public Animator loadingAnim;
		public AchievementPanel achievementPanel;

		public bool letterboxVisible = false;

		private GameObject[] _uiElements;

		private class HUDState
		{
			public bool healthBarVisible;
			public bool chipCounterVisible;
			public bool scrapCounterVisible;
		}

		private bool _paused = false;
		private float _inputBuffer = 0.0f;
		private HUDState _tempHUDState = null;

		private void Awake()
		{
			// A second manager destroys itself, leaving the first one as instance.
			if(instance)
			{
				Destroy(gameObject);
				return;
			}


			// Set before the ShowHUD call below, which reads instance.
			instance = this;
			_uiElements = new List<GameObject>
			{
				HUD.gameObject,
				dialogPanel.gameObject,
				comicFX.gameObject,
				pauseMenu.gameObject,
				levelIntro.gameObject,
				titleScreenPanel.gameObject,
				levelStats.gameObject,
				loadingAnim.gameObject,
				achievementPanel.gameObject
			}.ToArray();

			foreach(GameObject ui in _uiElements)
			{
				ui.SetActive(false);
			}

			if(HUD)
			{
				HUD.gameObject.SetActive(true);
				// With show false, the && in ShowHUD skips LevelController, so it is not read
				// here.
				ShowHUD(false);
			}
		}

		private void Start()
		{
			if(SteamManager.Initialized)
			{
				// Registered only when Steam is up, and held in a field so it lives as long as the
				// manager does.
				m_GameOverlayActivated = Steamworks.Callback<Steamworks.GameOverlayActivated_t>.Create(OnGameOverlayActivated);
			}
		}

		protected Steamworks.Callback<Steamworks.GameOverlayActivated_t> m_GameOverlayActivated;
		private void OnGameOverlayActivated(Steamworks.GameOverlayActivated_t pCallback)
		{
			// A nonzero m_bActive means the overlay has opened.
			if(pCallback.m_bActive != 0 && !pauseMenu.Showing)
			{
				TryForcePauseMenu();
			}
		}

		public static void ShowIntro(string level)
		{
			if(instance.levelIntro)
			{
				instance.levelIntro.level = level;
				if(String.IsNullOrEmpty(level))
				{
					Debug.LogWarning("Level = 0 - You probably need to set the level number on LevelController");
				}

				instance.levelIntro.Show();
			}
		}

		public static void ShowTitleScreen(bool show = true)
		{
			if(instance.titleScreenPanel)
			{
				instance.titleScreenPanel.gameObject.SetActive(show);
				if(!show)
				{
					// Leaving the title screen restores colour clearing on the manager's Camera.
					ResetClearFlags();
				}
			}
		}

		public static void ShowHUD(bool show = true, bool force = false)
		{
			if(instance.HUD)
			{
				instance.HUD.ShowChipCounter(show, force);
				instance.HUD.ShowHealthBar(show, force);
				instance.HUD.SetGreenChip(show && LevelController.instance.currentState.secretChips.Count > 0);

				if(!show)
				{
					BossHPBar.Hide();
					instance.HUD.ShowScrapCounter(false, false);

					// A forced hide discards the saved Letterbox state, so ReleaseLetterbox then
					// restores nothing.
					if(force && instance._tempHUDState != null)
					{
						instance._tempHUDState = null;
					}
				}
			}
		}

		public static void TryForcePauseMenu()
		{
			if(!(instance.pauseMenu))
			{
				return;
			}
			if(instance.pauseMenu.Showing)
			{
				return;
			}
			if(!(Player.instance))
			{
				return;
			}
			if(!Player.instance.enableInput)
			{
				return;
			}
			// No pause during a level-entry tube or on the title screen.
			if(FindObjectOfType<LevelEnterTube>() || FindObjectOfType<TitleScreenManager>())
			{
				return;
			}
			ShowPauseMenu(true);
		}

		public static void ShowPauseMenu(bool show = true)
		{
			if(instance.pauseMenu)
			{
				if(show)
				{
					instance.pauseMenu.Show();
				}
				else
				{
					instance.pauseMenu.gameObject.SetActive(false);
				}
				instance._paused = show;
				// A timeScale of 0 freezes scaled time; the buffer uses unscaled time, so it still
				// counts down.
				Time.timeScale = show ? 0 : 1;
				instance._inputBuffer = 0.2f;
			}
		}

		public static void TogglePauseMenu()
		{
			if(!FindObjectOfType<LevelEnterTube>())
			{
				// Ignored for 0.2 s after the last change, so one press can't both open and close
				// the menu.
				if(instance._inputBuffer <= 0.0f && instance.pauseMenu)
				{
					ShowPauseMenu(!instance._paused);
				}
			}
		}

		public static void ShowDialog(DialogConfig config)
		{
			if(instance.dialogPanel)
			{
				instance.dialogPanel.Show(config);
			}
		}

		public static void ShowDialog(DialogConfig config, NPC npc)
		{
			DialogConfig configCopy = config;
			if(instance.dialogPanel)
			{
				instance.dialogPanel.activeNPC = npc;
				instance.dialogPanel.Show(configCopy);
			}
		}

		public static void Letterbox()
		{
			if(instance && !instance.letterboxVisible)
			{
				instance.letterboxVisible = true;
				instance.letterbox.gameObject.SetActive(true);
				instance.letterbox.SetBool("Show", true);

				// The snapshot is taken before ShowHUD, which would turn these parts Hidden.
				instance._tempHUDState = new HUDState()
				{
					chipCounterVisible = instance.HUD.chipCounterVisible,
					healthBarVisible = instance.HUD.healthBarVisible,
					scrapCounterVisible = instance.HUD.scrapCounterVisible
				};
				// Not forced, so the snapshot survives.
				ShowHUD(false);
			}
		}

		public static void ReleaseLetterbox()
		{
			if(instance && instance.letterboxVisible)
			{
				instance.letterboxVisible = false;
				instance.letterbox.SetBool("Show", false);

				if(instance._tempHUDState != null)
				{
					HUDState states = instance._tempHUDState;
					if(states.chipCounterVisible)
					{
						instance.HUD.ShowChipCounter(true, false);
					}
					if(states.healthBarVisible)
					{
						instance.HUD.ShowHealthBar(true, false);
					}
					if(states.scrapCounterVisible)
					{
						instance.HUD.ShowScrapCounter(true, false);
					}
					// The green chip follows the chip counter.
					instance.HUD.SetGreenChip(states.chipCounterVisible && LevelController.instance.currentState.secretChips.Count > 0);
					instance._tempHUDState = null;
				}
			}
		}

		public static void ClearDepthOnly()
		{
			if(instance)
			{
				instance.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
			}
		}

		public static void ResetClearFlags()
		{
			if(instance)
			{
				instance.GetComponent<Camera>().clearFlags = CameraClearFlags.Color;
			}
		}

		public static void ReturnToDump()
		{
			if(instance)
			{
				instance.StartCoroutine(DumpRoutine());
			}
		}

		private static IEnumerator DumpRoutine()
		{
			ShowHUD(false);
			RenderCamera.FadeOut();
			// A realtime wait still passes while the game is paused at timeScale 0.
			yield return new WaitForSecondsRealtime(1.0f);
			instance.pauseMenu.Hide();
			SceneManager.LoadSceneAsync(Constants.scenes_Hub);
		}

		public static void ShowLevelStats(LevelState state, bool show = true)
		{
			if(instance.levelStats)
			{
				if(show)
				{
					instance.levelStats.Show(state);
				}
				else
				{
					instance.levelStats.gameObject.SetActive(false);
				}
			}
		}

		public static void ShowGoldenChip()
		{
			if(instance.goldenChipAnim)
			{
				instance.goldenChipAnim.gameObject.SetActive(true);
			}
		}

		public static void ShowComicFX(int anim = 1)
		{
			if(instance.comicFX)
			{
				instance.comicFX.gameObject.SetActive(true);
				// For example, anim 2 plays the state "FX2".
				instance.comicFX.Play("FX" + anim, 0, 0.0f);
			}
		}

		public static void ShowLoading(bool show = true)
		{
			if(!instance)
			{
				return;
			}
			if(show)
			{
				instance.loadingAnim.gameObject.SetActive(true);
				instance.loadingAnim.Play("Show", 0, 0.0f);
				return;
			}
			if(instance.loadingAnim.gameObject.activeSelf)
			{
				// When playbackTime is under 1, the loading animation is switched off directly
				// instead of playing Hide.
				if(instance.loadingAnim.playbackTime < 1.0f)
				{
					instance.loadingAnim.gameObject.SetActive(false);
					return;
				}
				instance.loadingAnim.Play("Hide");
			}
		}

		public static void ShowAchievement(AchievementInfo info)
		{
			if(!instance)
			{
				return;
			}
			instance.achievementPanel.Show(info);
		}

		private void Update()
		{
			if(_inputBuffer > 0.0f)
			{
				// Unscaled, so the buffer drains while the game is paused.
				_inputBuffer -= Time.unscaledDeltaTime;
			}
		}
	}
}
