/*
 * Fires a serialized event on any frame in which any Rewired controller button goes down, and
 * offers an asynchronous scene load for that event to target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;
using UnityEngine.SceneManagement;

public class EventOnAnyInput : MonoBehaviour
{
	public UnityEvent eventOnInput;

	private void Update()
	{
		// Checks every frame, so the event can fire again on each new press.
		if (ReInput.controllers.GetAnyButtonDown())
			eventOnInput.Invoke();
	}

	public void GoToScene(string sceneName)
	{
		SceneManager.LoadSceneAsync(sceneName);
	}
}
