/*
 * Builds a sloped platform strip from repeated sprites and a matching two-point edge collider,
 * driven by width (tile count), height and leftToRight. Start builds it once, and Update rebuilds
 * it whenever any of those three inputs differs from the values stored at the last build. Because
 * the class runs in edit mode, changing them in the Inspector reshapes the platform right away.
 * MatchWidth trims or adds child sprite objects, places them along the slope, and sets the
 * collider from the same numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(EdgeCollider2D))]
public class DonkeyKentPlatform : MonoBehaviour
{
    public int width;
    public int height;
    public bool leftToRight = true;
    public Sprite platformSprite;
    private EdgeCollider2D _edgeCollider2D;
    /// <summary>
    /// The _matched fields hold the inputs used by the last MatchWidth call, so Update can detect a
    /// change.
    /// </summary>
    private int _matchedHeight;
    private int _matchedWidth;
    private bool _matchedLtoR;
    private List<SpriteRenderer> _sprites;
    
    #region Unity Mesages

    private void Start()
    {
        MatchWidth();
    }
    
    private void Update()
    {
        if (width != _matchedWidth ||
            height != _matchedHeight ||
            _matchedLtoR != leftToRight)
        {
            MatchWidth();
        }
    }

    #endregion

    public void MatchWidth()
    {
        _edgeCollider2D = GetComponent<EdgeCollider2D>();
        _matchedWidth   = width;
        _matchedHeight  = height;
        _matchedLtoR    = leftToRight;
        
        // Walks children from last to index 1, destroying those at an index at or beyond the
        // wanted width; going backwards keeps the remaining indices valid while destroying.
        for (int i = transform.childCount - 1; i > 0; i--)
        {
            Transform child = transform.GetChild(i);
            if (i >= _matchedWidth)
            {
                DestroyImmediate(child.gameObject);
            }
        }

        _sprites = GetComponentsInChildren<SpriteRenderer>().ToList();
        // New sprites are parented here and appended until there is one per width unit.
        while (_sprites.Count < _matchedWidth)
        {
            SpriteRenderer sprite = new GameObject().AddComponent<SpriteRenderer>();
            sprite.transform.parent = transform;
            sprite.sprite =  platformSprite;
            _sprites.Add(sprite);
        }
        
        float pixelSpriteWidth = platformSprite.bounds.size.x;
        for (int i = 0; i < _sprites.Count; i++)
        {
            // Each tile's share of the rise runs from 0 to 1 across the strip, for example 0, 0.5,
            // 1 for three tiles; a single tile gets 0.
            float lerp = _sprites.Count > 1 ? i / (_sprites.Count - 1f) : 0f;

            if (!leftToRight)
            {
                lerp = 1f - lerp;
            }
            
            float x = platformSprite.bounds.extents.x + (i * pixelSpriteWidth);
            // The rise is rounded before dividing by 32, so with height 16 and three tiles the
            // offsets are 0, 0.25 and 0.5 above the half-height baseline.
            float y = -platformSprite.bounds.extents.y + Mathf.RoundToInt(Mathf.Lerp(0f, _matchedHeight, lerp)) / 32f;
            _sprites[i].name = $"platform {i}";
            _sprites[i].transform.localPosition = new Vector3(x, y, 0f);
            _sprites[i].sortingLayerName = "BehindPlayer";
        }

        // The collider spans the full strip, rising to height/32 on the right when leftToRight,
        // otherwise starting high on the left and ending at 0.
        if (leftToRight)
        {
            _edgeCollider2D.points = new[]
            {
                Vector2.zero,
                new Vector2(_matchedWidth * pixelSpriteWidth, _matchedHeight / 32f)
            };
        }
        else
        {
            _edgeCollider2D.points = new[]
            {
                new Vector2(0f, _matchedHeight / 32f),
                new Vector2(_matchedWidth * pixelSpriteWidth,                          0)
            };
        }
    }
}
