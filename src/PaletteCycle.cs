/*
 * Asset that holds a list of palette textures, made from the Create menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PaletteCycle", menuName = "Palette/Create Palette Cycle", order = 1)]
public class PaletteCycle : ScriptableObject
{
    public Texture2D[] palettes;

}
