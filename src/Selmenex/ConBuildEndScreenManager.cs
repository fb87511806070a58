/*
 * Shows the end screen: hides the render camera at once, fades it in, holds ten seconds, fades
 * out, waits one second, then loads the splash screens scene.
 */
using System.Collections;
using Selmenex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Selmenex.Utilities;

namespace Selmenex
{
    public class ConBuildEndScreenManager : MonoBehaviour
    {
        private void Start()
        {
            RenderCamera.ForceHide();
            StartCoroutine(EndRoutine());
        }

        private IEnumerator EndRoutine()
        {
            RenderCamera.FadeIn();
            yield return new WaitForSeconds(10);
            RenderCamera.FadeOut();
            yield return new WaitForSeconds(1);
            SceneManager.LoadScene(Constants.scenes_SplashScreens);
        }
    }
}
