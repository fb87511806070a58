/*
 * Two transition styles, Fade (0) or Steps (1); an unset field reads Fade.
 */
namespace Selmenex.Utilities
{
    public enum TransitionType
    {
        Fade,
        Steps
    }
}
