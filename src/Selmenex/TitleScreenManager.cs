/*
 * Runs the title screen on top of a demo level. It loads demoScene additively, and when that scene
 * reports loaded it unsubscribes, shows the title UI, and three seconds later starts the title
 * music and fades in. Update first picks up the camera and player instances on separate frames. It
 * then walks the player right and left for _moveTime seconds each, in a four-state loop that fades
 * out, teleports and fades back in between legs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Selmenex.Utilities;

namespace Selmenex
{
    public class TitleScreenManager : MonoBehaviour
    {
        public string demoScene = "Level_1-1";
        private TargetCamera _cam;
        private Player _selmenex;
        private DemoState _demoState;
        private float _moveTimer;
        private float _moveSpeed = 1, _moveTime = 20.0f, _fadeTime = 1.0f;
        private Vector3 _defaultPos, _secondaryPos, _camDefault;

        void Start()
        {
            MusicManager.Stop();
            SceneManager.LoadSceneAsync(demoScene, LoadSceneMode.Additive);
            // The handler is subscribed right after the asynchronous load starts; the load
            // finishes on a later frame, so the event isn't missed.
            SceneManager.sceneLoaded += ShowAnimation;
        }

        void ShowAnimation(Scene scene, LoadSceneMode mode)
        {
            // Other scene loads are ignored, and the handler unsubscribes only once the demo scene
            // arrives additively.
            if(scene.name == demoScene && mode == LoadSceneMode.Additive)
            {
                UI.UIManager.ClearDepthOnly();
                SceneManager.sceneLoaded -= ShowAnimation;
                // The coroutine is started by name, so this string must match the method name.
                StartCoroutine("AnimSequence");
            }
        }

        IEnumerator AnimSequence()
        {
            UI.UIManager.ShowTitleScreen(true);
            yield return new WaitForSeconds(3f);
            MusicManager.Play(MusicTrack.Title, true);
            RenderCamera.FadeIn();
        }

        void Update()
        {
            // The camera and player are read from singletons that may not exist yet. Each is
            // fetched on its own frame, and movement begins only once both are present.
            if (!_cam)
            {
                _cam = TargetCamera.instance;
                return;
            }

            if (!_selmenex)
            {
                _selmenex = Player.instance;
                if (_selmenex)
                {
                    // The player is lifted 3 units before positions are captured. The left-walking
                    // leg starts 25 units right and 15 units up from that point.
                    _selmenex.transform.position += Vector3.up * 3.0f;
                    _defaultPos = _selmenex.transform.position;
                    _secondaryPos = _defaultPos + new Vector3(25.0f, 15.0f, 0.0f);
                    _camDefault = _cam.transform.position;
                    _cam.moveWindowSize = Vector2.zero;
                    _cam.moveWindowOffset = Vector2.zero;
                    _cam.followDistance = Vector2.zero;
                }
                return;
            }
                

            // Walking speed is 1 unit per second, so a 20 s leg covers about 20 units.
            Vector3 move = new Vector2(Time.deltaTime * _moveSpeed, 0.0f);
            _moveTimer += Time.deltaTime;
            // The timer runs in every state: walking legs last _moveTime (20 s) and fades last
            // _fadeTime (1 s).
            switch (_demoState)
            {
                case DemoState.movingRight:
                    {
                        if(_moveTimer > _moveTime)
                        {
                            _moveTimer = 0.0f;
                            RenderCamera.FadeOut();
                            _demoState = DemoState.movingRightFade;
                        }
                        break;
                    }
                case DemoState.movingLeft:
                    {
                        // Reversing here makes the player walk left during this leg.
                        move *= -1.0f;
                        if (_moveTimer > _moveTime)
                        {
                            _moveTimer = 0.0f;
                            RenderCamera.FadeOut();
                            _demoState = DemoState.movingLeftFade;
                        }
                        break;
                    }
                case DemoState.movingRightFade:
                    {
                        if(_moveTimer > _fadeTime)
                        {
                            _moveTimer = 0.0f;
                            // The right-leg fade teleports the player to _secondaryPos and leaves
                            // the camera where it is. Only the left-leg fade also resets the
                            // camera.
                            _selmenex.transform.position = _secondaryPos;
                            RenderCamera.FadeIn();
                            _demoState = DemoState.movingLeft;
                        }
                        break;
                    }
                case DemoState.movingLeftFade:
                    {
                        // The player keeps walking left while the screen fades out.
                        move *= -1.0f;
                        if (_moveTimer > _fadeTime)
                        {
                            _moveTimer = 0.0f;
                            _selmenex.transform.position = _defaultPos;
                            _cam.transform.position = _camDefault;
                            RenderCamera.FadeIn();
                            _demoState = DemoState.movingRight;
                        }
                        break;
                    }
                default: break;
            }
            _selmenex.transform.position += move;
        }

        enum DemoState
        {
            movingRight, movingRightFade, movingLeft, movingLeftFade
        }
    }
}
