/*
 * Destroys this object when a Death-tagged object named "BarrelDeath" enters its trigger.
 */
using UnityEngine;

public class DKHazard : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.CompareTag("Death") && collision.gameObject.name == "BarrelDeath")
        {
            Destroy(gameObject);
        }
    }
}
