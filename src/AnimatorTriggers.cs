/*
 * Exposes parameterless public methods that animation events or inspector-wired events can call to
 * show or hide this object or raise its UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimatorTriggers : MonoBehaviour
{
    public UnityEvent unityEvent;
    public void SetActiveTrue()
    {
        gameObject.SetActive(true);        
    }
    
    public void SetActiveFalse()
    {
        gameObject.SetActive(false);            
    }

    public void UnityEvent()
    {
	    if (unityEvent != null)
		    unityEvent.Invoke();
    }
}
