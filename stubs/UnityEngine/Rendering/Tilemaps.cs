// Stand-in for Unity's grids and tilemaps: tiles, flags and transforms kept by cell; cells are 1 unit.
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        /// <summary>
        /// Only the transform's position is subtracted before each axis is floored, so rotation and
        /// scale are ignored, unlike Unity; a point at (2.7, -0.2, 0) from the origin gives cell
        /// (2, -1, 0).
        /// </summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 p = worldPosition - transform.position;
            return new Vector3Int(Mathf.FloorToInt(p.x), Mathf.FloorToInt(p.y), Mathf.FloorToInt(p.z));
        }

        public Vector3 CellToWorld(Vector3Int cellPosition) => transform.position + (Vector3)cellPosition;
    }

    public class Grid : GridLayout
    {
    }
}

namespace UnityEngine.Tilemaps
{
    [System.Flags]
    public enum TileFlags { None = 0, LockColor = 1, LockTransform = 2, InstantiateGameObjectRuntimeOnly = 4, LockAll = 3 }

    public class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
        public Sprite sprite;
        public Color color = Color.white;
        public TileFlags flags = TileFlags.LockColor;
    }

    public class Tilemap : GridLayout
    {
        class Cell
        {
            public TileBase tile;
            public TileFlags flags;
            public Matrix4x4 matrix = Matrix4x4.identity;
        }

        private readonly Dictionary<Vector3Int, Cell> cells = new Dictionary<Vector3Int, Cell>();

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) cells.Remove(position);
            else cells[position] = new Cell { tile = tile, flags = (tile as Tile)?.flags ?? TileFlags.None };
        }

        public void SetTiles(Vector3Int[] positionArray, TileBase[] tileArray)
        {
            for (int i = 0; i < positionArray.Length; i++) SetTile(positionArray[i], tileArray[i]);
        }

        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out Cell c) ? c.tile : null;
        public bool HasTile(Vector3Int position) => cells.ContainsKey(position);

        public void SetTileFlags(Vector3Int position, TileFlags flags)
        {
            if (cells.TryGetValue(position, out Cell c)) c.flags = flags;
        }

        public Matrix4x4 GetTransformMatrix(Vector3Int position) => cells.TryGetValue(position, out Cell c) ? c.matrix : Matrix4x4.identity;

        // Ignored where the tile's transform is locked, as in Unity.
        public void SetTransformMatrix(Vector3Int position, Matrix4x4 transform)
        {
            if (cells.TryGetValue(position, out Cell c) && (c.flags & TileFlags.LockTransform) == 0) c.matrix = transform;
        }

        // The box around the cells that hold a tile (max is exclusive).
        public BoundsInt cellBounds
        {
            // Worked out from the occupied cells on every read, so it shrinks as tiles are
            // removed; Unity's cellBounds shrinks only when CompressBounds is called.
            get
            {
                if (cells.Count == 0) return new BoundsInt(Vector3Int.zero, Vector3Int.zero);
                Vector3Int min = default, max = default;
                bool first = true;
                foreach (Vector3Int p in cells.Keys)
                {
                    min = first ? p : new Vector3Int(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = first ? p : new Vector3Int(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                    first = false;
                }
                return new BoundsInt(min, max - min + Vector3Int.one);
            }
        }
    }
}
