/*
 * Singleton camera that shows the game on a render plane and runs screen transitions through that
 * plane's Animator. The static helpers do nothing while no instance exists, except KentSequence,
 * which assumes one. Each frame it fits the orthographic size to a 16:9 frame. SetMainCamera
 * copies the stored render quality onto the main camera.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;
using Selmenex.UI;

namespace Selmenex.Utilities
{
    public class RenderCamera : MonoBehaviour
    {
        /// <summary>
        /// The first instance wins, and later copies destroy themselves in Awake.
        /// </summary>
        public static RenderCamera instance;

        /// <summary>
        /// Actual render animator/plane script
        /// </summary>
        [SerializeField]
        private Animator _anim;

        public GameObject lightPlane;

        /// <summary>
        /// Fetched from the Animator's GameObject on every read, so that object must have a
        /// MeshRenderer.
        /// </summary>
        public MeshRenderer renderPlane => _anim.GetComponent<MeshRenderer>();


        [SerializeField]
        private Transform _renderPlane;

        private Camera _camera;

        [SerializeField]
        private float safetyBuffer = 0.0001f;
        [SerializeField]
        private float sixteenByNineSize = 0.999f;

        [SerializeField]
        private AnimationCurve _zoomCurve;

        private TargetCamera _mainCamera;

        private RenderQuality _renderQuality;

        public Material renderNormal;

        public Material render2X;


        /// <summary>
        /// Copies this object's render quality onto the camera's SetRenderQuality component, which
        /// must be present.
        /// </summary>
        public void SetMainCamera(TargetCamera tc)
        {
            _mainCamera = tc;
            UpdateCameraQuality();
        }

        private Vector3 _renderPlaneSize;

        private void Awake()
        {
            if (instance)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;

            // Records the plane's base scale before any zoom, so zoom levels are relative to it:
            // level 2 doubles this scale.
            _renderPlaneSize = _renderPlane.localScale;

            SceneManager.sceneLoaded += OnSceneLoaded;
            // This runs after instance is set, because ForceHide does nothing without one. The
            // plane starts fully faded out.
            ForceHide();
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // Every scene except MechaKent_ChaseStart hides the plane's renderer, then shows it
            // again after one frame and an end-of-frame wait.
            if (scene.name != "MechaKent_ChaseStart")
            {
                _renderPlane.GetComponent<Renderer>().enabled = false;
                StartCoroutine(WaitReEnable(scene.name));
            }
        }

        IEnumerator WaitReEnable(string sceneName)
        {
            yield return null;
            yield return new WaitForEndOfFrame();

            _renderPlane.GetComponent<Renderer>().enabled = true;
        }

        private void Start()
        {
            _renderPlane.gameObject.SetActive(true);
        }

        public static void FadeIn()
        {
            Transition(TransitionType.Fade, TransitionDirection.In);
        }

        public static void FadeOut()
        {
            Transition(TransitionType.Fade, TransitionDirection.Out);
        }

        public static void WhiteOut()
        {
            if(instance){
                instance._anim.Play("WhiteOut");
            }
        }

        public static void KentSequence(){
            instance._anim.Play("Render_ZoomToMonitor",0,0f);
            instance._anim.StartPlayback();
            instance._anim.speed = 1f;
        }

        public static void Transition(TransitionType type, TransitionDirection direction, bool allowLoadingAnim = true)
        {
            if (instance)
            {
                // An unknown type leaves this empty, so the state name becomes just In or Out.
                string transitionName = "";
                switch (type)
                {
                    case TransitionType.Fade:
                        transitionName = "Fade";
                        break;
                    case TransitionType.Steps:
                        transitionName = "Transition_Step";
                        break;
                    default:
                        break;
                }


                // For example, Steps with In plays Transition_StepIn, and Fade with Out plays
                // FadeOut.
                transitionName += (direction == TransitionDirection.In) ? "In" : "Out";

                instance._anim.Play(transitionName, 0, 0);
                instance._anim.StartPlayback();
                instance._anim.speed = 1f;

                // Passes true to ShowLoading when fading out and false when fading in, unless
                // allowLoadingAnim is false.
                if (allowLoadingAnim)
                    UIManager.ShowLoading(direction == TransitionDirection.Out);
            }
        }

        public static void Zoom(float time = 1f, float level = 1f)
        {
            if (instance)
            {
                instance.StartZoom(time, level);
            }
        }

        public static void ForceShow()
        {
            if (instance)
            {
                // Jumps straight to the end of FadeIn at normalized time 1 instead of playing the
                // clip through.
                instance._anim.Play("FadeIn", 0, 1f);
                instance._anim.StartPlayback();
            }
        }

        public static void ForceHide()
        {
            if (instance)
            {
                instance._anim.Play("FadeOut", 0, 1f);
                instance._anim.StartPlayback();
            }
        }

        private void Update()
        {
            if (!_camera)
                _camera = GetComponent<Camera>();

            float targetAspectRatio = 16f / 9f;
            // At 1920x1080 the ratio is about 0.9999, giving a size of 0.49995. At 1024x768 it is
            // about 1.333, so the view grows taller to fit the width. On wider screens,
            // sixteenByNineSize holds the size at 0.4995.
            _camera.orthographicSize = 0.5f * Mathf.Max(sixteenByNineSize,targetAspectRatio / (((float)Screen.width * (1.0f + safetyBuffer)) / (float)Screen.height));
        }

        private void UpdateCameraQuality()
        {
            if (_mainCamera)
            {
                _mainCamera.GetComponent<SetRenderQuality>().quality = _renderQuality;
            }
        }

        private void StartZoom(float time, float size)
        {
            StartCoroutine(ZoomSequence(time, size));
        }

        private IEnumerator ZoomSequence(float time, float zoomSize = 1f)
        {
            float timer = 0f;

            Vector3 start = _renderPlane.localScale;
            // The target is relative to the scale recorded in Awake, not the current scale, so
            // successive zooms don't compound.
            Vector3 target = _renderPlaneSize * zoomSize;

            while (timer < time)
            {
                // Unscaled time keeps zooms running when Time.timeScale is 0.
                timer += Time.unscaledDeltaTime;

                // With a time of 0 or less the loop never runs and the scale stays as it is. On
                // the last frame the curve may be sampled slightly past 1.
                float t = _zoomCurve.Evaluate(timer / time);

                _renderPlane.localScale = Vector3.Lerp(start, target, t);

                yield return null;
            }
        }

        public void SetMaterial(bool twoX)
        {
            if (!instance)
                return;

            if (twoX)
                renderPlane.material = instance.render2X;
            else
                renderPlane.material = instance.renderNormal;
        }
    }
}
