/*
 * Implements a collectible whose pickup is keyed by the current level ID under its type in the
 * save slot. Start waits for the level controller to finish loading, then switches itself to state
 * -1 if the active slot already lists this level for its type. OnCollected stores the level ID in
 * the level's current state, can write it to the slot and save at once, and plays sound and dialog
 * feedback that depends on whether this is the first of its type. It finishes with the base
 * collect logic.
 */
using System.Collections;
using System.Collections.Generic;
using Selmenex.Achievements;
using UnityEngine;

namespace Selmenex
{
    public class SpecialCollectable : Collectible
    {
        public SpecialCollectableType type;
        public AudioClip collectSound, firstCollectSound;
        public bool saveImmediate, alwaysShowMessage;
        protected string _saveID;
        protected DialogHelper _dialogHelper;
        
        protected virtual IEnumerator Start()
        {
            //get level ID
            if (LevelController.instance)
            {
                // Waiting until the controller is unpaused and has a current level ensures the ID
                // read next belongs to the loaded level.
                while (LevelController.instance.paused || LevelController.instance.currentLevel == null)
                    yield return null;
                
                _saveID = LevelController.instance.currentLevelID;
            }
            else
            {
                _saveID = string.Empty;
            }
            
            //check if I already have this item
            var slot = SaveGameManager.activeSlot;
            if (slot != null)
            {
                if (slot.specialCollectables.TryGetValue(type, out var list))
                {
                    if (list.Contains(_saveID))
                    {
                        Debug.Log("Destroy Special " + name);
                        // This item was already collected for this level in the active slot, so it
                        // is put into state -1 and recorded.
                        SetState(-1, true);
                    }
                }
            }
            _dialogHelper = GetComponent<DialogHelper>();
        }

        protected override void OnCollected()
        {
            //check if I already have this item
            var firstTime = true;
            
            if (SaveGameManager.activeSlot != null)
            {
                if (SaveGameManager.activeSlot.specialCollectables.TryGetValue(type, out var list))
                {
                    // "First time" means the slot holds no entry of this type from any level, not
                    // just this one. A missing type key also counts as a first time.
                    firstTime = list.Count == 0;
                }
            }

            if (LevelController.instance)
            {
                // The level state holds one ID per type, so this overwrites any earlier entry.
                LevelController.instance.currentState.specialCollectables[type] = _saveID;
            }

            var activeSlot = SaveGameManager.activeSlot; 
            if (saveImmediate && activeSlot != null)
            {
                // This creates the list on the first save of this type, and the Contains check
                // below keeps IDs unique.
                if (!activeSlot.specialCollectables.TryGetValue(type, out var list))
                {
                    activeSlot.specialCollectables[type] = new List<string>();
                }

                if (!activeSlot.specialCollectables[type].Contains(_saveID))
                {
                    activeSlot.specialCollectables[type].Add(_saveID);
                }
                
                SaveGameManager.instance.Save(false);
            }

            if (AchievementManager.instance)
            {
                AchievementManager.instance.CheckForCollectibleAchievements(type);
            }

            if (AudioManager.instance)
            {
                // The first-time sound goes through MusicManager.InterruptOneShot, and later
                // pickups play collectSound. Neither plays without an AudioManager instance.
                if (firstCollectSound && firstTime)
                {
                    MusicManager.InterruptOneShot(firstCollectSound);
                }
                else if(collectSound)
                {
                    AudioManager.instance.PlayOneShot(collectSound);
                }
            }

            if (_dialogHelper)
            {
                if(firstTime || alwaysShowMessage)
                    _dialogHelper.ShowDialog();
            }

            // Health modules also refill the player's health to maximum.
            if (type == SpecialCollectableType.HealthModule)
            {
                Player.instance.health = Player.instance.maxHealth;
                Player.instance.UpdateUI();
            }

            base.OnCollected();
        }
    }
}
