/*
 * A collectible chip with an id. Once the level controller has initialized, it checks the active
 * save slot for this level's collected chips. An already collected secret chip marks itself
 * collected, which destroys it by default. Other chips that were collected before are only drawn
 * greyed and half transparent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex {
  public class TechUnit : Collectible
    {
        public int chipId;
        public bool secret;

        private SpriteRenderer _spriteRenderer;

        private IEnumerator Start()
        {
          // Start runs as a coroutine, so it can wait here until currentLevelID and the save data
          // can be read.
          while(!LevelController.instance.initialized) { yield return null; }
          _spriteRenderer = GetComponent<SpriteRenderer>();
          SaveSlotData slot = SaveGameManager.activeSlot;
          string id = LevelController.instance.currentLevelID;
          if (slot != null)
          {
            if (slot.chipsCollected.ContainsKey(id))
                {
                    if (slot.chipsCollected[id].Contains(chipId))
                    {
                        if (secret)
                        {
                          // Passing record true also records the state with LevelController.
                          SetState(-1, true);
                        }
                        else
                        {
                            // The chip remains collectible; only its colour changes.
                            _spriteRenderer.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                        }
                    }
                }
            }
        }

        protected override void OnCollected()
        {
          // The chip is reported before base.OnCollected, which may destroy it.
          LevelController.instance.CollectChip(this);
          base.OnCollected();
        }
    }
}
