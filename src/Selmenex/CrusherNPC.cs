using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// Component for the Crusher NPC. He falls into the ground and shakes the camera.
	/// </summary>
	public class CrusherNPC : MonoBehaviour 
	{
		/// <summary>
		/// Shows the animation for him falling into the ground. Called by animator.
		/// </summary>
		public void Fall()
		{
			StartCoroutine(FallSequence());
		}

		CameraShake _camShake;

		private void Start() 
		{
			_camShake = GetComponent<CameraShake>();
		}

		private void Update() { }

		IEnumerator FallSequence()
		{
			float time = 1f;
			float timer = 0f;
			Vector3 start = transform.position;
			Vector3 end = start + (Vector3.down * 3f);

			while (timer < time)
			{
				// Unscaled time lets the fall keep going even when the game is paused or slowed.
				timer += Time.unscaledDeltaTime;
				// Drops 3 units over one second, easing in, then plays the faceplant and shakes
				// the camera.
				transform.position = Vector3.Lerp(start, end, TweenTools.SmoothStart(timer/time));
				yield return null;
			}

			GetComponent<Animator>().SetTrigger("Faceplant");	// Character falling animation.
			_camShake.Shake();
		}
	}
}
