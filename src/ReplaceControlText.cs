/*
 * Runs once at Awake. It swaps placeholder tokens such as [JUMP] in the TextMeshPro text for the
 * upper-cased name of the button mapped to that action on the system player's most recently used
 * controller. Each of the six tokens is handled the same way: look up the action by name, find the
 * first button map for it on that controller, and replace every occurrence of the token. A token
 * with no mapping stays as written. Because this runs only at Awake, a later change of controller
 * does not update the text.
 */
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;

public class ReplaceControlText:MonoBehaviour {
	Player _controller;
	TextMeshPro _textMeshPro;
	void Awake() {
		_controller=ReInput.players.GetSystemPlayer();
		_textMeshPro=GetComponent<TextMeshPro>();
		_textMeshPro.text=ApplyControlNames(_textMeshPro.text);
	}

	string ApplyControlNames(string input) {
		// Text with no '[' cannot hold a token, so the controller lookups are skipped.
		if(!input.Contains('[')) return input;
		Controller controller=_controller.controllers.GetLastActiveController();
		
		if(input.Contains("[JUMP]")) {
			InputAction inputAction=ReInput.mapping.GetAction("Jump");
			ActionElementMap actionElementMap=_controller.controllers.maps.GetFirstButtonMapWithAction(controller,inputAction.id);
			// For example, "[JUMP] to jump" becomes "SPACE to jump" when Jump is mapped to an
			// element named "Space".
			if(actionElementMap!=null) input=input.Replace("[JUMP]",actionElementMap.elementIdentifierName.ToUpperInvariant());
		}
		
		if(input.Contains("[FIRE]")) {
			InputAction inputAction=ReInput.mapping.GetAction("Fire");
			ActionElementMap actionElementMap=_controller.controllers.maps.GetFirstButtonMapWithAction(controller,inputAction.id);
			if(actionElementMap!=null) input=input.Replace("[FIRE]",actionElementMap.elementIdentifierName.ToUpperInvariant());
		}
		
		if(input.Contains("[PAUSE]")) {
			InputAction inputAction=ReInput.mapping.GetAction("Pause");
			ActionElementMap actionElementMap=_controller.controllers.maps.GetFirstButtonMapWithAction(controller,inputAction.id);
			if(actionElementMap!=null) input=input.Replace("[PAUSE]",actionElementMap.elementIdentifierName.ToUpperInvariant());
		} 
		
		if(input.Contains("[SELECT]")) {
			InputAction inputAction=ReInput.mapping.GetAction("Select");
			ActionElementMap actionElementMap=_controller.controllers.maps.GetFirstButtonMapWithAction(controller,inputAction.id);
			if(actionElementMap!=null) input=input.Replace("[SELECT]",actionElementMap.elementIdentifierName.ToUpperInvariant());
		}
		if(input.Contains("[NEXTWEAPON]")) {
			InputAction inputAction=ReInput.mapping.GetAction("NextWeapon");
			ActionElementMap actionElementMap=_controller.controllers.maps.GetFirstButtonMapWithAction(controller,inputAction.id);
			if(actionElementMap!=null) input=input.Replace("[NEXTWEAPON]",actionElementMap.elementIdentifierName.ToUpperInvariant());
		}
		if(input.Contains("[PREVWEAPON]")) {
			InputAction inputAction=ReInput.mapping.GetAction("PrevWeapon");
			ActionElementMap actionElementMap=_controller.controllers.maps.GetFirstButtonMapWithAction(controller,inputAction.id);
			if(actionElementMap!=null) input=input.Replace("[PREVWEAPON]",actionElementMap.elementIdentifierName.ToUpperInvariant());
		}

		return input;
	}
}
