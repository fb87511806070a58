/*
 * Turns a player-touched pickup into points, a sound and its own removal. The score comes from an
 * override value or from the current level of the enclosing game, and the item can be set to count
 * only while the player is off the ground.
 */
using UnityEngine;

public class DKBonusItem : MonoBehaviour
{
    public AudioClip collectSound;
    public int valueOverride;
    public bool requireJump = false;

    /// <summary>
    /// A stay trigger rather than enter, so a jump-only item can still be collected if the player
    /// is already overlapping it and leaves the ground.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!collision.CompareTag("Player")) return;

        if (requireJump)
        {
            Controller2D controller2D = collision.GetComponent<Controller2D>();
            // A missing Controller2D also blocks collection when a jump is required.
            if (!controller2D || controller2D.bottomEdge.touching) return;
        }
        DonkeyKent game = GetComponentInParent<DonkeyKent>();
        if (game)
        {
            if (valueOverride != 0)
            {
                game.Score(valueOverride, transform.position);
            }
            else
            {
                // With no override, level 0 gives 300, level 1 gives 500 and any later level gives
                // 800.
                switch(game.currentLevelIndex)
                {
                    case 0: game.Score(300, transform.position); break;
                    case 1: game.Score(500, transform.position); break;
                    default: game.Score(800, transform.position); break;
                }
            }
        }
        // Sound and removal still happen when no DonkeyKent parent is found; only the score is
        // skipped.
        AudioManager.PlayClip(collectSound);
        Destroy(gameObject);
    }
}
