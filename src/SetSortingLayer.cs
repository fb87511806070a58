using UnityEngine;

/// <summary>
/// Applied once in Start, also in the editor; later field changes apply only when Start runs again.
/// </summary>
[ExecuteInEditMode]
public class SetSortingLayer : MonoBehaviour
{
    public string layerName = "Default";
    public int sortingOrder;
    public uint renderLayerMask;

    /// <summary>
    /// On Start will set the renderer's sorting layer name, the sorting order and the rendering layer mask.
    /// </summary>
    private void Start()
    {
        Renderer rend = GetComponent<Renderer>();
        
        rend.sortingLayerName = layerName;
        rend.sortingOrder = sortingOrder;
        rend.renderingLayerMask = renderLayerMask;
    }
}
