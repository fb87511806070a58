/*
 * Starts new game plus: it disables player input, fades out the picture and the music, waits 1.5 s
 * of unscaled time so the wait isn't affected by time scale, and then calls the save manager.
 */
using System.Collections;
using UnityEngine;
using Selmenex.Utilities;

namespace Selmenex
{
    public class TimeMachine : MonoBehaviour
    {
        public void StartNewGamePlus()
        {
            StartCoroutine(NGPRoutine());
        }

        IEnumerator NGPRoutine()
        {
            Player.instance.DisableInput();
            RenderCamera.FadeOut();
            MusicManager.FadeOut(true);
            yield return new WaitForSecondsRealtime(1.5f);
            SaveGameManager.instance.NewGamePlus();
        }
    }
}
