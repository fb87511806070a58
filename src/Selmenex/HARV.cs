/*
 * Runs Harv's events and hands out weapons. Each Give method plays onSuccessClip over the music
 * and unlocks one weapon type for the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// Special class for custom events with the Harv NPC. 
	/// </summary>
	public class HARV : NPC 
	{
		public AudioClip onSuccessClip;

		public IEnumerator Start()
		{
			bool hasMet = SaveGameManager.GetBool("HasMetHarv");
			// Waits until the level controller has a current level before checking the ID.
			while (!LevelController.instance.currentLevel)
				yield return null;
			
			// Keeps Harv only in "3-2" before he has been met, or elsewhere after; every other
			// combination destroys him.
			if ((LevelController.instance.currentLevelID == "3-2") == hasMet)
				Destroy(this.gameObject);
		}

		public void GiveTripleBurst()
		{
			MusicManager.InterruptOneShot(onSuccessClip);
			Player.instance.UnlockWeapon(PlayerWeaponType.Burst);
		}

		public void GiveGrenadeLauncher()
		{
			MusicManager.InterruptOneShot(onSuccessClip);
			Player.instance.UnlockWeapon(PlayerWeaponType.Grenade);
		}

		public void GiveRocketLauncher()
		{
			MusicManager.InterruptOneShot(onSuccessClip);
			Player.instance.UnlockWeapon(PlayerWeaponType.Rocket);
		}
	}
}
