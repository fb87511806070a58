/*
 * Parameterless public methods that call UIManager.ShowComicFX with effect number 1 or 2.
 */
using UnityEngine;

namespace Selmenex.UI
{
    public class ComicFXHelpers : MonoBehaviour
    {
        public void ShowHermanComicFX1()
        {
            UIManager.ShowComicFX(1);
        }

        public void ShowHermanComicFX2()
        {
            UIManager.ShowComicFX(2);
        }

    }
}
