/*
 * Drives a mirrored copy of the player that copies the real player's state every frame. Awake
 * repeats part of the player setup itself without calling the base, and leaves input and physics
 * disabled. Each Update first syncs from Player.instance, then runs the normal player update with
 * the horizontal input negated. What is shown is a separate renderer, whose sprite is swapped for
 * the counterpart of the real animation frame.
 */
using UnityEngine;
using Rewired;
using System.Collections;

namespace Selmenex
{
    public class FakeSELMENEX : Player
    {
        public SpriteRenderer fakeSprite;
        /// <summary>
        /// Parallel arrays: a player sprite at index i is shown as the fake sprite at the same
        /// index.
        /// </summary>
        public Sprite[] playerSprites;
        public Sprite[] fakeSprites;

        protected override void Awake()
        {
            // Reads the system player rather than a gameplay player.
            controller = ReInput.players.GetSystemPlayer();
            rb = GetComponent<Rigidbody2D>();
            collider = GetComponent<Collider2D>();
            _anim = GetComponent<Animator>();
            _sprite = GetComponent<SpriteRenderer>();
            _collisionMask = LayerMask.GetMask("Default", "Static", "PlayerOnly", "Triggers", "EnemyIgnore");
            _weaponLocal = _weapon.transform.localPosition;

            DisableInput();
            DisablePhysics(false);

            var activeSlot = SaveGameManager.activeSlot;

            if (activeSlot != null)
            {
                allowDoubleJump = activeSlot.allowDoubleJump;
                allowGroundPound = activeSlot.allowGroundPound;
                allowSideDash = activeSlot.allowSideDash;
                allowRocketBoost = activeSlot.allowRocketBoost;
                // Example: 3 installed modules give 12 + 3 * 4 = 24 health; Start replaces this
                // with the real player's maximum.
                maxHealth = (12 + (activeSlot.healthModulesInstalled * 4));
                health = maxHealth;
            }
            SyncWeapons();
        }

        protected override void Start()
        {
            // Registers OnQuarterNote with the music manager to run on quarter-note beats.
            MusicManager.AddCallback(new MusicCallback(OnQuarterNote, Note.QuarterNote, new int[1]));
            SetFacing(false);
            maxHealth = Player.instance.maxHealth;
            health = maxHealth;
        }

        protected override void Update()
        {
            SyncWithRealPlayer();

            base.Update();
        }

        protected override void StartSpecialIdle()
        {
            return;
        }

        protected override void GetAxis()
        {
            base.GetAxis();
            // Negating the axis mirrors movement input relative to the real player.
            _horiz = -_horiz;
        }

        public override void EnableSprite()
        {
            base.DisableSprite();
            fakeSprite.enabled = true;
        }

        public override void DisableSprite()
        {
            base.DisableSprite();
            fakeSprite.enabled = false;
        }

        public void SyncWithRealPlayer()
        {
            Player p = Player.instance;

            // Kills the copy once, when the real player dies; the health check stops this from
            // repeating every frame.
            if(p.health <= 0 && health > 0)
            {
                Damage(9999, DamageType.Generic);
                fakeSprite.enabled = false;
            }

            enableInput = p.enableInput;
            rb.isKinematic = p.rb.isKinematic;
            collider.enabled = p.collider.enabled;
            allowDoubleJump = p.allowDoubleJump;
            doubleJumpUpgraded = p.doubleJumpUpgraded;
            allowGroundPound = p.allowGroundPound;
            groundPoundUpgraded = p.groundPoundUpgraded;
            allowSideDash = p.allowSideDash;
            sideDashUpgraded = p.sideDashUpgraded;

            // Mirrors the real player's horizontal input, and clears the walking animation flag
            // when there is none.
            _horiz = -p.horiz;
            if (_horiz == 0)
            {
                _anim.SetBool("MovingHoriz", false);
            }

            Sprite currentSprite = _sprite.sprite;
            // Matches the current animation frame by sprite name. Setting i to the length ends the
            // loop at the first match, and with no match the fake keeps its previous sprite.
            for (int i = 0; i < playerSprites.Length; i++)
            {
                if (currentSprite.name == playerSprites[i].name)
                {
                    fakeSprite.sprite = fakeSprites[i];
                    i = playerSprites.Length;
                }
            }
            fakeSprite.flipX = _sprite.flipX;
            fakeSprite.color = _sprite.color;
        }

        /// <summary>
        /// Does nothing, so vibration requests from the copy have no effect.
        /// </summary>
        protected override IEnumerator Vibrate(float lAmount, float rAmount, float duration, float delay = 0)
        {
            yield break;
        }
    }
}
