/*
 * Jitters the object by a fresh random offset each physics step, within _fakeMagnitude on each
 * axis. With fade on, the magnitude decays until shaking stops.
 */
using UnityEngine;

public class Shaker : MonoBehaviour
{
	public bool shake;
	public bool fade;
	public Vector3 shakeMagnitude;
	private Vector3 _home;
	private Vector3 _shakeVector;
	public Vector3 _fakeMagnitude;
	private void Start()
	{
		Reset();
	}

	void FixedUpdate()
	{
		if (shake)
		{
			// Undoing the last offset first means shakes never accumulate and other movement is
			// kept.
			transform.position -= _shakeVector;
			_home = transform.position;
			_shakeVector = new Vector3(
				Random.Range(-_fakeMagnitude.x, _fakeMagnitude.x),
				Random.Range(-_fakeMagnitude.y, _fakeMagnitude.y),
				Random.Range(-_fakeMagnitude.z, _fakeMagnitude.z));

			transform.position += _shakeVector;
			if (fade)
			{
				// In FixedUpdate, deltaTime is the fixed step. At 0.02 s the factor is 0.1, so the
				// magnitude shrinks by 10% each step.
				_fakeMagnitude = Vector3.Lerp(_fakeMagnitude, Vector3.zero, Time.deltaTime * 5);
				if (_fakeMagnitude.sqrMagnitude <= 0.01f)
				{
					shake = false;
					_fakeMagnitude = Vector3.zero;
				}
			}
		}
	}

	/// <summary>
	/// Fading zeroes the magnitude, so Reset must be called before shaking again.
	/// </summary>
	public void Reset()
	{
		_fakeMagnitude = shakeMagnitude;
	}

}
