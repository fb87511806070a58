/*
 * Each frame, sets localScale x and y to the start local scale multiplied by how much lossyScale
 * has changed since Start, and fixes z at 1.
 */
using UnityEngine;

public class KeepScale : MonoBehaviour
{
	private Vector3 _scale;
	private Vector3 _localScale;
	void Start ()
	{
		_scale = transform.lossyScale;
		_localScale = transform.localScale;
	}

	void Update ()
	{
		var newLossyScale = transform.lossyScale;
		// For example, if the world x scale has doubled since Start, local x becomes twice its
		// start value.
		var newScale = new Vector3(
			(newLossyScale.x / _scale.x) * _localScale.x,
			(newLossyScale.y / _scale.y) * _localScale.y,
			1);
		transform.localScale = newScale;
	}
}
