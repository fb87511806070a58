/*
 * Fires onInteract when the player triggers this object, subject to the object being enabled and,
 * when requireGrounded is set, the player standing on the ground.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
	[RequireComponent(typeof(PlayerTrigger))]
	public class Interactable : MonoBehaviour
	{
		public bool requireGrounded = true;

		public UnityEvent onInteract;

		public UnityEvent onLeaveInteractZone;

		protected PlayerTrigger _interactionZone;

		public bool playerIsPresent
		{
			get
			{
				if (_interactionZone)
				{
					return _interactionZone.playerIsPresent;
				}
				return false;
			}
		}

		protected virtual void Awake()
		{
			_interactionZone = GetComponent<PlayerTrigger>();
		}

		/// <summary>
		/// Returns false and fires nothing while the component is disabled or while a required
		/// grounding is missing.
		/// </summary>
		public virtual bool Interact()
		{
			if (enabled && (!requireGrounded || Player.instance.IsGrounded))
			{
				onInteract?.Invoke();
				return true;
			}
			return false;
		}

		public void LeaveInteractionZone()
		{
			_interactionZone.ReleasePlayer();
			onLeaveInteractZone?.Invoke();
		}
	}
}
