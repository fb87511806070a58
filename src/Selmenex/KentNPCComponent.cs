using UnityEngine;

namespace Selmenex
{
	/// <summary>
	/// The NPC component for Kent. Forwards facing to his enemy component.
	/// </summary>
	public class KentNPCComponent : NPC 
	{
		public DialogueSprites eyepatchDialogueSprites;
		public Transform sprites;
		public bool alwaysFaceSelmenex;

		Kent _kentEnemy;

		protected override void Awake() 
		{
			// The enemy component is cached before base Awake, which may already call SetFacing.
			_kentEnemy = GetComponent<Kent>();
			base.Awake();
		}

		/// <summary>
		/// Facing is handled only by the Kent enemy component; if there is none, facing does not
		/// change.
		/// </summary>
		public override void SetFacing(bool right)
		{
			if (_kentEnemy)
				_kentEnemy.SetFacing(right);
		}

		protected override void Update() 
		{
			base.Update();
			if (alwaysFaceSelmenex) FacePlayer();
		}

		public void EnableEyepatch()
		{
			dialogueSprites = eyepatchDialogueSprites;
		}
	}
}
