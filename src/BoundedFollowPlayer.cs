/*
 * Keeps the object a fixed distance from its home local position, pointing toward the player.
 */
using Selmenex;
using UnityEngine;

public class BoundedFollowPlayer : MonoBehaviour
{
	public float distance = .5f;

	Vector3 _home;
	public bool wrapPlayerY;

	void Start()
	{
		_home = transform.localPosition;
	}

	void Update()
	{
		var pos = Player.instance.transform.position;
		var relative = transform.parent.InverseTransformPoint(pos) - _home;
		if (wrapPlayerY)
		{
			if (relative.y > 3.75f)
			{
				// Offsets past 3.75 units vertically are mirrored, so an offset of 5 becomes
				// -1.25.
				relative.y = 3.75f - (relative.y);   
			}
			else if (relative.y < -3.75f)
			{
				relative.y = -3.75f - (relative.y);
			}
		}
		transform.localPosition = _home + relative.normalized * distance;
	}
}
