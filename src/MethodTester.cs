using UnityEngine;
using UnityEngine.Events;

public class MethodTester : MonoBehaviour
{
	public bool test;
	public UnityEvent method;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (test)
		{
			// The flag is cleared before the call, so ticking it in the inspector runs the method
			// once.
			test = false;
			method.Invoke();
		}
	}
}
