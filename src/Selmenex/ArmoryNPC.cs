/*
 * Builds the Armory weapon-upgrade menu each time dialogue starts. It reads the medal count from
 * the active save slot and rewrites the first message of weaponOptionsSequence to show it. It then
 * adds one option for each upgrade track (rate of fire, speed, size) whose next level is at most
 * maxLevel, followed by nevermindOption. SetUpOption sets each option's locked flag, cost and
 * label from GetMedalsNeed and GetOptionCost. Awake wires the three reusable options so a chosen
 * one calls the matching Player upgrade and plays successCutscene, while onFail and onLocked start
 * the notEnoughScrap or notEnoughMedals sequences.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
	/// <summary>
	/// Additional component, for the NPC that sells weapon upgrades at the Armory.
	/// </summary>
	public class ArmoryNPC : NPC 
	{
		[Header("Weapon Upgrade Options")]
		public DialogueSequence weaponOptionsSequence;
		public DialogueSequence notEnoughScrap;
		public DialogueSequence notEnoughMedals;
		public DialogueSequence success;
		public Cutscene successCutscene;
		public UI.DialogOption nevermindOption;
		public AudioClip onSuccessClip;
		const string mColor = "<color=#dcc200ff>";
		public const int maxLevel = 5;
		UI.DialogOption _rofOption;
		UI.DialogOption _speedOption;
		UI.DialogOption _sizeOption;
		/// <summary>
		/// Cached by StartDialogue and read by SetUpOption, so options must be set up only after
		/// StartDialogue has refreshed it.
		/// </summary>
		int _currentMedals;

		protected override void Awake() 
		{
			base.Awake();
			// The three option objects are created once and reused: listeners are attached only
			// here, and SetUpOption just rewrites their text, cost and lock state on each visit.
			_rofOption = new UI.DialogOption();
			_rofOption.onChosen.AddListener(UpgradeROF);
			_rofOption.onChosen.AddListener(successCutscene.Play);
			_rofOption.onFail.AddListener(notEnoughScrap.TryStartSequence);
			_rofOption.onLocked.AddListener(notEnoughMedals.TryStartSequence);

			_speedOption = new UI.DialogOption();
			_speedOption.onChosen.AddListener(UpgradeSpeed);
			_speedOption.onChosen.AddListener(successCutscene.Play);
			_speedOption.onFail.AddListener(notEnoughScrap.TryStartSequence);
			_speedOption.onLocked.AddListener(notEnoughMedals.TryStartSequence);

			_sizeOption = new UI.DialogOption();
			_sizeOption.onChosen.AddListener(UpgradeSize);
			_sizeOption.onChosen.AddListener(successCutscene.Play);
			_sizeOption.onFail.AddListener(notEnoughScrap.TryStartSequence);
			_sizeOption.onLocked.AddListener(notEnoughMedals.TryStartSequence);
		}

		public override void StartDialogue(bool ignoreSwitcher = false) 
		{
			var firstMessage = weaponOptionsSequence.messages[0];
			if (SaveGameManager.activeSlot != null)
			{
				List<UI.DialogOption> opts = new List<UI.DialogOption>();
				_currentMedals = SaveGameManager.activeSlot.medalsAvailable;

				// Strips the medal line added on an earlier visit by cutting at the first newline,
				// so the count is not appended twice. For example, "Need upgrades?\nMedals: 4"
				// becomes "Need upgrades?" and then gains "\nMedals: 7".
				if (firstMessage.text.Contains("Medals:"))
				{
					firstMessage.text = firstMessage.text.Substring(0, firstMessage.text.IndexOf("\n"));
				}

				firstMessage.text = firstMessage.text + "\n" + mColor + $"Medals: {_currentMedals}" + colorClose;

				// The saved value counts upgrades already bought, so the next level is one more. A
				// saved 5 gives 6, which exceeds maxLevel and leaves the track out of the menu.
				var level = 1 + SaveGameManager.GetInt("WeaponROF");
				if (level <= maxLevel)
					opts.Add(SetUpOption(_rofOption, "Rate of Fire", level));
				
				level = 1 + SaveGameManager.GetInt("WeaponSpeed");
				if (level <= maxLevel)
					opts.Add(SetUpOption(_speedOption, "Shot Speed", level));
				
				level = 1 + SaveGameManager.GetInt("WeaponSize");
				if (level <= maxLevel)
					opts.Add(SetUpOption(_sizeOption, "Shot Power", level));

				opts.Add(nevermindOption);
				firstMessage.playerOptions = opts;
				// Only the rewritten first message is kept in the sequence.
				weaponOptionsSequence.messages = new UI.DialogConfig[1]{firstMessage};
			}
			
			// Runs even without an active slot, in which case the sequence is shown unchanged.
			base.StartDialogue(ignoreSwitcher);
		}

		/// <summary>
		/// Reconfigures a dialogue option with the respective level, cost, etc.
		/// </summary>
		public UI.DialogOption SetUpOption(UI.DialogOption option, string name, int nextLevel)
		{
			// Medals and scrap are separate gates: too few medals sets locked, which routes to
			// onLocked, while too little scrap only changes the label here. For example, level 3
			// needs 6 medals and costs 300 scrap.
			int medalLevel = GetMedalsNeed(nextLevel);
			string st = (medalLevel > 1) ? " medals" : " medal";
			option.locked = _currentMedals < medalLevel;
			option.cost = GetOptionCost(nextLevel);
			if (_currentMedals >= medalLevel)
			{
				var slot = SaveGameManager.activeSlot;
				if (option.cost > slot.scrapCollected)
					option.text = gColor + $"{name} Lvl {nextLevel}" + " (" + option.cost.ToString() + " scrap)" + "</color>";
				else
					option.text = $"{name} Lvl {nextLevel}" + " (" + option.cost.ToString() + " scrap)";
			}
			else
			{
				// Locked label shows the medal threshold, with the singular "medal" only when the
				// threshold is 1.
				option.text = $"{gColor}{name} Lvl {nextLevel}</color> <color=#dcc200ff>(Unlocks at " + medalLevel.ToString() + st + ")</color>";
			}
			return option;
		}

		public static int GetOptionCost(int nextLevel)
		{
			// Linear cost of 75 per level on a base of 75: level 1 costs 150, level 2 costs 225
			// and level 5 costs 450.
			return 75 + nextLevel * 75;
		}

		public static int GetMedalsNeed(int nextLevel)
		{
			// Medal thresholds are 3, 6, 9 and 13 for levels 2 to 5; level 1 and any other value
			// fall to the default of 1.
			switch (nextLevel)
			{
				case 2:
					return 3;
				case 3:
					return 6;
				case 4:
					return 9;
				case 5:
					return 13;
				default:
					return 1;
			}
		}

		/// <summary>
		/// Thin forwarders used as UnityAction targets for onChosen in Awake.
		/// </summary>
		public void UpgradeROF()
		{
			Player.instance.UpgradeROF();
		}

		public void UpgradeSpeed()
		{
			Player.instance.UpgradeSpeed();
		}

		public void UpgradeSize()
		{
			Player.instance.UpgradeSize();
		}
	}
}
