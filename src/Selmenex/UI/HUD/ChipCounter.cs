/*
 * Shows a chip count as "current / max" with digit sprites, resizes its rect to fit, and flashes
 * on demand. Setting Current or Max first stores the value, then writes digits through the
 * SpriteCounter children, then recomputes the width from both stored values, so the fields must be
 * assigned before SetSize runs. Flash restarts ChipFlash, a coroutine that pulses the chip image
 * and every digit sprite twice and then restores their colour and scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI.HUD
{
	public class ChipCounter : MonoBehaviour
	{
		private int _current;
		private int _max;

		public Image chip;
		[SerializeField] private SpriteCounter _currentCounter1;
		[SerializeField] private SpriteCounter _currentCounter2;
		[SerializeField] private SpriteCounter _maxCounter1;
		[SerializeField] private SpriteCounter _maxCounter2;

		[SerializeField] private GameObject _slash;

		private RectTransform _rectTransform;

		public int Current
		{
			get { return _current; }
			set
			{
				_current = value;
				SetCurrent(_current);
			}
		}
		public int Max
		{
			get { return _max; }
			set
			{
				_max = value;
				SetMax(_max);
			}
		}

		void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
		}


		/// <summary>
		/// Writes one digit below 10, and tens plus units from 10 up; for example, 23 puts 2 in the
		/// first counter and 3 in the second. From 100 up the tens value is over 9, which SetValue
		/// ignores, so the first sprite keeps its old digit. Negative values are ignored the same
		/// way.
		/// </summary>
		private void SetCurrent(int i)
		{
			if(!_currentCounter1)
			{
                // Unity's null check is true for a destroyed object, so this returns without
                // logging.
                if(!gameObject)
                {
                    return;
                }

				Debug.LogError("ChipCounter attached to " + gameObject.name + " does not have _currentCounter1 linked in Editor");
				return;
			}
			if(i < 10)
			{
				_currentCounter1.SetValue(i);
			}
			else
			{
				_currentCounter1.SetValue(i / 10);
				if(_currentCounter2)
				{
					_currentCounter2.SetValue(i % 10);
				}
			}
			if(_currentCounter2)
			{
				// The units counter is shown only for two-digit values.
				_currentCounter2.gameObject.SetActive(i >= 10);
			}
			SetSize();
		}

		private void SetMax(int i)
		{
			if(!_maxCounter1)
			{
				Debug.LogError("ChipCounter attached to " + gameObject.name + " does not have _maxCounter1 linked in Editor");

				return;
			}
			// Above 3 the max digits and the slash are hidden, leaving only the current count on
			// screen.
			if(i > 3)
			{
				_maxCounter1.gameObject.SetActive(false);
				_maxCounter2.gameObject.SetActive(false);
				_slash.gameObject.SetActive(false);

			}
			else
			{
				_slash.gameObject.SetActive(true);
				_maxCounter1.gameObject.SetActive(true);
			}
			if(i < 10)
			{
				_maxCounter1.SetValue(i);
			}
			else
			{
				_maxCounter1.SetValue(i / 10);
			}

			SetSize();
		}

		/// <summary>
		/// Width starts at 81 and grows by 15 for each two-digit value: current 12 and max 3 give
		/// 96. Height is kept.
		/// </summary>
		private void SetSize()
		{
			if(_rectTransform)
			{
				Vector2 newSize = new Vector2(81f, _rectTransform.sizeDelta.y);
				if(_max >= 10) newSize.x += 15f;
				if(_current >= 10) newSize.x += 15f;

				_rectTransform.sizeDelta = newSize;
			}
		}

		public void Flash()
		{
			// Stops any earlier pulse so two coroutines don't fight over the same scales.
			StopAllCoroutines();
			StartCoroutine(ChipFlash());
		}

		/// <summary>
		/// Runs two pulses. Each tints the chip and grows everything to 1.25 over 0.15 s with a
		/// squared ease, then turns the chip white and shrinks. Time.deltaTime is zero at timeScale
		/// 0, so the pulse stalls while paused.
		/// </summary>
		public IEnumerator ChipFlash()
		{
			Vector3 maxScale = Vector3.one * 1.25f;
			float maxTime = 0.15f;
			Color flashColor = new Color(1.0f, 0.5f, 0.5f);
			for(int i = 0; i < 2; i++)
			{
				chip.color = flashColor;

				float timer = 0.0f;

				while(timer < maxTime)
				{
					float strength = timer / maxTime;
					Vector3 newScale = Vector3.Lerp(Vector3.one, maxScale, strength * strength);
					chip.rectTransform.localScale = newScale;
					_currentCounter1.sprite.rectTransform.localScale = newScale;
					if(_currentCounter2)
						_currentCounter2.sprite.rectTransform.localScale = newScale;
					_maxCounter1.sprite.rectTransform.localScale = newScale;
					if(_maxCounter2)
						_maxCounter2.sprite.rectTransform.localScale = newScale;

					timer += Time.deltaTime;
					yield return null;
				}

				chip.color = Color.white;

				timer = 0.0f;
				// This phase lasts 0.125 s but divides by 0.15, so strength peaks near 0.83 and
				// the scale stops just above one. The reset after the loop snaps everything back
				// to one.
				while(timer < 0.125f)
				{
					float strength = timer / maxTime;
					Vector3 newScale = Vector3.Lerp(maxScale, Vector3.one, strength * strength);
					chip.rectTransform.localScale = newScale;
					_currentCounter1.sprite.rectTransform.localScale = newScale;
					if(_currentCounter2)
						_currentCounter2.sprite.rectTransform.localScale = newScale;
					_maxCounter1.sprite.rectTransform.localScale = newScale;
					if(_maxCounter2)
						_maxCounter2.sprite.rectTransform.localScale = newScale;

					timer += Time.deltaTime;
					yield return null;
				}
			}
			chip.color = Color.white;
			chip.rectTransform.localScale = Vector3.one;
			_currentCounter1.sprite.rectTransform.localScale = Vector3.one;
			if(_currentCounter2)
				_currentCounter2.sprite.rectTransform.localScale = Vector3.one;
			_maxCounter1.sprite.rectTransform.localScale = Vector3.one;
			if(_maxCounter2)
				_maxCounter2.sprite.rectTransform.localScale = Vector3.one;
		}
	}
}
