/*
 * Credits sequence that fills its child CreditsBoxes from creditsInfos in order, sizes itself to
 * the vertical layout's height, and scrolls upward in unscaled time until it has fully passed,
 * then sets finished so Credits moves on.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditsScroll : CreditsSequenceBase
{
    public float scrollSpeed = 50f;

    private RectTransform _rectTransform;

    public override float duration
    {
        get
        {
            // A zero speed never scrolls, so there is no finite duration and NaN is returned.
            if (scrollSpeed == 0f)
            {
                return float.NaN;
            }

            return GetHeight() / scrollSpeed;
        }
    }

    private IEnumerator Start()
    {
        creditsBoxes = GetComponentsInChildren<CreditsBox>();

        _rectTransform = GetComponent<RectTransform>();
        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetHeight());
        _rectTransform.anchoredPosition = Vector2.zero;

        for (int i = 0; i < creditsBoxes.Length; i++)
        {
            // Boxes beyond the number of infos are hidden.
            if (i >= creditsInfos.Length)
            {
                creditsBoxes[i].gameObject.SetActive(false);
                Debug.LogWarning(name + " Credits Scroll  has more infos than boxes");
                continue;
            }

            creditsBoxes[i].AssignInfo(creditsInfos[i]);
        }

        Debug.Log(_rectTransform.sizeDelta.y);
        // Scrolling ends once the offset exceeds the content height plus a further 240 units.
        while (_rectTransform.anchoredPosition.y < _rectTransform.sizeDelta.y + (480f / 2))
        {
            _rectTransform.anchoredPosition += Vector2.up * scrollSpeed * Time.unscaledDeltaTime;

            yield return null;
        }

        finished = true;
    }

    float GetHeight()
    {
        _rectTransform = GetComponent<RectTransform>();
        VerticalLayoutGroup layoutGroup = GetComponent<VerticalLayoutGroup>();

        // Height is both paddings plus, per child, its height and one spacing; padding 10 and 10
        // with three 100-high children and spacing 8 give 20 + 3 * 108 = 344.
        float height = layoutGroup.padding.top;
        height += layoutGroup.padding.bottom;
        foreach (RectTransform child in _rectTransform)
        {
            height += layoutGroup.spacing;
            height += child.sizeDelta.y;
        }

        return height;
    }
}
