/*
 * Spawns a batch of scrap at this position through ScrapManager, flipping their gravity when the
 * point lies inside a GravZone-tagged collider; testSpawn is an inspector toggle that spawns once
 * and clears itself.
 */
using System.Linq;
using UnityEngine;

public class ScrapSpawner : MonoBehaviour
{
    public bool testSpawn;

    public int _amount = 15;

    public int scrapValue = 1;

    private void Update()
    {
        if (testSpawn)
        {
            testSpawn = false;
            Spawn();
        }
    }

    public void Spawn()
    {
        bool queriesHitTriggers = Physics2D.queriesHitTriggers;
        // Trigger hits are enabled just for this check so trigger colliders count in the overlap
        // test, and the previous global setting is restored afterwards.
        Physics2D.queriesHitTriggers = true;
        bool flipGrav = Physics2D.OverlapPointAll(transform.position).Any(c => c.CompareTag("GravZone"));
        Physics2D.queriesHitTriggers = queriesHitTriggers;

        for (int i = 0; i < _amount; i++)
        {
            ScrapManager.instance.SpawnScrap(transform.position, flipGrav, scrapValue);
        }
    }
}
