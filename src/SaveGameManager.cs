/*
 * Keeps a single persistent save manager that loads the main record and slot files 0 to 2 through
 * a file service, applies display and audio settings from the record, and writes changes back.
 * Game code reads and writes per-slot values through the static Get and Set helpers, which work on
 * activeSlot and queue a save. LateUpdate then runs SaveData on a new thread once nine seconds of
 * unscaled time have passed since the last threaded save, or on the next free frame when a save
 * was forced. SaveData writes the main record only when it is dirty, then writes the selected
 * slot. With no slot selected, activeSlot hands out the prefilled debugSlot.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Selmenex;
using Selmenex.UI;
using DigitalRuby.PyroParticles;
using MoreMountains.Feedbacks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class SaveGameManager : MonoBehaviour
{
    /// <summary>
    /// Stamped into lastVersion by SaveData and compared against the stored value on load.
    /// </summary>
    public static readonly Version version = new Version(1, 0, 0, 0);
    public static SaveGameManager instance;

    private SaveFileData _saveFileData = new SaveFileData();
    public SaveFileData saveFileData
    {
        get
        {
            return _saveFileData;
        }
    }
    
    /// <summary>
    /// -1 means no slot is selected; activeSlot then returns debugSlot.
    /// </summary>
    private int _selectedSaveSlot = -1;
    public int selectedSaveSlot
    {
        get
        {
            return _selectedSaveSlot;
        }
        set
        {
            // The change event fires on every assignment, including one that repeats the current
            // value.
            _selectedSaveSlot = value;
            if (OnSelectedSaveSlotChanged != null)
                OnSelectedSaveSlotChanged();
        }
    }

    public Action OnSelectedSaveSlotChanged;
    
    /// <summary>
    /// Counts unscaled seconds since the last threaded save; it only grows while below 10 and is
    /// reset to 0 when LateUpdate starts a save.
    /// </summary>
    private float timeSinceLastSave;

    /// <summary>
    /// Returned by activeSlot when there is no instance or no selected slot, so Set calls made then
    /// change this static object. SaveData looks up slot -1, finds the null entry OnFileLoaded
    /// stores there, and writes nothing for it.
    /// </summary>
    public static SaveSlotData debugSlot = new SaveSlotData()
    {
        allowDoubleJump = true,
        allowGroundPound = true,
        allowSideDash = true,
        allowRocketBoost = true,
        scrapCollected = 99500,
        chipsCollected = new Dictionary<string, List<int>>()
        {
            { "Tutorial",new List<int>() {0,1,2}},
            { "1-1",new List<int>() {0,1,2,99}},
            { "1-2",new List<int>() {0,1,2}},
            { "1-3",new List<int>() {0,1,2,99}},
            { "1-4",new List<int>() {0,1,2,}},
            { "2-1",new List<int>() {0,1,2,}},
            { "2-2",new List<int>() {0,1,2,}},
            { "2-3",new List<int>() {0,1,2,}},
            { "2-4",new List<int>() {0,1,2}},
            { "3-1",new List<int>() {0,1,2}},
            { "3-2",new List<int>() {0,1,2}},
            { "3-3",new List<int>() {0,1,2}},
            { "3-4",new List<int>() {0,1,2}},
            { "4-1",new List<int>() {0,1,2}},
            { "4-2",new List<int>() {0,1,2}},
            { "4-3",new List<int>() {0,1,2}},
            { "4-4",new List<int>() {0,1,2}},
        },
        levelResults = new Dictionary<string, LevelResults>()
        {
            {"1-1", new LevelResults() {id = "1-1", bestTime = 120}},
            {"1-2", new LevelResults() {id = "1-2"}},
            {"1-3", new LevelResults() {id = "1-3"}},
            {"1-4", new LevelResults() {id = "1-4"}},
            {"1-B", new LevelResults() {id = "1-B", bestTime = 60}},
            {"2-1", new LevelResults() {id = "2-1"}},
            {"2-2", new LevelResults() {id = "2-2"}},
            {"2-3", new LevelResults() {id = "2-3"}},
            {"2-4",new LevelResults() {id = "2-4"}},
            {"2-B", new LevelResults() {id = "2-B"}},
            {"3-1", new LevelResults() {id = "1-1", bestTime = 120}},
            {"3-2", new LevelResults() {id = "1-2"}},
            {"3-3", new LevelResults() {id = "1-3"}},
            {"3-4", new LevelResults() {id = "1-4"}},
            {"3-B", new LevelResults() {id = "1-B", bestTime = 60}},
            {"4-1", new LevelResults() {id = "2-1"}},
            {"4-2", new LevelResults() {id = "2-2"}},
            {"4-3", new LevelResults() {id = "2-3"}},
            {"4-4", new LevelResults() {id = "2-4"}},
            {"4-B", new LevelResults() {id = "2-B"}},
            {"1-3R", new LevelResults() {id = "1-3R"}},
            {"1-1R", new LevelResults() {id = "1-1R", bestTime = 120}},
            {"1-BR", new LevelResults() {id = "1-BR", bestTime = 60}},
            {"2-2R", new LevelResults() {id = "2-2R", bestTime = 120}},
            {"2-4R", new LevelResults() {id = "2-4R"}},
            {"2-BR", new LevelResults() {id = "2-BR", bestTime = 60}},
            {"3-2R", new LevelResults() {id = "3-2R", bestTime = 120}},
            {"3-4R", new LevelResults() {id = "3-4R"}},
            {"3-BR", new LevelResults() {id = "3-BR", bestTime = 60}},
        },
        specialCollectables = new Dictionary<SpecialCollectableType, List<string>>()
        {
            {
                SpecialCollectableType.BossKey, new List<string>() {
                    "Boss1",
                    "Boss2",
                    "Boss3",
                    "Boss4",
                }
            },
            {
                SpecialCollectableType.EnergyCore, new List<string>() {
                    "1-1",
                    "1-2",
                    "1-4",
                    "1-B",
                    "2-1",
                    "2-2",
                    "2-4",
                    "2-B",
                    "3-1",
                    "3-2",
                    "3-4",
                    "3-B",
                    "4-1",
                }
            },
            {
                SpecialCollectableType.Expansion, new List<string>() {
                    "HubExterior"
                }
            },
            {
                SpecialCollectableType.KeyA, new List<string>() {
                    "1-3",
                    "2-4",
                    "3-4",
                    "4-2",
                }
            },
            {
                SpecialCollectableType.KeyB, new List<string>() {
                    "1-3",
                    "2-3",
                }
            },
            {
                SpecialCollectableType.PartnerSkin, new List<string>() {
                    "SELMENEX",
                    "Doug"
                }
            },
        },
        healthModulesInstalled = 7,
        bools = new Dictionary<string, bool>()
        {
            {"Hub.HasSeenIntroCutscene", true},
            {"Hub.HasMetEngineer", true},
            {"Hub.HasMetArmoryNPC1", true},
            {"C1L2NPCMet", true},
            {"C2L2NPCMet", true},
            {"HasMetHarv", true},
            {"HALMedalTutorial", true},
            {PlayerWeaponType.Burst.ToString(), true},
            {PlayerWeaponType.Grenade.ToString(), true},
            {PlayerWeaponType.Rocket.ToString(), true},
            {"HasSeenHERBIntro",true}
        },
        strings = new Dictionary<string, string>()
        {
            {"SelmenexMaterial", "Selmenex"},
        },
        ints =  new Dictionary<string, int>()
        {
            {"WeaponROF", 0},
            {"WeaponSize", 0},
            {"WeaponSpeed", 0},
        }
    };

    /// <summary>
    /// Invoked from LateUpdate on the main thread on the first frame after Save is called, before
    /// any write has happened, whether or not the write is still waiting on the timer.
    /// </summary>
    public Action onSave;
    
    /// <summary>
    /// True while SaveData runs; LateUpdate does nothing else while it is set.
    /// </summary>
    private bool _saving = false;
    /// <summary>
    /// Set by Save and cleared only when LateUpdate starts a write, so several requests made during
    /// the wait merge into one save.
    /// </summary>
    private bool _needToSave;
    /// <summary>
    /// Skips the nine-second wait and makes that write include the main record.
    /// </summary>
    private bool _forceSave;
    /// <summary>
    /// Makes onSave fire once per batch of Save calls.
    /// </summary>
    private bool _needOnSave;

    /// <summary>
    /// Set to "SaveFile" in Awake; slot files append "Slot" and the number, for example
    /// "SaveFileSlot2".
    /// </summary>
    private string _saveGameFileKey;
    
    private FileService _fileService;

    public bool saving
    {
        get { return _saving; }
    }

    public bool fileServiceBusy
    {
        get { return _fileService.busy; }
    }

    /// <summary>
    /// Reset to the current UTC time on each LoadSaveFile call.
    /// </summary>
    public DateTime sessionStart;

    private bool _saveAllSlots = false;
    private void Awake()
    {
        // The first manager becomes the instance and is moved to the scene root, because
        // DontDestroyOnLoad keeps only root objects alive across scene loads.
        if (instance == null)
        {
            //if not, set instance to this
            instance = this;

            transform.parent = null;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            //Destroy this gameObject;
            Destroy(gameObject);
            // Later copies destroy themselves and return before creating a file service, so only
            // one service exists and only one load runs.
            return;
        }

        // The service must be initialized before LoadSaveFile issues its first read.
        _fileService = new SteamFileService();
        _fileService.Initialize();

        _saveGameFileKey = "SaveFile";
        LoadSaveFile();
    }

    public void LoadSaveFile()
    {
        sessionStart = DateTime.UtcNow;
        // The service hands the file contents to OnFileLoaded.
        _fileService.Read(_saveGameFileKey, OnFileLoaded);
    }

    /// <summary>
    /// Returns true only when a non-empty main file was read; either way, display, frame-rate and
    /// volume settings are applied from the resulting record.
    /// </summary>
    public bool OnFileLoaded(string json)
    {
        bool loaded = false;
        // Captured before any resolution change so that full screen uses the monitor's current
        // resolution.
        var res = Screen.currentResolution;
        if (!string.IsNullOrEmpty(json))
        {
            // Replace makes values from the JSON replace the defaults rather than merge with them;
            // the Error handler marks each error handled, so a bad member is skipped instead of
            // aborting the whole load.
            var settings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Error = delegate(object s, ErrorEventArgs e)
                {
                    e.ErrorContext.Handled = true;
                }
            };
            _saveFileData = JsonConvert.DeserializeObject<SaveFileData>(json, settings);
            if (_saveFileData.lastVersion != version.ToString())
            {
                Debug.Log("Save File Version Mismatch");
                Version oldVersion = new Version(_saveFileData.lastVersion);
            }

            // Requests slot files 0 to 2; OnSlotLoaded places each by the slotNumber stored inside
            // it, not by its file name.
            for (int s = 0; s < 3; s++)
            {
                _fileService.Read(SlotFileName(s), OnSlotLoaded);
            }

            loaded = true;
        }
        else
        {
            // With no stored file, a fresh dirty record is written at once, on this thread, so the
            // main file exists from then on.
            _saveFileData = new SaveFileData();
            _saveFileData.dirty = true;
            SaveData();
        }

        // Full screen uses the captured monitor resolution and confines and hides the cursor;
        // windowed mode keeps the current window size with a free, visible cursor.
        if (_saveFileData.fullScreen)
        {
            Screen.SetResolution(res.width,res.height, true);
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = false;

        }
        else
        {
            Screen.SetResolution(Screen.width, Screen.height, false);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        // With vSync on, the frame rate is capped at 60 and synced to every refresh; off sets -1,
        // the platform's default rate, and turns syncing off.
        if (saveFileData.vSync)
        {
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            Application.targetFrameRate = -1;
            QualitySettings.vSyncCount = 0;
        }

        AudioListener.volume = instance.saveFileData.soundVolume;
        // The music manager may not exist yet, so its volume is refreshed only when it does.
        if (MusicManager.instance)
        {
            MusicManager.instance.RefreshVolume();
        }

        // Stores a null entry under -1, so a lookup for "no slot" succeeds with null, which
        // SaveData skips.
        _saveFileData.saveSlots[-1] = null;
        
        return loaded;
    }

    /// <summary>
    /// Returns true when a slot was stored; an empty input, or an exception during deserialization
    /// or storing, gives false, and exceptions are logged.
    /// </summary>
    public bool OnSlotLoaded(string slotJSON)
    {
        if (!string.IsNullOrEmpty(slotJSON))
        {
            var settings = new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                Error = delegate(object s, ErrorEventArgs e)
                {
                    e.ErrorContext.Handled = true;
                }
            };
            try
            {
                SaveSlotData data = JsonConvert.DeserializeObject<SaveSlotData>(slotJSON, settings);
                int slotNumber = data.slotNumber;
                // A later file carrying the same slotNumber overwrites the earlier one.
                _saveFileData.saveSlots[slotNumber] = data;
                    
                return true;

            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        return false;
    }

    public string SlotFileName(int slotNumber)
    {
        return _saveGameFileKey + "Slot" + slotNumber;
    }

    /// <summary>
    /// Selects the slot first, so listeners see the change, then replaces any existing data there
    /// with a fresh slot and saves at once, on this thread, including the main record.
    /// </summary>
    public void NewGame(int slot)
    {
        selectedSaveSlot = slot;
        
        saveFileData.saveSlots[slot] = new SaveSlotData();
        saveFileData.saveSlots[slot].slotNumber = slot;
        _saveFileData.dirty = true;
        SaveData();
    }

    /// <summary>
    /// Builds a replacement for the selected slot that keeps the upgrades, health modules and
    /// special collectables, then saves and loads the intro cutscene.
    /// </summary>
    public void NewGamePlus()
    {
        var currentSlot = activeSlot;
        var newSlot = new SaveSlotData()
        {
            newGamePlus = true,
            
            slotNumber = _selectedSaveSlot,
            
            doubleJumpUpgraded = currentSlot.doubleJumpUpgraded,
            groundPoundUpgraded = currentSlot.groundPoundUpgraded,
            sideDashUpgraded = currentSlot.sideDashUpgraded,
            
            chipLocator = currentSlot.chipLocator,
            reinforcedChassis = currentSlot.reinforcedChassis,
            
            healthModulesInstalled = currentSlot.healthModulesInstalled,
        };
        // Each list is copied so the new slot does not share list objects with the slot it
        // replaces.
        var specCol = new Dictionary<SpecialCollectableType, List<string>>();
        foreach(var dict in currentSlot.specialCollectables)
        {
            specCol[dict.Key] = new List<string>(dict.Value);
        }
        newSlot.specialCollectables = specCol;
        // Only these named ints, strings and bools carry over, and each only when the current slot
        // has it; the bool names match the PlayerWeaponType keys used in debugSlot.
        string[] intTypes = {
            "WeaponSpeed",
            "WeaponSize",
            "WeaponROF",  
        };
        foreach (var intType in intTypes)
        {
            if (currentSlot.ints.TryGetValue(intType, out int val))
            {
                newSlot.ints[intType] = val;
            }
        }
        
        string[] stringTypes = {
            "SelmenexMaterial",  
        };
        foreach (var sType in stringTypes)
        {
            if (currentSlot.strings.TryGetValue(sType, out string val))
            {
                newSlot.strings[sType] = val;
            }
        }
        
        string[] boolTypes = {
            "Burst",
            "Grenade",
            "Rocket",
        };
        foreach (var bType in boolTypes)
        {
            if (currentSlot.bools.TryGetValue(bType, out bool val))
            {
                newSlot.bools[bType] = val;
            }
        }
        // Overwrites the old slot under the same number, so its other progress is gone once the
        // save is written.
        saveFileData.saveSlots[_selectedSaveSlot] = newSlot;
        _saveFileData.dirty = true;
        SaveData();
        
        SceneManager.LoadSceneAsync("Intro_Cutscene2");
    }

    /// <summary>
    /// Example: Save at 3 s after the last threaded save waits about 6 more seconds until the timer
    /// reaches 9; Save(true) writes on the next frame where no save is running and the service is
    /// not busy.
    /// </summary>
    private void LateUpdate()
    {
        if (timeSinceLastSave < 10)
            timeSinceLastSave += Time.unscaledDeltaTime;
        
        if (_saving)
        {
            return;
        }
        
        if (_needOnSave && onSave != null)
        {
            onSave();
            _needOnSave = false;
        }
        //If a save is needed, do it here if we aren't already saving
        if (_needToSave && !_fileService.busy)
        {
            if (timeSinceLastSave >= 9 || _forceSave)
            {
                _needToSave = false;
                if (_forceSave)
                {
                    // Marks the main record dirty so the forced write rewrites the main file even
                    // when no setting changed.
                    saveFileData.dirty = true;
                    _forceSave = false;
                }

                timeSinceLastSave = 0;
                try
                {
                    // Each threaded save gets a new thread; SaveData catches its own exceptions,
                    // so this catch covers creating and starting the thread.
                    Thread saveThread = new Thread(SaveData);
                    //save data
                    saveThread.Start();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Called on a worker thread from LateUpdate and directly from NewGame, NewGamePlus,
    /// OnFileLoaded and activeSlot. Only the selected slot is written; other slots keep whatever is
    /// already on disk.
    /// </summary>
    void SaveData()
    {
        try
        {
            
            _saving = true;


            string json;

            string assemblyVersion = version.ToString();
            // The version is stamped before the dirty check, and the setter marks dirty, so the
            // first save after a version change always rewrites the main file.
            if (saveFileData.lastVersion != assemblyVersion)
                saveFileData.lastVersion = version.ToString();
            SaveSlotData data;
            
            if (saveFileData.dirty)
            {
                
                
                Debug.Log($"Saving {_saveGameFileKey}");
                // The lock is on the object being serialized, so it only holds off other code that
                // locks that same object.
                lock (saveFileData)
                {
                    json = JsonConvert.SerializeObject(saveFileData, Formatting.None, new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore});
                }
                _fileService.Write(_saveGameFileKey, json);
                saveFileData.dirty = false;
            }
            if (saveFileData.saveSlots.TryGetValue(selectedSaveSlot, out data))
            {
                if (data != null)
                {
                    lock (data)
                    {
                        json = JsonConvert.SerializeObject(data, Formatting.None, new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore});
                    }
                    // The file name comes from the slot's own slotNumber, not from
                    // selectedSaveSlot.
                    _fileService.Write(SlotFileName(data.slotNumber), json);
                }
            }

            _saving = false;
        }
        catch (Exception e)
        {
            Debug.LogError(e.ToString());
            // _saving is cleared on both paths so LateUpdate can start saves again.
            _saving = false;
        }
    }

    /// <summary>
    /// Removes the slot from memory and deletes its file, then forces a save and deselects, so
    /// activeSlot falls back to debugSlot.
    /// </summary>
    public void DeleteSlot(int slotNumber)
    {
        saveFileData.saveSlots.Remove(slotNumber);
        _fileService.Delete(SlotFileName(slotNumber));
        _needToSave = true;
        _forceSave = true;
        selectedSaveSlot = -1;
    }

    /// <summary>
    /// Only queues the save; LateUpdate performs it. A force request stays set until a save uses
    /// it. compress and skipScreenShot are unused: there is no compression or screenshot here.
    /// </summary>
    public void Save(bool forceSave = false, bool compress = false, bool skipScreenShot = false)
    {
        _needToSave = true;
        _needOnSave = true;
        _forceSave = forceSave || _forceSave;
    }

    public void OnDestroy()
    {
        // Copies destroyed in Awake return before creating a service, so the null check covers
        // them.
        if (_fileService != null)
        {
            _fileService.OnDestroy();
        }

        // Only the live instance clears the static reference; a destroyed copy leaves it as it is.
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Keys containing '#' are computed: "#LevelCompleted1-2" is true when levelResults has "1-2",
    /// and any other '#' key is false. A plain missing key reads as false.
    /// </summary>
    public static bool GetBool(string s)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return false;
        }
        if (s.Contains("#"))
        {
            if (s.StartsWith("#LevelCompleted"))
            {
                string level = s.Replace("#LevelCompleted", string.Empty);
                return activeSlot.levelResults.ContainsKey(level);
            }
            else
            {
                return false;
            }
        }
        
        bool val = false;
        activeSlot.bools.TryGetValue(s, out val);
        return val;
    }

    /// <summary>
    /// Like every setter here, it changes memory at once but only queues the write for LateUpdate.
    /// </summary>
    public static void SetBool(string s, bool value)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return;
        }
        activeSlot.bools[s] = value;
        instance.Save();
    }

    public static string GetString(string s)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return string.Empty;
        }
        // A missing key returns null, not the empty string, because TryGetValue sets val to its
        // default.
        string val = string.Empty;
        activeSlot.strings.TryGetValue(s, out val);
        return val;
    }

    public static void SetString(string s, string value)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return;
        }
        activeSlot.strings[s] = value;
        instance.Save();
    }

    public static float GetFloat(string s)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return 0;
        }
        // A missing key reads as 0.
        float val = 0;
        activeSlot.floats.TryGetValue(s, out val);
        return val;
    }

    public static void SetFloat(string s, float value)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return;
        }
        activeSlot.floats[s] = value;
        instance.Save();
    }
    
    public static int GetInt(string s)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return 0;
        }
        int val = 0;
        activeSlot.ints.TryGetValue(s, out val);
        return val;
    }

    public static void SetInt(string s, int value)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return;
        }
        activeSlot.ints[s] = value;
        instance.Save();
    }
    
    /// <summary>
    /// A missing key counts from 0, so the first increment stores 1.
    /// </summary>
    public static void IncrementInt(string s)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return;
        }
        activeSlot.ints[s] = (GetInt(s) + 1);
        instance.Save();
    }
    
    /// <summary>
    /// A missing key counts from 0, so the first decrement stores -1.
    /// </summary>
    public static void DecrementInt(string s)
    {
        if (activeSlot == null)
        {
            Debug.LogError("Active save slot is null!");
            return;
        }
        activeSlot.ints[s] = (GetInt(s) - 1);
        instance.Save();
    }

    /// <summary>
    /// Returns debugSlot when there is no instance or no selected slot, otherwise the stored slot.
    /// A selected slot with no data, or a null entry, gets a new slot under that number, which is
    /// saved at once on the calling thread.
    /// </summary>
    public static SaveSlotData activeSlot
    {
        get
        {
            if (instance == null || instance.selectedSaveSlot == -1)
            {
                return debugSlot;
            }
            SaveSlotData data;
            if (instance.saveFileData.saveSlots.TryGetValue(instance.selectedSaveSlot, out data) && data != null)
            {
                return data;
            }
            
            if (instance.selectedSaveSlot == -1)
            {
                return null;
            }
            else
            {
                data = new SaveSlotData();
                data.slotNumber = instance.selectedSaveSlot;
                instance.saveFileData.saveSlots[instance.selectedSaveSlot] = data;
                instance.SaveData();
                return data;
            }
        }
    }
}
