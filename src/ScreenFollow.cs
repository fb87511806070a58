/*
 * Keeps this object at the point in followCamera's view where the target appears in targetCamera's
 * view, preserving the offset it had at Start. It disables itself if any reference is missing.
 */
using UnityEngine;

public class ScreenFollow : MonoBehaviour
{
	public Transform target;
	
	public Camera targetCamera;

	public Camera followCamera;

	private Vector3 _offset;
	
	private void Start()
	{
		if (!target || !targetCamera || !followCamera)
		{
			gameObject.SetActive(false);
			return;
		}
		
		// The screen point keeps the target's depth from targetCamera, and followCamera reuses
		// that depth when converting back to world space.
		var p = targetCamera.WorldToScreenPoint(target.position);
		var wp = followCamera.ScreenToWorldPoint(p);
		_offset = wp - transform.position;
	}

	private void LateUpdate()
	{
		var p = targetCamera.WorldToScreenPoint(target.position);
		var wp = followCamera.ScreenToWorldPoint(p);
		transform.position = wp - _offset;
	}
}
