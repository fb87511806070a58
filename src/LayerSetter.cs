/*
 * Sets a layer by name on target, or on this object when target is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayerSetter : MonoBehaviour {

    public GameObject target;

    public void SetLayer(string layer) {
        if (!target) {
            gameObject.layer = LayerMask.NameToLayer(layer);
        } else {
            target.layer = LayerMask.NameToLayer(layer);
        }
    }
}
