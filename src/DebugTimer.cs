/*
 * Shows elapsed play time as minutes, seconds and milliseconds on a UI Text, and removes itself
 * outside the editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugTimer : MonoBehaviour
{
	Text _timer;
	
	private float time = 0;
	
	void Start ()
	{

		if (!Application.isEditor)
			Destroy(gameObject);
		
		_timer = GetComponent<Text>();
	}

	void Update ()
	{
		time += Time.deltaTime;

		// TimeSpan.Minutes excludes whole hours, so the minutes field wraps at 60.
		var t = System.TimeSpan.FromSeconds(time);
		_timer.text = string.Format("{0:D2}m:{1:D2}s:{2:D3}ms", 
			t.Minutes, 
			t.Seconds, 
			t.Milliseconds);
	}
}
