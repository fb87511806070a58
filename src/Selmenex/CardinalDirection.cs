/*
 * Four compass directions plus None, which is 0; invalid is another name for None.
 */
namespace Selmenex
{
    public enum CardinalDirection
    {
        None,
        North,
        East,
        South,
        West,
        invalid = None
    }
}
