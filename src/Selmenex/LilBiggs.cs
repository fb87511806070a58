/*
 * Explode puts a copy of the death particle prefab where this object stands, fires the child
 * BossChipSpawner and this object's ScrapSpawner, then destroys itself.
 */
using UnityEngine;

namespace Selmenex {
    public class LilBiggs : MonoBehaviour {

        public GameObject deathParticles;
        public GoldenTechUnit goldTechUnit;
        public Transform goldTechUnitTarget;

        public void Explode() {
            GameObject explosion = Instantiate(deathParticles);
            explosion.transform.position = transform.position;
            GetComponentInChildren<BossChipSpawner>().Spawn();
            GetComponent<ScrapSpawner>().Spawn();
            Destroy(gameObject);
        }
    }
}
