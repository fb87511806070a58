/*
 * Controls the engineer who installs mobility upgrades. Start shows him sad and not facing the
 * player until the save has "Hub.HasMetEngineer". CheckForInstallModule installs at most one
 * module per call and then syncs the player with the save.
 */
using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// Component for the Engineer NPC from Sterile Core, who installs mobility upgrades.
	/// </summary>
	public class Engineer : MonoBehaviour 
	{
		public Cutscene installDoubleJump;
		public Cutscene installGroundPound;
		public Cutscene installSideDash;
		public Cutscene installRocketBoost;

		NPC _npc;

		private void Start() 
		{
			_npc = GetComponent<NPC>();
			if (SaveGameManager.GetBool("Hub.HasMetEngineer"))
				_npc.SetEmotion(NPCEmotion.Neutral);
			else
			{
				_npc.SetEmotion(NPCEmotion.Sad);
				_npc.facePlayer = false;
			}
		}

		private void Update() { }

		public void CheckForInstallModule()
		{
			// Checked in a fixed order: double jump, ground pound, side dash, rocket boost. The
			// first module whose flag is unset and whose level key is in levelResults plays its
			// cutscene and sets the flag.
			if (!SaveGameManager.activeSlot.allowDoubleJump && SaveGameManager.activeSlot.levelResults.ContainsKey("1-B"))
			{
				installDoubleJump.Play();
				SaveGameManager.activeSlot.allowDoubleJump = true;
			}
			else if (!SaveGameManager.activeSlot.allowGroundPound && SaveGameManager.activeSlot.levelResults.ContainsKey("2-B"))
			{
				installGroundPound.Play();
				SaveGameManager.activeSlot.allowGroundPound = true;
			}
			else if (!SaveGameManager.activeSlot.allowSideDash && SaveGameManager.activeSlot.levelResults.ContainsKey("3-B"))
			{
				installSideDash.Play();
				SaveGameManager.activeSlot.allowSideDash = true;
			}
			else if (!SaveGameManager.activeSlot.allowRocketBoost && SaveGameManager.activeSlot.levelResults.ContainsKey("4-B"))
			{
				installRocketBoost.Play();
				SaveGameManager.activeSlot.allowRocketBoost = true;
			}
			// Runs even when no module was installed.
			Player.instance.SyncWithSave();
		}
	}
}
