/*
 * Enemy movement modes. StartLevel gives each enemy Target or Random, never None.
 */
namespace Robokent
{
    public enum RobokentMoveMode
    {
        None,
        Random,
        Target
    }
}
