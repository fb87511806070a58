/*
 * Switches the font texture of this object's Text, or otherwise its TextMesh, to point filtering,
 * in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SetFontFilteringToPoint : MonoBehaviour
{
    void Start()
    {
        Text text = GetComponent<Text>();
        
        if (text)
        {
            // The setting is on the font's texture, so it affects every use of that font.
            text.font.material.mainTexture.filterMode = FilterMode.Point;
        }
        else
        {
            TextMesh textMesh = GetComponent<TextMesh>();
            
            textMesh.font.material.mainTexture.filterMode = FilterMode.Point;
        }
    }
}
