/*
 * Runs the settings menu. Each ReadyUpdate call reads horizontal input and steps master or music
 * volume when that option is selected, with a hold-to-repeat that speeds up over time.
 * ToggleFullScreen and ToggleVsync flip their settings and apply them at once. Changes go into the
 * save data immediately, but Save(true) is called only when Cancel leaves the screen, which
 * returns to the title screen state in the title scene and to the pause screen elsewhere.
 */
using UnityEngine;
using Rewired;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Selmenex;

public class SettingsScreenState : ScreenState {
    public GameObject pauseScreen;
    public GameObject titleScreen;
    public AudioClip cancelSound;
    public AudioClip optionChangeSound;
    public Text soundVolume;
    public Text musicVolume;
    public Text fullScreen;
    public Text vSync;
    public MenuOptions menuOptions;

    /// <summary>
    /// _saveOnExit marks a change not yet saved. _holding, _holdTimer and _holdIncrement drive the
    /// repeat on a held direction, and _lastInput is the previous call's horizontal value, used to
    /// spot a change of direction.
    /// </summary>
    bool _saveOnExit;
    bool _holding;
    float _holdTimer;
    int _holdIncrement = 1;
    float _lastInput;

    public void Awake() {
        // Gives the menu options a link back to this screen state.
        menuOptions.parentScreenState = this;
    }

    public override void OnEnable() {
        base.OnEnable();
        SetVolumeText();
        fullScreen.text = "Fullscreen - " + (SaveGameManager.instance.saveFileData.fullScreen ? "On" : "Off");
        vSync.text = "VSync - " + (SaveGameManager.instance.saveFileData.vSync ? "On" : "Off");
    }

    public override void ReadyUpdate() {
        if(SaveGameManager.instance) {
            float rawAxisInput = 0;
            float verticalInput = Mathf.Abs(_controller.GetAxis("Vertical"));
            float horizontalInput = _controller.GetAxis("Horizontal");
            float absoluteHorizontalInput = Mathf.Abs(horizontalInput);
            // Input counts only past 0.33 and only when it is more horizontal than vertical, so a
            // diagonal stick does not change volume.
            if(absoluteHorizontalInput > 0.33f && absoluteHorizontalInput > verticalInput) {
                // A new press or a reversed direction steps at once, then waits 0.5 s before
                // repeating. The nth repeat after that waits 0.25/n s (0.25, 0.125, 0.083 and so
                // on), held at 0.0333 from the eighth repeat (0.03125) onward.
                if(!_holding || Mathf.Sign(horizontalInput) != Mathf.Sign(_lastInput)) {
                    rawAxisInput = horizontalInput;
                    _holding = true;
                    _holdTimer = 0.5f;
                } else {
                    if(_holdTimer > 0) {
                        _holdTimer -= Time.deltaTime;
                    } else {
                        rawAxisInput = horizontalInput;
                        _holdTimer = (0.25f / _holdIncrement);
                        if(_holdTimer < 0.03333f) {
                            _holdTimer = 0.0333f;
                        }
                        _holdIncrement++;
                    }
                }
            } else {
                _holding = false;
                _holdIncrement = 1;
            }
            _lastInput = horizontalInput;
            if(rawAxisInput != 0) {
                if(menuOptions.selectedMenuOption.gameObject == soundVolume.gameObject) {
                    float newVolume = SaveGameManager.instance.saveFileData.soundVolume;
                    newVolume += rawAxisInput > 0 ? 0.1f : -0.1f;
                    // Rounding to tenths stops float drift from building up, such as 0.7 + 0.1
                    // landing slightly off 0.8. Clamp01 then keeps the volume between 0 and 1.
                    newVolume = Mathf.Round(newVolume * 10f) / 10f;
                    SaveGameManager.instance.saveFileData.soundVolume = Mathf.Clamp01(newVolume);
                    _saveOnExit = true;
                    // Master volume takes effect at once through the global listener volume.
                    AudioListener.volume = SaveGameManager.instance.saveFileData.soundVolume;
                    SetVolumeText();
                    AudioManager.PlayClip(optionChangeSound, 1f, 1f, 128);
                } else if(menuOptions.selectedMenuOption.gameObject == musicVolume.gameObject) {
                    float newVolume = SaveGameManager.instance.saveFileData.musicVolume;
                    newVolume += rawAxisInput > 0 ? 0.1f : -0.1f;
                    newVolume = Mathf.Round(newVolume * 10f) / 10f;
                    SaveGameManager.instance.saveFileData.musicVolume = Mathf.Clamp01(newVolume);
                    _saveOnExit = true;
                    if(MusicManager.instance) MusicManager.instance.RefreshVolume();
                    SetVolumeText();
                    AudioManager.PlayClip(optionChangeSound, 1f, 1f, 128);
                }
            }
        }
        if(_controller.GetButtonDown("Cancel")) {
            if(_saveOnExit) {
                _saveOnExit = false;
                // Pending changes are saved once on leaving, not on every step.
                SaveGameManager.instance.Save(true);
            }
            AudioManager.PlayClip(cancelSound, 1f, 1f, 128);
            if(SceneManager.GetActiveScene().name == Constants.scenes_TitleScreen) {
                GoToState(titleScreen);
            } else {
                GoToState(pauseScreen);
            }
        }
    }

    public void SetVolumeText() {
        if(SaveGameManager.instance) {
            // Volumes are shown as whole numbers from 0 to 10, the stored fraction times ten.
            soundVolume.text = "Master Volume: " + Mathf.RoundToInt(SaveGameManager.instance.saveFileData.soundVolume * 10).ToString();
            musicVolume.text = "Music Volume: " + Mathf.RoundToInt(SaveGameManager.instance.saveFileData.musicVolume * 10).ToString();
        }
    }

    public void ToggleFullScreen() {
        if(SaveGameManager.instance) {
            var saveFile = SaveGameManager.instance.saveFileData;
            saveFile.fullScreen = !saveFile.fullScreen;
            fullScreen.text = "Fullscreen - " + (SaveGameManager.instance.saveFileData.fullScreen ? "On" : "Off");
            AudioManager.PlayClip(optionChangeSound, 1f, 1f, 128);
            // Going fullscreen uses the display's current resolution, while going windowed keeps
            // the present window size. The cursor is locked and hidden only in fullscreen.
            var resolution = Screen.currentResolution;
            if(saveFile.fullScreen) {
                Screen.SetResolution(resolution.width, resolution.height, true);
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            } else {
                Screen.SetResolution(Screen.width, Screen.height, false);
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            _saveOnExit = true;
        }
    }

    public void ToggleVsync() {
        if(SaveGameManager.instance) {
            var saveFile = SaveGameManager.instance.saveFileData;
            saveFile.vSync = !saveFile.vSync;
            vSync.text = "VSync - " + (SaveGameManager.instance.saveFileData.vSync ? "On" : "Off");
            AudioManager.PlayClip(optionChangeSound, 1f, 1f, 128);
            if(saveFile.vSync) {
                // With VSync on, the frame rate is capped at 60 and synced to every vertical
                // blank. With it off, -1 restores the platform's default frame rate.
                Application.targetFrameRate = 60;
                QualitySettings.vSyncCount = 1;
            } else {
                Application.targetFrameRate = -1;
                QualitySettings.vSyncCount = 0;
            }
            _saveOnExit = true;
        }
    }
}
