// Stands in for UnityEngine.Application: play-mode flags, frame rate setting, data folder and Quit.
namespace UnityEngine
{
    public class Application
    {
        internal static bool quit;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath { get; internal set; }

        public static void Quit() { Debug.Log("Application.Quit"); quit = true; }
    }
}
