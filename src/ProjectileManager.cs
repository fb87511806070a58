using System.Collections.Generic;
using System.Linq;
using Selmenex;
using UnityEngine;

/// <summary>
/// The scene's projectile pool: every shot reuses an inactive Projectile under this object, and
/// the pool grows by one when none is free. The last one to wake is the instance.
/// </summary>
public class ProjectileManager : MonoBehaviour
{
    public static ProjectileManager instance;

    public Projectile projectilePrefab;

    List<Projectile> _projectiles = new List<Projectile>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    Projectile GetProjectile()
    {
        Projectile projectile = (from p in _projectiles where p && !p.gameObject.activeSelf select p).FirstOrDefault();
        if (!projectile)
        {
            projectile = Instantiate(projectilePrefab, transform);
            _projectiles.Add(projectile);
        }
        return projectile;
    }

    public void Shoot(ProjectileStats stats, Vector3 origin, Vector3 direction)
    {
        GetProjectile().Shoot(stats, origin, direction);
    }

    /// <summary>
    /// shots projectiles fanned over arc degrees around direction. A full circle spaces them
    /// arc/shots apart so the first and last don't overlap; a smaller arc runs edge to edge.
    /// </summary>
    public void ArcShoot(ProjectileStats stats, Vector3 origin, Vector3 direction, int shots, float arc)
    {
        bool circle = arc >= 360f;
        float step = circle ? arc / shots : arc / (shots - 1);
        float angle = circle ? 0f : -arc * 0.5f;
        for (int i = 0; i < shots; i++, angle += step)
        {
            Shoot(stats, origin, Quaternion.AngleAxis(angle, Vector3.forward) * direction);
        }
    }

    /// <summary>
    /// Lobs a shot at stats.speed so that its fall (stats.gravity) lands it on target, on the lower
    /// of the two arcs. False, and nothing fired, when target is out of reach.
    /// </summary>
    public bool ProjectileMotionShoot(ProjectileStats stats, Vector3 origin, Vector3 target)
    {
        if (Ballistics.SolveBallisticArc(origin, stats.speed, target, stats.gravity, out Vector3 low, out Vector3 high) == 0)
        {
            return false;
        }
        Shoot(stats, origin, low);
        return true;
    }
}
