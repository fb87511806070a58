/*
 * Advances a group of DropTiki enemies by one step per AdvanceTikis call, dropping destroyed or
 * dead ones first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex.Enemies
{
    public class DropTikiController : MonoBehaviour
    {
        public List<DropTiki> tikis;

        private int _currentTiki;

        public void AdvanceTikis()
        {
            if (tikis.Count <= 0)
                return;
            
            tikis.RemoveAll(t => !t || t.health <= 0f);

            if (tikis.Count <= 0)
                return;

            // The turn index wraps after removals. On its turn, a tiki shoots if needToShoot is
            // set and the turn passes on; otherwise it moves out from point 0. Every other tiki at
            // point 1 moves back. A lone tiki moves whatever its position.
            _currentTiki %= tikis.Count;

            bool incrementTiki = false;
            for (int i = 0; i < tikis.Count; i++)
            {
                DropTiki tiki = tikis[i];

                if (i == _currentTiki)
                {
                    if (tiki.needToShoot)
                    {
                        tiki.Shoot();
                        incrementTiki = true;
                    }
                    else if (tiki.currentPosition == 0 || tikis.Count == 1)
                        tiki.Move();
                }
                else if (tiki.currentPosition == 1)
                    tiki.Move();
            }

            if (incrementTiki)
                _currentTiki++;
        }

    }
}
