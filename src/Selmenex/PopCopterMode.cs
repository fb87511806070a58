/*
 * Two PopCopter modes. ToMaxY is 0, so an unset field reads ToMaxY.
 */
namespace Selmenex
{
    public enum PopCopterMode
    {
        ToMaxY,
        ToPlayerY
    }
}
