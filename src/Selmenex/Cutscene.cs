/*
 * Holds one cutscene's flags and its ordered ScriptedEvent list. Play hands the cutscene to the
 * CutsceneController singleton, which reads these flags before, during and after running the
 * events.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    public class Cutscene : MonoBehaviour
    {
        public string id = "Cutscene";
        public string description = "N/A";
        public bool pauseGame = true;
        public bool disableInput = true;
        public bool enableInputOnFinish = true;
        public bool letterbox;
        public bool bypassCameraReset;
        public UnityEvent onComplete;
        public LevelCameraBounds onCompleteBounds;
        public ScriptedEvent[] events;

        public void Play ()
        {
            CutsceneController.instance.StartCutscene(this);
        }
    }
}
