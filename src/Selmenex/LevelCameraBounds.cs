/*
 * Defines a camera area as a rectangle of boundsSize centred at the transform position plus
 * offset. When the player enters the trigger, it switches the shared TargetCamera to that area.
 * Trigger copies the scroll multipliers and tweens the bounds only when something differs from
 * this zone: the camera's current or in-progress bounds, its move window, or its multipliers.
 * Re-entering a zone the camera already matches therefore does nothing.
 */
using UnityEngine;

namespace Selmenex
{
	public class LevelCameraBounds : CameraZone
	{
		public Vector2 offset;
		public Vector2 cameraOffset;
		public Vector2 boundsSize = new Vector2(14, 7);

		public float scrollMultiplierX = 1.5f;
		public float scrollMultiplierY;
		public bool forceFullTransition = false;
		public CameraTransition transition = new CameraTransition
		{
			time = 1f
		};

		public override Bounds bounds => new Bounds((Vector2)transform.position + offset, boundsSize);

		private TargetCamera _camera;

		protected override void Start()
		{
			base.Start();
			_camera = TargetCamera.instance;
			// Without a zone set in the inspector, the transition targets this zone.
			if (!transition.newZone)
			{
				transition.newZone = this;
			}

			// Moved to the PlayerOnly layer at runtime, whatever layer the scene gave it.
			gameObject.layer = LayerMask.NameToLayer("PlayerOnly");
		}

		public void Trigger()
		{
			if (TargetCamera.instance.activeBounds != bounds ||
				(TargetCamera.instance._transitionBounds.HasValue && TargetCamera.instance._transitionBounds != bounds) ||
				TargetCamera.instance.moveWindowOffset != transition.moveWindowOffset || TargetCamera.instance.moveWindowSize != transition.moveWindowSize ||
				TargetCamera.instance.scrollMultiplierX != scrollMultiplierX || TargetCamera.instance.scrollMultiplierY != scrollMultiplierY)
			{
				TargetCamera.instance.scrollMultiplierX = scrollMultiplierX;
				TargetCamera.instance.scrollMultiplierY = scrollMultiplierY;
				TargetCamera.instance.TweenBounds(bounds, transition, forceFullTransition);
				// A zero cameraOffset leaves the camera's current offset unchanged.
				if (cameraOffset != Vector2.zero)
				{
					TargetCamera.instance.offset = cameraOffset;
				}
			}
		}

		private void OnTriggerEnter2D(Collider2D collision)
		{
			if (collision.GetComponent<Player>())
			{
				Trigger();
			}
		}

		private void OnDrawGizmos()
		{
			if (isActiveAndEnabled)
			{
				DrawBounds(new Color(0.25f, 0.25f, 0, .25f));
			}
		}

		private void OnDrawGizmosSelected()
		{
			if (isActiveAndEnabled)
			{
				DrawBounds(new Color(1, 1f, 0, 1));
			}
		}

		public void DrawBounds(Color color)
		{
			// Example: position (10, 0), zero offset and the default 14 by 7 size give corners at
			// x 3 and 17, y -3.5 and 3.5.
			var halfSize = boundsSize * .5f;
			var center = (Vector2)transform.position + offset;
			var topRight = new Vector3(center.x + halfSize.x, center.y + halfSize.y);
			var topLeft = new Vector3(center.x - halfSize.x, center.y + halfSize.y);
			var botRight = new Vector3(center.x + halfSize.x, center.y - halfSize.y);
			var botLeft = new Vector3(center.x - halfSize.x, center.y - halfSize.y);
			Debug.DrawLine(topRight, topLeft, color);
			Debug.DrawLine(topRight, botRight, color);
			Debug.DrawLine(botRight, botLeft, color);
			Debug.DrawLine(botLeft, topLeft, color);
		}
	}
}
