/*
 * Swaps the sprites to one of the damage materials each time the Enemy reports damage, chosen from
 * the remaining health fraction.
 */
using UnityEngine;

namespace Selmenex.Enemies
{
    public class SetMaterialByHealth : MonoBehaviour
    {
        public SpriteRenderer[] renderers;
        public Material[] damageMaterials;

        private Enemy _enemy;
        private float _maxHealth;

        private void Awake()
        {
            _enemy = GetComponent<Enemy>();
            _enemy.onDamage.AddListener(OnDamage);
            _maxHealth = _enemy.health;
        }

        private void OnDamage()
        {
            var healthPercent = _enemy.health / _maxHealth;
            // For N materials, health splits into N+1 bands, and nothing changes above N/(N+1).
            // With 3 materials, 60% health gives 1 - (0.6 - 0.25) / 0.75 = 0.53, then floor(1.6) -
            // 1 = index 0; 30% gives index 1. Out-of-range results, such as zero health, keep the
            // current material.
            float chunkPercent = 1f / (damageMaterials.Length + 1);
            float chunkStop = damageMaterials.Length / (damageMaterials.Length + 1f);

            if (healthPercent < chunkStop)
            {
                healthPercent = 1f - ((healthPercent - chunkPercent) / chunkStop);
                int index = Mathf.FloorToInt(healthPercent * damageMaterials.Length) - 1;
                if (index < 0 || index >= damageMaterials.Length)
                {
                    return;
                }
                Material m = damageMaterials[index];
                foreach (SpriteRenderer r in renderers)
                {
                    r.material = m;
                }
            }
        }
    }
}
