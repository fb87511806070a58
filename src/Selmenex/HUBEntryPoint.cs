/*
 * Hub spawn point. When a scene loads it places the player here, re-enables input and physics,
 * optionally sets the camera bounds from a zone, and stops the rotation of every CameraTilter in
 * the scene.
 */
using UnityEngine;

namespace Selmenex
{
	public class HubEntryPoint : MonoBehaviour, ILevelEntrance
	{
		public CameraZone entranceBounds;
		public bool stopTiltOnEnter;

		public void PlayerExitOnSceneLoad()
		{
			Player.instance.transform.position = base.transform.position;
			Player.instance.EnableInput();
			Player.instance.EnablePhysics();
			if (entranceBounds)
			{
				TargetCamera.instance.SetCameraBounds(entranceBounds.bounds);
			}
			if (stopTiltOnEnter)
			{
				CameraTilter[] array = Object.FindObjectsOfType<CameraTilter>();
				foreach (CameraTilter obj in array)
				{
					obj.StopRotating();
				}
			}
		}

		private void Start()
		{
		}

		private void Update()
		{
		}
	}
}
