/*
 * Keeps one controller alive across scene loads. It starts each level, remembers checkpoint
 * progress between reloads of the same level, and writes results to the save slot when a level
 * ends. InitializeLevel runs the start sequence, which either takes a fresh snapshot of the
 * level's state or restores the saved one. CheckpointReached refreshes that snapshot, and Respawn
 * or RestartLevel reload the scene to replay it. LevelComplete records times, chips and
 * collectables, then clears the snapshot so the next entry starts fresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selmenex.Achievements;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Selmenex.Utilities;

namespace Selmenex {
  
  public class LevelController : MonoBehaviour {
    /// <summary>
    /// Set by the first controller to wake. Later copies destroy themselves, and OnDestroy clears
    /// the field.
    /// </summary>
    public static LevelController instance;

    /// <summary>
    /// A copy of level state taken at level start and at each checkpoint. When null, the next start
    /// treats the level as new.
    /// </summary>
    LevelState _checkPointState;

    /// <summary>
    /// Ids of checkpoints reached. After a reload, each one is shown activated again without
    /// reporting back.
    /// </summary>
    HashSet<int> _activeCheckpoints;

    /// <summary>
    /// -1 means no checkpoint has been reached, so the player enters from a door or the level
    /// start.
    /// </summary>
    int _lastCheckpointId = -1;

    public Level currentLevel { get; private set; }

    public string currentLevelID {
      get {
        if (!currentLevel)
          return "error";
        return currentLevel.levelId;
      }
    }

    public bool currentLevelIsCore { get; private set; }

    public bool hasCollectedTradingCard { get; private set; }

    /// <summary>
    /// Needs currentLevel to be set. Ids without a 1- to 5- prefix, such as "Tutorial", give -1.
    /// </summary>
    public int currentChapter {
      get {
        if (currentLevel.levelId.StartsWith("1-"))
          return 1;
        if (currentLevel.levelId.StartsWith("2-"))
          return 2;
        if (currentLevel.levelId.StartsWith("3-"))
          return 3;
        if (currentLevel.levelId.StartsWith("4-"))
          return 4;
        if (currentLevel.levelId.StartsWith("5-"))
          return 5;
        return -1;
      }
    }

    public LevelState currentState {
      get {
        if (currentLevel == null)
          return null;
        return currentLevel.state;
      }
    }

    public bool initialized => currentLevel != null;

    public bool paused = true;

    public GameObject levelEnterTubePrefab;

    /// <summary>
    /// Hub entries use this to choose between a return tube and a door. Non-hub starts set it to
    /// the level id.
    /// </summary>
    public string mostRecentLevel = null;

    public GameObject kentMonitorPrefab;

    /// <summary>
    /// True from LoadLevel or RestartLevel until a start sequence finishes. It gates the intro, the
    /// entry tube and resetting the start time.
    /// </summary>
    private bool _firstEntry = true;

    void Awake() {
      if (instance) {
        Destroy(gameObject);
        return;
      }

      instance = this;
      DontDestroyOnLoad(gameObject);
    }

    public void LoadLevel(string level) {
      _firstEntry = true;
      SceneManager.LoadSceneAsync(level);
    }

    Coroutine _restartRoutine;

    /// <summary>
    /// The routine handle is cleared only after the reload finishes, so repeated calls during the
    /// reload start nothing.
    /// </summary>
    public void Respawn() {
      if (_restartRoutine == null) {
        _restartRoutine = StartCoroutine(RespawnSequence());
      }
    }

    public void RestartLevel() {
      if (_restartRoutine == null) {
        _firstEntry = true;
        _lastCheckpointId = -1;
        _checkPointState = null;
        // Clearing the snapshot forces a fresh start on reload. The set must already exist from an
        // earlier start.
        _activeCheckpoints.Clear();
        _restartRoutine = StartCoroutine(RespawnSequence());
      }
    }

    /// <summary>
    /// Carries the level's start time across a respawn reload so the run timer isn't reset.
    /// </summary>
    float? _stashedStartTime = null;

    IEnumerator RespawnSequence() {
      yield return new WaitForSeconds(0.6f);

      BossHPBar.Hide();

      RenderCamera.Transition(TransitionType.Steps, TransitionDirection.Out, true);

      // A start time of 0 is treated as unset.
      if (currentLevel.state.startTime != 0)
        _stashedStartTime = currentLevel.state.startTime;

      // Music fades only when a quiet-start level restarts with no checkpoint reached.
      if (currentLevel.startQuiet && _lastCheckpointId == -1)
        MusicManager.FadeOut(true);

      yield return new WaitForSeconds(0.9f);
      // This object survives the reload of the active scene. With the 0.6 s and 0.9 s waits, the
      // reload begins 1.5 s after the call.
      yield return SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex);

      _restartRoutine = null;
    }

    public void InitializeLevel(Level level) {
      UnityEngine.Debug.Log("InitializeLevel");
      StartCoroutine(LevelStartSequence(level));
    }

    IEnumerator LevelStartSequence(Level level) {
      UIManager.ShowLoading(false);

      currentLevel = level;
      currentLevelIsCore = Constants.coreLevelIDs.Contains(level.levelId);
      ILevelEntrance entrance = null;

      // A fresh start happens when there is no snapshot or it belongs to another level. Otherwise
      // this is a reload of the same level, and the new state is overwritten from the snapshot so
      // progress up to the last checkpoint is kept.
      if (_checkPointState == null || _checkPointState.levelId != level.levelId) {
        paused = true;
        
        _lastCheckpointId = -1;
        _activeCheckpoints = new HashSet<int>();

        _checkPointState = new LevelState();
        _checkPointState.MatchState(currentLevel.state);
      } else {
        currentLevel.state.MatchState(_checkPointState);
      }

      if (level.levelId == "HubReentry") {
        if (SaveGameManager.activeSlot != null) {
          // Takes the first beaten entry that is either RobotArms (stored by level id) or has a
          // level id containing B (stored by scene name). Other beaten entries are passed over.
          foreach (var z in SaveConstants.IfBeatenGoTo) {
            var levelID = SaveConstants.SceneNameToLevelID(z.Key);
            if (SaveGameManager.activeSlot.HasBeatenLevel(levelID)) {
              if (levelID == "RobotArms") {
                mostRecentLevel = "RobotArms";
                break;
              }

              if (levelID.Contains("B")) {
                mostRecentLevel = z.Key;
                break;
              }

              continue;
            }
          }
        }
      }

      if (level.levelId == "1-1") {
        SaveGameManager.SetBool("Hub.HasEnteredLevel1", true);
      }

      // Checks only the first character, so "1-1" and "1-B" both mark chapter 1.
      if (level.levelId.StartsWith("1"))
        SaveGameManager.SetBool("Chapter1Visited", true);
      if (level.levelId.StartsWith("2"))
        SaveGameManager.SetBool("Chapter2Visited", true);
      if (level.levelId.StartsWith("3"))
        SaveGameManager.SetBool("Chapter3Visited", true);
      if (level.levelId.StartsWith("4"))
        SaveGameManager.SetBool("Chapter4Visited", true);

      var checkpoints = currentLevel.GetComponentsInChildren<Checkpoint>();

      if (_activeCheckpoints != null) {
        for (var i = 0; i < checkpoints.Length; i++) {
          var checkpoint = checkpoints[i];
          // animOnly is true here, so restoring the look doesn't call CheckpointReached.
          if (_activeCheckpoints.Contains(checkpoint.id))
            checkpoint.SetActivated(true);
        }
      }
      
      // Null when no checkpoint was reached or its id isn't in this level.
      Checkpoint lastCheckpoint = checkpoints.FirstOrDefault(c => c.id == _lastCheckpointId);

      bool title = SceneManager.GetActiveScene().name == Constants.scenes_TitleScreen;

      if (level.resetRenderQuality && !level.forceRender)
        RenderCamera.ForceHide();

      // On the title screen the player is hidden and there is no entrance, music or HUD. The game
      // unpauses after 2 s.
      if (title) {
        Player.instance.gameObject.SetActive(false);
        RenderCamera.ForceHide();
        yield return new WaitForSeconds(2f);
        paused = false;
      } else if (currentLevel.isHub && HubManager.instance) {
        RenderCamera.ForceHide();
        // Waits a frame before asking the hub for its active entrance.
        yield return new WaitForEndOfFrame();
        if (!string.IsNullOrEmpty(mostRecentLevel)) {
          entrance = HubManager.instance.GetActiveEntrance();
          // Returning from a level (not HubReentry, and not an Office scene) spawns a hub tube
          // once Time.timeScale reaches 0.9. Otherwise, a door matching the transitioning id is
          // used if one is found.
          if (entrance != null && level.levelId != "HubReentry" &&
              !mostRecentLevel.StartsWith("Office")) {
            while (Time.timeScale < 0.9f)
              yield return null;
            Instantiate(levelEnterTubePrefab).GetComponent<LevelEnterTube>().hub = true;
          } else if (!string.IsNullOrEmpty(Door.TransitioningDoorID)) {
            var doors = FindObjectsOfType<Door>();
            foreach (var d in doors)
              if (d.uniqueID == Door.TransitioningDoorID) {
                entrance = d;
                break;
              }
          }
        }

        RenderCamera.FadeIn();
      } else {
        if (Player.instance) {
          UIManager.instance.HUD.SetHealth(Player.instance.health);
          UIManager.instance.HUD.SetHealthMax(Player.instance.maxHealth);
        }

        mostRecentLevel = level.levelId;

        // enter the level from any door door
        if (!string.IsNullOrEmpty(Door.TransitioningDoorID)) {
          Door[] doors = FindObjectsOfType<Door>();
          foreach (Door d in doors)
            if (d.uniqueID == Door.TransitioningDoorID) {
              entrance = d;
              break;
            }
        }

        // enter the level from a specific door
        if (entrance == null && currentLevel.enterDoor != null && currentLevel.enterDoor.isActiveAndEnabled) {
          entrance = currentLevel.enterDoor;
          if (currentLevel.enterDoor.newCameraZone != null)
            TargetCamera.instance.SetCameraBounds(currentLevel.enterDoor.newCameraZone.bounds);
        }
        // enter the level from a specific checkpoint
        else {
          var bounds = currentLevel.GetComponentsInChildren<LevelCameraBounds>();
          if (bounds != null) {
            if (lastCheckpoint || Player.instance) {
              Vector2 pos = lastCheckpoint ? lastCheckpoint.transform.position : Player.instance.transform.position;
              LevelCameraBounds selectedBounds = null;
              // Only the first two zones whose bounds contain pos are weighed. The first wins if
              // one of its colliders contains pos; otherwise the second wins if one of its
              // colliders does; otherwise the first is kept. For example, with zones A then B and
              // pos inside B's collider only, B is picked.
              foreach (LevelCameraBounds b in bounds) {
                if (b.bounds.Contains(pos)) {
                  Collider2D[] colliders = b.GetComponents<Collider2D>();
                  if (colliders != null) {
                    foreach (Collider2D c in colliders)
                      if (c.bounds.Contains(pos)) {
                        selectedBounds = b;
                        break;
                      }

                    if (selectedBounds)
                      break;

                    selectedBounds = b;
                  }
                }
              }

              if (selectedBounds)
                TargetCamera.instance.SetCameraBounds(selectedBounds.bounds);
            }
          }
        }

        // make sure all pathfinders are updated
        yield return null;
        var pathfinders = FindObjectsOfType<BasePathFinder>();
        foreach (var p in pathfinders) {
          p.Refresh();
          p.TryRefresh();
        }

        bool needTube = _firstEntry;
        // The intro card plays only on the first entry to a non-hub level without noIntro. The
        // tube appears after 2 s, and the sequence waits until the intro is hidden.
        if (needTube && !currentLevel.isHub && !currentLevel.noIntro) {
          UIManager.ShowIntro(currentLevel.levelId);
          yield return new WaitForSeconds(2f);
          if (needTube) {
            var levelEnterTubeObject = Instantiate(levelEnterTubePrefab);
            levelEnterTubeObject.GetComponent<LevelEnterTube>();
          }

          MusicManager.instance.SetMixer(MusicManager.instance.pauseMixer);

          while (UIManager.instance.levelIntro.isActiveAndEnabled)
            yield return null;
        } else if (currentLevel.isHub) {
          bool hasMet;
          // A missing key leaves hasMet false, so the hub tube plays until Hub.HasMetEngineer is
          // saved. This branch needs an active save slot.
          SaveGameManager.activeSlot.bools.TryGetValue("Hub.HasMetEngineer", out hasMet);
          if (!hasMet) {
            var levelEnterTubeObject = Instantiate(levelEnterTubePrefab);
            levelEnterTubeObject.GetComponent<LevelEnterTube>().hub = true;
          }
        }

        // begin fade in effects
        if (currentLevel.forceRender) {
          RenderCamera.ForceShow();
        } else if (currentLevel.fadeNotSteps) {
          RenderCamera.Transition(TransitionType.Fade, TransitionDirection.In, true);
        } else {
          RenderCamera.Transition(TransitionType.Steps, TransitionDirection.In, true);
        }
      }

      // The entrance hands over the player. Without one, the player is enabled here, except when
      // the level id equals scenes_PostMechaChase.
      if (entrance != null && entrance.isActiveAndEnabled) {
        entrance.PlayerExitOnSceneLoad();
      } else if (Player.instance && currentLevelID != Constants.scenes_PostMechaChase) {
        Player.instance.EnablePhysics();
        Player.instance.EnableInput();
      }

      // Cleared so a later load doesn't reuse this door.
      Door.TransitioningDoorID = null;

      // begin level music
      if (!title) {
        if (!currentLevel.startQuiet) {
          MusicManager.Play(currentLevel.music, true);
          if (currentLevel.startBPM != -1f)
            MusicManager.UpdateBPM(currentLevel.startBPM);
        }

        // The hub shows the save-wide chip total out of 83. Levels show this run's chips and
        // whether a secret chip was taken.
        if (currentLevel.isHub && SaveGameManager.activeSlot != null) {
          int chips = SaveGameManager.activeSlot.totalChipsCollect;
          UIManager.instance.HUD.SetChips(chips);
          UIManager.instance.HUD.SetChipsMax(83);
        } else {
          UIManager.instance.HUD.SetGreenChip(currentLevel.state.secretChips.Count > 0);
          UIManager.instance.HUD.SetChips(currentLevel.state.collectedChips.Count);
          UIManager.instance.HUD.SetChipsMax(currentLevel.state.chipCount);
        }

        UIManager.ShowHUD(currentLevel.allowHUD, true);
      }

      paused = false;

      // A first entry starts the timer now; a reload restores the stashed time instead.
      if (_firstEntry) {
        level.state.startTime = Time.time;
        hasCollectedTradingCard = false;
      } else if (_stashedStartTime.HasValue)
        level.state.startTime = _stashedStartTime.Value;

      UnityEngine.Debug.Log("level.state.startTime: " + level.state.startTime);

      _stashedStartTime = null;
      _firstEntry = false;
      
      // Runs last, so that after the rest of the setup the player is moved to the checkpoint and
      // hidden for its spawn animation.
      if (lastCheckpoint) {
        lastCheckpoint.SpawnPlayer();
      }
    }

    /// <summary>
    /// Results are always recorded. The finish sequence is skipped for seamless or pre-loaded
    /// exits.
    /// </summary>
    public void LevelComplete(bool seamless = false, bool donePreLoading = false) {
      HandleLevelData();
      if (!seamless && !donePreLoading)
        StartCoroutine(LevelFinishSequence());
    }

    public void CollectChip(TechUnit techUnit) {
      currentLevel.CollectChip(techUnit);
    }

    /// <summary>
    /// Needs the snapshot and the checkpoint set from a start sequence, because HandleLevelData
    /// nulls the snapshot.
    /// </summary>
    public void CheckpointReached(Checkpoint checkpoint) {
      _lastCheckpointId = checkpoint.id;
      _activeCheckpoints.Add(checkpoint.id);
      _checkPointState.MatchState(currentLevel.state);
    }

    public void OnTradingCardCollected() {
      hasCollectedTradingCard = true;
    }

    public void RecordStateObject(ILevelStateObject o) {
      // Overwrites any earlier state stored for the same id.
      currentLevel.state.objectStates[o.id] = o.state;
    }

    void HandleLevelData() {
      _stashedStartTime = null;

      // finish recording level data
      currentLevel.state.endTime = Time.time;
      UnityEngine.Debug.Log("Setting Level End Time To: " + Time.time);

      // check time achievements
      var noTimeAchivementLevels = new string[] {
        "Tutorial",
        "RobotArms",
        "MechaKentChase",
        "MechaKent_ChaseStart",
        "MechaKent_ChaseEnd",
        "5-1",
        "5-2",
        "5-3",
        "1-1R",
        "1-3R",
        "1-BR",
        "2-2R",
        "2-4R",
        "2-BR",
        "3-2R",
        "3-4R",
        "3-BR",
        "4-2R",
        "4-4R",
        "4-BR",
      };

      // For example, a start of 10 and an end of 65 give 55, which is under 60, so Speedrun1 is
      // earned unless the level is in the list above.
      if (!noTimeAchivementLevels.Contains(currentLevel.levelId)) {
        double playTime = currentLevel.state.endTime - currentLevel.state.startTime;
        if (playTime < 60)
          AchievementManager.EarnAchievement(AchievementID.Speedrun1);
      }

      // save game data
      var data = SaveGameManager.activeSlot;
      if (data != null) {
        // record level results
        LevelResults result;
        var currentLevelPlayTime = currentState.endTime - currentState.startTime;
        UnityEngine.Debug.Log("Level Start Time: " + currentState.startTime);
        UnityEngine.Debug.Log("Level End Time: " + currentState.endTime);
        UnityEngine.Debug.Log("Level Play Time: " + currentLevelPlayTime);

        // A new entry takes this run's time. An existing entry is replaced when the old best is
        // unset (0 or less) or slower; for example, 80 followed by 72 gives 72. The write below
        // stores either case.
        if (!data.levelResults.TryGetValue(currentLevelID, out result)) {
          result = new LevelResults() {
            id = currentLevelID,
            bestTime = currentLevelPlayTime
          };
        } else {
          var prevBestTime = data.levelResults[currentLevelID].bestTime;
          UnityEngine.Debug.Log("Level Prev Best Time: " + prevBestTime);
          if (prevBestTime <= 0 || currentLevelPlayTime < prevBestTime) {
            UnityEngine.Debug.Log("Level New Best Time: " + currentLevelPlayTime);
            result.bestTime = currentLevelPlayTime;
          }
        }

        data.levelResults[currentLevelID] = result;

        // record scrap
        data.scrapCollected += currentLevel.state.scrapCollected;

        // record special collectables
        foreach (var o in currentLevel.state.specialCollectables) {
          // Merges values per key without adding duplicates.
          if (!data.specialCollectables.ContainsKey(o.Key))
            data.specialCollectables[o.Key] = new List<string>();
          if (!data.specialCollectables[o.Key].Contains(o.Value))
            data.specialCollectables[o.Key].Add(o.Value);
        }

        // record chip data
        if (!data.chipsCollected.ContainsKey(currentLevel.levelId))
          data.chipsCollected[currentLevel.levelId] = new List<int>();
        var chipLevel = data.chipsCollected[currentLevel.levelId];
        // Collected and secret chips share one list per level id, with duplicates skipped.
        foreach (var o in currentLevel.state.collectedChips) {
          if (!chipLevel.Contains(o))
            chipLevel.Add(o);
        }

        foreach (var o in currentLevel.state.secretChips) {
          if (!chipLevel.Contains(o))
            chipLevel.Add(o);
        }

        switch (currentLevel.levelId) {
          case "Tutorial":
            if (AchievementManager.EarnAchievement(AchievementID.Tutorial))
              UnityEngine.Debug.Log("Earned achievement: " + AchievementID.Tutorial);
            break;
          case "1-B":
            SaveGameManager.SetBool("Chapter1Complete", true);
            break;
          case "2-B":
            SaveGameManager.SetBool("Chapter2Complete", true);
            break;
          case "3-B":
            SaveGameManager.SetBool("Chapter3Complete", true);
            break;
          case "4-B":
            SaveGameManager.SetBool("Chapter4Complete", true);
            break;
        }

        // Saving happens only when a slot exists.
        SaveGameManager.instance.Save(true);
      }

      AchievementManager.instance.CheckSpecialTech();

      // Clearing the snapshot makes the next entry to this level start fresh.
      _checkPointState = null;
    }

    IEnumerator LevelFinishSequence() {
      MusicManager.Stop();
      UIManager.ShowHUD(false, false);
      
      // finish talking to armory npc
      if (SaveGameManager.GetBool("HasSpokenToArmoryNPC")) {
        SaveGameManager.SetBool("HasSpokenToArmoryNPC", false);
        SaveGameManager.IncrementInt("ArmoryNPCFriendshipCounter");
      }

      yield return new WaitForSeconds(3);
      
      // The Tutorial destroys this controller before loading the hub exterior, so a later
      // controller's Awake can register. Level ids containing B show the monitor; all others show
      // stats.
      if (SceneManager.GetActiveScene().name == Constants.scenes_Tutorial) {
        yield return new WaitForSeconds(2);
          
        RenderCamera.FadeOut();
        yield return new WaitForSeconds(.5f);
        Destroy(gameObject);
        SceneManager.LoadSceneAsync(Constants.scenes_HubExterior);
      }
      else if (currentLevel.levelId.Contains('B')) {
        Instantiate(kentMonitorPrefab);
      }
      else {
        
        UIManager.ShowLevelStats(currentState, true);
        _checkPointState = null;
      }
    }

    void OnDestroy() {
      // Only the registered instance clears the field, so a destroyed duplicate leaves it alone.
      if (instance == this)
        instance = null;
    }

    public void BackToHub(float time) {
      StartCoroutine(BackToHubRoutine(time));
    }

    IEnumerator BackToHubRoutine(float time) {
      yield return new WaitForSeconds(time);
      SceneManager.LoadSceneAsync(Constants.scenes_Hub);
    }
  }
}
