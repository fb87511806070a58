using System;
using UnityEngine;

/// <summary>
/// Unity ProjectileStats: Contains data about how a projectile should behave
/// </summary>
[Serializable]
public class ProjectileStats {
	/// <summary>
	/// Team for projectiles to damage
	/// </summary>
	public Selmenex.ProjectileSource team;
	/// <summary>
	/// Damage to deal with this projectile
	/// </summary>
	public float damage = 1;
	/// <summary>
	/// Speed this projectile should travel at
	/// </summary>
	public float speed = 8;
	/// <summary>
	/// Life span in seconds
	/// </summary>
	public float lifeSpan = 10;
	/// <summary>
	/// Scale of projectile
	/// </summary>
	public float scale = 1;

	public SimpleAnimation animation;
	public DamageType damageType;
	public float gravity;
	public float acceleration;
	public float sin;
	public int penetration;
	/// <summary>
	/// Object to spawn when the projectile hits something (possibly other than a hitbox)
	/// </summary>
	public GameObject spawnOnHit;

	/// <summary>
	/// Default Constructor
	/// </summary>
	public ProjectileStats() {
	}
	/// <summary>
	/// Copy Constructor
	/// </summary>
	/// <param name="stats">Stats to copy</param>
	public ProjectileStats(ProjectileStats stats) {
		// Goes through the virtual MatchOther, so a subclass override runs before the subclass
		// constructor body. A null stats throws NullReferenceException on the first field read.
		MatchOther(stats);
	}

	/// <summary>
	/// Set the values of this object to match another object
	/// </summary>
	/// <param name="stats">Object to match</param>
	public virtual void MatchOther(ProjectileStats stats) {
		// Copies every field from stats.
		this.team = stats.team;
		this.damage = stats.damage;
		this.speed = stats.speed;
		this.lifeSpan = stats.lifeSpan;
		this.scale = stats.scale;
		this.gravity = stats.gravity;
		this.acceleration = stats.acceleration;
		this.spawnOnHit = stats.spawnOnHit;
		this.animation = stats.animation;
		this.damageType = stats.damageType;
		this.sin = stats.sin;
		this.penetration = stats.penetration;
	}
}
