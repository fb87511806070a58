/*
 * Spawns a golden chip from the prefab, either at this spawner's position or at a given point,
 * launches it toward goldTechUnitTarget through GoldenTechUnit.Spawn, and fades the music out.
 */
using UnityEngine;

namespace Selmenex 
{
    public class BossChipSpawner : MonoBehaviour 
    {
        public GoldenTechUnit goldTechUnitPrefab;
        public Transform goldTechUnitTarget;

      public void Spawn()
      {
        // Both transforms are detached first, so the spawner and the chip's flight target no
        // longer follow, or get destroyed with, their former parents.
        transform.parent = null;
        goldTechUnitTarget.parent = null;
        GoldenTechUnit spawned = Instantiate(goldTechUnitPrefab);
        spawned.transform.position = transform.position;
        spawned.Spawn(goldTechUnitTarget);
        MusicManager.FadeOut(true);
      }

      public void Spawn(Vector3 position)
      {
        transform.parent = null;
        goldTechUnitTarget.parent = null;
        GoldenTechUnit spawned = Instantiate(goldTechUnitPrefab);
        // This overload differs only in where the chip starts.
        spawned.transform.position = position;
        spawned.Spawn(goldTechUnitTarget);
        MusicManager.FadeOut(true);
      }
  }
}
