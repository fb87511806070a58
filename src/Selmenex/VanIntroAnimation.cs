/*
 * Fades in on Start. Once FadeOut is called, it fades out and, 1.5 seconds later, starts loading
 * the tutorial scene asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Selmenex.Utilities;

namespace Selmenex
{
    public class VanIntroAnimation : MonoBehaviour
    {
        private float endTimer = 1.5f;
        private bool over;
        // Start is called before the first frame update
        void Start()
        {
            RenderCamera.FadeIn();
        }

        // Update is called once per frame
        void Update()
        {
            if (over)
            {
                endTimer -= Time.deltaTime;
                if (endTimer <= 0)
                {
                    SceneManager.LoadSceneAsync(Constants.scenes_Tutorial);
                    // Clearing over stops the countdown, so the load is requested only once.
                    over = false;
                }
            }
        }
        public void FadeIn()
        {
            RenderCamera.FadeIn();
        }
        public void FadeOut()
        {
            RenderCamera.FadeOut();

            over = true;
        }
    }
}
