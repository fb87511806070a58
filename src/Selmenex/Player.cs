/*
 * Runs the player character. Each frame it reads Rewired input, then drives a Rigidbody2D in one
 * of two modes. The platforming mode covers walking, coyote-timed and air jumps, a double-tap side
 * dash, ground pound and a charged rocket boost. The shmup mode flies freely. Update runs
 * UpdateInput and then NormalUpdate or Shmupdate, and mirrors the resulting state into Animator
 * parameters and particle emission. LateUpdate samples the animator and sets gravity scale, and
 * FixedUpdate adds variable jump height and crush detection. SyncWithSave and SyncWeapons pull
 * abilities, health, weapon unlocks and upgrades from SaveGameManager; MatchCurrentWeapon pushes
 * the computed stats into the ProjectileWeapon. Damage, death, interaction and scripted sequences
 * run as coroutines that toggle enableInput and physics.
 */
using System.Collections;
using System.Collections.Generic;
using Selmenex.Enemies;
using Selmenex.UI;
using CreativeSpore.SuperTilemapEditor;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
    /// <summary>
    /// The player component, also exposed to other code as an IDamageable through the interface
    /// declared at the end of this file.
    /// </summary>
    public class Player : MonoBehaviour, IDamageable
    {
        /// <summary>
        /// Assigned in every Awake, so it refers to whichever Player woke last. Camera shake only
        /// runs for that object, and DisablePhysicsWhenGrounded waits on this object's grounded
        /// state rather than on its own.
        /// </summary>
        public static Player instance;

        /// <summary>
        /// Per-weapon stat assets. They are reached through the weaponStats dictionary, and
        /// MatchCurrentWeapon writes damage, scale, speed and penetration into them in place.
        /// </summary>
        [Header("Weapon Stats")]
        public PlayerWeaponStats defaultWeapon;
        public PlayerWeaponStats grenadeWeapon;
        public PlayerWeaponStats burstWeapon;
        public PlayerWeaponStats rocketWeapon;

        // Exposed variables
        public float health;
        /// <summary>
        /// Set to 12 plus 4 per installed health module by SyncWithSave. health is only clamped
        /// into 0..maxHealth inside UpdateUI, and only when a UIManager exists.
        /// </summary>
        public float maxHealth;
        /// <summary>
        /// Granted by the save slot or by new game plus. While false, the stick-toward-floor press
        /// in mid-air does nothing.
        /// </summary>
        public bool allowGroundPound;
        /// <summary>
        /// Doubles ground-pound body damage from 6 to 12 and makes OnLanded spawn shock waves.
        /// </summary>
        public bool groundPoundUpgraded;

        /// <summary>
        /// Lets jump presses count after the ground jump is spent, up to _maxJumps total jumps.
        /// </summary>
        public bool allowDoubleJump;
        /// <summary>
        /// Sets _maxJumps to 3 instead of 2 in SyncWithSave, which allows two air jumps instead of
        /// one.
        /// </summary>
        public bool doubleJumpUpgraded;

        /// <summary>
        /// Enables the double-tap dash in NormalUpdate.
        /// </summary>
        public bool allowSideDash;
        /// <summary>
        /// While dashing with this set, the body damage trigger is active and Damage ignores every
        /// type except lava and electric.
        /// </summary>
        public bool sideDashUpgraded;
        /// <summary>
        /// Enables the charge-and-launch rocket boost. Unlike the other abilities it has no
        /// upgraded flag.
        /// </summary>
        public bool allowRocketBoost;
        public ProjectileWeapon weapon { get { return _weapon; } }
        /// <summary>
        /// Left foot reference point. It is the origin for the ground rays in CheckGrounded and
        /// NormalizeSlope and for the _canJump re-arm ray; CheckNoJump uses only its height.
        /// </summary>
        public Transform collisionPointL;
        /// <summary>
        /// Right foot counterpart of collisionPointL. In CheckGrounded its hit is checked first
        /// when looking for a moving platform.
        /// </summary>
        public Transform collisionPointR;
        /// <summary>
        /// Optional prefab instantiated half a unit above the player by Explode.
        /// </summary>
        public GameObject explosion;
        /// <summary>
        /// Prefab instantiated in pairs by SpawnShockWaves after an upgraded ground pound lands.
        /// </summary>
        public Rigidbody2D shockWave;

        [SerializeField]
        private ParticleSystem _groundParticles;

        [SerializeField]
        private SFXSource _sfxSource;

        /// <summary>
        /// The weapon that fires. The Update wall check moves its local position, and
        /// MatchCurrentWeapon assigns its stats, shot delay and arc.
        /// </summary>
        [SerializeField]
        protected ProjectileWeapon _weapon;

        /// <summary>
        /// Child rotated to +90 or -90 degrees on Y by SetFacing. GetFacing reads it back, the
        /// weapon wall check measures from it, and GetSubSprites searches beneath it.
        /// </summary>
        [SerializeField]
        private Transform _transformWhenFlipped;

        public AudioClip lavaSound;
        public AudioClip shockSound;

        /// <summary>
        /// Emission is enabled while _groundPounding is true, via UpdateParticleSystems.
        /// </summary>
        [SerializeField]
        private ParticleSystem[] _groundPoundParticles;

        /// <summary>
        /// Shared by DoubleJumpRoutine and LavaRoutine. Each of them enables emission and disables
        /// it again when it finishes.
        /// </summary>
        [SerializeField]
        private ParticleSystem[] _doubleJumpParticles;

        /// <summary>
        /// Emission follows sideDashing each frame.
        /// </summary>
        [SerializeField]
        private ParticleSystem[] _sideDashParticles;

        /// <summary>
        /// Emission follows rocketBoosting each frame, including the whole of shmup mode.
        /// </summary>
        [SerializeField]
        private ParticleSystem[] _rocketBoostParticles;

        /// <summary>
        /// Pinged by the Select button in NormalUpdate, only when the chip locator is owned and the
        /// cooldown has run out.
        /// </summary>
        [SerializeField]
        private ChipRadar _chipRadar;

        /// <summary>
        /// EyeLightsRoutine switches on index 0 and flickers index 1, and skips the missing ones
        /// when the array is shorter.
        /// </summary>
        public GameObject[] lights;
        /// <summary>
        /// Damage trigger on the body. NormalUpdate sets its damage to 4 when a dash starts and to
        /// 6 or 12 when a pound starts. It keeps the object active only while pounding or during an
        /// upgraded dash.
        /// </summary>
        public DamageAnyTrigger bodyDamage;

        // Private variables
        protected Animator _anim;
        protected SpriteRenderer _sprite;
        /// <summary>
        /// Child renderers that share the main sprite's material name, so SetMaterial can recolour
        /// all of them together.
        /// </summary>
        private SpriteRenderer[] _subSprites;

        /// <summary>
        /// Recomputed by CheckGrounded each frame. Shmupdate forces it false, Jump clears it, and
        /// Walk may force it true.
        /// </summary>
        private bool _grounded;
        private bool _groundPounding;
        /// <summary>
        /// True for 0.1 seconds after a ground pound lands (JustGroundPounded), exposed through
        /// JustPounded.
        /// </summary>
        private bool _justPounded;

        /// <summary>
        /// Set and cleared by EnterTrigger and ExitTrigger. CheckInteractable uses it only when it
        /// is enabled and reports the player as present.
        /// </summary>
        private Interactable _activeInteractable;
        /// <summary>
        /// True while CheckInteractableRoutine or CheckNothingRoutine runs. GetAxis returns zero
        /// input during it, and jumping is blocked unless the running check is the check-nothing
        /// one.
        /// </summary>
        private bool _checkingInteractable;

        private readonly List<PlayerWeaponType> _allWeapons = new List<PlayerWeaponType>()
        {
            PlayerWeaponType.Default,
            PlayerWeaponType.Burst,
            PlayerWeaponType.Grenade,
            PlayerWeaponType.Rocket
        };
        /// <summary>
        /// Rebuilt by SyncWeapons. It always starts with Default, is kept sorted by each stats
        /// asset's order, and is indexed by _currentWeaponIndex.
        /// </summary>
        private List<PlayerWeaponType> _unlockedWeapons = new List<PlayerWeaponType>();
        /// <summary>
        /// Built lazily by the weaponStats getter from the four serialized assets.
        /// </summary>
        private Dictionary<PlayerWeaponType, PlayerWeaponStats> _weaponStats;

        /// <summary>
        /// Jumps used since the last landing. It is reset to 0 by OnLanded and spring contacts, set
        /// to 1 by RechargeDoubleJump and raised to 2 by a late first jump. A ground jump needs it
        /// at 0; air jumps need it below _maxJumps.
        /// </summary>
        private int _jumpCount;

        private bool _leftColliding;
        private bool _rightColliding;

        private bool _colliding;

        private bool _isDead;
        private bool _invincible;

        /// <summary>
        /// Set to 0.125 seconds by Jump and ScriptedJump and counted down in NormalUpdate. While
        /// positive, Jump does nothing and rocket boost charging cannot start.
        /// </summary>
        private float _jumpTimer;
        /// <summary>
        /// Grows while jump is pressed or held and drives automatic re-jumps. OnLanded and spring
        /// contacts snap any positive value to 0.125 so the held press can fire on the next
        /// grounded frame.
        /// </summary>
        private float _jumpHoldTimer;
        /// <summary>
        /// True from a jump until CheckGrounded reports ground. It keeps a rising player from
        /// counting as grounded and enables the FixedUpdate jump-hold boost.
        /// </summary>
        private bool _jumping;
        /// <summary>
        /// Set by ForceJump. While it is set, every grounded NormalUpdate launches a 15-unit
        /// scripted jump.
        /// </summary>
        private bool _forceJump;
        /// <summary>
        /// Total jumps allowed per airtime, counting the ground jump: 2 normally, 3 when double
        /// jump is upgraded.
        /// </summary>
        private int _maxJumps;

        /// <summary>
        /// Double-tap window. A first tap sets it to _sideDashInputTime (0.25 s), and a second tap
        /// in the same direction before it reaches zero starts the dash.
        /// </summary>
        private float _sideDashInputTimer;
        private float _sideDashInputTime = 0.25f;
        /// <summary>
        /// Dash time left for this airtime. OnLanded refills it to 0.4 s, and each frame of a held
        /// dash drains it; at zero the dash ends until the next landing.
        /// </summary>
        private float _sideDashDurationTimer;
        private float _sideDashDurationTime = 0.4f;
        /// <summary>
        /// Direction of the pending or current dash, +1 or -1, taken from the sign of the first
        /// tap.
        /// </summary>
        private int _sideDashDirection;
        /// <summary>
        /// Consecutive frames a dash has had zero horizontal velocity. Three such frames trigger
        /// the wall bounce.
        /// </summary>
        private int _sideDashIdleCount;
        /// <summary>
        /// While true, the Limit velocity step skips WallHack. IgnoreWallHack sets it after a dash
        /// ends.
        /// </summary>
        private bool _ignoreWallHack;

        /// <summary>
        /// True while grounded with the stick held toward the floor before launch. It blocks
        /// jumping, shooting and walking.
        /// </summary>
        private bool _rocketBoostCharging;
        private float _rocketBoostChargeTime = 0.5f;
        /// <summary>
        /// Accumulates while charging. Once it reaches 0.5 s, holding jump launches the boost.
        /// </summary>
        private float _rocketBoostChargeTimer;
        /// <summary>
        /// Frames of zero vertical velocity while boosting. A single frame is enough to cancel the
        /// boost with a knockback.
        /// </summary>
        private int _rocketBoostIdleCount;

        private float _chipRadarCooldown;
        /// <summary>
        /// Counted down in NormalUpdate. After each radar ping it is set back to
        /// _chipRadarCooldown.
        /// </summary>
        private float _chipRadarCooldownTimer;

        /// <summary>
        /// Dead-zoned horizontal input for this frame. UpdateInput zeroes it when the stick points
        /// down and negates it under reversed controls.
        /// </summary>
        protected float _horiz;
        private float _vert;
        /// <summary>
        /// Copied before GetAxis runs, so NormalUpdate can detect a fresh press (previous 0, now
        /// non-zero) for the dash double tap.
        /// </summary>
        protected float _previousHoriz;
        /// <summary>
        /// Previous vertical input. The ground pound only fires on the frame the vertical axis
        /// crosses the 0.75 threshold.
        /// </summary>
        private float _previousVert;
        /// <summary>
        /// Eight-way stick direction from GetStickDirection, read from raw axes without the dead
        /// zone.
        /// </summary>
        private StickDir _stickDir;

        private Vector2 _previousVelocity;
        /// <summary>
        /// Last absolute vertical speed above 0.001. OnLanded compares it with a gravity-based
        /// threshold to choose the landing effects.
        /// </summary>
        private float _lastNonZeroVelocityY;

        /// <summary>
        /// Layers used by most ground, wall and slope rays. The smash checks use a narrower mask of
        /// their own.
        /// </summary>
        protected LayerMask _collisionMask;

        /// <summary>
        /// Seconds since leaving the ground. It is zeroed while grounded and stops growing once it
        /// reaches 0.15, which bounds the coyote-time window for the ground jump.
        /// </summary>
        private float _lastGrounded;
        /// <summary>
        /// Re-armed only after jump is released while on or near the ground. Jump clears it, and a
        /// held-button re-jump needs it set.
        /// </summary>
        private bool _canJump;

        /// <summary>
        /// Consecutive FixedUpdate steps in which a smash check found the player pinched. A second
        /// consecutive step applies lethal-sized damage.
        /// </summary>
        private int _smashCount;

        // Animation handling
        private AnimatorStateInfo _currentAnimState;
        /// <summary>
        /// Set when the current animator state carries the Idle tag. OnQuarterNote only restarts
        /// the animation while it is true.
        /// </summary>
        private bool _animIsIdle;
        /// <summary>
        /// Seconds spent idle. When it exceeds _idleAnimTime (10 s), LateUpdate starts a special
        /// idle.
        /// </summary>
        private float _idleCounter;
        private const float _idleAnimTime = 10.0f;
        /// <summary>
        /// Name of the special idle animation playing, or empty when none is. LateUpdate clears it
        /// on any input.
        /// </summary>
        private string _specialIdle;

        /// <summary>
        /// Refreshed every NormalUpdate by CheckNoJump from the tile under the player. When true,
        /// jump presses only play a fail sound and animation.
        /// </summary>
        private bool _noJump;
        /// <summary>
        /// Set by AntennaRoutine. While true, CheckGrounded skips OnLanded and NormalUpdate stops
        /// updating the OnGround animator bool.
        /// </summary>
        private bool _noLand;
        /// <summary>
        /// False until the first grounded frame and cleared again by ResetHasLanded. GetAxis
        /// returns no input and FixedUpdate skips crush checks while it is false.
        /// </summary>
        private bool _firstLanding;

        /// <summary>
        /// Latched by a fire press and cleared when fire is released or input is disabled. While it
        /// is set, UpdateWeapons keeps trying to shoot.
        /// </summary>
        private bool _fireDown;

        /// <summary>
        /// Frame countdown set to 8 by TileBreakHack and lowered by one per NormalUpdate. While
        /// positive, a stalled dash or boost is not treated as blocked.
        /// </summary>
        private int _tileBreakHack;

        /// <summary>
        /// Cached in Awake; most movement code writes its velocity directly.
        /// </summary>
        public Rigidbody2D rb { get; protected set; }
        /// <summary>
        /// Used for head position, smash-check bounds and gravity-flip offsets, and switched off by
        /// DisablePhysics and DeathSequence.
        /// </summary>
        public Collider2D collider { get; protected set; }

        public bool IsGrounded
        {
            get { return _grounded; }
        }
        public bool IsGroundPounding
        {
            get { return _groundPounding; }
        }
        /// <summary>
        /// True for 0.1 seconds after a ground pound lands.
        /// </summary>
        public bool JustPounded {
            get {
                return _justPounded;
            }
        }

        /// <summary>
        /// The interactable in range. Other code may overwrite it through this setter as well as
        /// through the trigger callbacks.
        /// </summary>
        public Interactable ActiveInteractable{
            get { return _activeInteractable; }
            set { _activeInteractable = value; }
        }

        /// <summary>
        /// Gate for reading movement, jump, fire, interact and pause input. It starts false because
        /// Awake calls DisableInput.
        /// </summary>
        public bool enableInput { get; protected set; }

        /// <summary>
        /// While true, gravity is off, CheckGrounded reports not grounded and the speed clamp
        /// allows 1.3 times terminal horizontal speed.
        /// </summary>
        public bool sideDashing { get; private set; }

        /// <summary>
        /// Button action names. UpdateInput swaps them on frames where reverseControls is set, so
        /// jump fires and fire jumps.
        /// </summary>
        public string fireString = "Fire";
        public string jumpString = "Jump";

        /// <summary>
        /// Cleared at the end of every Update, so anything reversing the controls has to set it
        /// again each frame, as ElectricRoutine does.
        /// </summary>
        public bool reverseControls;

        /// <summary>
        /// When set, Update runs Shmupdate instead of NormalUpdate, the weapon wall check is
        /// skipped and gravity is off.
        /// </summary>
        public bool shmup;
        private Vector3 _shmupVel;
        /// <summary>
        /// Platform the player currently rides. CheckGrounded registers the player with it each
        /// grounded frame and clears it on leaving.
        /// </summary>
        BaseMovingPlatform _movingPlat;
        /// <summary>
        /// The weapon's local position at Awake. The wall check restores it when the space in front
        /// is clear.
        /// </summary>
        protected Vector3 _weaponLocal;

        private bool _reinforcedChassis;
        private bool _chipLocator;

        private float _stillCounter;
        private Vector3 _lastPosition;

        /// <summary>
        /// When true, ground rays are slightly longer and NormalizeSlope snaps height to the ground
        /// each frame.
        /// </summary>
        private static bool _allowSlopes = true;

        /// <summary>
        /// True while boosting upward and for the whole of shmup mode. It holds vertical velocity
        /// at terminal speed and blocks firing outside shmup.
        /// </summary>
        public bool rocketBoosting { get; private set; }

        public float horiz
        {
            get { return _horiz; }
        }

        /// <summary>
        /// Rewired's system player, fetched in Awake. All input reads go through it.
        /// </summary>
        public Rewired.Player controller { get; protected set; }
        /// <summary>
        /// Optional; when absent, WallHack always returns false.
        /// </summary>
        private BoundsCheck _boundsCheck;

        /// <summary>
        /// Holds the running CheckNothingRoutine so a jump or leaving the ground can stop it
        /// through CancelCheckNothing. It is null when no such check runs.
        /// </summary>
        private IEnumerator _checkNothingRoutine;

        /// <summary>
        /// Position raised by the collider's half height plus its vertical offset.
        /// </summary>
        public Vector3 headPoint
        {
            get
            {
                Vector3 point = transform.position;
                point.y += collider.bounds.extents.y + collider.offset.y;
                return point;
            }
        }

        public string interactString
        {
            // Flipped gravity reads a separate interact action.
            get { return flippedGravity ? "InteractFlipped" : "Interact"; }
        }

        /// <summary>
        /// Satisfies IDamageable.transform explicitly by returning the component's own transform.
        /// </summary>
        Transform IDamageable.transform
        {
            get { return base.transform; }
        }

        #region Weapons
        /// <summary>
        /// Maps each weapon type to its serialized stats asset. It is built on first access, so the
        /// assets must be assigned before anything reads it.
        /// </summary>
        public Dictionary<PlayerWeaponType, PlayerWeaponStats> weaponStats
        {
            get
            {
                if (_weaponStats == null)
                {
                    _weaponStats = new Dictionary<PlayerWeaponType, PlayerWeaponStats>()
                    {
                        { PlayerWeaponType.Default, defaultWeapon },
                        { PlayerWeaponType.Burst, burstWeapon },
                        { PlayerWeaponType.Grenade, grenadeWeapon },
                        { PlayerWeaponType.Rocket, rocketWeapon },
                    };
                }
                return _weaponStats;
            }
        }

        /// <summary>
        /// Index into _unlockedWeapons. Previous and next weapon wrap it, and it is mirrored into
        /// the save slot on each change.
        /// </summary>
        private int _currentWeaponIndex;
        /// <summary>
        /// Upgrade counts from the save, each held between 0 and maxUpgrades. MatchCurrentWeapon
        /// divides each by 5 to get an interpolation factor.
        /// </summary>
        private int speedUpgrades;
        private int rofUpgrades;
        private int sizeUpgrades;
        private const int maxUpgrades = 5;
        #endregion

        /// <summary>
        /// Startup order matters. _sprite must be cached before GetSubSprites compares material
        /// names. Input and physics start disabled until a level enables them. _weaponLocal is
        /// captured before any Update moves the weapon. SyncWithSave needs _weapon for
        /// MatchCurrentWeapon.
        /// </summary>
        protected virtual void Awake()
        {
            instance = this;
            controller = ReInput.players.GetSystemPlayer();
            rb = GetComponent<Rigidbody2D>();
            collider = GetComponent<Collider2D>();
            _anim = GetComponent<Animator>();
            _sprite = GetComponent<SpriteRenderer>();
            GetSubSprites();

            DisableInput();
            DisablePhysics();

            // Named layers for ground, wall and slope rays.
            _collisionMask = LayerMask.GetMask("Default", "Static", "PlayerOnly", "Triggers", "EnemyIgnore");

            _weaponLocal = _weapon.transform.localPosition;

            // Also repeated in Start, after every object's Awake, so values from a save slot that
            // became active later are picked up.
            SyncWithSave();
            UpdateUI();

            _boundsCheck = GetComponent<BoundsCheck>();
        }

        protected virtual void Start(){
            SyncWithSave();
            UpdateUI();
            // Registers OnQuarterNote so idle animations restart on each quarter note of the
            // music.
            MusicManager.AddCallback(new MusicCallback(OnQuarterNote, Note.QuarterNote, new int[1]));
        }

        /// <summary>
        /// Copies the active slot into abilities, health and material. New game plus grants the
        /// four base abilities but not their upgrades. With 2 health modules installed, maxHealth
        /// is 12 + 8 = 20 and health is refilled to it. SyncWeapons runs even when there is no
        /// active slot.
        /// </summary>
        public void SyncWithSave()
        {
            SaveSlotData slot = SaveGameManager.activeSlot;
            if (slot != null)
            {
                _reinforcedChassis = slot.reinforcedChassis;
                _chipLocator = slot.chipLocator;
                allowDoubleJump = slot.allowDoubleJump || slot.newGamePlus;
                doubleJumpUpgraded = slot.doubleJumpUpgraded;
                // Counts the ground jump. With 2, the ground jump sets the count to 1 and a single
                // air jump makes it 2, after which 2 < 2 fails. With 3, a second air jump fits.
                _maxJumps = doubleJumpUpgraded ? 3 : 2;
                allowGroundPound = slot.allowGroundPound || slot.newGamePlus;
                groundPoundUpgraded = slot.groundPoundUpgraded;
                allowSideDash = slot.allowSideDash || slot.newGamePlus;
                sideDashUpgraded = slot.sideDashUpgraded;
                allowRocketBoost = slot.allowRocketBoost || slot.newGamePlus;

                maxHealth = 12 + (slot.healthModulesInstalled * 4);
                health = maxHealth;

                // Material
                string materialName = SaveGameManager.GetString("SelmenexMaterial");
                if (!string.IsNullOrEmpty(materialName))
                {
                    // Passes false so loading a material does not write the same name back to the
                    // save.
                    SetMaterial(materialName, false);
                }
            }

            SyncWeapons();
        }

        /// <summary>
        /// Returns zero input until the player has first landed, while input is disabled and during
        /// an interaction check. It then applies a radial dead zone: (0.05, 0.05) has magnitude
        /// about 0.071, below 0.075, so both axes become zero.
        /// </summary>
        protected virtual void GetAxis()
        {
            _horiz = 0;
            _vert = 0;
            if (_firstLanding && enableInput && !_checkingInteractable)
            {
                _horiz = controller.GetAxis("Horizontal");
                _vert = controller.GetAxis("Vertical");
            }

            float dz = 0.075f;
            Vector2 inputVector = new Vector2(_horiz, _vert);
            if (inputVector.magnitude < dz)
            {
                _horiz = 0;
                _vert = 0;
            }
        }

        /// <summary>
        /// Frame entry point. It does nothing while dead or while time is paused, and clears
        /// _canJump so the pause frame's input cannot queue a jump. Movement runs before the
        /// animator bools and particles so they reflect this frame's state.
        /// </summary>
        protected virtual void Update()
        {
            if (_isDead || Time.timeScale == 0)
            {
                _canJump = false;
                return;
            }

            // Casts from the body toward where the weapon would sit in front of the character. If
            // anything in the mask lies in between, the weapon is pulled back to the body's
            // centreline (x and z zero, height kept), so it doesn't poke through the wall.
            if (!shmup)
            {
                // Cheap hack for walls
                Vector3 weaponPos = _transformWhenFlipped.TransformPoint(_weaponLocal);
                Vector3 localWeaponVector = weaponPos - transform.position;

                if (Physics2D.Raycast(transform.position, localWeaponVector.normalized, localWeaponVector.magnitude, _collisionMask))
                {
                    _weapon.transform.localPosition = new Vector3(0, _weaponLocal.y, 0);
                }
                else
                {
                    _weapon.transform.localPosition = _weaponLocal;
                }
            }

            // Must run before either movement branch, since both read _horiz, _vert and the
            // current button names.
            UpdateInput();

            if (shmup)
            {
                Shmupdate();
            }
            else
            {
                NormalUpdate();
            }

            _anim.SetBool("GroundPounding", _groundPounding);
            _anim.SetBool("SideDashing", sideDashing);
            _anim.SetBool("RocketBoostCharging", _rocketBoostCharging);
            _anim.SetBool("RocketBoosting", rocketBoosting);

            UpdateParticleSystems();

            _previousVelocity = rb.velocity;

            // Cleared after movement has used it; see the field comment.
            reverseControls = false;
        }

        /// <summary>
        /// Saves last frame's axes, reads new ones and classifies the stick. Pointing the stick
        /// down zeroes horizontal input so a down-diagonal press does not walk. Under reversed
        /// controls both axes are negated and the jump and fire actions are swapped.
        /// </summary>
        protected virtual void UpdateInput()
        {
            _previousHoriz = _horiz;
            _previousVert = _vert;
            GetAxis();

            _stickDir = GetStickDirection();
            if (_stickDir == StickDir.Down)
            {
                _horiz = 0;
            }

            if (reverseControls)
            {
                _horiz *= -1;
                _vert *= -1;
                fireString = "Jump";
                jumpString = "Fire";
            }
            else
            {
                fireString = "Fire";
                jumpString = "Jump";
            }
        }

        /// <summary>
        /// Platform movement for one frame. It runs ground detection, skid particles, timers, dash,
        /// walking and friction, grounded-only buttons, slope snapping, jumping, ground pound,
        /// rocket boost and weapons, then velocity clamping and animator updates. A rocket boost
        /// that hits a ceiling returns early and skips everything after it.
        /// </summary>
        protected virtual void NormalUpdate()
        {
            float verticalSpeed = Mathf.Abs(rb.velocity.y);
            if (verticalSpeed > 0.001f)
            {
                _lastNonZeroVelocityY = verticalSpeed;
            }

            CheckGrounded();

            // See _forceJump. The scripted jump zeroes velocity and applies an upward impulse of
            // 15.
            if (_forceJump && _grounded)
            {
                ScriptedJump(Vector2.up * 15, true);
            }

            // Coyote timer. It only grows while airborne and stops once it reaches 0.15 s, the
            // window in which a ground jump is still accepted.
            if (!_grounded && _lastGrounded < 0.15f) {
                _lastGrounded += Time.deltaTime;
            }

            // Particle systems
            bool reversing = _horiz != 0 && rb.velocity.x != 0 && Mathf.Sign(rb.velocity.x) != Mathf.Sign(_horiz) && _grounded;
            // reversing, computed just above, is true when grounded input opposes a non-zero
            // horizontal velocity. Moving right at 3 while holding left counts, so skid particles
            // emit and HorizontalMovement doubles its acceleration.
            var emitModule = _groundParticles.emission;
            emitModule.enabled = reversing;
            if (reversing && !_groundParticles.isPlaying) {
                _groundParticles.Play();
            }

            // Timers
            if (_sideDashInputTimer > 0)
            {
                _sideDashInputTimer -= Time.deltaTime;
            }
            if (_chipRadarCooldownTimer > 0)
            {
                _chipRadarCooldownTimer -= Time.deltaTime;
            }
            // Decremented once per NormalUpdate, so the tile-break grace lasts 8 frames of
            // platform movement.
            if (_tileBreakHack > 0)
            {
                _tileBreakHack--;
            }

            // Horizontal Movement
            if (_horiz != 0 && _stickDir != StickDir.Up)
            {
                // Horizontal input outside an Up-pointing stick drives walking and dashing;
                // otherwise the code below applies friction and reads the grounded-only buttons. A
                // dash needs remaining dash time, which is refilled only on landing, so one
                // airtime allows at most 0.4 s of dashing.
                if (allowSideDash && _sideDashDurationTimer > 0)
                {
                    if (!sideDashing) {
                        // Only a fresh press, with no horizontal input last frame, can start or
                        // arm a dash, so holding the stick never re-triggers it.
                        if (_previousHoriz == 0) {
                            // If hitting the direction twice/first input
                            if (Mathf.Sign(_horiz) != _sideDashDirection || _sideDashInputTimer <= 0) {
                                // First tap, a tap in the other direction, or a tap after the
                                // window expired opens a new 0.25 s window for this direction.
                                _sideDashInputTimer = _sideDashInputTime;
                                _sideDashDirection = (int)Mathf.Sign(_horiz);
                            } else if (_sideDashInputTimer > 0) {
                                // Second tap in the same direction inside the window. Tapping
                                // right at 0 s and again at 0.2 s leaves 0.05 s on the timer, so
                                // the dash starts. Any pound, boost or platform ride is dropped
                                // first.
                                sideDashing = true;

                                if (_groundPounding) {
                                    CancelGroundPound();
                                }
                                if (rocketBoosting) {
                                    CancelRocketBoost();
                                }
                                if (_movingPlat) {
                                    _movingPlat.ClearPassenger(transform);
                                    _movingPlat = null;
                                }

                                if (bodyDamage) {
                                    bodyDamage.damage = 4;
                                }
                                PlayClipLooping(PlayerSFX.SideDash);

                                // Dash speed is 1.3 times terminal horizontal speed with no
                                // vertical motion; UpdateGravity turns gravity off while dashing.
                                rb.velocity = new Vector2(PlayerConstants.TerminalVelocity.x * _sideDashDirection * 1.3f, 0);
                            }
                        }
                    } else {
                        // A dash that has been stopped by something solid for more than two frames
                        // (so on the third) ends with a bounce. Velocity is cleared and an impulse
                        // of -50 times terminal x speed (times the dash direction) plus jumpSpeed
                        // upward is applied. The clamp later this frame caps the horizontal part
                        // at terminal speed, because the dash has ended.
                        if (rb.velocity.x == 0 && _tileBreakHack <= 0) {
                            _sideDashIdleCount++;
                            if (_sideDashIdleCount > 2) {
                                CancelSideDash();

                                StartCoroutine(Vibrate(0.5f, 0.5f, 0.3f, 1.0f / 12));

                                var force = new Vector2(PlayerConstants.TerminalVelocity.x * _sideDashDirection * -50f, jumpSpeed);
                                rb.velocity = Vector2.zero;
                                rb.AddForce(force, ForceMode2D.Impulse);
                                PlayClip(PlayerSFX.Impact1);
                                if (this == instance) {
                                    TargetCamera.instance.Shake(0.3f, 0.07f);
                                }
                            }
                        } else {
                            // Steering against the dash ends it. Otherwise the dash speed is
                            // reapplied each frame and the remaining dash time drains.
                            if (Mathf.Sign(_horiz) != _sideDashDirection)
                            {
                                CancelSideDash();
                            }
                            else
                            {
                                rb.velocity = new Vector2(PlayerConstants.TerminalVelocity.x * _sideDashDirection * 1.3f, 0);
                                _sideDashDurationTimer -= Time.deltaTime;
                            }
                        }
                        // Any horizontal motion, or the tile-break grace, breaks the run of
                        // stalled frames.
                        if (rb.velocity.x != 0 || _tileBreakHack > 0) {
                            _sideDashIdleCount = 0;
                        }
                    }
                }
                else if (sideDashing)
                {
                    // Reached with dash time used up while still dashing. The dash ends and the
                    // dash clip is played once more, without looping.
                    CancelSideDash();
                    _sfxSource.PlayClip((int)PlayerSFX.SideDash, 1, 1);
                }

                // Walking and turning are suppressed during pounds and boosts. During a dash the
                // player can still turn, but HorizontalMovement is skipped because the dash sets
                // velocity itself.
                if (!_groundPounding && !rocketBoosting && !_rocketBoostCharging)
                {
                    if (!sideDashing)
                    {
                        HorizontalMovement(reversing);
                    }
                    SetFacing(_horiz > 0);
                }
            }
            else
            {
                // Without horizontal input, and only on the ground, friction slows x by 20 units
                // per second squared. At 60 fps that is about 0.333 per frame, so x = 1 becomes
                // about 0.667 and x = 0.2 snaps to 0. Interact, Select and Pause are only read in
                // this branch.
                if (_grounded)
                {
                    float friction = Time.deltaTime * 20;
                    Vector3 groundVelocity = rb.velocity;
                    if (Mathf.Abs(rb.velocity.x) <= friction)
                    {
                        groundVelocity.x = 0;
                    }
                    else
                    {
                        groundVelocity.x -= friction * Mathf.Sign(groundVelocity.x);
                    }
                    rb.velocity = groundVelocity;

                    if (enableInput)
                    {
                        if (controller.GetButtonDown(interactString))
                        {
                            Interact();
                        }
                        if (controller.GetButtonDown("Select"))
                        {
                            // Radar pings need the chip locator from the save, an assigned radar
                            // and an expired cooldown.
                            if (_chipLocator && _chipRadar != null && _chipRadarCooldownTimer <= 0)
                            {
                                _chipRadar.Detect();
                                _chipRadarCooldownTimer = _chipRadarCooldown;
                            }
                        }
                        if (controller.GetButtonDown("Pause"))
                        {
                            UIManager.TogglePauseMenu();
                        }
                    }
                }
            }

            // Releasing the stick ends a dash immediately.
            if (_horiz == 0 && sideDashing)
            {
                CancelSideDash();
            }

            if (_allowSlopes)
            {
                NormalizeSlope(0f);
            }

            // Must run before the jump handling each frame, because _noJump decides whether a jump
            // press jumps or only plays the failure feedback.
            CheckNoJump();
            if (_noJump)
            {
                if (controller.GetButtonDown(jumpString))
                {
                    _sfxSource.PlayClip((int)PlayerSFX.FailJump, 1f, 1f);
                    _anim.Play(GetFacing() == 1 ? "JumpRight" : "JumpLeft");
                }
            }
            else
            {
                if (enableInput)
                {
                    // Jumping is allowed during no interaction check, or during a check-nothing
                    // animation, which the jump then interrupts.
                    if (!_checkingInteractable || _checkNothingRoutine != null)
                    {
                        // A ground jump is available only with no jumps used and within 0.15 s of
                        // last touching ground.
                        bool willJump = _jumpCount == 0 && _lastGrounded < 0.15f;
                        if (!_rocketBoostCharging)
                        {
                            if (controller.GetButtonDown(jumpString))
                            {
                                // Beyond the ground jump, air jumps need the double-jump ability
                                // and a count below _maxJumps. Jump itself still refuses while
                                // _jumpTimer is positive, so presses 0.125 s apart at most
                                // register.
                                if (willJump || (allowDoubleJump && _jumpCount < _maxJumps))
                                {
                                    if (sideDashing)
                                    {
                                        CancelSideDash();
                                    }
                                    if (_groundPounding)
                                    {
                                        CancelGroundPound();
                                    }
                                    if (_checkNothingRoutine != null)
                                    {
                                        CancelCheckNothing();
                                    }
                                    Jump();
                                }
                                // Starts the hold timer on every press, even one that did not
                                // jump. This lets a held press made in the air turn into a jump
                                // after landing.
                                _jumpHoldTimer += Time.deltaTime;
                            }
                            else if (controller.GetButton(jumpString))
                            {
                                if (_jumpHoldTimer > 0)
                                {
                                    // Holding jump re-jumps once the timer reaches 0.125 s while a
                                    // ground jump is available. OnLanded snaps a running timer to
                                    // 0.125, so a press held through landing fires on the first
                                    // grounded frame. It still needs _canJump, which only re-arms
                                    // after release, and the timer then restarts from one frame's
                                    // delta.
                                    if (willJump && _jumpHoldTimer >= 0.125f)
                                    {
                                        if (_canJump)
                                        {
                                            Jump();
                                        }
                                        _jumpHoldTimer = Time.deltaTime;
                                    }
                                    else
                                    {
                                        _jumpHoldTimer += Time.deltaTime;
                                    }
                                }
                                else
                                {
                                    _jumpHoldTimer = 0;
                                }
                            }

                            // Ground pound
                            StickDir pressinginterction = flippedGravity ? StickDir.Up : StickDir.Down;

                            // Ground pound needs the ability, being airborne, not already
                            // pounding, and the stick pointing toward the floor (up when gravity
                            // is flipped).
                            if (allowGroundPound && !_grounded && !_groundPounding && _stickDir == pressinginterction)
                            {
                                // Fires only on the frame the vertical axis crosses 0.75 toward
                                // the floor. For example, going from -0.5 to -0.9 fires, while
                                // staying at -0.9 on the next frame does not.
                                bool pressingChanged = flippedGravity ? _previousVert <= 0.75 && _vert > 0.75f : _previousVert >= -0.75 && _vert < -0.75f;
                                if (pressingChanged)
                                {
                                    // Drops straight down with no horizontal speed; CheckGrounded
                                    // then holds vertical speed at the gravity-signed terminal
                                    // value every frame until landing.
                                    rb.velocity = new Vector2(0, -PlayerConstants.TerminalVelocity.y);
                                    _groundPounding = true;
                                    if (bodyDamage)
                                    {
                                        bodyDamage.damage = groundPoundUpgraded ? 12 : 6;
                                    }

                                    if (sideDashing)
                                    {
                                        CancelSideDash();
                                    }
                                    if (rocketBoosting)
                                    {
                                        CancelRocketBoost();
                                    }
                                    _sfxSource.PlayClipLooping((int)PlayerSFX.GroundPound);
                                }
                            }
                        }

                        // Rocket Boost
                        StickDir pressinginterctionRocket = flippedGravity ? StickDir.Up : StickDir.Down;
                        // Launch velocity always points away from the current floor: +terminal y
                        // normally, -terminal y when flipped.
                        float targetBoostSpeed = flippedGravity ? -PlayerConstants.TerminalVelocity.y : PlayerConstants.TerminalVelocity.y;

                        if (allowRocketBoost)
                        {
                            // Charging needs ground, an expired jump timer, the stick toward the
                            // floor and no active boost. The jump press branch above is skipped
                            // while charging, so jump input goes to the boost instead.
                            if (_grounded && _jumpTimer <= 0 && _stickDir == pressinginterctionRocket && !rocketBoosting)
                            {
                                if (!_rocketBoostCharging)
                                {
                                    _rocketBoostCharging = true;
                                    _anim.SetTrigger("RocketBoostCharge");
                                }

                                if (_rocketBoostChargeTimer < _rocketBoostChargeTime)
                                {
                                    _rocketBoostChargeTimer += Time.deltaTime;
                                }
                                else
                                {
                                    if (controller.GetButton(jumpString))
                                    {
                                        rb.velocity = new Vector2(0, targetBoostSpeed);
                                        _rocketBoostCharging = false;
                                        rocketBoosting = true;
                                        _sfxSource.PlayClipLooping((int)PlayerSFX.RocketBoost);
                                        _rocketBoostChargeTimer = 0;
                                        Debug.Log("Boosting!");
                                    }
                                    else
                                    {
                                        Debug.Log("Boost ready!");
                                    }
                                }
                            }

                            // Letting the stick leave the floor direction during a charge cancels
                            // it and resets the charge timer.
                            if (_stickDir != pressinginterctionRocket && _rocketBoostCharging)
                            {
                                CancelRocketBoost();
                                Debug.Log("Cancelled boost.");
                            }
                        }

                        if (rocketBoosting)
                        {
                            // A boost with exactly zero vertical velocity outside the tile-break
                            // grace is treated as hitting a ceiling. On the first such frame the
                            // boost ends, the player gets a jumpSpeed impulse back toward the
                            // floor with a random horizontal part of up to half terminal speed
                            // either way, and NormalUpdate returns early.
                            if (rb.velocity.y == 0 && _tileBreakHack <= 0)
                            {
                                _rocketBoostIdleCount++;
                                if (_rocketBoostIdleCount >= 1)
                                {
                                    CancelRocketBoost();
                                    // Flip Jump
                                    float jumpHeight = flippedGravity ? jumpSpeed : -jumpSpeed;
                                    // Horizontal knock is a random value in -0.5 to 0.5 times
                                    // terminal x speed.
                                    Vector2 forceVector = new Vector2(PlayerConstants.TerminalVelocity.x * UnityEngine.Random.Range(-1f, 1f) / 2, jumpHeight);
                                    rb.velocity = Vector2.zero;
                                    rb.AddForce(forceVector, ForceMode2D.Impulse);
                                    PlayClip(PlayerSFX.Impact1);
                                    if (this == instance)
                                    {
                                        TargetCamera.instance.Shake(0.5f, 0.07f);
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                _rocketBoostIdleCount = 0;
                            }

                            // Holds the boost at full upward speed every frame. Horizontal
                            // velocity is forced to zero, so the boost climbs straight.
                            rb.velocity = new Vector2(0, targetBoostSpeed);
                        }
                    }
                }
            }

            // Runs even when jumping was blocked, so firing and weapon swapping work on NoJump
            // tiles.
            UpdateWeapons();

            // Counts the jump cooldown down to exactly zero so the <= 0 checks in Jump and rocket
            // charging pass.
            if (_jumpTimer > 0)
            {
                _jumpTimer -= Time.deltaTime;
                if (_jumpTimer < 0)
                {
                    _jumpTimer = 0;
                }
            }

            // Check if can jump as a way to make recovering from off screen easier without allowing for infinite jumps.
            if (enableInput)
            {
                // Re-arms _canJump only once jump is released. On the ground it re-arms at once;
                // in the air, a 0.75-unit downward ray from either foot must hit a non-trigger
                // collider. A jump held from before therefore cannot chain through the hold timer.
                if (!_canJump)
                {
                    if (!controller.GetButton(jumpString))
                    {
                        if (_grounded)
                        {
                            _canJump = true;
                        }
                        else
                        {
                            RaycastHit2D hiL = Physics2D.Raycast(collisionPointL.position, Vector3.down, 0.75f, _collisionMask);
                            _canJump = hiL.collider != null && !hiL.collider.isTrigger;
                            if (!_canJump)
                            {
                                RaycastHit2D hiR = Physics2D.Raycast(collisionPointR.position, Vector3.down, 0.75f, _collisionMask);
                                _canJump = hiR.collider != null && !hiR.collider.isTrigger;
                            }
                        }
                    }
                }
            }

            // Limit velocity
            Vector2 velocity = new Vector2();
            // Clamps horizontal speed to terminal x, or 1.3 times that while dashing. Vertical
            // speed may reach 4 times terminal moving away from the floor but only 1 times
            // terminal falling toward it; with flipped gravity the range is mirrored.
            float sideDashCoeff = sideDashing ? 1.3f : 1;
            velocity.x = Mathf.Clamp(rb.velocity.x, -PlayerConstants.TerminalVelocity.x * sideDashCoeff, PlayerConstants.TerminalVelocity.x * sideDashCoeff);
            if (flippedGravity)
            {
                velocity.y = Mathf.Clamp(rb.velocity.y, -PlayerConstants.TerminalVelocity.y * 4, PlayerConstants.TerminalVelocity.y);
            }
            else
            {
                velocity.y = Mathf.Clamp(rb.velocity.y, -PlayerConstants.TerminalVelocity.y, PlayerConstants.TerminalVelocity.y * 4);
            }
            // WallHack zeroes horizontal velocity when the stick pushes toward a wall that
            // BoundsCheck reports touching while the body moves the other way. The check is
            // skipped while IgnoreWallHack runs after a dash.
            if (!_ignoreWallHack && WallHack(velocity))
            {
                velocity.x = 0;
            }
            rb.velocity = velocity;

            // A check-nothing animation only plays while standing; becoming airborne stops it.
            if (!_grounded)
            {
                if (_checkNothingRoutine != null)
                {
                    CancelCheckNothing();
                }
            }


            // Animator movement parameters are only refreshed while the body is dynamic. OnGround
            // is frozen while _noLand is set, and MovingHoriz reads false whenever input is
            // disabled.
            if (!rb.isKinematic)
            {
                if (!_noLand)
                {
                    _anim.SetBool("OnGround", _grounded);
                }
                _anim.SetFloat("Vert", rb.velocity.y);
                _anim.SetBool("MovingHoriz", false);
                if (enableInput)
                {
                    _anim.SetBool("MovingHoriz", _horiz != 0);
                }
            }

            // The body damage trigger exists only while ground pounding or while dashing with the
            // dash upgrade.
            if (bodyDamage)
            {
                bodyDamage.gameObject.SetActive(_groundPounding || (sideDashing && sideDashUpgraded));
            }
        }

        /// <summary>
        /// Returns false without a BoundsCheck or while kinematic. Otherwise it refreshes the
        /// BoundsCheck ray origins and tests only the side the stick points to, and only when the
        /// velocity points the opposite way. For example, holding right while moving left with the
        /// right edge touching returns true.
        /// </summary>
        private bool WallHack(Vector3 velocity){
            if (_boundsCheck == null || rb.isKinematic)
            {
                return false;
            }

            _boundsCheck.UpdateRaycastOrigins();
            if (_horiz > 0 && velocity.x < 0)
            {
                _boundsCheck.TestRight();
                if (_boundsCheck.rightEdge.touching)
                {
                    return true;
                }
            }
            else if (_horiz < 0 && velocity.x > 0)
            {
                _boundsCheck.TestLeft();
                if (_boundsCheck.leftEdge.touching)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles weapon swapping and firing. A fire press is latched only when the weapon's
        /// shotDelayRatio is at most 0.5; it then calls ResetTimer and stays latched until fire is
        /// released or input is disabled. Shooting is blocked during dash, pound and boost charge,
        /// and during boosts outside shmup mode.
        /// </summary>
        private void UpdateWeapons()
        {
            if (enableInput)
            {
                if (controller.GetButtonDown("PrevWeapon"))
                {
                    PreviousWeapon();
                }
                if (controller.GetButtonDown("NextWeapon"))
                {
                    NextWeapon();
                }

                if (controller.GetButtonDown(fireString) && _weapon.shotDelayRatio <= 0.5f)
                {
                    _weapon.ResetTimer();
                    _fireDown = true;
                }
            }
            else
            {
                _fireDown = false;
            }

            if (!controller.GetButton(fireString))
            {
                _fireDown = false;
            }

            // Weapon
            if (_fireDown && enableInput && !sideDashing && !_groundPounding && !_rocketBoostCharging && (!rocketBoosting || shmup))
            {
                // Every successful shot also plays the shoot sound and sets the Shooting animator
                // bool; otherwise Shooting is cleared.
                if (_weapon.CanShoot())
                {
                    _weapon.Shoot();
                    PlayClip(PlayerSFX.Shoot);
                    _anim.SetBool("Shooting", true);
                }
            }
            else
            {
                _anim.SetBool("Shooting", false);
            }
        }

        /// <summary>
        /// Accelerates at 15 units per second squared toward the input side, whatever the stick
        /// magnitude, since 1500 * dt / 100 = 15 * dt. At 60 fps that adds 0.25 per frame, or 0.5
        /// while reversing. The terminal clamp in NormalUpdate limits the result.
        /// </summary>
        private void HorizontalMovement(bool reversing){
            if (_horiz == 0){
                return;
            }

            Vector3 velocity = rb.velocity;
            float magnitude = Mathf.Sign(_horiz) * 1500f * Time.deltaTime / 100;
            if (reversing) {
                magnitude *= 2;
            }
            velocity.x += magnitude;
            rb.velocity = velocity;
        }

        /// <summary>
        /// Free-flight update. It marks the player as landed so GetAxis reads input, and on its
        /// first run switches on boosting and reorients the weapon. It then sets velocity straight
        /// from input and handles firing, animator parameters and Pause. It never runs ground
        /// checks, and the grounded flag stays false.
        /// </summary>
        protected void Shmupdate() {
            if (!_firstLanding) {
                _firstLanding = true;
            }

            if (!rocketBoosting)
            {
                rocketBoosting = true;
                _sfxSource.PlayClipLooping((int)PlayerSFX.RocketBoost);
                _weapon.transform.localPosition = new Vector3(0, 0.835f, 0.269f);
                _weapon.transform.localRotation = Quaternion.Euler(-90, 0, 0);
            }

            Vector3 velocity = rb.velocity;

            // Normalised input means diagonals move at the same 7.5 speed as straight inputs.
            // Since any non-zero input is scaled to full speed, partial tilts also move at 7.5.
            _shmupVel = new Vector2(_horiz, _vert).normalized * 15f * 0.5f;

            // Constant upward lift of 4.9. With no input the velocity is (0, 4.9); full up gives
            // (0, 12.4) and full right gives (7.5, 4.9).
            float boost = 7f * 0.7f;
            velocity = _shmupVel;

            // Lift
            velocity.y += boost;

            rb.velocity = velocity;
            if (velocity.x != 0)
            {
                SetFacing(velocity.x > 0);
            }

            UpdateWeapons();

            _grounded = false;
            _anim.SetBool("OnGround", _grounded);
            _anim.SetFloat("Vert", rb.velocity.y);
            if (enableInput)
            {
                _anim.SetBool("MovingHoriz", _horiz != 0);
            }
            else
            {
                _anim.SetBool("MovingHoriz", false);
            }

            if (enableInput && controller.GetButtonDown("Pause"))
            {
                UIManager.TogglePauseMenu();
            }
        }

        /// <summary>
        /// Called from Update and DeathSequence. It matches each effect group's emission to its
        /// move flag, so cancelling a move stops its particles on the next call.
        /// </summary>
        public void UpdateParticleSystems(){
            foreach (ParticleSystem particle in _groundPoundParticles)
            {
                var emitModule = particle.emission;
                emitModule.enabled = _groundPounding;
            }
            foreach (ParticleSystem particle in _sideDashParticles)
            {
                var emitModule = particle.emission;
                emitModule.enabled = sideDashing;
            }
            foreach (ParticleSystem particle in _rocketBoostParticles)
            {
                var emitModule = particle.emission;
                emitModule.enabled = rocketBoosting;
            }
        }

        /// <summary>
        /// On each quarter note the current idle state restarts from time 0, which keeps idle loops
        /// in step with the music. It is skipped during a special idle.
        /// </summary>
        public void OnQuarterNote()
        {
            if (_animIsIdle && string.IsNullOrEmpty(_specialIdle))
            {
                _anim.Play(_currentAnimState.shortNameHash, 0, 0);
            }
        }

        /// <summary>
        /// Disables input and clears the Headphones bool. After 0.7 s the music manager fades from
        /// its pause mixer to the master mixer. FinishHeadphoneSequence undoes the input lock.
        /// </summary>
        public void HeadphoneSequence(){
            StartCoroutine(HeadphoneRoutine());
        }

        private IEnumerator HeadphoneRoutine(){
            DisableInput();
            _anim.SetBool("Headphones", false);
            yield return new WaitForSeconds(0.7f);
            MusicManager.instance.StartCoroutine(MusicManager.instance.FadeToMixer(MusicManager.instance.pauseMixer, MusicManager.instance.masterMixer, 0.5f));
        }

        /// <summary>
        /// Re-enables input only when no cutscene and no pause menu is showing, so it cannot
        /// release a lock held by either.
        /// </summary>
        public void FinishHeadphoneSequence(){
            _anim.SetBool("Headphones", true);
            if (!CutsceneController.instance.showing && !UIManager.instance.pauseMenu.Showing){
                EnableInput();
            }
        }

        /// <summary>
        /// Runs after all Update calls, so it sees this frame's animator state. It ends a special
        /// idle, scales idle animation speed to the music and counts idle time; UpdateGravity is
        /// applied last.
        /// </summary>
        private void LateUpdate()
        {
            _currentAnimState = _anim.GetCurrentAnimatorStateInfo(0);

            if (!string.IsNullOrEmpty(_specialIdle))
            {
                // Any stick input, any button, or the animator leaving the special idle state ends
                // it and lets transitions run again.
                if (_horiz != 0 || _vert != 0 || controller.GetAnyButton() || !_currentAnimState.IsName(_specialIdle))
                {
                    _idleCounter = 0;
                    _specialIdle = string.Empty;
                    _anim.SetBool("PauseTransitions", false);
                }
            }

            _animIsIdle = _currentAnimState.IsTag("Idle");
            if (_animIsIdle)
            {
                // Idle animations play at tempo / 120, for example 0.75 times speed at 90 BPM and
                // 1.5 times at 180 BPM. Non-idle states play at normal speed.
                _anim.speed = (float)MusicManager.instance.BPM / 120.0f;

                if (!CutsceneController.instance.showing && !UIManager.instance.dialogPanel.showing)
                {
                    _idleCounter += Time.deltaTime;
                    // Idle time only accumulates while no cutscene or dialog panel is showing.
                    // After 10 s it resets and tries a special idle.
                    if (_idleCounter > _idleAnimTime)
                    {
                        _idleCounter = 0;
                        StartSpecialIdle();
                    }
                }
            }
            else
            {
                _anim.speed = 1;
                _idleCounter = 0;
            }


            UpdateGravity();
        }

        /// <summary>
        /// Starts a special idle only after first landing, while grounded, with no special idle
        /// running and a LevelController present. It plays Idle_FootTap, or with probability about
        /// one third (Random.value at most 0.333) a chapter-specific alternative: chapter 2,
        /// chapter 3, or any other chapter.
        /// </summary>
        protected virtual void StartSpecialIdle()
        {
            if (_firstLanding && _grounded && string.IsNullOrEmpty(_specialIdle) && LevelController.instance)
            {
                // Marks the state as not idle and pauses transitions so OnQuarterNote and the
                // animator graph leave the special animation alone until LateUpdate ends it.
                _animIsIdle = false;
                _anim.SetBool("PauseTransitions", true);
                _specialIdle = "Idle_FootTap";

                switch (LevelController.instance.currentChapter)
                {
                    case 2:
                        _specialIdle = UnityEngine.Random.value > 0.333f ? _specialIdle : "Idle_GunShow";
                        break;
                    case 3:
                        _specialIdle = UnityEngine.Random.value > 0.333f ? _specialIdle : "Idle_Spooked";
                        break;
                    default:
                        _specialIdle = UnityEngine.Random.value > 0.333f ? _specialIdle : "Idle_GameChild";
                        break;
                }

                _anim.Play(_specialIdle);
            }
        }

        /// <summary>
        /// Physics-step work. It applies variable jump height, then crush detection.
        /// </summary>
        private void FixedUpdate(){
            // Jump hold logic
            if (enableInput && controller.GetButton(jumpString) && _jumping)
            {
                // While jump is held during a jump's rise, vertical speed grows by 2.8 * dt *
                // min(speed, jumpSpeed). For example, at speed 9.5 with a 0.02 s step that adds
                // 0.532. The flipped branch mirrors this with negative speeds and Max.
                if (flippedGravity && rb.velocity.y < 0)
                {
                    Vector3 velocity = rb.velocity;
                    velocity.y += Time.deltaTime * 2.8f * Mathf.Max(velocity.y, jumpSpeed);
                    rb.velocity = velocity;
                }
                else if (!flippedGravity && rb.velocity.y > 0)
                {
                    Vector3 velocity = rb.velocity;
                    velocity.y += Time.deltaTime * 2.8f * Mathf.Min(velocity.y, jumpSpeed);
                    rb.velocity = velocity;
                }
            }

            // Crush checks run only after first landing, with input enabled and the level not
            // paused.
            if (_firstLanding && enableInput)
            {
                if (!LevelController.instance || !LevelController.instance.paused)
                {
                    bool smashV = SmashCheckVertical();
                    bool smashH = SmashCheckHorizontal();
                    if (smashV || smashH)
                    {
                        _smashCount++;
                    }
                    else
                    {
                        _smashCount = 0;
                    }

                    // Two consecutive pinched physics steps apply damage of 69420 through the
                    // normal Damage path. Ground pounding, invincibility frames and the dash
                    // upgrade can still block it, and the reinforced chassis halves it.
                    if (_smashCount > 1)
                    {
                        Damage(69420, DamageType.Generic);
                    }
                }
            }
        }

        /// <summary>
        /// From two points inset 1/32 from the collider's left and right edges at its vertical
        /// centre, casts up and down just short of half its height. It returns true only when
        /// something in the narrower Default, Static and EnemyIgnore mask lies both above and below
        /// inside the body.
        /// </summary>
        public bool SmashCheckVertical()
        {
            Vector3 center = collider.bounds.center;
            Vector3 extents = collider.bounds.extents;

            float offset = 1.0f / 32;

            Vector2 leftPoint = new Vector2(center.x - extents.x + offset, center.y);
            Vector2 rightPoint = new Vector2(center.x + extents.x - offset, center.y);

            float distance = extents.y - offset;
            int collisionMask = LayerMask.GetMask("Default", "Static", "EnemyIgnore");

            RaycastHit2D up_l = Physics2D.Raycast(leftPoint, Vector2.up, distance, collisionMask);
            RaycastHit2D up_r = Physics2D.Raycast(rightPoint, Vector2.up, distance, collisionMask);

            RaycastHit2D down_l = Physics2D.Raycast(leftPoint, Vector2.down, distance, collisionMask);
            RaycastHit2D down_r = Physics2D.Raycast(rightPoint, Vector2.down, distance, collisionMask);

            if ((up_l.collider || up_r.collider) && (down_l.collider || down_r.collider))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Probes sideways for two different colliders inside the body. Each side casts from up to
        /// three heights and stops at the first hit. The two recorded colliders must differ, so one
        /// wall, or one collider hit from both sides, does not count.
        /// </summary>
        public bool SmashCheckHorizontal()
        {
            Vector3 center = collider.bounds.center;
            Vector3 extents = collider.bounds.extents;

            // With a half width of 0.5 the origins sit 0.375 from the centre. The rays are 0.5 +
            // 0.375 - 1/32 = 0.84375 long, reaching from one origin to just inside the opposite
            // edge.
            float offsetX = extents.x * 0.75f;

            Vector2 upRightPoint = new Vector2(center.x + offsetX, center.y + extents.y);
            Vector2 middleRightPoint = new Vector2(center.x + offsetX, center.y);
            Vector2 downRightPoint = new Vector2(center.x + offsetX, center.y - extents.y);
            Vector2 upLeftPoint = new Vector2(center.x - offsetX, center.y + extents.y);
            Vector2 middleLeftPoint = new Vector2(center.x - offsetX, center.y);
            Vector2 downLeftPoint = new Vector2(center.x - offsetX, center.y - extents.y);

            float distance = extents.x + offsetX - 1.0f / 32;
            int collisionMask = LayerMask.GetMask("Default", "Static", "EnemyIgnore");

            HashSet<Collider2D> colliding = new HashSet<Collider2D>();

            RaycastHit2D up_r = Physics2D.Raycast(upRightPoint, Vector2.left, distance, collisionMask);
            if (up_r.collider)
            {
                colliding.Add(up_r.collider);
            }
            else
            {
                RaycastHit2D middle_r = Physics2D.Raycast(middleRightPoint, Vector2.left, distance, collisionMask);
                if (middle_r.collider)
                {
                    colliding.Add(middle_r.collider);
                }
                else
                {
                    RaycastHit2D down_r = Physics2D.Raycast(downRightPoint, Vector2.left, distance, collisionMask);
                    if (down_r.collider)
                    {
                        colliding.Add(down_r.collider);
                    }
                }
            }

            RaycastHit2D up_l = Physics2D.Raycast(upLeftPoint, Vector2.right, distance, collisionMask);
            if (up_l.collider)
            {
                colliding.Add(up_l.collider);
            }
            else
            {
                RaycastHit2D middle_l = Physics2D.Raycast(middleLeftPoint, Vector2.right, distance, collisionMask);
                if (middle_l.collider)
                {
                    colliding.Add(middle_l.collider);
                }
                else
                {
                    RaycastHit2D down_l = Physics2D.Raycast(downLeftPoint, Vector2.right, distance, collisionMask);
                    if (down_l.collider)
                    {
                        colliding.Add(down_l.collider);
                    }
                }
            }

            if (colliding.Count > 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets scripted code set facing and the three movement animator parameters directly.
        /// </summary>
        public void SetAnimatorInfo(bool facing, bool onground, float horiz, float vert)
        {
            SetFacing(facing);
            _anim.SetBool("OnGround", onground);
            _anim.SetBool("MovingHoriz", horiz != 0);
            _anim.SetFloat("Vert", vert);
        }

        /// <summary>
        /// Stops the walk animation when a dialog starts while standing; horizontal input is
        /// re-read next frame anyway.
        /// </summary>
        public void OnDialogueStart()
        {
            if (_grounded)
            {
                _horiz = 0;
                _anim.SetBool("MovingHoriz", false);
            }
        }

        /// <summary>
        /// Facing uses both the sprite's flipX and the child rotation. GetFacing relies on the
        /// child being at exactly one of the two rotations set here.
        /// </summary>
        public void SetFacing(bool right)
        {
            _sprite.flipX = !right;
            if (right)
            {
                _transformWhenFlipped.rotation = Quaternion.Euler(0, 90, 0);
            }
            else
            {
                _transformWhenFlipped.rotation = Quaternion.Euler(0, -90, 0);
            }
        }

        /// <summary>
        /// Compares the child's rotation with the two values SetFacing uses and returns 1 or -1.
        /// Any other rotation logs a warning and returns 0.
        /// </summary>
        public int GetFacing()
        {
            if (_transformWhenFlipped.rotation == Quaternion.Euler(0, 90, 0))
            {
                return 1;
            }
            else if (_transformWhenFlipped.rotation == Quaternion.Euler(0, -90, 0))
            {
                return -1;
            }

            Debug.LogWarning("SELMENEX HAS NO FACE!");
            return 0;
        }

        /// <summary>
        /// Classifies the raw stick, with no dead zone and no input gating, into eight 45 degree
        /// sectors counted counterclockwise from right. Any non-zero tilt gets a direction. The
        /// enum cast relies on StickDir being declared in that order.
        /// </summary>
        public StickDir GetStickDirection()
        {
            var horiz = controller.GetAxis("Horizontal");
            var vert = controller.GetAxis("Vertical");

            if (reverseControls)
            {
                horiz *= -1;
                vert *= -1;
            }

            var angle = -1;
            if (horiz != 0 || vert != 0)
            {
                var direction = new Vector2(horiz, vert);
                direction.Normalize();
                var radianAngle = Vector2.SignedAngle(Vector2.right, direction);

                if (radianAngle < 0)
                {
                    radianAngle = 360 + radianAngle;
                }

                // The angle is in degrees despite the variable name. Adding 22.5 centres each
                // sector on its axis. Straight down gives -90, then 270, then (292.5 / 360) * 8 =
                // 6.5, truncated to 6. An angle of 350 gives 8.28, which truncates to 8 and is
                // wrapped to 0 (right).
                double conversion = (radianAngle + 22.5) / 360;
                angle = (int)(8 * conversion);
                if (angle == 8)
                {
                    angle = 0;
                }
            }
            else
            {
                return StickDir.None;
            }

            return (StickDir)angle;
        }

        public bool GetAnimBool(string key)
        {
            return _anim.GetBool(key);
        }

        /// <summary>
        /// Only while grounded: casts 0.2 toward the floor from each foot, nudged 0.005 outward,
        /// and snaps the transform's height to the nearer non-trigger hit. yOffset is added only
        /// when exactly one foot found ground; Walk passes 0.02.
        /// </summary>
        private void NormalizeSlope(float yOffset = 0)
        {
            if (_grounded)
            {
                var direction = flippedGravity ? Vector3.up : Vector3.down;

                RaycastHit2D hitL = Physics2D.Raycast(collisionPointL.position + (Vector3.left * 0.005f), direction, 0.2f, _collisionMask);
                bool htbL = hitL.collider != null && !hitL.collider.isTrigger;

                RaycastHit2D hitR = Physics2D.Raycast(collisionPointR.position + (Vector3.right * 0.005f), direction, 0.2f, _collisionMask);
                bool htbR = hitR.collider != null && !hitR.collider.isTrigger;

                if (htbL || htbR)
                {
                    RaycastHit2D closestHit = hitL;
                    if (hitL.collider == null || hitL.collider.isTrigger || (hitR.collider != null && !hitR.collider.isTrigger && hitR.distance < hitL.distance))
                    {
                        closestHit = hitR;
                    }

                    // With one foot on ground already within 0.02, the position is left alone,
                    // which avoids jitter on edges.
                    if (closestHit.distance < 0.02f && htbL != htbR)
                    {
                        return;
                    }

                    Vector3 position = transform.position;
                    position.y = closestHit.point.y + ((htbL != htbR) ? yOffset : 0);
                    transform.position = position;
                }
            }
        }

        /// <summary>
        /// Gravity is off while dashing, grounded or in shmup mode. Otherwise the scale is 3 toward
        /// the floor, or -3 when flipped.
        /// </summary>
        private void UpdateGravity()
        {
            rb.gravityScale = sideDashing || _grounded || shmup ? 0 : (flippedGravity ? -3 : 3);
        }

        /// <summary>
        /// Casts 0.5 toward the floor from the body's x at foot height. If it hits a tilemap, it
        /// samples the tile 0.25 past the hit point, inside the ground, and reads that tile's
        /// NoJump parameter. A miss or an empty cell leaves _noJump false.
        /// </summary>
        private void CheckNoJump()
        {
            _noJump = false;
            Vector2 direction = flippedGravity ? Vector2.up : Vector2.down;
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(transform.position.x, collisionPointL.position.y), direction, 0.5f, _collisionMask);
            if (hit)
            {
                STETilemap tilemap = hit.collider.GetComponentInParent<STETilemap>();
                if (tilemap)
                {
                    // The gray X marks the sampled point as a short-lived debug marker.
                    Vector2 position = hit.point + direction * 0.25f;
                    ((Vector3)position).DrawX(0.5f, Color.gray, 0.1f);
                    Tile tile = tilemap.GetTile((Vector2)tilemap.transform.InverseTransformPoint(position));
                    if (tile != null)
                    {
                        _noJump = tile.paramContainer.GetBoolParam("NoJump");
                    }
                }
            }
        }

        /// <summary>
        /// Ground detection. Each foot casts from 0.1 inside the body toward the floor, 0.175 long
        /// with slopes enabled (0.16 without). It also handles springs, the landing event,
        /// ground-pound speed and moving-platform membership. force runs it even while kinematic,
        /// and skipOnLanded suppresses the landing event. A kinematic body without force clears the
        /// contacts and platform but leaves _grounded as it was.
        /// </summary>
        private void CheckGrounded(bool force = false, bool skipOnLanded = false)
        {
            if (!rb.isKinematic || force)
            {
                RaycastHit2D hitL;
                RaycastHit2D hitR;

                var direction = flippedGravity ? Vector3.up : Vector3.down;

                bool springCollide = false;

                _leftColliding = _rightColliding = false;

                // A non-trigger hit counts as ground, except a Breakable-tagged collider while
                // ground pounding, so the pound keeps falling onto it instead of landing. A Spring
                // tag is noted on either foot.
                hitL = Physics2D.Raycast(collisionPointL.position + (direction * -0.1f), direction, (_allowSlopes ? 0.065f : 0.05f) + 0.11f, _collisionMask);
                if (hitL.collider != null && !hitL.collider.isTrigger)
                {
                    _leftColliding = !_groundPounding || !hitL.collider.CompareTag("Breakable");
                    if (hitL.collider.CompareTag("Spring"))
                    {
                        springCollide = true;
                    }
                }

                hitR = Physics2D.Raycast(collisionPointR.position + (direction * -0.1f), direction, (_allowSlopes ? 0.065f : 0.05f) + 0.11f, _collisionMask);
                if (hitR.collider != null && !hitR.collider.isTrigger)
                {
                    _rightColliding = !_groundPounding || !hitR.collider.CompareTag("Breakable");
                    if (hitR.collider.CompareTag("Spring"))
                    {
                        springCollide = true;
                    }
                }

                _colliding = _leftColliding || _rightColliding;

                // Are we falling
                bool lastGrounded = _grounded;
                // Grounded requires a foot contact and, while a jump is in progress, moving toward
                // the floor faster than 0.5 or barely at all. It is never set during a dash.
                // Rising at 3 just after a jump with a contact therefore still counts as airborne.
                bool falling = flippedGravity ? rb.velocity.y >= -0.5f : rb.velocity.y <= 0.5f;
                // _jumping clears as soon as the player counts as grounded.
                _grounded = _colliding && (falling || !_jumping) && !sideDashing;
                _jumping = !_grounded && _jumping;

                float terminalVelocity = flippedGravity ? PlayerConstants.TerminalVelocity.y : -PlayerConstants.TerminalVelocity.y;

                // Spring contact restores all jumps and primes the hold timer, like a landing but
                // without OnLanded.
                if (springCollide)
                {
                    _jumpCount = 0;
                    if (_jumpHoldTimer > 0)
                    {
                        _jumpHoldTimer = 0.125f;
                    }
                }
                else if (_grounded && !lastGrounded)
                {
                    // Fires only on the transition from airborne to grounded, so OnLanded runs
                    // once per landing.
                    if (!skipOnLanded && !_noLand)
                    {
                        OnLanded();
                    }
                }
                else if (_groundPounding && rb.velocity.y != terminalVelocity)
                {
                    // During a pound, vertical speed is forced back to terminal speed toward the
                    // floor whenever anything has changed it.
                    rb.velocity = new Vector2(0, terminalVelocity);
                }

                // The right foot's platform wins. The player re-registers with the platform every
                // grounded frame, and changing platforms first clears the old one.
                BaseMovingPlatform passedPlatform = null;
                if (_rightColliding)
                {
                    passedPlatform = hitR.collider.GetComponentInParent<BaseMovingPlatform>();
                }
                if (!passedPlatform && _leftColliding)
                {
                    passedPlatform = hitL.collider.GetComponentInParent<BaseMovingPlatform>();
                }

                if (passedPlatform && !sideDashing)
                {
                    if (_movingPlat && _movingPlat != passedPlatform)
                    {
                        _movingPlat.ClearPassenger(transform);
                    }
                    _movingPlat = passedPlatform;
                    _movingPlat.HandleCollisionEnter(transform);
                }
                else if (_movingPlat)
                {
                    _movingPlat.ClearPassenger(transform);
                    _movingPlat = null;
                }
            }
            else
            {
                if (_movingPlat)
                {
                    _movingPlat.ClearPassenger(transform);
                    _movingPlat = null;
                }
                _leftColliding = false;
                _rightColliding = false;
                _colliding = false;
            }

            // Unity compares destroyed objects equal to null. This turns a destroyed platform
            // reference into a true null.
            if (!_movingPlat)
            {
                _movingPlat = null;
            }

            // Any grounded frame resets the coyote timer and enables input reading through
            // _firstLanding.
            if (_grounded)
            {
                _lastGrounded = 0;
                _firstLanding = true;
            }
        }

        /// <summary>
        /// Blocks movement input again until the next grounded frame.
        /// </summary>
        public void ResetHasLanded(){
            _firstLanding = false;
        }

        /// <summary>
        /// Launches a jump at jumpSpeed, keeping horizontal velocity, unless the 0.125 s jump
        /// cooldown is still running. The forced ground check updates contacts and platform without
        /// firing OnLanded. Grounded is cleared and gravity reapplied right away rather than
        /// waiting for LateUpdate.
        /// </summary>
        public void Jump()
        {
            if (_jumpTimer <= 0)
            {
                CheckGrounded(true, true);

                rb.velocity = new Vector2(rb.velocity.x, jumpSpeed);
                _jumpTimer = 0.125f;
                _jumping = true;
                _canJump = false;

                _jumpCount++;
                // A first jump made after the coyote window counts as an air jump. Walking off a
                // ledge and pressing jump 0.2 s later raises the count from 1 to 2 and plays the
                // double-jump effects; with _maxJumps 2 no further air jump remains.
                if (_lastGrounded >= 0.15f && _jumpCount < 2) {
                    _jumpCount = 2;
                }
                if (_jumpCount > 1)
                {
                    PlayClip(PlayerSFX.DoubleJump);
                    StartCoroutine(DoubleJumpRoutine());
                }
                else
                {
                    PlayClip(PlayerSFX.Jump);
                }

                _grounded = false;
                UpdateGravity();
            }
        }

        /// <summary>
        /// Sets the object active if it was inactive, replaces velocity with an impulse (a velocity
        /// change of force divided by mass), and starts the jump cooldown and jump-hold state. It
        /// does not change _jumpCount or _canJump.
        /// </summary>
        public void ScriptedJump(Vector2 force, bool playSound = true)
        {
            if (!gameObject.activeInHierarchy){
                gameObject.SetActive(true);
            }
            rb.velocity = Vector2.zero;
            rb.AddForce(force, ForceMode2D.Impulse);
            if (playSound){
                PlayClip(PlayerSFX.Jump);
            }

            _jumpTimer = 0.125f;
            _jumping = true;
        }

        /// <summary>
        /// Stopping the sound source silences any looping dash clip. The wall check is then
        /// suspended until the player is clear of the wall.
        /// </summary>
        private void CancelSideDash()
        {
            sideDashing = false;
            _sfxSource.Stop();
            StartCoroutine(IgnoreWallHack());
        }

        /// <summary>
        /// Waits one frame, then keeps the flag set for as long as WallHack would still zero
        /// horizontal velocity.
        /// </summary>
        private IEnumerator IgnoreWallHack(){
            _ignoreWallHack = true;
            yield return null;

            while (WallHack(rb.velocity))
            {
                yield return null;
            }

            _ignoreWallHack = false;
        }

        /// <summary>
        /// Ends both charging and boosting and resets the charge, so the next charge starts from
        /// zero.
        /// </summary>
        private void CancelRocketBoost(){
            _rocketBoostCharging = false;
            rocketBoosting = false;
            _rocketBoostChargeTimer = 0;
            _sfxSource.Stop();
        }

        /// <summary>
        /// Clears the pound flag and stops the looping pound sound; body damage and particles
        /// follow on their next refresh.
        /// </summary>
        public void CancelGroundPound()
        {
            _groundPounding = false;
            _sfxSource.Stop();
        }

        /// <summary>
        /// Convenience overload that lets invincibility apply.
        /// </summary>
        public void Damage(float amount, DamageType damageType)
        {
            Damage(amount, damageType, false);
        }
        /// <summary>
        /// Checks run in order. Death or an active ground pound drops the hit before the lava and
        /// electric override, so those types are dropped too while pounding unless the caller
        /// passes true. Otherwise lava and electric ignore invincibility frames and the dash
        /// upgrade.
        /// </summary>
        public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
        {
            if (_isDead || (_groundPounding && !ignoreInvincible)){
                return;
            }

            if (damageType == DamageType.Lava || damageType == DamageType.Electric)
            {
                ignoreInvincible = true;
            }

            if (!ignoreInvincible)
            {
                if (_invincible || (sideDashing && sideDashUpgraded)){
                    return;
                }
            }

            // The reinforced chassis halves damage with a floor of 1. A hit of 3 becomes 1.5, and
            // a hit of 1 becomes 0.5, then 1.
            if (_reinforcedChassis)
            {
                amount *= 0.5f;
                if (amount < 1)
                {
                    amount = 1;
                }
            }

            health -= amount;
            UpdateUI();

            // Death tests the health truncated to an int, so 0.5 remaining counts as dead and
            // Explode runs.
            if ((int)health <= 0)
            {
                Explode();
            }
            else
            {
                // Lava and electric hits always start their own reaction routine. Other hits flash
                // and grant invincibility only when not already invincible.
                if (damageType == DamageType.Lava)
                {
                    PlayClip(PlayerSFX.Hurt);
                    AudioManager.PlayClip(lavaSound);
                    StartCoroutine(LavaRoutine());
                }
                else if (damageType == DamageType.Electric)
                {
                    PlayClip(PlayerSFX.Hurt);
                    AudioManager.PlayClip(shockSound);
                    StartCoroutine(ElectricRoutine());
                }
                else
                {
                    if (!_invincible)
                    {
                        PlayClip(PlayerSFX.Hurt);
                        StartCoroutine(InvincibilityRoutine());
                    }
                }
            }
        }

        /// <summary>
        /// Makes the player invincible for 0.4 s and bounces them upward. Vertical speed gets +25,
        /// capped at 15: falling at -5 becomes 15 and falling at -12 becomes 13. Meanwhile it tints
        /// the sprite orange and emits the double-jump particles.
        /// </summary>
        public IEnumerator LavaRoutine()
        {
            _invincible = true;
            Vector2 forceDir = rb.velocity;
            forceDir.y += 25;
            if (forceDir.y > 15)
            {
                forceDir.y = 15;
            }

            rb.velocity = forceDir;
            foreach (ParticleSystem particle in _doubleJumpParticles)
            {
                var emitModule = particle.emission;
                emitModule.enabled = true;
            }
            _anim.SetBool("Lava", true);
            _sprite.color = new Color(1, 0.5f, 0, 1);
            yield return new WaitForSeconds(0.4f);
            _sprite.color = Color.white;
            _anim.SetBool("Lava", false);
            foreach (ParticleSystem particle in _doubleJumpParticles)
            {
                var emitModule = particle.emission;
                emitModule.enabled = false;
            }
            _invincible = false;
        }

        /// <summary>
        /// Invincible for about 0.5 s, cancelling any pound and applying the same capped upward
        /// bounce as lava. reverseControls is set every frame, since Update clears it after each
        /// use.
        /// </summary>
        public IEnumerator ElectricRoutine()
        {
            _invincible = true;
            if (_groundPounding)
            {
                CancelGroundPound();
            }

            Vector2 forceDir = rb.velocity;
            forceDir.y += 25;
            if (forceDir.y > 15)
            {
                forceDir.y = 15;
            }

            rb.velocity = forceDir;
            _anim.SetBool("Shock", true);
            float timer = 0;
            while (timer < 0.5f)
            {
                reverseControls = true;
                timer += Time.deltaTime;
                yield return null;
            }
            _anim.SetBool("Shock", false);

            _invincible = false;
        }

        /// <summary>
        /// Three red and clear flashes of 1/15 s each, then white for another 1/15 s, so about 0.47
        /// s of invincibility in total.
        /// </summary>
        private IEnumerator InvincibilityRoutine()
        {
            _invincible = true;
            for (int i = 0; i < 3; i++)
            {
                _sprite.color = Color.red;
                yield return new WaitForSeconds(1.0f / 15);
                _sprite.color = Color.clear;
                yield return new WaitForSeconds(1.0f / 15);
            }
            _sprite.color = Color.white;
            yield return new WaitForSeconds(1.0f / 15);
            _invincible = false;
        }

        /// <summary>
        /// Spawns the explosion effect, rumbles and starts the death sequence with a 0.5 s delay.
        /// It has no guard of its own; DeathSequence ignores repeat calls.
        /// </summary>
        public void Explode()
        {
            if (explosion)
            {
                GameObject temp = Instantiate(explosion);
                temp.transform.position = transform.position + Vector3.up / 2;
            }

            StartCoroutine(Vibrate(0.5f, 0.5f, 0.5f));
            StartCoroutine(DeathSequence(0.5f));
        }

        /// <summary>
        /// Does nothing once dead; otherwise it rumbles and starts the death sequence with no
        /// delay.
        /// </summary>
        public void Die(float delay = 0)
        {
            if (_isDead == false)
            {
                Debug.Log("Dead");
                StartCoroutine(Vibrate(0.5f, 0.5f, 0.5f));
                StartCoroutine(DeathSequence());
            }
        }

        /// <summary>
        /// Only triggers carrying an Interactable matter. The previously active one is told the
        /// player left before the new one replaces it.
        /// </summary>
        public void EnterTrigger(PlayerTrigger playerTrigger)
        {
            Interactable interactable = playerTrigger.GetComponent<Interactable>();
            if (interactable)
            {
                if (ActiveInteractable)
                {
                    ActiveInteractable.LeaveInteractionZone();
                }
                ActiveInteractable = interactable;
            }
        }

        /// <summary>
        /// Clears the active interactable only when the exited trigger is the current one, so
        /// overlapping zones do not clear each other.
        /// </summary>
        public void ExitTrigger(PlayerTrigger playerTrigger)
        {
            Interactable interactable = playerTrigger.GetComponent<Interactable>();
            if (interactable && ActiveInteractable == interactable)
            {
                ActiveInteractable = null;
            }
        }

        public void Interact()
        {
            CheckInteractable();
        }

        /// <summary>
        /// The dead flag is set before the first yield, so overlapping calls stop at the guard. It
        /// cancels every move and freezes and hides the player. After the delay it plays the death
        /// sound and asks the level to respawn.
        /// </summary>
        private IEnumerator DeathSequence(float delay = 0)
        {
            if (_isDead) yield break;

            _isDead = true;
            CancelGroundPound();
            CancelRocketBoost();
            CancelSideDash();
            UpdateParticleSystems();
            rb.velocity = Vector2.zero;

            rb.isKinematic = true;
            DisableSprite();
            if (_groundParticles.isPlaying)
            {
                _groundParticles.Stop();
            }

            _anim.enabled = false;
            GetComponent<Collider2D>().enabled = false;
            yield return new WaitForSeconds(delay);

            PlayClip(PlayerSFX.Die);
            LevelController.instance.Respawn();
        }

        public void EnableInput()
        {
            enableInput = true;
        }

        public void DisableInput()
        {
            enableInput = false;
        }

        /// <summary>
        /// Reverses DisablePhysics, both the body and the collider.
        /// </summary>
        public void EnablePhysics()
        {
            rb.isKinematic = false;
            collider.enabled = true;
        }

        /// <summary>
        /// Locks input and keeps 10% of current velocity; NormalUpdate performs the jump on the
        /// next grounded frame.
        /// </summary>
        public void ForceJump(){
            DisableInput();
            rb.velocity *= 0.1f;
            _forceJump = true;
        }

        /// <summary>
        /// Either freezes at once or waits for ground first. The collider stays on only when
        /// leaveColliderActive is true.
        /// </summary>
        public void DisablePhysics(bool waitForGrounded = false, bool leaveColliderActive = false)
        {
            if (waitForGrounded)
            {
                StartCoroutine(DisablePhysicsWhenGrounded(leaveColliderActive));
            }
            else
            {
                rb.velocity = Vector2.zero;
                rb.isKinematic = true;
                collider.enabled = leaveColliderActive;
            }
        }

        /// <summary>
        /// Polls the static instance's grounded state, not this object's, every frame until it is
        /// true.
        /// </summary>
        private IEnumerator DisablePhysicsWhenGrounded(bool leaveColliderActive)
        {
            while (!instance.IsGrounded)
            {
                yield return null;
            }
            rb.velocity = Vector2.zero;
            rb.isKinematic = true;
            collider.enabled = leaveColliderActive;
        }

        public virtual void EnableSprite()
        {
            _sprite.enabled = true;
        }
        public virtual void DisableSprite()
        {
            _sprite.enabled = false;
        }

        /// <summary>
        /// Scripted walk to position's x at the given speed, optionally after a delay and with a
        /// callback at the end.
        /// </summary>
        public void ScriptedWalk(Vector3 position, float speed = 1, System.Action callback = null, float delay = 0)
        {
            StartCoroutine(Walk(position, speed, callback, delay));
        }

        /// <summary>
        /// Ignored while a check is already running. A present, enabled interactable starts the
        /// interaction routine; anything else plays the check-nothing animation.
        /// </summary>
        public void CheckInteractable()
        {
            if (!_checkingInteractable)
            {
                if (_activeInteractable != null && _activeInteractable.enabled && _activeInteractable.playerIsPresent)
                {
                    StartCoroutine(CheckInteractableRoutine());
                }
                else
                {
                    CheckNothing();
                }
            }
        }

        /// <summary>
        /// Keeps the enumerator so it can be stopped early.
        /// </summary>
        public void CheckNothing()
        {
            _checkNothingRoutine = CheckNothingRoutine();
            StartCoroutine(_checkNothingRoutine);
        }

        /// <summary>
        /// Tweens x toward the target with SmoothStep easing while keeping the current height and
        /// slope-snapping with a 0.02 offset. The duration is 0.7 / speed seconds per unit of x
        /// distance, so 3 units at speed 1 take 2.1 s and zero distance skips the loop. Any dash or
        /// pound is cancelled first. The callback runs after the end of the frame.
        /// </summary>
        private IEnumerator Walk(Vector3 position, float speed, System.Action callback = null, float delay = 0)
        {
            if (sideDashing)
            {
                CancelSideDash();
            }
            if (_groundPounding)
            {
                CancelGroundPound();
            }
            float timer = 0;
            float time = 0.7f / speed;

            Vector3 start = transform.position;
            Vector3 target = position;
            target.z = start.z;

            CheckGrounded(true);
            if (IsGrounded)
            {
                _anim.SetBool("OnGround", true);
                _grounded = true;
            }

            _anim.SetBool("MovingHoriz", false);

            SetFacing((target - start).normalized.x > 0);

            yield return new WaitForSeconds(delay);

            _anim.SetBool("MovingHoriz", true);

            time *= Mathf.Abs(target.x - start.x);

            while (timer < time)
            {
                timer += Time.deltaTime;
                float y = transform.position.y;
                transform.position = Vector3.Lerp(start, target, Mathf.SmoothStep(0, 1, timer / time));
                transform.position = new Vector3(transform.position.x, y, transform.position.z);
                NormalizeSlope(0.02f);
                _anim.SetBool("MovingHoriz", true);
                yield return null;
            }

            _anim.SetBool("MovingHoriz", false);

            yield return new WaitForEndOfFrame();
            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Keeps the double-jump particles on for up to 0.5 s, ending early once vertical speed is
        /// no longer positive.
        /// </summary>
        private IEnumerator DoubleJumpRoutine()
        {
            foreach (var v in _doubleJumpParticles)
            {
                var emitModule = v.emission;
                emitModule.enabled = true;
            }
            float timer = 0.5f;
            while (timer > 0 && rb.velocity.y > 0)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            foreach (var v in _doubleJumpParticles)
            {
                var emitModule = v.emission;
                emitModule.enabled = false;
            }
        }
        /// <summary>
        /// Doors are used at once. For an NPC the player faces it, and if closer than 0.5 on x
        /// first hops away and waits to land plus 0.3 s. It then talks to the NPC and waits until
        /// input is re-enabled. Other interactables play the check animation, interact and wait the
        /// same way. At the end transitions resume and the vertical scale is reset to match
        /// gravity.
        /// </summary>
        private IEnumerator CheckInteractableRoutine()
        {
            _checkingInteractable = true;
            if (_activeInteractable != null)
            {
                NPC npc = _activeInteractable.GetComponent<NPC>();
                if (_activeInteractable.GetComponent<Door>())
                {
                    _activeInteractable.Interact();
                }
                else if (npc)
                {
                    float distance = 0.5f;
                    float xDist = transform.position.x - _activeInteractable.transform.position.x;
                    bool facingRight = xDist <= 0;
                    SetFacing(facingRight);
                    if (Mathf.Abs(xDist) < distance)
                    {
                        DisableInput();
                        npc.HideSpeechBubble();
                        // The hop's horizontal force grows as the NPC gets closer: sign + 2 * sign
                        // * (1 - |xDist| / 0.5). An offset of 0.1 to the right gives 1 + 2 * 0.8 =
                        // 2.6; an offset of 0.25 to the left gives -2. The push is always away
                        // from the NPC.
                        float horiz = Mathf.Sign(xDist) + ((2 * Mathf.Sign(xDist)) * (1 - Mathf.Abs(xDist / distance)));
                        ScriptedJump(new Vector2(horiz, 6));
                        yield return new WaitForSeconds(0.2f);
                        while (!IsGrounded)
                        {
                            yield return null;
                        }
                        yield return new WaitForSeconds(0.3f);
                        EnableInput();
                    }
                    npc.Interact();
                    yield return new WaitForFixedUpdate();
                    while (!enableInput)
                    {
                        yield return null;
                    }
                }
                else
                {
                    _anim.SetTrigger("CheckInteractable");
                    _anim.SetBool("PauseTransitions", true);
                    _activeInteractable.Interact();
                    yield return new WaitForFixedUpdate();
                    while (!enableInput)
                    {
                        yield return null;
                    }
                }
            }
            while (!enableInput)
            {
                yield return null;
            }
            _anim.SetBool("PauseTransitions", false);
            var dir = flippedGravity ? -1 : 1;
            transform.localScale = new Vector3(1, dir, 1);

            _checkingInteractable = false;
        }
        private IEnumerator CheckNothingRoutine(){
            _checkingInteractable = true;
            _anim.SetTrigger("CheckNothing");
            _anim.SetBool("PauseTransitions", true);
            PlayClip(PlayerSFX.Confused);
            yield return new WaitForFixedUpdate();

            // Waits one physics step so the trigger has moved the animator. It then waits until
            // the current state's normalized time reaches 1, meaning the animation has played
            // through once.
            while (_anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            {
                yield return null;
            }
            _anim.SetBool("PauseTransitions", false);
            _checkingInteractable = false;
            _checkNothingRoutine = null;
        }

        /// <summary>
        /// Stops the running check and restores the state CheckNothingRoutine would restore on
        /// finishing. It must only be called while _checkNothingRoutine is set, as every caller
        /// checks.
        /// </summary>
        private void CancelCheckNothing()
        {
            StopCoroutine(_checkNothingRoutine);
            _anim.SetBool("PauseTransitions", false);
            _checkingInteractable = false;
            _checkNothingRoutine = null;
        }

        public bool winning { get; private set; }
        /// <summary>
        /// Locks input and physics, parents the player to the platform so it rides along, and walks
        /// to the platform's centre x. winning stays true until the walk finishes.
        /// </summary>
        public IEnumerator WinPlatformSequence(WinPlatform platform){
            winning = true;
            DisableInput();
            DisablePhysics();
            transform.SetParent(platform.transform);
            Vector3 targetPos = transform.position;
            targetPos.x = platform.transform.position.x;
            yield return StartCoroutine(Walk(targetPos, 1));
            winning = false;
        }

        public void SetAnimTrigger(string trigger)
        {
            _anim.SetTrigger(trigger);
        }

        /// <summary>
        /// Without a UIManager it returns before clamping, so health stays unclamped.
        /// </summary>
        public void UpdateUI()
        {
            if (!UIManager.instance)
            {
                return;
            }

            if (health > maxHealth)
            {
                health = maxHealth;
            }

            if (health < 0)
            {
                health = 0;
            }

            UIManager.instance.HUD.SetHealthMax(maxHealth);
            UIManager.instance.HUD.SetHealth(health);
        }

        /// <summary>
        /// Landing handler, called once per airborne-to-grounded change. It zeroes vertical
        /// velocity, emits dust on hard landings, restores jumps and dash time and primes a held
        /// jump. It resolves a ground pound into impact effects; otherwise a hard landing plays the
        /// land sound.
        /// </summary>
        private void OnLanded()
        {
            _firstLanding = true;

            Vector2 velocity = rb.velocity;
            velocity.y = 0;
            rb.velocity = velocity;

            // A landing counts as hard when the last vertical speed reached a fifth of gravity's
            // magnitude. With gravity -9.81 that is 1.962.
            float minAmountForSlam = Mathf.Abs(Physics2D.gravity.y * 0.2f);
            bool reachedMinAmountForSlam = _lastNonZeroVelocityY >= minAmountForSlam;
            if (reachedMinAmountForSlam || _jumpHoldTimer > 0 || _groundPounding)
            {
                var emitModule = _groundParticles.emission;
                emitModule.enabled = true;
                // Dust is emitted once, 4 to 6 particles, since the integer Random.Range excludes
                // its upper bound.
                _groundParticles.Emit(UnityEngine.Random.Range(4, 7));
                emitModule.enabled = false;
            }
            _jumpCount = 0;
            _sideDashDurationTimer = _sideDashDurationTime;

            if (_jumpHoldTimer > 0)
            {
                _jumpHoldTimer = 0.125f;
            }

            if (_groundPounding)
            {
                CancelGroundPound();
                StartCoroutine(Vibrate(0.5f, 0.5f, 0.3f, 1.0f / 12));
                StartCoroutine(JustGroundPounded());
                if (groundPoundUpgraded)
                {
                    StartCoroutine(SpawnShockWaves());
                }
                PlayClip(PlayerSFX.Impact2);
                if (this == instance)
                {
                    TargetCamera.instance.Shake(0.3f, 1.0f / 10);
                }
            }
            else if (reachedMinAmountForSlam)
            {
                PlayClip(PlayerSFX.Land);
            }
        }

        private IEnumerator JustGroundPounded()
        {
            _justPounded = true;
            yield return new WaitForSeconds(0.1f);
            _justPounded = false;
        }

        /// <summary>
        /// After an optional delay, runs motor 0 at the left amount and motor 1 at the right
        /// amount, for duration, on every joystick of the controller that supports vibration.
        /// </summary>
        protected virtual IEnumerator Vibrate(float lAmount, float rAmount, float duration, float delay = 0f)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            IList<Rewired.Joystick> joysticks = controller.controllers.Joysticks;
            for (int i = 0; i < joysticks.Count; i++)
            {
                Rewired.Joystick joystick = joysticks[i];
                if (!joystick.supportsVibration)
                {
                    continue;
                }

                if (joystick.vibrationMotorCount > 0)
                {
                    joystick.SetVibration(0, lAmount, duration);
                }

                if (joystick.vibrationMotorCount > 1)
                {
                    joystick.SetVibration(1, rAmount, duration);
                }
            }
        }

        /// <summary>
        /// Three waves 0.125 s apart. Each wave spawns one projectile moving right and one moving
        /// left at 10 units per second from the player's current position, parented to the player's
        /// parent. The rotations are mirrored when gravity is flipped.
        /// </summary>
        private IEnumerator SpawnShockWaves()
        {
            for (int i = 0; i < 3; i++)
            {
                var quat = flippedGravity ? Quaternion.Euler(0f, 0f, 180f) : Constants.flippedFacing;
                Rigidbody2D temp = Instantiate(shockWave, transform.position, quat, transform.parent);
                temp.velocity = Vector3.right * 10;
                var quat2 = flippedGravity ? Quaternion.Euler(0f, 180f, 180f) : Quaternion.identity;
                temp = Instantiate(shockWave, transform.position, quat2, transform.parent);
                temp.velocity = Vector3.left * 10;
                yield return new WaitForSeconds(0.125f);
            }
        }

        /// <summary>
        /// PlayerSFX values are used directly as clip indices on the SFX source.
        /// </summary>
        private void PlayClip(PlayerSFX sfx)
        {
            _sfxSource.PlayClip((int)sfx, 1, 1);
        }

        private void PlayClipLooping(PlayerSFX sfx)
        {
            _sfxSource.PlayClipLooping((int)sfx, 1, 1);
        }

        private void StopAll()
        {
            _sfxSource.Stop();
        }

        public void PlayClipByIndex(int i)
        {
            _sfxSource.PlayClip(i, 1, 1);
        }

        /// <summary>
        /// Airborne only: sets the jump count to 1, so with _maxJumps 2 exactly one more air jump
        /// is available.
        /// </summary>
        public void RechargeDoubleJump()
        {
            if (!_grounded)
            {
                _jumpCount = 1;
            }
        }

        /// <summary>
        /// Ignored while kinematic or while input is disabled.
        /// </summary>
        void OnCollisionStay2D(Collision2D collision)
        {
            if (rb.isKinematic || !enableInput)
            {
                return;
            }

            switch (collision.collider.tag) {
                case "Tube":
                    // Grounded excludes dashing, so the dash flag is dropped for one forced ground
                    // check, without a landing event, and then restored.
                    if (sideDashing) {
                        sideDashing = false;
                        CheckGrounded(true, true);
                        sideDashing = true;
                    }
                    // Enters a tube only when standing on the side its entrance faces and pushing
                    // into it. A north entrance needs the stick down past -0.75; east needs left
                    // input, south needs up input and west needs right input.
                    if (_grounded){
                        var tube = collision.collider.transform.parent.GetComponent<Tube>();
                        var tubeDir = tube.GetEntranceDirection(collision.collider.gameObject);
                        var playerDir = Tube.GetDirFromVector(transform.position - collision.collider.transform.position);
                        if (tubeDir != CardinalDirection.invalid && tubeDir == playerDir)
                        {
                            var stickDir = GetStickDirection();
                            switch (tubeDir)
                            {
                                case CardinalDirection.North:
                                        if (stickDir == StickDir.Down && _vert < -0.75f)
                                            tube.CarryPlayer(collision.collider.gameObject);
                                    break;
                                case CardinalDirection.East:
                                        if (_horiz < 0)
                                            tube.CarryPlayer(collision.collider.gameObject);
                                    break;
                                case CardinalDirection.South:
                                        if (_vert > 0)
                                            tube.CarryPlayer(collision.collider.gameObject);
                                    break;
                                case CardinalDirection.West:
                                        if (_horiz > 0)
                                            tube.CarryPlayer(collision.collider.gameObject);
                                    break;
                            }
                        }
                    }
                    break;
                case "Enemy":
                    // Dashing into an enemy deals 10 flatten damage for each frame the contact
                    // lasts.
                    if (sideDashing) {
                        var enemy = collision.collider.GetComponent<Enemy>();
                        if (enemy)
                        {
                            enemy.Damage(10, DamageType.Flatten);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies a palette and saves its name to the active slot.
        /// </summary>
        public void SetMaterial(string materialName)
        {
            SetMaterial(materialName, true);
        }

        /// <summary>
        /// Loads the palette material from Resources and applies it to the main sprite and every
        /// matching sub-sprite. If the load fails nothing changes, and nothing is saved. The name
        /// is saved only with an active slot and save set.
        /// </summary>
        public void SetMaterial(string materialName, bool save)
        {
            if (_subSprites == null)
            {
                GetSubSprites();
            }
            Material material = Resources.Load<Material>("SelmenexPalettes/" + materialName);
            if (material != null)
            {
                _sprite.material = material;
                foreach (SpriteRenderer ss in _subSprites)
                {
                    ss.material = material;
                }

                if (SaveGameManager.activeSlot != null && save)
                {
                    SaveGameManager.SetString("SelmenexMaterial", materialName);
                }
            }
        }

        /// <summary>
        /// Collects all child renderers under the facing transform, inactive ones included, whose
        /// material name matches the main sprite's.
        /// </summary>
        public void GetSubSprites()
        {
            List<SpriteRenderer> subSprites = new List<SpriteRenderer>();
            foreach(SpriteRenderer spriteRenderer in _transformWhenFlipped.GetComponentsInChildren<SpriteRenderer>(true))
            {
                if (spriteRenderer.material.name == _sprite.material.name)
                {
                    subSprites.Add(spriteRenderer);
                }
            }
            _subSprites = subSprites.ToArray();
        }

        /// <summary>
        /// Jump launch speed, signed away from the current floor.
        /// </summary>
        private float jumpSpeed
        {
            get { return flippedGravity ? -9.5f : 9.5f; }
        }

        public bool flippedGravity { get; private set; }

        /// <summary>
        /// Ignored while kinematic. It moves the player by the collider's full height toward the
        /// new floor, for example 1 unit with a half height of 0.5, and mirrors the vertical scale.
        /// </summary>
        public void FlipGravity()
        {
            if (rb.isKinematic)
            {
                return;
            }

            flippedGravity = !flippedGravity;
            if (flippedGravity)
            {
                transform.position += Vector3.up * collider.bounds.extents.y * 2;
                transform.localScale = new Vector3(1, -1, 1);
            }
            else
            {
                transform.position += Vector3.down * collider.bounds.extents.y * 2;
                transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Starts the eye-light sequence.
        /// </summary>
        public void LightsOn()
        {
            StartCoroutine(EyeLightsRoutine());
        }

        public void AntennaSequence(){
            StartCoroutine(AntennaRoutine());
        }
        /// <summary>
        /// Locks input, plays the antenna animation and then hops backward with an impulse of (-2
        /// times facing, 8). It suppresses landing handling for 2 s, then refreshes ground state
        /// without a landing event. Input stays locked afterwards.
        /// </summary>
        private IEnumerator AntennaRoutine(){
            DisableInput();
            _anim.SetTrigger("Antenna");
            yield return new WaitForSeconds(0.25f);
            ScriptedJump(new Vector3(GetFacing() * -2, 8));
            yield return new WaitForSeconds(0.25f);
            _noLand = true;
            yield return new WaitForSeconds(2f);
            _noLand = false;
            CheckGrounded(true, true);
        }

        /// <summary>
        /// Turns on the first light. After 1/12 s the second shows for 0.25 s, goes off, flickers
        /// three times at 1/24 s intervals and then stays on.
        /// </summary>
        private IEnumerator EyeLightsRoutine()
        {
            if (lights != null && lights.Length > 0)
            {
                lights[0].gameObject.SetActive(true);
                yield return new WaitForSeconds(1.0f / 12);
                if (lights.Length > 1)
                {
                    lights[1].gameObject.SetActive(true);
                    yield return new WaitForSeconds(0.25f);
                    lights[1].gameObject.SetActive(false);
                    yield return new WaitForSeconds(1.0f / 12);

                    for (int i = 0; i < 3; i++)
                    {
                        lights[1].gameObject.SetActive(true);
                        yield return new WaitForSeconds(1.0f / 24);
                        lights[1].gameObject.SetActive(false);
                        yield return new WaitForSeconds(1.0f / 24);
                    }
                    lights[1].gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Gives 8 frames in which a stalled dash or boost is not treated as blocked.
        /// </summary>
        public void TileBreakHack()
        {
            _tileBreakHack = 8;
        }

        #region Weapons
        /// <summary>
        /// Rebuilds the unlocked list: Default always, plus each other type whose name is stored as
        /// true in the save. It sorts by each stats asset's order, clamps the saved index into
        /// range, loads the upgrade counts and applies the current weapon.
        /// </summary>
        public void SyncWeapons(){
            _unlockedWeapons.Clear();
            _unlockedWeapons.Add(PlayerWeaponType.Default);

            foreach (PlayerWeaponType weaponType in System.Enum.GetValues(typeof(PlayerWeaponType)))
            {
                if (weaponType == PlayerWeaponType.Default)
                {
                    continue;
                }

                if (SaveGameManager.GetBool(weaponType.ToString()))
                {
                    _unlockedWeapons.Add(weaponType);
                }
            }

            _unlockedWeapons.Sort((PlayerWeaponType w1, PlayerWeaponType w2) =>
            {
                return weaponStats[w1].order.CompareTo(weaponStats[w2].order);
            });

            if (SaveGameManager.activeSlot != null)
            {
                _currentWeaponIndex = Mathf.Clamp(SaveGameManager.activeSlot.currentWeaponIndex, 0, _unlockedWeapons.Count - 1);
            }

            speedUpgrades = SaveGameManager.GetInt("WeaponSpeed");
            rofUpgrades = SaveGameManager.GetInt("WeaponROF");
            sizeUpgrades = SaveGameManager.GetInt("WeaponSize");

            MatchCurrentWeapon();
        }

        /// <summary>
        /// Duplicate unlocks are ignored. The selected weapon is looked up again after sorting so
        /// the selection survives the new entry, and both the index and the unlock flag are saved.
        /// </summary>
        public void UnlockWeapon(PlayerWeaponType weaponType){
            if (!_unlockedWeapons.Contains(weaponType))
            {
                PlayerWeaponType currentWeapon = _unlockedWeapons[_currentWeaponIndex];
                _unlockedWeapons.Add(weaponType);
                _unlockedWeapons.Sort((PlayerWeaponType w1, PlayerWeaponType w2) =>
                {
                    return weaponStats[w1].order.CompareTo(weaponStats[w2].order);
                });
                _currentWeaponIndex = _unlockedWeapons.IndexOf(currentWeapon);

                if (SaveGameManager.activeSlot != null)
                {
                    SaveGameManager.activeSlot.currentWeaponIndex = _currentWeaponIndex;
                }

                SaveGameManager.SetBool(weaponType.ToString(), true);
            }
        }

        /// <summary>
        /// Wraps from the first weapon to the last, saves the index, shows the swap on the HUD and
        /// applies the new weapon's stats.
        /// </summary>
        public void PreviousWeapon(){
            PlayerWeaponType previousWeaponType = _unlockedWeapons[_currentWeaponIndex];
            if (_currentWeaponIndex == 0)
            {
                _currentWeaponIndex = _unlockedWeapons.Count - 1;
            }
            else
            {
                _currentWeaponIndex--;
            }

            if (SaveGameManager.activeSlot != null)
            {
                SaveGameManager.activeSlot.currentWeaponIndex = _currentWeaponIndex;
            }

            PlayerWeaponType currentWeaponType = _unlockedWeapons[_currentWeaponIndex];
            if (_unlockedWeapons.Count > 0)
            {
                UIManager.instance.HUD.ShowWeaponSwap(previousWeaponType, currentWeaponType, false);
            }
            MatchCurrentWeapon();
        }

        /// <summary>
        /// Wraps from the last weapon to the first; otherwise it mirrors PreviousWeapon.
        /// </summary>
        public void NextWeapon()
        {
            PlayerWeaponType previousWeaponType = _unlockedWeapons[_currentWeaponIndex];
            if (_currentWeaponIndex >= _unlockedWeapons.Count - 1)
            {
                _currentWeaponIndex = 0;
            }
            else
            {
                _currentWeaponIndex++;
            }

            if (SaveGameManager.activeSlot != null)
            {
                SaveGameManager.activeSlot.currentWeaponIndex = _currentWeaponIndex;
            }

            PlayerWeaponType currentWeaponType = _unlockedWeapons[_currentWeaponIndex];
            if (_unlockedWeapons.Count > 0)
            {
                UIManager.instance.HUD.ShowWeaponSwap(previousWeaponType, currentWeaponType, true);
            }
            MatchCurrentWeapon();
        }

        /// <summary>
        /// Caps at 5 and saves. The weapon is refreshed even when already at the cap.
        /// </summary>
        public void UpgradeSize()
        {
            if (sizeUpgrades < maxUpgrades){
                sizeUpgrades++;
                SaveGameManager.SetInt("WeaponSize", sizeUpgrades);
            }
            MatchCurrentWeapon();
        }

        public void UpgradeSpeed()
        {
            if (speedUpgrades < maxUpgrades)
            {
                speedUpgrades++;
                SaveGameManager.SetInt("WeaponSpeed", speedUpgrades);
            }
            MatchCurrentWeapon();
        }

        public void UpgradeROF()
        {
            if (rofUpgrades < maxUpgrades)
            {
                rofUpgrades++;
                SaveGameManager.SetInt("WeaponROF", rofUpgrades);
            }
            MatchCurrentWeapon();
        }

        /// <summary>
        /// Interpolates the selected weapon's stats from its upgrade counts, each divided by 5. It
        /// writes damage, scale, speed and penetration into the shared stats asset and assigns shot
        /// delay, arc and stats to the weapon. Other weapons' assets are only updated when they are
        /// selected.
        /// </summary>
        public void MatchCurrentWeapon(){
            PlayerWeaponType currentWeaponType = _unlockedWeapons[_currentWeaponIndex];
            PlayerWeaponStats currentWeaponStats = weaponStats[currentWeaponType];

            // Size upgrades set damage and scale. With 2 upgrades t = 0.4: rocket and grenade deal
            // 3.2, burst 1.05 and default 1.6.
            float t = Mathf.Clamp01((float)sizeUpgrades / 5);
            if (currentWeaponType == PlayerWeaponType.Rocket || currentWeaponType == PlayerWeaponType.Grenade)
            {
                currentWeaponStats.damage = Mathf.Lerp(2, 5, t);
            }
            else if (currentWeaponType == PlayerWeaponType.Burst)
            {
                currentWeaponStats.damage = Mathf.Lerp(0.75f, 1.5f, t);
            }
            else
            {
                currentWeaponStats.damage = Mathf.Lerp(1f, 2.5f, t);
            }
            currentWeaponStats.scale = Mathf.Lerp(currentWeaponStats.minScale, currentWeaponStats.maxScale, t);

            t = Mathf.Clamp01((float)speedUpgrades / 5);
            currentWeaponStats.speed = Mathf.Lerp(currentWeaponStats.minSpeed, currentWeaponStats.maxSpeed, t);

            if (currentWeaponType == PlayerWeaponType.Rocket || currentWeaponType == PlayerWeaponType.Grenade)
            {
                currentWeaponStats.penetration = 0;
            }
            else
            {
                // Speed upgrades also add penetration for non-explosive weapons, truncated: 3
                // upgrades give t = 0.6, Lerp 2.4 and 2 penetrations; 5 give 4.
                currentWeaponStats.penetration = (int)Mathf.Lerp(0, 4, t);
            }

            t = Mathf.Clamp01((float)rofUpgrades / 5);
            // Rate-of-fire upgrades move shot delay from the maximum toward the minimum, so more
            // upgrades mean shorter delays.
            _weapon.shotDelay = Mathf.Lerp(currentWeaponStats.maxShotDelay, currentWeaponStats.minShotDelay, t);

            _weapon.fireArc = currentWeaponStats.fireArc;
            _weapon.arcShots = currentWeaponStats.arcShots;

            _weapon.stats = currentWeaponStats;
        }
        #endregion
    }

    /// <summary>
    /// Contract for things that take damage. transform and enabled match members every
    /// MonoBehaviour already has, and Player implements transform explicitly.
    /// </summary>
    public interface IDamageable
    {
        Transform transform
        {
            get;
        }

        void Damage(float amount, DamageType damageType);
        /// <summary>
        /// Overload whose flag lets a hit bypass invincibility; Player still drops such a hit while
        /// dead.
        /// </summary>
        void Damage(float amount, DamageType damageType, bool ignoreInvincible);

        bool enabled
        {
            get;
        }
    }
}
