/*
 * The way a transition runs, In (0) or Out (1); an unset field reads In.
 */
namespace Selmenex.Utilities
{
    public enum TransitionDirection
    {
        In,
        Out
    }
}
