/*
 * Holds one level's progress record and sets the level up when it loads. LevelState keeps chip
 * lists, object states keyed by id, special collectables and times; MatchState copies one record
 * into another with fresh collections. Level.Start numbers its child state objects, checkpoints
 * and tech units by hierarchy order, hands itself to LevelController, then reapplies stored object
 * states by those ids. The ids therefore only match saved data while the child order stays the
 * same. CollectChip records chips without duplicates and updates the HUD.
 */
using Selmenex.UI;
using Selmenex.Utilities;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Selmenex
{
	[Serializable]
	public class LevelState
	{
		public string levelId;
		public int chipCount;
		public int scrapCollected;
		public List<int> collectedChips = new List<int>();
		public List<int> secretChips = new List<int>();
		public Dictionary<int, int> objectStates = new Dictionary<int, int>();
		public Dictionary<SpecialCollectableType, string> specialCollectables = new Dictionary<SpecialCollectableType, string>();
		public float startTime;
		public float endTime;

		public void MatchState(LevelState other)
		{
			levelId = other.levelId;
			chipCount = other.chipCount;
			scrapCollected = other.scrapCollected;
			// New collections, so later changes to either record don't show up in the other.
			collectedChips = new List<int>(other.collectedChips);
			secretChips = new List<int>(other.secretChips);
			objectStates = new Dictionary<int, int>(other.objectStates);
			specialCollectables = new Dictionary<SpecialCollectableType, string>(other.specialCollectables);
			startTime = other.startTime;
		}
	}

	public class Level : MonoBehaviour
	{
		public string levelId;
		public bool isHub;
		public bool startQuiet;
		public bool noIntro;
		public bool forceRender;
		public bool useLightPlane;
		public bool fadeNotSteps;
		public bool resetRenderQuality;

		public Door enterDoor;
		public CameraZone enterBounds;

		public bool allowHUD = true;
		public MusicTrack music = MusicTrack.Loop;
		public double startBPM = -1;

		public LevelState state = new LevelState();

		private void Awake()
		{
			SetLightPlane(useLightPlane);
		}

		void Start()
		{
			// Includes inactive children, unlike the checkpoint and tech unit lookups below.
			var objectStates = GetComponentsInChildren<ILevelStateObject>(true);
			for (var i = 0; i < objectStates.Length; i++)
			{
				objectStates[i].id = i;
			}

			var checkpoints = GetComponentsInChildren<Checkpoint>();
			for (var i = 0; i < checkpoints.Length; i++)
			{
				checkpoints[i].id = i;
			}

			var techUnits = GetComponentsInChildren<TechUnit>();
			var chipId = 0;
			for (var i = 0; i < techUnits.Length; i++)
			{
				if (techUnits[i].secret)
				{
					// Every secret unit gets id 99, so the duplicate check in CollectChip keeps at
					// most one secret chip per level.
					techUnits[i].chipId = 99;
				}
				else
				{
					techUnits[i].chipId = chipId;
					chipId++;
					// Only non-secret units count toward chipCount, numbered 0, 1, 2 in hierarchy
					// order.
					state.chipCount++;
				}
			}

			state.levelId = levelId;

			if (resetRenderQuality)
			{
				RenderCamera.instance.SetMaterial(false);
			}

			// Stored states are applied only after this call, so whatever it leaves in
			// state.objectStates is what gets restored.
			LevelController.instance.InitializeLevel(this);

			for (int i = 0; i < objectStates.Length; i++)
			{
				var stateObject = objectStates[i];
				if (stateObject is LevelStateObject levelStateObject && levelStateObject.DO_NOT_RECORD)
				{
					continue;
				}

				if (state.objectStates.TryGetValue(stateObject.id, out var objectState))
				{
					// Unity's Object test is false for destroyed objects, and the cast gives null
					// for implementers that aren't Unity objects.
					if (stateObject as UnityEngine.Object)
					{
						stateObject.SetState(objectState, false);
					}
				}
			}

			if (enterBounds != null)
			{
				TargetCamera.instance.SetCameraBounds(enterBounds.bounds);
			}
		}

		public void LevelComplete(bool seamless)
		{
			LevelController.instance.LevelComplete(seamless);
		}

		public void PlayMusic()
		{
			StartCoroutine(StartPlayOnFixedUpdate());
		}

		private IEnumerator StartPlayOnFixedUpdate()
		{
			// Music starts on the next fixed-update step rather than immediately.
			yield return new WaitForFixedUpdate();
			MusicManager.Play(music, true);
		}
		
		public void SetLightPlane(bool active)
		{
			RenderCamera.instance.lightPlane.SetActive(active);
		}

		public void CollectChip(TechUnit techUnit)
		{
			if (techUnit.secret)
			{
				if (!state.secretChips.Contains(techUnit.chipId))
				{
					state.secretChips.Add(techUnit.chipId);
					UIManager.instance.HUD.SetGreenChip(true);
				}
			}
			else
			{
				if (!state.collectedChips.Contains(techUnit.chipId))
				{
					state.collectedChips.Add(techUnit.chipId);
					UIManager.instance.HUD.SetChips(state.collectedChips.Count);
				}
			}
		}
	}
}
