/*
 * Points from the screen edge toward an off-screen object for three seconds. Show plays the alert
 * only when the target's viewport position on TargetCamera lies outside the view. Each frame the
 * target is mapped onto a 426 by 240 canvas centred at zero, clamped to the edge bounds, and an
 * arrow is turned toward it. The object switches itself off once its timer passes _showTime.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI.HUD
{
	public class HUDAlert : MonoBehaviour
	{
		[SerializeField] private RectTransform _arrow;
		[SerializeField] private GameObject _target;
		[SerializeField] private AudioClip _alertSound;

		private RectTransform _transform;
		private float _showTime = 3.0f;
		private float _showTimer = 0.0f;

		[SerializeField] private Camera _uiCamera;
		private Vector2 _minBounds = new Vector2(-180, -90);
		private Vector2 _maxBounds = new Vector2(180, 90);
		private Vector2 _screenSize = new Vector2(426, 240);

		public bool Show(GameObject target)
		{
			_target = target;
			// With no target this check also returns true.
			if(targetIsOffScreen())
			{
				UpdatePositions();
				gameObject.SetActive(true);
				if(_alertSound)
				{
					AudioManager.PlayClip(_alertSound, 1.0f, 1.0f, 128);
				}
				return true;
			}
			else
			{
				_target = null;
				_arrow.gameObject.SetActive(true);
				return false;
			}
		}

		void Start()
		{
			_transform = GetComponent<RectTransform>();
			gameObject.SetActive(false);
		}

		void Update()
		{
			UpdatePositions();
		}

		private void UpdatePositions()
		{
			if(_target)
			{
				if(!_transform)
				{
					// Fetched here as well because Show can run before Start.
					_transform = GetComponent<RectTransform>();
				}

				Vector2 position = _target.transform.position;

				Vector2 viewport = TargetCamera.instance.camera.WorldToViewportPoint(position);
				// Viewport 0..1 maps to -213..213 across and -120..120 up; viewport (1.2, 0.5)
				// gives (298.2, 0), which the clamp turns into (180, 0).
				Vector2 newPosition = (viewport) * _screenSize - _screenSize * 0.5f;

				newPosition = new Vector2(Mathf.Clamp(newPosition.x, _minBounds.x, _maxBounds.x), Mathf.Clamp(newPosition.y, _minBounds.y, _maxBounds.y));
				_transform.anchoredPosition = newPosition;

				// This is the direction from the alert's own viewport point on the UI camera to
				// the target's point; a zero vector hides the arrow.
				Vector2 pointDelta = (viewport - (Vector2)(_uiCamera.WorldToViewportPoint(transform.position)));
				pointDelta = pointDelta.normalized;

				_arrow.gameObject.SetActive(pointDelta != Vector2.zero);

				// The arrow sits 21 units out along that direction and is rotated to face along
				// it.
				_arrow.localPosition = pointDelta * 21f;
				float angle = Mathf.Atan2(pointDelta.y, pointDelta.x) * Mathf.Rad2Deg;
				_arrow.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
			}

			_showTimer += Time.deltaTime;

			// The timer resets only here, so a second Show while the alert is visible does not
			// extend the three seconds.
			if(_showTimer >= _showTime)
			{
				_showTimer = 0;
				gameObject.SetActive(false);
			}
		}

		private bool targetIsOffScreen()
		{
			if(_target)
			{
				Vector2 position = _target.transform.position;

				Vector2 relative = (Vector2)TargetCamera.instance.camera.WorldToViewportPoint(position) - Vector2.one * 0.5f;

				// The target counts as on screen when both offsets are under half the viewport.
				if(Mathf.Abs(relative.x) < 0.5f && Mathf.Abs(relative.y) < 0.5f)
				{
					return false;
				}
			}
			return true;
		}
	}
}
