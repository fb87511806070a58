/*
 * Who fired a projectile. Player is 0, so an unset value reads Player.
 */
namespace Selmenex
{
    public enum ProjectileSource
    {
        Player,
        Enemy
    }
}
