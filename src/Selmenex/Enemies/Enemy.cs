/*
 * Holds an enemy's health and handles damage, hurt feedback and death. Damage subtracts health and
 * fires onDamage, then either plays a sound and red flash or calls Die. Die fires onDeath, spawns
 * drops unless manualDestruction is set, counts the kill in the save file and hands off to
 * SetState. SetState records the state with LevelController and destroys the object for state -1.
 * EnemyNote relays numbered cues 1 to 4 to four separate events.
 */
using UnityEngine;
using UnityEngine.Events;
using Selmenex.Achievements;

namespace Selmenex.Enemies
{
    public class Enemy : MonoBehaviour, ILevelStateObject, IDamageable
    {
        Transform IDamageable.transform { get { return transform; } }
        GameObject ILevelStateObject.gameObject { get { return gameObject; } }

        public float health = 5f;
        public GameObject spawnOnDeath;
        public ScrapSpawner scrapSpawner;
        private TradingCardSpawner _cardSpawner;
        public AudioClip hurtSound;
        public bool manualDestruction;
        [SerializeField]
        protected SpriteRenderer[] _renderers;
        public int id { get; set; }
        private int _state;
        public UnityEvent onDamage;
        public UnityEvent onDeath;
        public UnityEvent onEnemyNote01;
        public UnityEvent onEnemyNote02;
        public UnityEvent onEnemyNote03;
        public UnityEvent onEnemyNote04;

        public int state => _state;

        protected virtual void Awake()
        {
            if (_renderers == null || _renderers.Length == 0)
                _renderers = GetComponentsInChildren<SpriteRenderer>();
            
            scrapSpawner = GetComponent<ScrapSpawner>();
            _cardSpawner = GetComponent<TradingCardSpawner>();
        }

        /// <summary>
        /// Forwards to the two-argument overload, so it behaves exactly like that overload.
        /// </summary>
        public void Damage(float amount, DamageType damageType, bool ignoreInvincible)
        {
            Damage(amount, damageType);
        } 

        public virtual void Damage(float amount, DamageType damageType)
        {
            // Disabled enemies take no damage. Enemies that are already dead are not killed a
            // second time.
            if (!enabled || health <= 0f)
                return;
            
            health -= amount;

            onDamage?.Invoke();

            if (health <= 0f)
            {
                Die();
                return;
            }
            
            StartCoroutine(HurtRoutine());
        }

        protected virtual System.Collections.IEnumerator HurtRoutine()
        {
            if (hurtSound)
                AudioManager.PlayClipAtPoint(
                    hurtSound, 
                    transform.position
                );
            
            if (_renderers == null)
                yield break;
            
            // Two flashes, each 2/30 s red at half strength then 2/30 s cleared, take about 0.27 s
            // in total.
            for (int i = 0; i < 2; i++)
            {
                SetFlashColor(Color.red, 0.5f);
                yield return new WaitForSeconds(2f / 30f);
                SetFlashColor(Color.white, 0f);
                yield return new WaitForSeconds(2f / 30f);
            }
        }

        private void SetFlashColor(Color color, float amount)
        {
            if (_renderers == null){
                Debug.LogWarning($"{gameObject.name} Damageable has null _renderers Array");
                return;
            }

            foreach(SpriteRenderer r in _renderers){
                if (r != null)
                {
                    // Going through the material property gives each renderer its own material
                    // instance, so the flash does not touch shared materials.
                    r.material.SetColor("_FlashColor", color);
                    r.material.SetFloat("_FlashAmount", amount);
                }
            }
        }

        protected virtual void Die()
        {
            onDeath?.Invoke();
            if (!manualDestruction)
            {
                if (spawnOnDeath)
                {
                    GameObject spawnedGO = Instantiate(spawnOnDeath);
                    // The spawned object is placed at the centre of the first renderer's bounds,
                    // or 0.5 units above the pivot if there is no renderer. It is then activated
                    // in case the source was inactive.
                    if (_renderers != null && _renderers.Length > 0 && _renderers[0] != null)
                        spawnedGO.transform.position = _renderers[0].bounds.center;
                    else
                        spawnedGO.transform.position = transform.position + Vector3.up * 0.5f;
                    spawnedGO.gameObject.SetActive(true);
                }

                if (scrapSpawner)
                    scrapSpawner.Spawn();
                _cardSpawner?.Spawn();
            }

            if (SaveGameManager.instance && SaveGameManager.instance.saveFileData != null)
            {
                // Post-increment means kill is the count before this death. The achievement check
                // therefore covers prior counts 100 through 125 and is skipped once the
                // achievement is earned.
                int kill = SaveGameManager.instance.saveFileData.enemiesKilled++;
                SaveGameManager.instance.Save(false);
                if (kill >= 100 && kill <= 125 && !SaveGameManager.instance.saveFileData.achievements.Contains(AchievementID.EnemiesDefeated1))
                    AchievementManager.EarnAchievement(AchievementID.EnemiesDefeated1);
            }

            // With record true, state -1 destroys the object only when manualDestruction is off.
            SetState(-1, true);
        }

        public void SetState(int state, bool record)
        {
            _state = state;
            // For state -1, the object survives only when manualDestruction is set and the change
            // is recorded; an unrecorded -1 always destroys it.
            if (state == -1 && (!manualDestruction || !record))
                Destroy(gameObject);

            if (record && LevelController.instance)
                LevelController.instance.RecordStateObject(this);
        }

        // Called from playable boss. Intended to skip destruction animations.
        public void ScriptedDeath()
        {
            if (spawnOnDeath)
                Instantiate(spawnOnDeath).transform.position = transform.position + Vector3.up * 0.5f;

            if (scrapSpawner) 
                scrapSpawner.Spawn();
            _cardSpawner?.Spawn();

            // Clearing manualDestruction makes the following SetState destroy the object. Unlike
            // Die, this path neither fires onDeath nor counts the kill.
            manualDestruction = false;
            SetState(-1, true);
        }

        public virtual void EnemyNote(int id)
        {
            // Ids outside 1 to 4 are ignored.
            switch (id)
            {
                case 1:
                    onEnemyNote01?.Invoke();
                    break;
                case 2:
                    onEnemyNote02?.Invoke();
                    break;
                case 3:
                    onEnemyNote03?.Invoke();
                    break;
                case 4:
                    onEnemyNote04?.Invoke();
                    break;
            }
        }
    }
}
