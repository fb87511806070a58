/*
 * Covers shooting, weapon switching, damage and death in level 1-1 entered without an intro. Enter
 * takes one hook on the save slot and another on the level transform, which is used here to add a
 * breakable crate before the level starts. The tests check shot speed and height, and that a shot
 * hitting the crate removes both. They check the HUD weapon sprite and saved weapon index, burst
 * fire, the health bar through damage and respawn, halving and invincibility, the ground-pound
 * shield, the electric stick reversal and the weapon stats that upgrade levels give.
 */
using Selmenex;
using Selmenex.UI;
using Selmenex.UI.HUD;
using UnityEngine;
using Xunit;

public class J12_WeaponsDamageTests : GameTest
{
    static Player Enter(System.Action<SaveSlotData> save, System.Action<Transform> content = null)
    {
        Scenes.Services();
        SaveGameManager.instance.NewGame(0);
        save(SaveGameManager.activeSlot);
        Scenes.LoadLevel("1-1", l => { l.GetComponent<Level>().noIntro = true; content?.Invoke(l); });
        Frame(3);
        return Player.instance;
    }

    static Projectile[] Shots => Object.FindObjectsOfType<Projectile>();

    [Fact]
    public void WeaponsDamageAndDeath()
    {
        BoxCollider2D crate = null;
        var p = Enter(s => s.bools["Burst"] = true, l =>
        {
            var g = Obj("Crate", l);
            g.tag = "Breakable";
            g.transform.position = new Vector3(4, 0.5f, 0);
            g.AddComponent<Rigidbody2D>();
            crate = g.AddComponent<BoxCollider2D>();
            g.AddComponent<WoodCrate>();
        });
        Pad.Press("Fire");
        Frame();
        Pad.Release("Fire");
        // One press fires one default shot. It travels 12 units per second, so 1.2 in 0.1 s, at
        // height 0.7.
        var shot = Assert.Single(Shots);
        float x = shot.transform.position.x;
        Run(0.1f);
        Assert.Equal(x + 12 * 0.1f, shot.transform.position.x, 2);
        Assert.Equal(0.7f, shot.transform.position.y, 3);
        EngineHost.Send(shot.gameObject, "OnTriggerEnter2D", crate);
        Frame();
        // The crate compares equal to null once destroyed, and the shot is gone as well.
        Assert.True(crate == null);
        Assert.Empty(Shots);

        // With "Burst" unlocked, NextWeapon selects it at index 1. Its next shot after 0.5 s
        // produces three projectiles.
        Press("NextWeapon");
        var swap = Object.FindObjectOfType<WeaponSwapUI>();
        Assert.Equal(swap.weaponSprites[(int)PlayerWeaponType.Burst], swap.currentWeapon.sprite);
        Assert.Equal(1, SaveGameManager.activeSlot.currentWeaponIndex);
        Run(0.5f);
        Press("Fire");
        Assert.Equal(3, Shots.Length);

        var hearts = Object.FindObjectOfType<HealthBar>();
        // Health starts at 12 and the bar follows it. 4 damage leaves 8, and after 1 s a hit of 8
        // takes it to 0.
        Assert.Equal(12, hearts.Current);
        p.Damage(4, DamageType.Generic);
        Assert.Equal(8, p.health);
        Assert.Equal(8, hearts.Current);
        Run(1f);
        p.Damage(8, DamageType.Generic);
        Assert.Equal(0, hearts.Current);
        Run(0.6f);
        // 0.6 s after death the sprite and collider are off. 1.6 s later the old player object is
        // destroyed and a new one has 12 health.
        Assert.False(p.GetComponent<SpriteRenderer>().enabled);
        Assert.False(p.collider.enabled);
        Run(1.6f);
        Assert.True(p == null);
        Assert.Equal(12, Player.instance.health);
    }

    [Fact]
    public void HitsAreHalvedByTheChassisAndIgnoredWhileInvincibleExceptLava()
    {
        // With reinforcedChassis, a hit of 4 costs 2 and a second hit straight after is ignored.
        // Lava still gets through and costs 1. After 0.6 s a generic hit of 1 costs 1.
        var p = Enter(s => s.reinforcedChassis = true);
        p.Damage(4, DamageType.Generic);
        Assert.Equal(10, p.health);
        p.Damage(4, DamageType.Generic);
        Assert.Equal(10, p.health);
        p.Damage(1, DamageType.Lava);
        Assert.Equal(9, p.health);
        Run(0.6f);
        p.Damage(1, DamageType.Generic);
        Assert.Equal(8, p.health);
    }

    [Fact]
    public void GroundPoundShieldsAllHitsAndAShockReversesTheStick()
    {
        var p = Enter(s => s.allowGroundPound = true);
        p.transform.position = new Vector3(0, 3, 0);
        Pad.SetAxis("Vertical", -1);
        Frame();
        Assert.True(p.IsGroundPounding);
        // During a ground pound even lava does no damage.
        p.Damage(4, DamageType.Lava);
        Assert.Equal(12, p.health);
        Pad.SetAxis("Vertical", 0);
        p.transform.position = Vector3.zero;
        Frame();
        // An electric hit of 2 costs 2 and reverses the stick. Holding right pushes left after 0.3
        // s, and pushes right again by 0.8 s.
        p.Damage(2, DamageType.Electric);
        Assert.Equal(10, p.health);
        p.rb.velocity = Vector2.zero;
        Pad.SetAxis("Horizontal", 1);
        Run(0.3f);
        Assert.True(p.rb.velocity.x < 0);
        Run(0.5f);
        Assert.True(p.rb.velocity.x > 0);
    }

    [Fact]
    public void UpgradesSetTheShotAndWeaponsWrapAround()
    {
        var p = Enter(s =>
        {
            // Levels WeaponROF 5, WeaponSize 2 and WeaponSpeed 3 give shot delay 0.15, damage 1.6,
            // speed 16.8 and penetration 2.
            s.ints["WeaponROF"] = 5; s.ints["WeaponSize"] = 2; s.ints["WeaponSpeed"] = 3;
            s.bools["Burst"] = s.bools["Rocket"] = true;
        });
        Assert.Equal(0.15f, p.weapon.shotDelay, 3);
        Assert.Equal(1.6f, p.weapon.stats.damage, 3);
        Assert.Equal(16.8f, p.weapon.stats.speed, 3);
        Assert.Equal(2, p.weapon.stats.penetration);
        // PrevWeapon from index 0 wraps to the rocket at index 2, and NextWeapon from there wraps
        // back to the default weapon.
        Press("PrevWeapon");
        Assert.Same(p.rocketWeapon, p.weapon.stats);
        Assert.Equal(2, SaveGameManager.activeSlot.currentWeaponIndex);
        Press("NextWeapon");
        Assert.Same(p.defaultWeapon, p.weapon.stats);
    }
}
