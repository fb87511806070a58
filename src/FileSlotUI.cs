/*
 * Fills one save-file slot in a menu: MatchSlot shows a stored slot's completion, palette and
 * unlocked abilities, and MatchEmpty shows the slot as new with every icon hidden. Each call sets
 * every element it touches, so switching a slot between the two states leaves nothing stale,
 * except that an empty slot keeps its last material.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FileSlotUI : MonoBehaviour
{
    public string name;
    public Color upgradeColor;
    public Outline outline;
    public Image selmenex;
    public Image doubleJump;
    public Image groundPound;
    public Image dash;
    public Image rocketBoost;
    public TextMeshProUGUI text;
    
    public void MatchSlot(SaveSlotData slot)
    {
        text.text = $"{name} - {slot.completionRate}";
        
        selmenex.gameObject.SetActive(true);

        string material;
        // The palette is loaded from Resources under SelmenexPalettes; if the key is missing or no
        // material is found, the image keeps whatever material it already had.
        if (slot.strings.TryGetValue("SelmenexMaterial", out material))
        {
            Material colorMaterial = Resources.Load<Material>($"SelmenexPalettes/{material}");
            if (colorMaterial != null)
            {
                selmenex.material = colorMaterial;
            }
        }
        
        // Each ability icon is shown only when unlocked and tinted with upgradeColor when
        // upgraded; the rocket boost icon has no upgraded tint.
        doubleJump.gameObject.SetActive(slot.allowDoubleJump);
        doubleJump.color = slot.doubleJumpUpgraded ? upgradeColor : Color.white;
        groundPound.gameObject.SetActive(slot.allowGroundPound);
        groundPound.color = slot.groundPoundUpgraded ? upgradeColor : Color.white;
        dash.gameObject.SetActive(slot.allowSideDash);
        dash.color = slot.sideDashUpgraded ? upgradeColor : Color.white;
        rocketBoost.gameObject.SetActive(slot.allowRocketBoost);
    }

    public void MatchEmpty()
    {
        text.text = $"{name} - NEW";
        selmenex.gameObject.SetActive(false);
        doubleJump.gameObject.SetActive(false);
        groundPound.gameObject.SetActive(false);
        dash.gameObject.SetActive(false);
        rocketBoost.gameObject.SetActive(false);
    }
}
