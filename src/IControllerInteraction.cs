/*
 * Controller2D.Move, with notify set, calls this on whatever a clipped move hit.
 */
using UnityEngine;

public interface IControllerInteraction
{
    void OnControllerSeparate(Controller2D controller2D, Vector2 direction);
}
