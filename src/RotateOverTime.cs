using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    public float speed = 1;

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The factor 60 makes speed degrees per frame at 60 fps, e.g. speed 1 gives 60 degrees per
        // second at any frame rate.
        transform.rotation *= Quaternion.Euler(0, 0, speed * Time.deltaTime * 60);
    }
}
