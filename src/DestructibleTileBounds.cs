/*
 * A breakable tile. When damaged, it erases the tile under its own position from the owning
 * STETilemap, plays an optional sound, and destroys itself. Damage comes through IDamageable or
 * from its trigger. A projectile entering the trigger breaks it, and so does the player while
 * rocket boosting, side dashing or ground pounding.
 */
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;
using Selmenex;

[RequireComponent(typeof(BoxCollider2D))]
public class DestructibleTileBounds : MonoBehaviour, IDamageable
{
	[Header("Destructable Tile")]
	public STETilemap tilemap;

	public BoxCollider2D trigger;

	public AudioClip audioClip;

	// Use this for initialization
	protected void Start ()
	{
		if (!tilemap)
		{
			// Falls back to the nearest STETilemap in the parent chain when none is assigned.
			tilemap = transform.GetComponentInParent<STETilemap>();
			if (!tilemap)
			{
				Debug.LogError("DESTRUCTABLE BOUNDS FOUND NO TILEMAP!");
			}
		}
	}
	
	public void Damage(float amount, DamageType damageType)
	{
		// Destroy is deferred to the end of the frame, so the trigger is turned off first to stop
		// further trigger callbacks in the meantime.
		trigger.enabled = false;
		if(tilemap)
		{
			// Erase takes a tilemap-local position, so this object's world position is converted
			// into the tilemap's space.
			var position = (Vector2)tilemap.transform.InverseTransformPoint(transform.position);
			tilemap.Erase(position);
			tilemap.UpdateMesh();
			// Clearing the reference makes any repeat Damage call before destruction skip the
			// erase.
			tilemap = null;
		}
		if (audioClip)
		{
			AudioManager.PlayClipAtPoint(audioClip, transform.position);
		}
		Destroy(gameObject);
	}
	
	/// <summary>
	/// The invincibility flag does not apply to tiles, so this forwards to the two-argument
	/// overload.
	/// </summary>
	public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
	{
		Damage(amount, damageType);
	}

    protected void OnTriggerEnter2D(Collider2D other)
    {			
		if (!other.transform)
			return;
		
        var pp = Selmenex.Player.instance;
        // Only these player movement states break the tile by contact. Plain walking into it does
        // nothing.
        if (pp.rocketBoosting || pp.sideDashing || pp.IsGroundPounding)
        {
            if (other.transform == pp.transform)
            {
                Damage(1, DamageType.Flatten);
				// TileBreakHack is called for dashes and boosts but skipped for ground pounds.
				if (!pp.IsGroundPounding)
				pp.TileBreakHack();
            }
        }
		// Projectiles break the tile regardless of the player's state.
		var projectile = other.transform.GetComponent<Selmenex.Projectile>();
		if (projectile)
		{
		  Damage(1, DamageType.Flatten);
		}
    }
	
	/// <summary>
	/// Repeats the player check every frame, so a player already overlapping the trigger breaks the
	/// tile as soon as a qualifying move starts. Projectiles are only checked on entry.
	/// </summary>
	protected void OnTriggerStay2D(Collider2D other)
	{
		if (!other.transform)
			return;

		var pp = Selmenex.Player.instance;
		if (pp.rocketBoosting || pp.sideDashing || pp.IsGroundPounding)
		{
			if (other.transform == pp.transform)
			{
				Damage(1, DamageType.Flatten);
				if (!pp.IsGroundPounding)
					pp.TileBreakHack();
			}
		}
	}

    /// <summary>
    /// Explicit implementation that satisfies IDamageable with the component's own transform.
    /// </summary>
    Transform IDamageable.transform { get { return transform; } }

}
