/*
 * Each LateUpdate, sets this object's world rotation to the target camera's z roll.
 */
using UnityEngine;

public class CounterRotate : MonoBehaviour
{
    private void LateUpdate()
    {
        Vector3 camRot = Selmenex.TargetCamera.instance.transform.rotation.eulerAngles;

        transform.rotation = Quaternion.Euler(0f, 0f, camRot.z);
    }
}
