using System;
using System.Linq;
using Selmenex;
using Selmenex.UI;
using Selmenex.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A level scene as its scene file holds it: the Level (content added under it before it wakes), camera, projectile
/// pool (prefabs under an inactive holder), the player standing at (0,0) on a floor; Scenes.Services() (with the
/// LevelController) is built first when none is up yet, else the persistent one is kept.
/// </summary>
public static partial class Scenes
{
    public static Level Level(string levelId, Action<Transform> content = null)
    {
        if (!UIManager.instance) Services();
        Physics2D.queriesHitTriggers = false; // the project's physics setting: rays pass through trigger zones
        var prefabs = Inactive("Prefabs").transform;

        var cam = Inactive("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 2, -10);
        cam.AddComponent<Camera>().orthographicSize = 3.75f;
        var quality = cam.AddComponent<SetRenderQuality>();
        Set(quality, "_pixelPerfectTex", new RenderTexture(427, 240, 0));
        Set(quality, "_filteredTex", new RenderTexture(2135, 1200, 0));
        var targetCamera = cam.AddComponent<TargetCamera>();
        targetCamera.bounds = new Rect(-50, -20, 100, 40);

        var pool = Inactive("ProjectileManager").AddComponent<ProjectileManager>();
        pool.projectilePrefab = Child("Projectile", prefabs).AddComponent<Projectile>();
        pool.projectilePrefab.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
        var shape = pool.projectilePrefab.gameObject.AddComponent<PolygonCollider2D>();
        shape.isTrigger = true;
        shape.points = new[] { new Vector2(-0.1f, -0.1f), new Vector2(0.1f, 0.1f) };

        var player = LevelPlayer(prefabs);
        targetCamera.target = player.transform;

        var root = Inactive("Level");
        var level = root.AddComponent<Level>();
        level.levelId = levelId;
        var floor = Child("Floor", root.transform);
        floor.layer = LayerMask.NameToLayer("Static");
        floor.transform.position = new Vector3(0, -0.5f, 0);
        floor.AddComponent<BoxCollider2D>().size = new Vector2(100, 1);
        content?.Invoke(root.transform);

        foreach (var g in new Component[] { targetCamera, pool, player, level }) g.gameObject.SetActive(true);
        return level;
    }

    /// <summary>Registers the level's scene ("Level_" + id, last in the build order) and loads it, as an entrance does.</summary>
    public static void LoadLevel(string levelId, Action<Transform> content = null)
    {
        var scene = "Level_" + levelId;
        EngineHost.RegisterScene(scene, () => Level(levelId, content));
        EngineHost.SetBuildOrder(BuildOrder.Append(scene).ToArray());
        SceneManager.LoadScene(scene);
        EngineHost.Frame();
    }

    /// <summary>The player (left inactive) as the level scenes hold it: body, feet points, flipping part with the gun, and the four weapons' stats.</summary>
    public static Player LevelPlayer(Transform prefabs)
    {
        var g = Inactive("Selmenex");
        g.tag = "Player";
        g.layer = LayerMask.NameToLayer("Player");
        g.AddComponent<Rigidbody2D>().gravityScale = 3;
        var body = g.AddComponent<BoxCollider2D>();
        body.size = new Vector2(0.5f, 1.4f);
        body.offset = new Vector2(0, 0.7f);
        g.AddComponent<Animator>();
        g.AddComponent<SpriteRenderer>();
        g.AddComponent<AudioSource>();
        g.AddComponent<SFXSource>().soundEffects = Enum.GetNames(typeof(PlayerSFX)).Select(n => Clip(n, 0.5f)).ToArray();
        g.AddComponent<BoundsCheck>().collisionMask = LayerMask.GetMask("Default", "Static");
        var p = g.AddComponent<Player>();
        var flip = Child("Flip", g.transform);
        flip.transform.localRotation = Quaternion.Euler(0, 90, 0);
        flip.AddComponent<SpriteRenderer>();
        var gun = Child("Weapon", flip.transform);
        gun.transform.localPosition = new Vector3(0, 0.7f, 0.4f);
        Set(p, "_transformWhenFlipped", flip.transform);
        Set(p, "_weapon", gun.AddComponent<ProjectileWeapon>());
        Set(p, "_groundParticles", Child("GroundParticles", g.transform).AddComponent<ParticleSystem>());
        Set(p, "_sfxSource", g.GetComponent<SFXSource>());
        p.collisionPointL = Child("CollisionPointL", g.transform).transform;
        p.collisionPointL.localPosition = new Vector3(-0.2f, 0, 0);
        p.collisionPointR = Child("CollisionPointR", g.transform).transform;
        p.collisionPointR.localPosition = new Vector3(0.2f, 0, 0);
        p.shockWave = Child("ShockWave", prefabs).AddComponent<Rigidbody2D>();
        p.lavaSound = Clip("lava", 0.5f);
        p.shockSound = Clip("shock", 0.5f);
        p.defaultWeapon = Weapon(0, 0.3f, 0.15f, 12, 20, 0, 1);
        p.burstWeapon = Weapon(1, 0.5f, 0.3f, 10, 16, 30, 3);
        p.grenadeWeapon = Weapon(2, 0.6f, 0.4f, 8, 12, 0, 1);
        p.grenadeWeapon.gravity = 10;
        p.rocketWeapon = Weapon(3, 0.8f, 0.5f, 6, 14, 0, 1);
        return p;
    }

    static PlayerWeaponStats Weapon(int order, float maxDelay, float minDelay, float minSpeed, float maxSpeed, float arc, int shots)
    {
        return new PlayerWeaponStats { team = ProjectileSource.Player, order = order, maxShotDelay = maxDelay, minShotDelay = minDelay,
            minSpeed = minSpeed, maxSpeed = maxSpeed, fireArc = arc, arcShots = shots, lifeSpan = 1 };
    }
}
