using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selmenex.UI;

namespace Selmenex
{
  /// <summary>
  /// The Golden Chip (aka Golden Tech Unit) is the ultra-rare pickup that only spawns after the boss of a level is
  /// defeated.
  /// </summary>
  public class GoldenTechUnit : TechUnit
  {
    public AnimationCurve spawnJump; // A jump modifier for spawning in
    public AudioClip collectClip;

    private Transform _spawnTarget;
    private Vector3 _startPos;

    //launch the chip
    public void Spawn(Transform target)
    {
      _spawnTarget = target;
      _startPos = transform.position;
      UIManager.ShowHUD(false, true);
      StartCoroutine(SpawnRoutine());
    }

    private IEnumerator SpawnRoutine()
    {
      float timer = 0;
      const float maxT = 2f;
      while (timer < maxT)
      {
        // Uses unscaled time, so the launch still plays when the time scale is 0.
        timer += Time.unscaledDeltaTime;
        float t = timer / maxT;
        Vector3 pos = Vector3.Lerp(_startPos, _spawnTarget.position, t);
        // Follows a straight line to the target, lifted by up to twice the curve value.
        pos.y += 2f * spawnJump.Evaluate(t);
        transform.position = pos;
        yield return null;
      }
    }

    protected override bool AllowPickup()
    {
      // Pickup is blocked while a cutscene is showing.
      return (!CutsceneController.instance.showing);
    }

    //show the golden chip UI feedback
    public void TriggerCollectedUI()
    {
      UIManager.ShowGoldenChip();
    }

    //golden chip has been collected, save and complete the level
    public void EndLevel()
    {
      SaveGameManager.instance.Save(false);
      LevelController.instance.LevelComplete(false);
    }

    protected override void OnCollected()
    {
      // Registers the chip and plays the sound before the base collect may destroy the object.
      LevelController.instance.CollectChip(this);
      AudioManager.PlayClip(collectClip);
      base.OnCollected();
    }
  }
}
