/*
 * Fakes a light blocked by an object. Three sprites are stretched horizontally: one from leftLimit
 * to the blocker's left edge, one the blocker's width centred on it, and one from its right edge
 * to rightLimit. It runs in edit mode too, so the layout follows the blocker in the scene view.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;


[ExecuteInEditMode]
public class FakeDynamicLights : MonoBehaviour
{
    public Transform blocker;
    public Vector2 blockerSize;

    public Transform leftLimit;
    public Transform rightLimit;

    public SpriteRenderer leftLight;
    public SpriteRenderer midLight;
    public SpriteRenderer rightLight;
    
    private void LateUpdate()
    {
        // Does nothing until every reference is assigned.
        if (!blocker || !leftLight || !midLight || !rightLight || !rightLimit || !leftLimit)
            return;
		var p = leftLight.transform.position;

        // Gap to the blocker's left edge. For example, with leftLimit at x 0, the blocker at 5 and
        // width 2, the edge is at 4, so d is 4 and the light is centred at 2 with width 4.
        var d = Mathf.Abs(leftLimit.position.x - (blocker.position.x - blockerSize.x * 0.5f));
		// Centring at half the gap assumes sprite pivots are centred horizontally.
		p.x =  leftLimit.transform.position.x + d * 0.5f;
        leftLight.transform.position = p;
		var s = leftLight.size;
		s.x = d;
		leftLight.size = s;
		
		p = midLight.transform.position;
		p.x = blocker.position.x;
		midLight.transform.position = p;
		s = midLight.size;
		s.x = blockerSize.x;
		midLight.size = s;
		
		p = rightLight.transform.position;
		// Mirror of the left case, measured back from rightLimit to the blocker's right edge.
		d = Mathf.Abs(rightLimit.position.x - (blocker.position.x + blockerSize.x * 0.5f));
		p.x = rightLimit.position.x - d * 0.5f;
		rightLight.transform.position = p;
		s = rightLight.size;
		s.x = d;
		rightLight.size = s;

    }
}
