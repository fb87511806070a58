/*
 * Bobs the target camera vertically by amount, one sine cycle every time seconds.
 */
using Selmenex;
using UnityEngine;

public class CameraBounce : MonoBehaviour
{
	public float amount = 1.0f;
	public float time = 1.0f;

	void Update()
	{
		TargetCamera.instance.manualPositionMod = Vector3.up * amount * Mathf.Sin(Time.time / time * 2f * Mathf.PI);
	}
}
