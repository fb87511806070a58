/*
 * Moves the object in a repeating loop around its position: x eases from one extent to the other
 * and back, while y follows a sine wave. The previous frame's offset is removed first, so other
 * movement of the object is kept.
 */
using UnityEngine;

public class Gyrator : MonoBehaviour
{
	public float speed = 1f;
	public bool clockwise = true;
	
	public Vector2 extents;

	public float offset = 0;
	private Vector2 _gyrationVector;

	private float _timer;
	void Start ()
	{
		_timer += offset;
	}

	void Update ()
	{
		_timer += Time.deltaTime * speed * (clockwise ? 1 : -1);
		// Wraps the timer into 0 to 1 for either direction. For example, -0.25 gives -0.25 % 1 =
		// -0.25, plus 1 is 0.75, and 0.75 % 1 is 0.75.
		var progress = (1 + _timer % 1) % 1;
		transform.localPosition -= (Vector3)_gyrationVector;
		// A triangle wave that rises from 0 to 1 and back each cycle, smoothed at both ends.
		var x = Mathf.SmoothStep(-extents.x, extents.x, 1 - Mathf.Abs(1 - progress * 2));
		var y = Mathf.Lerp(-extents.y, extents.y, (1 + Mathf.Sin(progress * Mathf.PI * 2)) * 0.5f);
		_gyrationVector = new Vector2(x, y);
		transform.localPosition += (Vector3)_gyrationVector;
	}
}
