/*
 * Switches between pixel-perfect and filtered rendering. It points this camera and the UI camera
 * at the matching render texture, gives the RenderCamera plane the matching material and sets the
 * UI canvas scale. A change to quality is applied in the next Update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Selmenex.UI;
using Selmenex.UI.HUD;

namespace Selmenex.Utilities
{
    [RequireComponent(typeof(Camera))]
    public class SetRenderQuality : MonoBehaviour
    {
        public RenderQuality quality;

        [SerializeField]
        private Material _pixelPerfectMat;

        [SerializeField]
        private Material _filteredMat;

        [SerializeField]
        private RenderTexture _pixelPerfectTex;

        [SerializeField]
        private RenderTexture _filteredTex;

        /// <summary>
        /// Starts at the enum's zero value, so if quality also equals it at the start, SetQuality
        /// is not called until quality changes.
        /// </summary>
        private RenderQuality _cached;

        private void Update()
        {
            if (_cached != quality)
            {
                _cached = quality;
                SetQuality(_cached);
            }
        }

        private void SetQuality(RenderQuality q)
        {
            Camera cam = GetComponent<Camera>();

            // Needs RenderCamera.instance and UIManager.instance to exist whenever the value
            // changes. Any other value changes nothing.
            switch (q)
            {
                case RenderQuality.PixelPerfect:
                    cam.targetTexture = _pixelPerfectTex;
                    RenderCamera.instance.renderPlane.material = _pixelPerfectMat;
                    UIManager.instance.GetComponent<Camera>().targetTexture = _pixelPerfectTex;
                    UIManager.instance.canvasScaler.scaleFactor = 1f;
                    break;
                case RenderQuality.Filtered:
                    cam.targetTexture = _filteredTex;
                    RenderCamera.instance.renderPlane.material = _filteredMat;
                    UIManager.instance.GetComponent<Camera>().targetTexture = _filteredTex;
                    UIManager.instance.canvasScaler.scaleFactor = 5f;
                    break;
            }
        }
    }

}
