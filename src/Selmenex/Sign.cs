/*
 * A readable sign: a speech bubble shows while the player stands in its trigger, and interacting
 * advances to the next message. AdvanceText does nothing while the dialog panel is showing. Past
 * the last message it resets the index without showing anything, so the next interaction restarts
 * from the first.
 */
using Selmenex;
using UnityEngine;
using Selmenex.UI;
using Rewired;


namespace Selmenex
{
    [RequireComponent(typeof(PlayerTrigger))]
    public class Sign : Interactable
    {
        public DialogConfig[] messages;
		public SpeechBubble speechBubble;
		
		int _messageIndex;
		
		PlayerTrigger _trigger;
		Rewired.Player _controller;

		protected override void Awake()
		{
			_controller = Rewired.ReInput.players.GetSystemPlayer();
			_trigger = GetComponent<PlayerTrigger>();

			if (speechBubble)
			{
				_trigger.OnPlayerEnter += OnPlayerEnter;
				_trigger.OnPlayerExit += OnPlayerExit;
			}
			
			// A dismiss listener on every message also calls AdvanceText.
			foreach (var message in messages)
			{
				message.onDismiss.AddListener(() => { AdvanceText();});
			}

			onInteract.AddListener(() =>
			{
				AdvanceText();
			});

			base.Awake();
		}
		
		void OnPlayerEnter()
		{
			speechBubble.Show();
		}
		
		void OnPlayerExit()
		{
			speechBubble.Hide();
		}

		private void Update()
		{
			if (speechBubble && _trigger.playerIsPresent && !UIManager.instance.dialogPanel.showing)
			{
				if(!speechBubble.showing)
					speechBubble.Show();
			}
		}

		public void AdvanceText()
		{
			if (!UIManager.instance.dialogPanel.showing)
			{
				if(speechBubble)
					speechBubble.Hide();
				
				if (messages != null && _messageIndex < messages.Length)
				{
					var message = messages[_messageIndex];
					_messageIndex++;
					UIManager.ShowDialog(message);
				}
				else
				{
					_messageIndex = 0;
				}
			}
		}

		/// <summary>
		/// Closes any open panel first so AdvanceText's showing check passes.
		/// </summary>
		public void ForceShowText()
		{
			UIManager.instance.dialogPanel.ForceHide();
			AdvanceText();
		}
    }
}
