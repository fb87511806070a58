/*
 * Two render modes. PixelPerfect is 0, the default of a new field.
 */
namespace Selmenex.Utilities
{
    public enum RenderQuality
    {
        PixelPerfect,
        Filtered
    }
}
