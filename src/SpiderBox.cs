/*
 * When the player enters the trigger, moves spider under this object's parent, switches it on,
 * starts its delayed activation, and makes a WoodCrate on this object Die if one exists.
 */
using Selmenex;
using UnityEngine;

public class SpiderBox : MonoBehaviour
{
    #region Lifecycle

    public MiniChaser spider;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            spider.transform.parent = transform.parent;
            spider.gameObject.SetActive(true);
            spider.DelayedActivation();
            var crate = GetComponent<WoodCrate>();
            if (crate)
            {
                crate.Die();
            }
        }
    }

    #endregion
}
