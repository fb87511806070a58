/*
 * Passes a note id to a group of enemies, using the enemies in its children when the inspector
 * list is empty.
 */
using Selmenex.Enemies;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MusicalEnemies : MonoBehaviour
{
    public List<Enemy> enemies;

    // Start is called before the first frame update
    void Start()
    {
        if (enemies == null || enemies.Count == 0)
        {
            enemies = GetComponentsInChildren<Enemy>().ToList();
        }
    }

    public void EnemyNote(int id)
    {
        if (enemies == null || enemies.Count == 0)
        {
            return;
        }

        // Drops entries whose enemy has been destroyed, so the list shrinks over time.
        enemies.RemoveAll(e => !e);
        foreach (var e in enemies)
        {
            if (e)
                e.EnemyNote(id);
        }
    }
}
