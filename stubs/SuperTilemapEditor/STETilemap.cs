// Stands in for CreativeSpore.SuperTilemapEditor's STETilemap, Tile, ParameterContainer and TilemapUtils (tiles set in code; real grid math).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public class STETilemap : MonoBehaviour
    {
        readonly Dictionary<(int, int), Tile> _tiles = new Dictionary<(int, int), Tile>();

        public Vector2 CellSize { get; set; } = new Vector2(1f, 1f);
        public Color TintColor { get; set; } = Color.white;

        public int MinGridX => _tiles.Count == 0 ? 0 : _tiles.Keys.Min(k => k.Item1);
        public int MinGridY => _tiles.Count == 0 ? 0 : _tiles.Keys.Min(k => k.Item2);
        // The max corner is one past the last cell, so a width is max - min.
        public int MaxGridX => _tiles.Count == 0 ? 0 : _tiles.Keys.Max(k => k.Item1) + 1;
        public int MaxGridY => _tiles.Count == 0 ? 0 : _tiles.Keys.Max(k => k.Item2) + 1;
        public int GridWidth => MaxGridX - MinGridX;
        public int GridHeight => MaxGridY - MinGridY;

        public Tile GetTile(int gridX, int gridY) { return _tiles.TryGetValue((gridX, gridY), out var t) ? t : null; }

        public Tile GetTile(Vector2 vLocalPos)
        {
            var g = TilemapUtils.GetGridPositionInt(this, vLocalPos);
            return GetTile(g.x, g.y);
        }

        public void Erase(Vector2 vLocalPos)
        {
            var g = TilemapUtils.GetGridPositionInt(this, vLocalPos);
            _tiles.Remove((g.x, g.y));
        }

        // Stand-in only: puts a tile in a cell (null empties it).
        public void SetTile(int gridX, int gridY, Tile tile)
        {
            if (tile == null) _tiles.Remove((gridX, gridY));
            else _tiles[(gridX, gridY)] = tile;
        }

        /// <summary>
        /// An empty body: nothing is rebuilt here, unlike the real tilemap, which regenerates its
        /// mesh.
        /// </summary>
        public void UpdateMesh() { }
    }

    public class Tile
    {
        public ParameterContainer paramContainer = new ParameterContainer();
    }

    public class ParameterContainer
    {
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        public bool GetBoolParam(string name, bool defaultValue = false) { return _bools.TryGetValue(name, out var v) ? v : defaultValue; }

        // Stand-in only.
        public void SetBoolParam(string name, bool value) { _bools[name] = value; }
    }

    public static class TilemapUtils
    {
        public static Vector3 GetGridWorldPos(STETilemap tilemap, int gridX, int gridY)
        {
            return tilemap.transform.TransformPoint(new Vector2((gridX + 0.5f) * tilemap.CellSize.x, (gridY + 0.5f) * tilemap.CellSize.y));
        }

        public static Vector2Int GetGridPositionInt(STETilemap tilemap, Vector2 vLocalPos)
        {
            return new Vector2Int(Mathf.FloorToInt(vLocalPos.x / tilemap.CellSize.x), Mathf.FloorToInt(vLocalPos.y / tilemap.CellSize.y));
        }
    }
}
