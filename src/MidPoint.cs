using UnityEngine;

public class MidPoint : MonoBehaviour
{
    public Transform target1;
    public Transform target2;

    // Update is called once per frame
    void Update()
    {
        // Holds this object halfway between both targets every frame; both must be assigned.
        transform.position = Vector3.Lerp(target1.position, target2.position, 0.5f);
    }
}
