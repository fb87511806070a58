/*
 * Keeps Rewired's system player holding every connected controller. It rebuilds that list at start
 * and on each connect or disconnect, and a disconnect also forces the pause menu. OnDestroy
 * removes the handlers that Awake adds.
 */
using UnityEngine;
using Rewired;

public class InputHelper : MonoBehaviour
{
    public void Awake()  {
        // Null is passed because the handler never reads its event args.
        AssignSystemPlayerAllControllers(null);

        ReInput.ControllerConnectedEvent += AssignSystemPlayerAllControllers;
        ReInput.ControllerDisconnectedEvent += AssignSystemPlayerAllControllers;
        ReInput.ControllerDisconnectedEvent += PauseOnDisconnect;
    }

    public void AssignSystemPlayerAllControllers(ControllerStatusChangedEventArgs args) {
        Player player = ReInput.players.SystemPlayer;
        player.controllers.ClearAllControllers();

        //Assign all controllers
        foreach (Controller controller in ReInput.controllers.Controllers) {
            // With removeFromOtherPlayers false, a controller stays with any other player it
            // belongs to.
            player.controllers.AddController(controller, removeFromOtherPlayers: false);
        }
    }

    public void PauseOnDisconnect(ControllerStatusChangedEventArgs args) {
        Selmenex.UI.UIManager.TryForcePauseMenu();
    }

    private void OnDestroy() {
        ReInput.ControllerConnectedEvent -= AssignSystemPlayerAllControllers;
        ReInput.ControllerDisconnectedEvent -= AssignSystemPlayerAllControllers;
        ReInput.ControllerDisconnectedEvent -= PauseOnDisconnect;
    }

}
