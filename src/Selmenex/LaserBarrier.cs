/*
 * Switches a set of laser objects on or off and changes the block sprites to match. sprites[1] is
 * shown while active and sprites[0] while inactive, so the array needs at least two entries.
 */
using UnityEngine;

namespace Selmenex
{
	public class LaserBarrier : MonoBehaviour
	{
		[Tooltip("Sets the barrier\'s active state to the opposite of the assigned controller")]
		public bool flipInput;
		public GameObject[] lasers;
		public SpriteRenderer[] blocks;
		public Sprite[] sprites;
		private bool _active = true;

		public void SetActive(bool active)
		{
			_active = active;
			GameObject[] array = lasers;
			foreach (GameObject gameObject in array)
			{
				gameObject.SetActive(_active);
			}
			SpriteRenderer[] array2 = blocks;
			foreach (SpriteRenderer spriteRenderer in array2)
			{
				spriteRenderer.sprite = (_active ? sprites[1] : sprites[0]);
			}
		}

		public void ToggleActive()
		{
			SetActive(!_active);
		}
	}
}
