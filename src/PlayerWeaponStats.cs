/*
 * Serializable weapon stats that add firing rate, speed, scale and spread ranges to projectile
 * stats. MatchOther copies the base fields and then, if the source is also a weapon stat, copies
 * these too.
 */
using UnityEngine;

[System.Serializable]
public class PlayerWeaponStats : ProjectileStats
{
    public int order;
    public float maxShotDelay;
    public float minShotDelay;
    public float minSpeed;
    public float maxSpeed;
    public float minScale = 1f;
    public float maxScale = 2f;
    /// <summary>
    /// The Range attributes only limit inspector input; values set from code are not clamped.
    /// </summary>
    [Range(1, 99)]
    public int arcShots = 1;
    [Range(0, 360)]
    public float fireArc;

    public override void MatchOther(ProjectileStats stats)
    {
        base.MatchOther(stats);
        PlayerWeaponStats pStats = stats as PlayerWeaponStats;
        // When the source is a plain ProjectileStats, only the base fields are copied and these
        // keep their current values.
        if (pStats != null)
        {
            order = pStats.order;
            minShotDelay = pStats.minShotDelay;
            maxShotDelay = pStats.maxShotDelay;
            minSpeed = pStats.minSpeed;
            maxSpeed = pStats.maxSpeed;
            minScale = pStats.minScale;
            maxScale = pStats.maxScale;
            arcShots = pStats.arcShots;
            fireArc = pStats.fireArc;
        }
    }
}
