/*
 * Shows an integer with one sprite per decimal place, where places[0] holds the ones digit.
 */
using UnityEngine;

public class SpriteNumber : MonoBehaviour
{
    public SpriteRenderer[] places;
    public Sprite[] digits;
    public bool showZeros;

    public void SetNumber(int number)
    {
        for (int i = 0; i < places.Length; i++)
        {
            // Place i shows (number mod 10^(i+1)) / 10^i; for 407 at i = 1, 407 % 100 = 7 and 7 /
            // 10 gives 0. Leading places are hidden unless showZeros is set.
            float p = Mathf.Pow(10f, i);
            places[i].gameObject.SetActive(showZeros || number >= p);
            
            int n = (int) ((number % (p * 10)) / p);
            
            places[i].sprite = digits[n];
        }
        
        // The ones place is always shown, so 0 still displays a digit.
        places[0].gameObject.SetActive(true);
    }
}
