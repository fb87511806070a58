// Stands in for UnityEngine.Camera, CameraClearFlags, Screen, Resolution, QualitySettings, Cursor and CursorLockMode (orthographic maths; settings hold their values).
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3 }

    /// <summary>
    /// Every projection here uses orthographic maths; Unity's perspective cameras project
    /// differently.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        // The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled)
                    {
                        if (c.CompareTag("MainCamera")) return c;
                        // Unity returns null when no enabled camera carries the tag; this stub
                        // falls back to the first enabled one.
                        if (first == null) first = c;
                    }
                return first;
            }
        }

        float pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // Camera-local offset of a viewport point (0..1 across the view, z along the view).
        Vector3 ViewportToLocal(Vector3 v) => new Vector3((v.x - 0.5f) * 2f * orthographicSize * pixelWidth / pixelHeight, (v.y - 0.5f) * 2f * orthographicSize, v.z);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(l.x / (2f * orthographicSize * pixelWidth / pixelHeight) + 0.5f, l.y / (2f * orthographicSize) + 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var v = new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
            return transform.position + transform.rotation * ViewportToLocal(v);
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// Always 1920 by 1080, even after SetResolution; Unity reports the display's current mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
