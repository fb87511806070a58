/*
 * A breakable crate. It remembers its peak squared speed and breaks on the next collision once
 * that peak reaches breakForce squared. It also breaks on Smasher contact, on a dash or ground
 * pound from the player when poundable, or when damage wears breakForce down to zero. Breaking
 * records state -1 with the LevelController and destroys the object.
 */
using UnityEngine;

using UnityEngine.Events;



namespace Selmenex

{
    public class WoodCrate : MonoBehaviour, ILevelStateObject, IDamageable

    {

        public GameObject spawnOnDeath;



        /// <summary>
        /// Serves both as the speed needed to break on impact and as the health drained by Damage.
        /// </summary>
        public float breakForce = 1;

        private Rigidbody2D _rb;

        /// <summary>
        /// Peak squared speed since Start. It is never lowered, so one fast moment keeps the crate
        /// fragile for the rest of its life.
        /// </summary>
        private float _maxVelocity = 0;



        public bool poundable = true;



        private ScrapSpawner _scrapSpawner;

        private TradingCardSpawner _cardSpawner;

        private Flasher _flasher;



        public UnityEvent onDeath;



        public int id { get; set; }

        /// <summary>
        /// -1 means broken. SetState with record passes this object to the LevelController.
        /// </summary>
        public int state { get; private set; }



        GameObject ILevelStateObject.gameObject => gameObject;



        Transform IDamageable.transform => transform;



        void Start()

        {

            _rb = GetComponent<Rigidbody2D>();

            _scrapSpawner = GetComponent<ScrapSpawner>();

            _cardSpawner = GetComponent<TradingCardSpawner>();

            _flasher = GetComponent<Flasher>();

        }



        void Update()

        {

            float velocityMag = _rb.velocity.sqrMagnitude;



            _maxVelocity = Mathf.Max(_maxVelocity, velocityMag);

        }



        void OnCollisionEnter2D(Collision2D collision)

        {

            // For example, breakForce 3 breaks the crate once it has reached speed 3 (squared 9).
            if (_maxVelocity >= breakForce * breakForce)

            {

                Die();

                return;

            }



            if (collision.collider.CompareTag("Smasher"))

            {

                Die();

                return;

            }



            bool playerCollision = collision.collider.CompareTag("Player");

            if (poundable && playerCollision)

            {

                if (Player.instance.sideDashing || Player.instance.IsGroundPounding)

                {

                    Die();

                    return;

                }

            }

        }



        /// <summary>
        /// Spawns the death object, raises onDeath, runs any scrap and card spawners, then records
        /// the broken state.
        /// </summary>
        public void Die()

        {

            if (spawnOnDeath)

            {

                Instantiate(spawnOnDeath, transform.position, Quaternion.identity);

            }

            if (onDeath != null)

            {

                onDeath.Invoke();

            }

            _scrapSpawner?.Spawn();

            _cardSpawner?.Spawn();

            SetState(-1, true);

            Destroy(gameObject);

        }



        /// <summary>
        /// Smasher trigger contact breaks the crate with its death object half a unit lower, and
        /// without onDeath or the spawners.
        /// </summary>
        void OnTriggerEnter2D(Collider2D collision)

        {

            if (collision.CompareTag("Smasher"))

            {

                if (spawnOnDeath)

                {

                    Instantiate(spawnOnDeath, transform.position - Vector3.up * 0.5f, Quaternion.identity);

                }

                SetState(-1, true);

                Destroy(gameObject);

            }

        }



        /// <summary>
        /// A state of -1 destroys the crate; record false changes only this object.
        /// </summary>
        public void SetState(int state, bool record)

        {

            this.state = state;

            if (this.state == -1)

            {

                Destroy(gameObject);

            }

            if (record)

            {

                LevelController.instance.RecordStateObject(this);

            }

        }



        public void Damage(float amount, DamageType damageType)

        {

            // Each point of damage removes 2. For example, breakForce 1 survives 0.25 damage (down
            // to 0.5, with a flash) and breaks on the next 0.25. A lowered value also lowers the
            // impact speed needed to break the crate.
            breakForce -= amount * 2;

            if (breakForce <= 0)

            {

                Die();

            }

            else

            {

                if (_flasher && !_flasher.flashing && poundable)

                {

                    _flasher.DamageFlash();

                }

            }

        }



        /// <summary>
        /// ignoreInvincible is ignored, so this behaves like the two-argument form.
        /// </summary>
        public void Damage(float amount, DamageType damageType, bool ignoreInvincible)

        {

            Damage(amount, damageType);

        }

    }

}
