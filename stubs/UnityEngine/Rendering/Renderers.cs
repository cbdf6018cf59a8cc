// Stand-in for Unity's renderers, sprites, materials, meshes and sorting layers: values kept and answered.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct SortingLayer
    {
        static readonly List<string> names = new List<string> { "Default" };

        // Ids are handed out by name on first use; "Default" is 0.
        public static int NameToID(string name)
        {
            int id = names.IndexOf(name);
            if (id >= 0) return id;
            // An unknown name becomes a new layer here, while Unity's sorting layers are set in
            // the project settings.
            names.Add(name);
            return names.Count - 1;
        }

        public static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : null;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public int sortingLayerID;
        [SerializeField] private Material mat;

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        /// <summary>
        /// Unity's getter gives a per-renderer copy of the shared material; here it is the stored
        /// one, or a new blank one when none is set.
        /// </summary>
        public Material material { get => mat ??= new Material(); set => mat = value; }

        /// <summary>
        /// A zero-size box at the transform, while Unity's bounds enclose the drawn geometry.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        [SerializeField] private Vector2 drawSize;
        [SerializeField] private bool sized;

        // The sprite's size until a size is set.
        public Vector2 size
        {
            get => sized ? drawSize : sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero;
            set
            {
                drawSize = value;
                sized = true;
            }
        }

        // The sprite's box (or the set size around its centre), flipped as drawn, through the transform.
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Vector2 c = sprite.bounds.center, half = size * 0.5f;
                if (flipX) c.x = -c.x;
                if (flipY) c.y = -c.y;
                return Collider2D.WorldBox(transform, c - half, c + half);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
    }

    // A sprite is a rectangle of pixels; its bounds are in units (pixels / pixelsPerUnit) around its pivot.
    public class Sprite : Object
    {
        public Rect rect;
        public float pixelsPerUnit = 100f;
        public Texture2D texture;
        [SerializeField] private Vector2 normalizedPivot = new Vector2(0.5f, 0.5f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, normalizedPivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                return new Bounds(new Vector3((0.5f - normalizedPivot.x) * size.x, (0.5f - normalizedPivot.y) * size.y, 0f), size);
            }
        }

        // Placeholder art is opaque: a sprite with a size has one physics shape, its rectangle.
        public int GetPhysicsShapeCount() => rect.width > 0 && rect.height > 0 ? 1 : 0;

        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            physicsShape.Clear();
            if (shapeIdx >= GetPhysicsShapeCount()) return 0;
            Bounds b = bounds;
            physicsShape.AddRange(new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.max.y) });
            return 4;
        }
    }

    public static class GL
    {
        /// <summary>
        /// Clears nothing, unlike Unity, which clears the active render target.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }

    public class GUIStyle
    {
    }

    public static class GUI
    {
        /// <summary>
        /// Draws nothing; Unity draws the text on screen.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    public class ParticleSystem : Component
    {
        public struct ShapeModule
        {
            internal ParticleSystem system;

            public Vector3 scale { get => system.shapeScale; set => system.shapeScale = value; }
        }

        private Vector3 shapeScale = Vector3.one;

        public bool isPlaying { get; private set; }
        public ShapeModule shape => new ShapeModule { system = this };

        /// <summary>
        /// Only the flag changes; no particles are emitted, unlike Unity.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
