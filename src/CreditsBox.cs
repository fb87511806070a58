/*
 * One credits entry: AssignInfo fills a sprite, title and description and sizes the box from an
 * estimated title width, and the fade methods drive a CanvasGroup's alpha linearly over a given
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditsBox : MonoBehaviour
{
    public Image sprite;
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;

    public float spacing = 8f;

    CanvasGroup _canvasGroup;
    RectTransform _rectTransform;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _rectTransform = GetComponent<RectTransform>();
    }

    public void AssignInfo(NPCInfo creditsInfo)
    {
        sprite.sprite = creditsInfo.sprite;

        // The sprite is shown at its pixel rect size, so the box width follows the source sprite.
        float spriteWidth = creditsInfo.sprite.rect.width;

        const float letterWidth = 16f;
        const float narrowLetterWidth = 8f;

        float titleWidth = 0f;
        char[] narrows = { '.', '(' };
        foreach (char ch in creditsInfo.acronym)
        {
            // Estimated title width is 16 per character and 8 for '.' or '(', e.g. "A.B" gives 40,
            // which is then raised to the 120 minimum.
            titleWidth += narrows.Contains(ch) ? narrowLetterWidth : letterWidth;
        }
        if (titleWidth < 120f) titleWidth = 120f;

        // Box width is sprite + spacing + title, so a 64-wide sprite, spacing 8 and a 120 title
        // make the box 192.
        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, spriteWidth + spacing + titleWidth);

        sprite.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, spriteWidth);
        sprite.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, creditsInfo.sprite.rect.height);

        title.text = creditsInfo.acronym;
        title.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, spriteWidth + spacing, titleWidth);
        // Because the box is exactly that wide, insetting from the left by sprite width plus
        // spacing and from the right by zero give the same placement.
        title.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0f, titleWidth);

        description.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, spriteWidth + spacing, titleWidth);
        description.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0f, titleWidth);

        description.text = creditsInfo.fullname;
    }

    public void Hide()
    {
        _canvasGroup.alpha = 0f;
    }

    public void FadeIn(float time)
    {
        StartCoroutine(FadeInRoutine(time));
    }

    public IEnumerator FadeInRoutine(float time)
    {
        float timer = 0f;
        while (timer < time)
        {
            timer += Time.deltaTime;

            // Alpha rises linearly from 0 to 1; the last frame may overshoot, so it is set to
            // exactly 1 after the loop.
            _canvasGroup.alpha = timer / time;

            yield return null;
        }

        _canvasGroup.alpha = 1f;
    }

    public void FadeOut(float time)
    {
        // Skips the fade when already invisible, e.g. after Hide.
        if (_canvasGroup.alpha > 0f)
        {
            StartCoroutine(FadeOutRoutine(time));
        }
    }

    public IEnumerator FadeOutRoutine(float time)
    {
        float timer = 0f;
        while (timer < time)
        {
            timer += Time.deltaTime;

            _canvasGroup.alpha = 1f - timer / time;

            yield return null;
        }

        _canvasGroup.alpha = 0f;
    }
}
