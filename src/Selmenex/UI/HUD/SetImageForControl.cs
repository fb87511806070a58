using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace Selmenex.UI.HUD
{
	/// <summary>
	/// Shows the button bound to the action named by control, on the controller used last, as the
	/// sprite Sprites/Controls/&lt;element name&gt; (for example "A" or "Space").
	/// </summary>
	public class SetImageForControl : MonoBehaviour
	{
		public string control;

		public void SetImage()
		{
			Rewired.Player player = ReInput.players.GetSystemPlayer();
			InputAction action = ReInput.mapping.GetAction(control);
			ActionElementMap map = player.controllers.maps.GetFirstButtonMapWithAction(player.controllers.GetLastActiveController(), action.id);
			GetComponent<Image>().sprite = Resources.Load<Sprite>("Sprites/Controls/" + map.elementIdentifierName);
		}
	}
}
