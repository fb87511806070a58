using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI.HUD
{
	/// <summary>
	/// Shows the button bound to the action named by control, on the controller used last, as the
	/// sprite Sprites/Controls/&lt;element name&gt; (for example "A" or "Space"). With no controller
	/// used yet it falls back to the first joystick, or the keyboard, as SetTextByControl does.
	/// </summary>
	public class SetImageForControl : MonoBehaviour
	{
		public string control;

		public void SetImage()
		{
			Rewired.Player player = ReInput.players.GetSystemPlayer();
			Controller controller = player.controllers.GetLastActiveController();
			if(controller == null)
			{
				controller = (player.controllers.joystickCount > 0) ? (Controller)player.controllers.Joysticks[0] : player.controllers.Keyboard;
			}
			InputAction action = ReInput.mapping.GetAction(control);
			ActionElementMap map = player.controllers.maps.GetFirstButtonMapWithAction(controller, action.id);
			if(map != null) GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Controls/" + map.elementIdentifierName);
		}
	}
}
