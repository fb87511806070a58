/*
 * Destroys any object tagged "Death" that enters this trigger.
 */
using UnityEngine;

public class DKDestroyAny : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Death"))
        {
            Destroy(collision.gameObject);
        }
    }
}
