/*
 * Lights a tent after a short delay: 0.5 s after TurnOnTheLights, it fires each candelabra's
 * "turnon" trigger and swaps in the lit background, once.
 */
using UnityEngine;

public class FortuneTentController : MonoBehaviour
{
	public Animator[] candelabras;
	
	public SpriteRenderer background;

	public Sprite enabledBG;
	

	private bool _inSequence;
	
	private float _timer;

	public void TurnOnTheLights()
	{
		_inSequence = true;
		_timer = 0.5f;
	}
	
	private void Update()
	{
		if (_inSequence)
		{
			// Unscaled time lets the delay finish even while the time scale is 0.
			_timer -= Time.unscaledDeltaTime;
			if (_timer <= 0)
			{
				_timer = 0;
				for (int i = 0; i < candelabras.Length; i++)
				{
					candelabras[i].SetTrigger("turnon");
				}

				background.sprite = enabledBG;
				_inSequence = false;
			}
		}
	}
}
