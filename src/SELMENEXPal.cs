/*
 * Replaces the sprite's material with the palette named in the active save slot, loaded from
 * Resources.
 */
using UnityEngine;

public class SELMENEXPal : MonoBehaviour
{
    SpriteRenderer _spriteRenderer;

    public void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();

        // Active save file couldn't be grabbed?
        if (SaveGameManager.activeSlot == null)
        {
            return;
        }

        var savedSelmenexPalette = SaveGameManager.GetString("SelmenexMaterial");
        // A palette is only loaded when a name is saved and it differs from the current material's
        // name.
        if (!string.IsNullOrEmpty(savedSelmenexPalette) && _spriteRenderer.material.name != savedSelmenexPalette)
        {
            var newMaterial = Resources.Load<Material>("SelmenexPalettes/" + savedSelmenexPalette);
            _spriteRenderer.material = newMaterial;
        }
    }
}
