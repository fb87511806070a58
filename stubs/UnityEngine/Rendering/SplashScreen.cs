// Stands in for UnityEngine.Rendering.SplashScreen: there is no engine splash here, so it is always finished.
namespace UnityEngine.Rendering
{
    public class SplashScreen
    {
        public static bool isFinished { get { return true; } }
    }
}
