/*
 * Sets up a monitor scene. The main camera renders into monitorTexture, the HUD is hidden, and of
 * the child cutscenes only the one for the current chapter stays active. The chapter number comes
 * from the first character of the level ID. The remaining public methods start that cutscene, hide
 * the player and level, and switch Kent's animation set.
 */
using UnityEngine;

namespace Selmenex
{
    public class KentMonitorCamera : MonoBehaviour
    {
        public Cutscene[] chapterEndCutscenes;
        
        public GameObject lightPlane;
        public NPC kent;
        public NPCGenericAnimationSet kentObserveAnims;
        public NPCGenericAnimationSet kentDefaultAnims;


        public RenderTexture monitorTexture;

        Cutscene _currentCutscene;
        string _currentLevelID;

        void Awake ()
        {
            // Without a current level there is no chapter to pick, so the object deactivates
            // itself and its Start does not run.
            if (!LevelController.instance || !LevelController.instance.currentLevel)
            {
                gameObject.SetActive(false);
            }
        }

        void Start ()
        {
            TargetCamera.instance.SetTargetTexture(monitorTexture);
            UI.UIManager.ShowHUD(false);

            _currentLevelID = LevelController.instance.currentLevelID;
            _currentCutscene = GetCurrentCutscene();

            // Every child cutscene other than the chosen one is deactivated.
            var cutscenes = GetComponentsInChildren<Cutscene>();
            foreach (var item in cutscenes)
            {
                item.gameObject.SetActive(item == _currentCutscene);
            }

            // The shared render camera's light plane is turned off, and this scene's own plane
            // follows the level's useLightPlane setting.
            Utilities.RenderCamera.instance.lightPlane.SetActive(false);
            lightPlane.SetActive(LevelController.instance.currentLevel.useLightPlane);

            MusicManager.FadeToTrack(MusicTrack.Intro);
        }

        void Update ()
        {

        }
        
        Cutscene GetCurrentCutscene ()
        {
            int levelNum;
            // Example: an ID beginning with "3" gives 3 and selects the third array entry, so the
            // array needs one cutscene per chapter, in order.
            int.TryParse(_currentLevelID.Substring(0, 1), out levelNum);

            return chapterEndCutscenes[levelNum - 1];
        }

        public void StartCutscene ()
        {
            _currentCutscene.Play();
        }

        public void DisablePlayer ()
        {
            Player.instance.gameObject.SetActive(false);
            // The level object is hidden along with the player.
            LevelController.instance.currentLevel.gameObject.SetActive(false);
        }

        public void SetKentObserving (bool observing = true)
        {
            if (observing)
            {
                kent.simpleAnimations = kentObserveAnims;
            }
            else
            {
                kent.simpleAnimations = kentDefaultAnims;
            }
        }
    }
}
