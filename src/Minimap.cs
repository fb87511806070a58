/*
 * Builds a minimap sprite from a tilemap. Each grid cell becomes one pixel: tileColor where a tile
 * exists, screenColor where it is empty. The grid's minimum corner is shifted to pixel (0, 0).
 * Size and offset are kept public so blips can convert world positions into this map's space.
 */
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public STETilemap tilemap;
    public Vector2Int size { get; private set; }
    public Vector2Int offset { get; private set; }
    public Color tileColor = new Color(8 / 255f, 54 / 255f, 70 / 255f);
    public Color screenColor = new Color(0f, .588f, .592f);
    public SpriteRenderer screenLight;
    private SpriteRenderer _spriteRenderer;

    // Start is called before the first frame update
    void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        CreateTexture();
    }

    public void CreateTexture()
    {
        size = new Vector2Int(tilemap.GridWidth, tilemap.GridHeight);
        offset = new Vector2Int(tilemap.MinGridX, tilemap.MinGridY);

        Texture2D tex2d = new Texture2D(size.x, size.y);

        for (int x = offset.x; x < tilemap.MaxGridX; x++)
        {
            for (int y = offset.y; y < tilemap.MaxGridY; y++)
            {
                Tile t = tilemap.GetTile(x, y);
                Vector2Int texPos = new Vector2Int(x - offset.x, y - offset.y);
                // Subtracting the offset moves negative grid coordinates into the texture's
                // 0-based range.
                tex2d.SetPixel(texPos.x, texPos.y, t != null ? tileColor : screenColor);
            }
        }

        // Point filtering keeps each cell a hard-edged square when scaled up.
        tex2d.filterMode = FilterMode.Point;
        tex2d.Apply();

        // Uses 32 pixels per unit with a bottom-left pivot, so a 64 by 32 grid becomes a 2 by 1
        // unit sprite.
        var sprite = Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), Vector2.zero, 32);
        sprite.name = "Map";
        _spriteRenderer.sprite = sprite;

        // Centres the light on the map; for 64 by 32 that is (1, 0.5), with size (2.5, 1.5).
        screenLight.transform.localPosition = (Vector2)size * 0.5f / 32;
        screenLight.size = sprite.rect.size / 32 + Vector2.one * 0.5f;
    }
}
