/*
 * Plays the skip version of the intro when the saved HasBeatenDrKent flag is true, otherwise the
 * full intro.
 */
using UnityEngine;

namespace Selmenex {
    public class KENTSceneManager : MonoBehaviour {

        public Cutscene KentIntro;
        public Cutscene KentIntroSkip;

        public void PlayAppropriateCutscene()
        {
            if(SaveGameManager.GetBool("HasBeatenDrKent"))
            {
                KentIntroSkip.Play();
                return;
            }

            KentIntro.Play();
        }
    }
}
