/*
 * Shows a single digit, or any given sprite, on the Image of the same GameObject, fetching that
 * Image on first use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI.HUD
{
	public class SpriteCounter : MonoBehaviour
	{
		private Image _sprite;

		public Image sprite
		{
			get
			{
				if(!_sprite) { _sprite = this.GetComponent<Image>(); }
				return _sprite;
			}
		}

		public Sprite[] numberedSprites;

		public void SetValue(int n)
		{
			// Values outside 0..9 leave the current sprite unchanged.
			if(n >= 0 && n <= 9)
				sprite.sprite = numberedSprites[n];
		}

		public void SetSprite(Sprite sprite)
		{
			this.sprite.sprite = sprite;
		}
	}
}
