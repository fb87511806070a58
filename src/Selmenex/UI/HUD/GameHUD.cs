/*
 * Fronts the HUD widgets, passing values and show or hide requests on to the health bar, chip
 * counter, tutorial text, scrap counter, boss bar and weapon swap display. Visibility of the
 * health bar and chip counter is read from their Animators: a widget counts as visible whenever
 * layer 0 is not in the "Hidden" state. Reaching the chip target in a normal level starts a
 * coroutine that shows "Find the exit" for up to three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI.HUD
{
	public class GameHUD : MonoBehaviour
	{
		[SerializeField] private HealthBar _healthBar;
		[SerializeField] private ChipCounter _chipCounter;
		[SerializeField] private GameObject _greenChip;
		[SerializeField] private TutorialText _tutorialText;
		[SerializeField] private ScrapCounter _scrapCounter;
		[SerializeField] private BossHPBar _bossHPBar;
		[SerializeField] private WeaponSwapUI _weaponSwap;

		private Animator _healthBarAnim;
		private Animator _chipCounterAnim;

		public bool chipCounterVisible
		{
			// The setter is empty, so this value comes only from the Animator.
			get { return !_chipCounterAnim.GetCurrentAnimatorStateInfo(0).IsName("Hidden"); }
			private set { }
		}

		public bool healthBarVisible
		{
			get { return !_healthBarAnim.GetCurrentAnimatorStateInfo(0).IsName("Hidden"); }
			private set { }
		}

		public bool scrapCounterVisible
		{
			// Counts as visible whenever auto-dismiss is off.
			get { return !_scrapCounter.autoDismiss; }
			private set { }
		}

		void Awake()
		{
			// Both Animators are fetched here, so the visibility getters and the Show methods need
			// Awake to have run.
			_healthBarAnim = _healthBar.GetComponent<Animator>();
			_chipCounterAnim = _chipCounter.GetComponent<Animator>();
		}

		public void SetHealth(float value)
		{
			_healthBar.Current = value;
		}

		public void SetHealthMax(float value)
		{
			_healthBar.Max = value;
		}

		public void SetChips(int value)
		{
			_chipCounter.Current = value;

			// A Max of 0 means no target, so zero chips never triggers the prompt. Hub levels and
			// the level with ID "Tutorial" are skipped. Each call that passes this check starts
			// another coroutine.
			if(_chipCounter.Max > 0 && value >= _chipCounter.Max)
			{
				if(LevelController.instance && !LevelController.instance.currentLevel.isHub && LevelController.instance.currentLevelID != "Tutorial")
				{
					StartCoroutine(FindTheExit());
				}
			}
		}

		private IEnumerator FindTheExit()
		{
			//Show "Find the exit" once no tutorial is showing
			while(_tutorialText.showing && !Player.instance.winning)
			{
				yield return null;
			}
			ShowTutorial("Find the exit");

			float timer = 0.0f;
			// Hides early if the player wins or a hub level becomes current.
			while(timer < 3.0f && !Player.instance.winning && !LevelController.instance.currentLevel.isHub)
			{
				timer += Time.deltaTime;
				yield return null;
			}
			HideTutorial();
		}

		public void SetGreenChip(bool value)
		{
			_greenChip.SetActive(value);
		}

		public void SetChipsMax(int value)
		{
			_chipCounter.Max = value;

			// A level with no chips hides the counter.
			if(value == 0)
			{
				ShowChipCounter(false);
			}
		}

		public void ShowTutorial(string text)
		{
			_tutorialText.Show(text);
		}

		public void HideTutorial()
		{
			_tutorialText.Hide();
		}

		public void UpdateScrapCount()
		{
			_scrapCounter.UpdateScrap();
		}

		public void ShowScrapCollect()
		{
			_scrapCounter.ShowCollect();
		}

		public void ShowChipCounter(bool show = true, bool force = false)
		{
			Animator anim = _chipCounterAnim;
			// With Max at 0 or below, any show request becomes an instant hide.
			bool skip = _chipCounter.Max <= 0;
			if(show && !skip)
			{
				_chipCounter.gameObject.SetActive(true);
				// A normalized time of 1 jumps to the end of the state, so a forced show appears
				// without animating.
				anim.Play("Show", 0, force ? 1.0f : 0.0f);
			}
			else
			{
				// An already Hidden counter is left alone unless forced or skipped, so Hide is not
				// replayed.
				if(!anim.GetCurrentAnimatorStateInfo(0).IsName("Hidden") || force || skip)
				{
					anim.Play("Hide", 0, force || skip ? 1.0f : 0.0f);
				}
			}
		}

		public void ChipCounterFlash()
		{
			_chipCounter.Flash();
		}

		public void ShowScrapCounter(bool show = true, bool force = false)
		{
			if(show)
			{
				_scrapCounter.Show();
				return;
			}

			_scrapCounter.Hide(force);
		}

		public void ShowHealthBar(bool show = true, bool force = false)
		{
			Animator anim = _healthBarAnim;

			if(show)
			{
				_healthBar.gameObject.SetActive(true);
				anim.Play("Show", 0, force ? 1.0f : 0.0f);
			}
			else
			{
				// Same rule as the chip counter, without the Max check.
				if(!(anim.GetCurrentAnimatorStateInfo(0).IsName("Hidden")))
				{
					anim.Play("Hide", 0, force ? 1.0f : 0.0f);
				}
			}
		}

		public void ShowBossHPBar(bool show = true)
		{
			if(show)
			{
				_bossHPBar.gameObject.SetActive(true);
				_bossHPBar.Show(false);
			}

			else
			{
				_bossHPBar.Hide(true);
				_bossHPBar.gameObject.SetActive(false);
			}
		}

		public void ShowWeaponSwap(PlayerWeaponType previous, PlayerWeaponType newType, bool forward)
		{
			_weaponSwap.SwapWeapon(previous, newType, forward);
		}
	}
}
