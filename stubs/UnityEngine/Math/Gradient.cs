// Stands in for UnityEngine.Gradient and UnityEngine.GradientAlphaKey (colour gradient data; only alpha keys are used).
namespace UnityEngine
{
    public struct GradientAlphaKey
    {
        public float alpha, time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientAlphaKey[] alphaKeys { get; set; } = new GradientAlphaKey[0];
    }
}
