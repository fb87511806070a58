/*
 * A turret whose gun turns toward the player at a limited rate while active. It draws a laser
 * along the barrel up to the first hit, or 20 units if nothing is hit. Deactivate turns the laser
 * off and snaps the gun back to its starting rotation. Hide turns it off too, but swings the gun
 * back over time and then clears the Animator's "Show" flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selmenex;

public class OfficeLaser : MonoBehaviour
{
    public bool active;
    public float trackingSpeed = 90;
    public Transform gun;
    public LineRenderer laser;
    public LayerMask layerMask;

    private Quaternion _defaultRot;

    // Start is called before the first frame update

    void Start()
    {
        // The starting local rotation is the rest pose that Deactivate and Hide return to.
        _defaultRot = gun.localRotation;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (!Player.instance || !active)
        {
            return;
        }

        // Aims half a unit above the player's origin.
        var dir = (Player.instance.transform.position + Vector3.up * 0.5f) - gun.transform.position;
        // The barrel is the gun's local down axis, so down is rotated onto the aim direction.
        Quaternion targetRot = Quaternion.FromToRotation(Vector3.down, dir);

        // Turns at most trackingSpeed degrees per second, so a fast-moving player can outrun the
        // aim.
        gun.transform.rotation = Quaternion.RotateTowards(gun.transform.rotation, targetRot, trackingSpeed * Time.deltaTime);

        // The ray follows the barrel's current direction, not the target direction, so the beam
        // lags the same way the gun does.
        RaycastHit2D hit = Physics2D.Raycast(laser.transform.position, -gun.transform.up, 20, layerMask);
        if (hit)
        {
            laser.SetPositions(new Vector3[] { laser.transform.position, hit.point });
        }
        else
        {
            laser.SetPositions(new Vector3[] { laser.transform.position, laser.transform.position + -gun.transform.up * 20 });
        }
    }

    public void SetTrackingSpeed(float speed)
    {
        trackingSpeed = speed;
    }

    public void Activate()
    {
        laser.gameObject.SetActive(true);
        active = true;
    }

    public void Deactivate()
    {
        laser.gameObject.SetActive(false);
        active = false;
        gun.transform.localRotation = _defaultRot;
    }

    public void Hide()
    {
        laser.gameObject.SetActive(false);
        active = false;
        StartCoroutine(HideRoutine());
    }

    IEnumerator HideRoutine()
    {
        while (gun.transform.localRotation != _defaultRot)
        {
            // Returns at a fixed 180 degrees per second, whatever the tracking speed is.
            gun.transform.localRotation = Quaternion.RotateTowards(gun.transform.localRotation, _defaultRot, 180 * Time.deltaTime);
            yield return null;
        }
        GetComponent<Animator>().SetBool("Show", false);
    }
}
