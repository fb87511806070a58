/*
 * Marks the checkpoint as reached when a live player touches it and reports it to the
 * LevelController, which snapshots level state. After a reload, the checkpoint can show its
 * activated look again and spawn the player on itself. A short cooldown blocks re-triggering right
 * after a reactivation or PlayerJump.
 */
using System.Collections;
using System.Collections.Generic;
using Selmenex;
using UnityEngine;
using C = Selmenex;

namespace Selmenex {

public class Checkpoint : MonoBehaviour {
    Animator _anim;

    public int id;
    public bool activated;
    public bool jumpOut = true;

    public SpriteRenderer fakeSelmenex;

    bool _coolDown = false;

    private void Awake() {
        _anim = this.GetComponent<Animator>();
        _anim.SetBool("Activated", activated);
    }

    
    /// <summary>
    /// With animOnly set, the look is restored without reporting, so the controller's checkpoint id
    /// and state snapshot are left as they are.
    /// </summary>
    public void SetActivated(bool animOnly = false) {
        activated = true;
        SetMaterial();
        _anim.SetBool("Activated", activated);
        AudioManager.instance.PlayCheckPointSound();
        if (!animOnly) {
            C.LevelController.instance.CheckpointReached(this);
        }
    }

    /// <summary>
    /// Reports again on every revisit, so the snapshot holds the newest state.
    /// </summary>
    public void ReActivate() {
        activated = true;
        SetMaterial();
        _anim.Play("Reactivate", 0, 0);
        AudioManager.instance.PlayCheckPointSound();
        C.LevelController.instance.CheckpointReached(this);
        StartCoroutine(CoolDown(0.75f));
    }

    public void SpawnPlayer() {
        if (!activated)
            SetActivated(false);

        Player player = Player.instance;
        SetMaterial();
        // Keeps the player's own z, so only x and y move. The player stays hidden until PlayerJump
        // re-enables it.
        player.transform.position = new Vector3(transform.position.x, transform.position.y, player.transform.position.z);
        player.gameObject.SetActive(false);
        _anim.SetTrigger("Spawn");
    }

    void PlayerJump() {
        StartCoroutine(CoolDown(1.5f));
        Player.instance.gameObject.SetActive(true);
    }
    
    private void OnTriggerEnter2D(Collider2D other) {
        if (other.CompareTag("Player") && Player.instance.health > 0 && !_coolDown) {
                if (!activated) {
                    SetActivated(false);
                } else {
                    ReActivate();
                }
        }
    }

    public IEnumerator CoolDown(float time) {
        _coolDown = true;
        yield return new WaitForSeconds(time);
        _coolDown = false;
    }
    
    public void SetMaterial() {
        // Loads a palette from Resources only when a save slot exists, a name is stored, and that
        // name differs from the current material's name.
        if (SaveGameManager.activeSlot != null) {
            string materialName = SaveGameManager.GetString("SelmenexMaterial");
            if (!string.IsNullOrEmpty(materialName) && fakeSelmenex.material.name != materialName) {
                Material material = Resources.Load<Material>("SelmenexPalettes/" + materialName);
                fakeSelmenex.material = material;
            }
        }
    }
}
}
