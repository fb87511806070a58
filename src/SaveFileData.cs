/*
 * Holds the game-wide save record (settings, intro flag, kill count and unlocked achievements),
 * which is serialized to JSON under short keys taken from the private fields. Each property setter
 * marks the record dirty, and SaveGameManager.SaveData writes the main file only while that flag
 * is set, then clears it. Per-slot progress sits in saveSlots, which stays out of this JSON and is
 * written to separate slot files.
 */
using System;
using System.Collections.Generic;
using Selmenex.Achievements;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.PlayerLoop;

[Serializable]
public class SaveFileData
{
    //This is serialized into a json file, subject to change
    [JsonProperty(PropertyName = "lastVersion")]
    private string _lastVersion = SaveGameManager.version.ToString();

    [JsonProperty(PropertyName = "hasSeenIntro")]
    private bool _hasSeenIntro;

    [JsonProperty(PropertyName = "musVol")]
    private float _musicVolume = 1f;

    [JsonProperty(PropertyName = "sndVol")]
    private float _soundVolume = 1f;

    [JsonProperty(PropertyName = "fScr")]
    private bool _fullScreen = true;

    [JsonProperty(PropertyName = "vSync")]
    private bool _vSync = true;

    [JsonProperty(PropertyName = "nmesKld")]
    private int _enemiesKilled;

    /// <summary>
    /// Left out of the main JSON: SaveGameManager fills it from the slot files, keyed by each
    /// slot's own slotNumber, and writes slots separately.
    /// </summary>
    [JsonIgnore]
    public Dictionary<int, SaveSlotData> saveSlots = new Dictionary<int, SaveSlotData>();

    /// <summary>
    /// Serialized as a public field, so adding to or removing from the list does not touch dirty.
    /// </summary>
    [JsonProperty(PropertyName = "achvs")]
    public List<AchievementID> achievements = new List<AchievementID>();

    /// <summary>
    /// Read and cleared by SaveGameManager.SaveData after the main file is written.
    /// </summary>
    [JsonIgnore] public bool dirty;
    
    /// <summary>
    /// The public properties are ignored so each value is serialized once, through its private
    /// field; every set marks dirty, even when the value is unchanged.
    /// </summary>
    [JsonIgnore]
    public bool hasSeenIntro
    {
        get
        {
            return _hasSeenIntro;
        }
        set
        {
            _hasSeenIntro = value;
            dirty = true;
        }
    }
    
    [JsonIgnore]
    public string lastVersion
    {
        get
        {
            return _lastVersion;
        }
        set
        {
            _lastVersion = value;
            dirty = true;
        }
    }
    [JsonIgnore]
    public float musicVolume
    {
        get
        {
            return _musicVolume;
        }
        set
        {
            _musicVolume = value;
            dirty = true;
        }
    }
    [JsonIgnore]
    public float soundVolume
    {
        get
        {
            return _soundVolume;
        }
        set
        {
            _soundVolume = value;
            dirty = true;
        }
    }
    [JsonIgnore]
    public bool fullScreen
    {
        get
        {
            return _fullScreen;
        }
        set
        {
            _fullScreen = value;
            dirty = true;
        }
    }
    [JsonIgnore]
    public bool vSync
    {
        get
        {
            return _vSync;
        }
        set
        {
            _vSync = value;
            dirty = true;
        }
    }
    [JsonIgnore]
    public int enemiesKilled
    {
        get
        {
            return _enemiesKilled;
        }
        set
        {
            _enemiesKilled = value;
            dirty = true;
        }
    }
}
