/*
 * Shows a hint line that fades in and out, either as plain text or as text around a control icon
 * named between angle brackets. Show fills the prefix, icon and suffix parts and sets showing;
 * Hide only clears the flag. Update moves the CanvasGroup alpha toward 1 or 0 at one unit per
 * _showTime seconds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI.HUD
{
	public class TutorialText : MonoBehaviour
	{
		[SerializeField] private Text _prefixText;
		[SerializeField] private SetImageForControl _button;
		[SerializeField] private Text _suffixText;

		public bool showing { get; private set; } = false;
		private float _showTime = 1.0f;

		private Rewired.Player _controller;
		private CanvasGroup _canvasGroup;

		void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			_canvasGroup.alpha = 0;
			_controller = Rewired.ReInput.players.SystemPlayer;
		}

		public void Show(string text)
		{
			gameObject.SetActive(true);
			//Use Text Mode - Also a bit sketchy
			if(!text.Contains('<'))
			{
				_prefixText.gameObject.SetActive(true);
				_prefixText.alignment = TextAnchor.MiddleCenter;
				_prefixText.text = text;

				_suffixText.gameObject.SetActive(false);
				_button.gameObject.SetActive(false);
			}
			//Show part text, part image - Bit sketchy
			else
			{
				// "Press <Jump> to jump" splits into "Press ", "Jump" and " to jump", giving
				// prefix "Press", control Jump and suffix "to jump".
				string[] split = text.Split('<', '>');

				// With a leading bracket the split starts with an empty item, so there is no prefix;
				// the control name always sits at odd places.
				int buttonIndex = text.StartsWith("<") ? 1 : 0;
				// Every odd item is assigned in turn, so when there are several bracketed names
				// the last one wins.
				for(int i = 0; i < split.Length; i++)
				{
					if(i % 2 == 1)
					{
						_button.control = split[i];
					}
				}
				if(buttonIndex == 1)
				{
					_prefixText.gameObject.SetActive(false);
				}
				else
				{
					_prefixText.gameObject.SetActive(true);
					_prefixText.alignment = TextAnchor.MiddleRight;

					string prefix = split[0];
					prefix = prefix.TrimEnd(' ');
					_prefixText.text = prefix;
				}

				_button.gameObject.SetActive(true);
				_button.SetImage();

				// Only the third item is used as the suffix; text after a second bracket pair is
				// not shown.
				if(split.Length > 2)
				{
					_suffixText.gameObject.SetActive(true);
					string suffix = split[2];
					suffix = suffix.TrimStart(' ');
					_suffixText.text = suffix;
				}
				else
				{
					_suffixText.gameObject.SetActive(false);
				}
			}

			showing = true;
		}

		void Update()
		{
			if(showing && _canvasGroup.alpha < 1.0f)
			{
				_canvasGroup.alpha += Time.deltaTime / _showTime;
			}
			else if(!showing && _canvasGroup.alpha > 0.0f)
			{
				_canvasGroup.alpha -= Time.deltaTime / _showTime;
			}
		}

		public void Hide()
		{
			// The object stays active, and Update fades it out over _showTime.
			showing = false;
		}

	}
}
