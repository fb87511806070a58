/*
 * Draws health as a row of heart images, rebuilt from a template whenever Current or Max changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI.HUD
{
	public class HealthBar : MonoBehaviour
	{
		[SerializeField] private Image _heartTemplate;
		[SerializeField] private Sprite[] _heartSprites;

		private Image[] _hearts;

		private float _maxHealth = 0;
		private float _currentHealth = 0;

		public void Awake()
		{
			_heartTemplate.gameObject.SetActive(false);
		}

		public float Max
		{
			get { return _maxHealth; }
			set { _maxHealth = value;
				UpdateValues();
			}
		}
		public float Current
		{
			get { return _currentHealth; }
			set {
				_currentHealth = value;
				UpdateValues();
			}
		}

		private void UpdateValues()
		{
			_heartTemplate.gameObject.SetActive(false);
			foreach(Transform heart in this.transform)
			{
				// Inactive children, such as the template if it sits under this transform, are
				// kept. Destroy takes effect at the end of the frame.
				if(heart.gameObject.activeSelf)
				{
					Destroy(heart.gameObject);
				}
			}

			// Each heart covers sprites.Length - 1 health units. With 5 sprites, max 12 gives 3
			// hearts, and current 6 picks sprites 4, 2 and 0.
			int heartCount = (int)(_maxHealth / (_heartSprites.Length - 1));
			int heartStates = (int)_currentHealth;
			_hearts = new Image[heartCount];
			for(int i = 0; i < heartCount; i++)
			{
				_hearts[i] = Instantiate(_heartTemplate.gameObject, this.transform).GetComponent<Image>();
				// The step of 4 health per heart is fixed here and does not follow the sprite
				// count.
				_hearts[i].sprite = _heartSprites[(int)Mathf.Clamp(heartStates - (i * 4), 0, _heartSprites.Length - 1)];
				_hearts[i].gameObject.SetActive(true);
			}
		}
	}
}
