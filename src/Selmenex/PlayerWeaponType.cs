/*
 * The player's weapon kinds. Default is 0, so an unset field reads Default.
 */
namespace Selmenex
{
    public enum PlayerWeaponType
    {
        Default,
        Burst,
        Grenade,
        Rocket
    }
}
