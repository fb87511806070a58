/*
 * Kills a Player-tagged collider's Player by calling Die(0) when it enters.
 */
using C = Selmenex;
using UnityEngine;

namespace Selmenex {
public class DeathTrigger : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other) {
        if (other.CompareTag("Player")) {
            other.GetComponent<Player>().Die(0);
        }
    }
}
}
