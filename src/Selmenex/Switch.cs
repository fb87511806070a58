/*
 * A two-way lever whose state is 1 or -1, depending on which side of it the player is on at
 * contact. Awake applies the start state silently. Player contact sets the state with record true,
 * which invokes the matching event, plays the sound and records the switch with LevelController.
 */
using Selmenex.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Selmenex
{
	public class Switch : MonoBehaviour, ILevelStateObject
	{
		public SpriteRenderer testSprite;
		public Sprite[] sprites;

		public SFXSource sfx;
		
		public UnityEvent onTrueState;
		public UnityEvent onFalseState;
		public bool startState;
		public int state { get; private set; }

		public int id { get; set; }
		GameObject ILevelStateObject.gameObject { get { return base.gameObject; } }


		void Awake()
		{
			SetState(startState ? 1 : -1, false);
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			if (other.CompareTag("Player"))
			{
				bool right = other.transform.position.x > transform.position.x;

				SetState(right ? 1 : -1, true);
			}
		}

		void OnTriggerStay2D(Collider2D other)
		{
			if (other.CompareTag("Player"))
			{
				bool right = other.transform.position.x > transform.position.x;

				SetState(right ? 1 : -1, true);
			}
		}
		
		public void SetState(int state, bool record)
		{
			// State starts at 0, so the Awake call always applies the sprite, while contact from
			// the same side repeats nothing.
			if (this.state != state)
			{
				this.state = state;
				if (state == 1)
				{
					testSprite.sprite = sprites[1];
					if(record)
						onTrueState.Invoke();
				}
				else if (state == -1)
				{
					testSprite.sprite = sprites[0];
					if (record)
						onFalseState.Invoke();
				}

				if (record)
				{
					sfx.PlayClip(0, 1f);
					LevelController.instance.RecordStateObject(this);
				}
			}
		}
	}
}
