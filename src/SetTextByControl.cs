/*
 * Every frame writes into a child Text the name of the input element bound to actionName on the
 * Rewired system player's last active controller. When no controller has been used yet it falls
 * back to the first joystick, or the keyboard if none is connected.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class SetTextByControl : MonoBehaviour
{
    #region Fields
    public string actionName;
    #endregion

    #region Lifecycle

    private Player _controller;
    private Text _text;
    void Awake()
    {
        _text = GetComponentInChildren<Text>();
        _controller = ReInput.players.SystemPlayer;
    }

    void Update()
    {
        SetText();
    }

    public void SetText()
    {
        Controller lastActiveController = _controller.controllers.GetLastActiveController();
        if(lastActiveController == null)
        {
            lastActiveController = (_controller.controllers.joystickCount > 0) ? (Controller)_controller.controllers.Joysticks[0] : _controller.controllers.Keyboard;
        }

        // The action is looked up by name on every call, so actionName can change at runtime.
        int actionId = ReInput.mapping.GetActionId(actionName);
        var activeElementMap = _controller.controllers.maps.GetFirstElementMapWithAction(lastActiveController, actionId, false);
        // The text stays as it is while the action has no mapping on that controller.
        if (activeElementMap != null) _text.text = activeElementMap.elementIdentifierName;
    }
    #endregion
}
