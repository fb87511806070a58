/*
 * Places a marker on the minimap at the spot matching its target, and turns itself off once the
 * target is gone or inactive.
 */
using UnityEngine;

public class MapBlip : MonoBehaviour
{
    public Minimap parent;

    public Transform blipFollowTarget;

    // Update is called once per frame
    void Update()
    {
        if (!blipFollowTarget || !blipFollowTarget.gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
            return;
        }

        Vector3 position = blipFollowTarget.position;
        Vector3 offset = new Vector3(parent.offset.x, parent.offset.y) * 0.5f;
        // Example: target (10, 4) and map offset (-20, -8) give (20, 8) / 16 = (1.25, 0.5).
        transform.localPosition = (position - offset) / 16;
    }
}
