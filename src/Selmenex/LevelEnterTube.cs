using System.Collections;
using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// Spawn animation that carries the player in; the player stays inactive until SpawnSelmenex,
	/// called from the animation.
	/// </summary>
	public class LevelEnterTube : MonoBehaviour
	{
		public Transform selmenexSpawn;
		public bool hub;
		public AudioClip tubeTravelSound;
		public AudioClip tubeExitSound;
		private Player _selmenex;
		private AudioSource _loop;

		private void Start()
		{
			_selmenex = Player.instance;
			_selmenex.gameObject.SetActive(value: false);
			// Flips the tube when the player is right of the camera so it enters from the nearer
			// side.
			if (_selmenex.transform.position.x > TargetCamera.instance.transform.position.x)
			{
				base.transform.localScale = new Vector3(-1f, 1f, 1f);
			}
			base.transform.position = _selmenex.transform.position;
			Vector3 vector = selmenexSpawn.position - base.transform.position;
			// Places the tube so that selmenexSpawn lands on the player's spot, e.g. spawn offset
			// (1,2) from player at (5,0) puts the tube at (4,-2).
			base.transform.position = _selmenex.transform.position - vector;
			_selmenex.transform.position = _selmenex.transform.position + new Vector3(0f, 1.5f, 0f);
			StartCoroutine(CarrySequence());
		}

		private IEnumerator CarrySequence()
		{
			yield return new WaitForSeconds(0.5f);
			_loop = AudioManager.PlayClipLooping(tubeTravelSound);
			_loop.volume = 0f;
			float timer = 0f;
			float moveTime = 0.5f;
			// Fades the loop in over 0.5 s of unscaled time, so a paused game still fades.
			while (timer < moveTime)
			{
				_loop.volume = timer / moveTime;
				timer += Time.unscaledDeltaTime;
				yield return null;
			}
			_loop.volume = 1f;
		}

		public void SpawnSelmenex()
		{
			if (_loop)
			{
				_loop.Stop();
			}
			AudioManager.PlayClip(tubeExitSound, 1f, 1f, 128);
			_selmenex.gameObject.SetActive(value: true);
			if (!hub)
			{
				_selmenex.HeadphoneSequence();
			}
			_selmenex.SetFacing(base.transform.localScale == Vector3.one);
			_selmenex.ResetHasLanded();
			_selmenex.ScriptedJump(Vector2.down * 5f);
		}

		public void OnFinish()
		{
			Object.Destroy(base.gameObject);
		}
	}
}
