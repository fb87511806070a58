/*
 * A plate that activates once when a player with input and collider enabled touches it. Activation
 * swaps the sprite, plays a sound, invokes onActivate and can point an alert at what the plate
 * affects. With resetOnExit, an eligible player leaving deactivates the plate and invokes onReset.
 * The active state is the base class's _active, and m_SetActive is overridden to match the sprite
 * to it.
 */
using UnityEngine;
using UnityEngine.Events;
using Selmenex.UI;


namespace Selmenex
{
	public class PressurePlate : LevelStateObject
	{
		public bool showAlert = true;

		public Sprite notActivatedSprite;
		public Sprite activatedSprite;

		public SFXSource sfx;
		
		public UnityEvent onActivate;
		public UnityEvent onReset;

		public GameObject alertTarget;

		private SpriteRenderer _spriteRenderer;

		public bool resetOnExit;
		
		void Awake()
		{
			_spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if (_active || !other.CompareTag("Player"))
				return;

			var player = other.GetComponent<Player>();
			if (!player || !player.collider.enabled || !player.enableInput)
				return;
			
			Resolve();	
		}

		/// <summary>
		/// Stay repeats the enter check, so a player already on the plate triggers it as soon as
		/// they become eligible.
		/// </summary>
		void OnTriggerStay2D(Collider2D other)
		{
			if (_active || !other.CompareTag("Player"))
				return;
			
			var player = other.GetComponent<Player>();
			if (!player || !player.collider.enabled || !player.enableInput)
				return;
			
			Resolve();	
		}

		void OnTriggerExit2D(Collider2D other)
		{
			if (resetOnExit && _active && other.CompareTag("Player"))
			{
				var player = other.GetComponent<Player>();
				if (!player || !player.collider.enabled || !player.enableInput)
					return;

				SetActive(false);
				onReset?.Invoke();
			}
		}
		
		void Resolve()
		{
			if (_active)
			{
				Debug.LogWarning("Resolve() was called on switch " + gameObject + " and it has already been activated. Doing nothing.");
				return;
			}
			SetActive(true);
		
			if(sfx)
				sfx.PlayClip(0, 1f);

			if (onActivate != null)
			{
				onActivate.Invoke();

				if (showAlert)
				{
					var alert = UIManager.instance.alert;
					
					// The alert goes to alertTarget when set. Otherwise it goes to the first
					// persistent listener target with an ILevelStateObject on itself or a child
					// for which alert.Show returns true.
					if (alertTarget)
					{
						if(alert.Show(alertTarget.gameObject))
							Debug.Log("Showing alert on " + alertTarget.gameObject.name);
					}
					else
					{
						
						for (int i = 0; i < onActivate.GetPersistentEventCount(); i++)
						{
							var target = onActivate.GetPersistentTarget(i) as MonoBehaviour;
							if(target == null)
								continue;
						
							var levelStateObject = target.GetComponentInChildren<ILevelStateObject>();

							if (levelStateObject != null && alert.Show(levelStateObject.gameObject))
							{
								Debug.Log("Showing alert on " + levelStateObject.gameObject.name);
								break;
							}
						}
					}
				}
						
			}
		}
		
		/// <summary>
		/// The base runs first, so _active already holds the new state when the sprite is chosen.
		/// </summary>
		protected override void m_SetActive(bool active)
		{
			base.m_SetActive(active);
		
			if (_active)
			{
				_spriteRenderer.sprite = activatedSprite;
			}
			else
			{
				_spriteRenderer.sprite = notActivatedSprite;
			}
		}
		

		void OnDrawGizmosSelected()
		{
			// In edit mode only, draws grey lines lasting 0.1 s to each persistent onActivate
			// target.
			if (onActivate == null || Application.isPlaying)
				return;

			var count = onActivate.GetPersistentEventCount();

			for (int i = 0; i < count; i++)
			{
				var target = onActivate.GetPersistentTarget(i) as MonoBehaviour;
				if(target == null)
					continue;

				Debug.DrawLine(transform.position, target.transform.position, Color.gray, 0.1f);
			}
		}
	}
}
