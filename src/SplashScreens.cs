/*
 * Runs the intro as a coroutine: removes madeWithUnity, waits for Unity's built-in splash screen
 * to finish, pads that to at least half a second, plays the two videos one after the other, then
 * loads the "TitleScreen" scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class SplashScreens : MonoBehaviour
{
    public VideoPlayer fenrorel;
    public VideoPlayer morningstar;
    public GameObject madeWithUnity;
    IEnumerator Start()
    {
        Destroy(madeWithUnity);
        var t = 0f;
        while (!SplashScreen.isFinished)
        {
            t += Time.unscaledDeltaTime;
            yield return null;
        }

        // Pads the wait to half a second in total, e.g. a splash that took 0.2 s adds 0.3 s more;
        // longer splashes add nothing.
        var delay = 0.5f - t;
        if(delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        fenrorel.gameObject.SetActive(true);
        // The one-second wait comes before polling isPlaying so the loop does not end before
        // playback has started.
        yield return new WaitForSeconds(1f);
        while (fenrorel.isPlaying)
        {
            yield return null;
        }
        fenrorel.gameObject.SetActive(false);

        morningstar.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        
        while(morningstar.isPlaying)
        {
            yield return null;
        }
        morningstar.gameObject.SetActive(false);

        if (madeWithUnity) madeWithUnity.SetActive(false);
        SceneManager.LoadScene("TitleScreen");
    }
}
