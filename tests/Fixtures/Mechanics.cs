// Fixtures of the level-mechanics, hazard, enemy and boss jobs (J31-J35): bodies as a scene places them and lookups.
using System;
using System.Linq;
using Selmenex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Mechanics
{
    /// <summary>Services and a new game in slot 0, then scene "Level_id" (first in the build order: a level without intro card
    /// holding content); runs until the player has control.</summary>
    public static Player Enter(string levelId = "1-1", Action<Transform> content = null)
    {
        var scene = "Level_" + levelId;
        EngineHost.RegisterScene(scene, () => Scenes.Level(levelId, l => { l.GetComponent<Level>().noIntro = true; content?.Invoke(l); }));
        EngineHost.SetBuildOrder(scene);
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        SceneManager.LoadScene(scene);
        EngineHost.Run(0.25f);
        return Player.instance;
    }

    /// <summary>An object at (x, y) with a box collider (a trigger unless solid), under parent.</summary>
    public static GameObject Box(string name, Transform parent, float x, float y, float w = 1, float h = 1, bool trigger = true)
    {
        var g = new GameObject(name);
        if (parent) g.transform.SetParent(parent, false);
        g.transform.position = new Vector3(x, y);
        var c = g.AddComponent<BoxCollider2D>();
        c.size = new Vector2(w, h);
        c.isTrigger = trigger;
        return g;
    }

    /// <summary>A prefab: an object under an inactive holder, so it wakes only as a clone.</summary>
    public static GameObject Prefab(string name)
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var g = new GameObject(name);
        g.transform.SetParent(holder.transform, false);
        return g;
    }

    /// <summary>A closed gate of two halves with colliders, 2 units tall, at (x, 0).</summary>
    public static Gate Gate(Transform level, float x = 0)
    {
        var g = new GameObject("Gate");
        g.SetActive(false);
        g.transform.SetParent(level, false);
        g.transform.position = new Vector3(x, 0);
        var gate = g.AddComponent<Gate>();
        gate.gatePos = Box("Top", g.transform, x, 0, 1, 1, false).AddComponent<SpriteRenderer>();
        gate.gateNeg = Box("Bottom", g.transform, x, 0, 1, 1, false).AddComponent<SpriteRenderer>();
        g.SetActive(true);
        return gate;
    }

    /// <summary>The active object of that name in the loaded scenes, or null.</summary>
    public static GameObject Named(string name) =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    /// <summary>Unity's physics telling target that the player's body entered its trigger.</summary>
    public static void PlayerEnters(GameObject target, float x, float y = 0)
    {
        Player.instance.transform.position = new Vector3(x, y);
        EngineHost.Send(target, "OnTriggerEnter2D", Player.instance.collider);
    }

    /// <summary>A one-frame animation asset.</summary>
    public static SimpleAnimation Anim(string name, float fps = 12)
    {
        var a = ScriptableObject.CreateInstance<SimpleAnimation>();
        a.name = name;
        a.fps = fps;
        a.sprites = new[] { Scenes.Blank(name) };
        return a;
    }

    /// <summary>Unity's physics telling every shot in flight that it entered target's collider.</summary>
    public static void ShotsHit(Component target)
    {
        foreach (var p in Object.FindObjectsOfType<Projectile>())
            if (p.gameObject.activeSelf) EngineHost.Send(p.gameObject, "OnTriggerEnter2D", target.GetComponent<Collider2D>());
    }
}
