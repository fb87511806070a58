/*
 * Keeps this object at a fixed world-space offset from another transform without parenting it.
 */
using UnityEngine;
 
public class AdoptedChild : MonoBehaviour {
    public Transform adoptiveParent;
    private Vector3 _defaultLocalPos;
 
    void Awake()
	{
		// The offset is a world-space difference, so the adoptive parent's rotation and scale
		// never affect it.
		_defaultLocalPos = transform.position - adoptiveParent.position;		
    }
 
    void LateUpdate() {
		transform.position = adoptiveParent.position + _defaultLocalPos;
    }
}
