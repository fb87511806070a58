/*
 * Runs the bad ending screen. Start calls RenderCamera.ForceHide, stops the music and hides the
 * HUD. A coroutine then fades in, grants the BadEnding achievement, waits for any button on the
 * system player, fades out and loads the splash screens scene.
 */
using Selmenex.Achievements;
using Selmenex.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;
using Selmenex.UI;

namespace Selmenex
{
    public class BadEndingManager : MonoBehaviour
    {
        Rewired.Player controller;

        private void Start()
        {
            RenderCamera.ForceHide();
            // The coroutine runs up to its first 2 s wait at once, so controller is set before the
            // button loop reads it.
            StartCoroutine(EndRoutine());
            controller = ReInput.players.GetSystemPlayer();
            MusicManager.Stop();
            UIManager.ShowHUD(false, true);
        }

        IEnumerator EndRoutine()
        {
            yield return new WaitForSeconds(2);
            RenderCamera.FadeIn();
            yield return new WaitForSeconds(1);
            AchievementManager.EarnAchievement(AchievementID.BadEnding);
            yield return new WaitForSeconds(1);

            while (!controller.GetAnyButton())
                yield return null;

            RenderCamera.Transition(TransitionType.Fade, TransitionDirection.Out, false);
            yield return new WaitForSeconds(1);

            SceneManager.LoadScene(Constants.scenes_SplashScreens);
        }
    }
}
