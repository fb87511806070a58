using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Flashes every SpriteRenderer under this object count times: each flash takes time seconds,
/// tinted for the first half and back to the colours from before for the second.
/// </summary>
public class Flasher : MonoBehaviour
{
    public bool flashing { get; private set; }

    private SpriteRenderer[] _renderers;
    private Color[] _colors;
    private IEnumerator _routine;

    /// <summary>
    /// amount blends from the renderer's colour (0) to color (1).
    /// </summary>
    public void Flash(int count, float time, Color color, float amount = 1f)
    {
        StartFlash(count, time, c => Color.Lerp(c, color, amount));
    }

    public void TransparentFlash(int count, float time)
    {
        StartFlash(count, time, c => new Color(c.r, c.g, c.b, 0f));
    }

    public void DamageFlash()
    {
        Flash(1, 0.25f, Color.red, 0.5f);
    }

    /// <summary>
    /// Ends a flash early and puts the colours back.
    /// </summary>
    public void StopFlash()
    {
        if (_routine != null) StopCoroutine(_routine);
        _routine = null;
        if (flashing) SetColors(null);
        flashing = false;
    }

    private void OnDisable()
    {
        StopFlash();
    }

    private void StartFlash(int count, float time, Func<Color, Color> tint)
    {
        StopFlash();
        _renderers = GetComponentsInChildren<SpriteRenderer>();
        _colors = new Color[_renderers.Length];
        for (int i = 0; i < _renderers.Length; i++) _colors[i] = _renderers[i].color;
        flashing = true;
        _routine = FlashRoutine(count, time, tint);
        StartCoroutine(_routine);
    }

    private IEnumerator FlashRoutine(int count, float time, Func<Color, Color> tint)
    {
        for (int n = 0; n < count; n++)
        {
            SetColors(tint);
            yield return new WaitForSeconds(time * 0.5f);
            SetColors(null);
            yield return new WaitForSeconds(time * 0.5f);
        }
        flashing = false;
        _routine = null;
    }

    private void SetColors(Func<Color, Color> tint)
    {
        for (int i = 0; i < _renderers.Length; i++)
        {
            // A renderer destroyed during the flash (debris) is skipped.
            if (_renderers[i]) _renderers[i].color = tint == null ? _colors[i] : tint(_colors[i]);
        }
    }
}
