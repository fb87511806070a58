/*
 * Resets the world rotation each frame after Update, keeping the object unrotated.
 */
using UnityEngine;

public class KeepUpright : MonoBehaviour
{
	private void LateUpdate()
	{
		transform.rotation = Quaternion.identity;
	}
}
