// Stand-in for the Unity engine's renderers and their assets (Renderer, SpriteRenderer, MeshRenderer,
// Sprite, Material): nothing is drawn; each keeps the values it is given (sprite, colour, flips,
// sorting layer and order, material, size) so the host and the tests can read them.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A blank placeholder image of a size in world units, made by the host with Sprite.Create.
    /// </summary>
    public class Sprite : Object
    {
        /// <summary>The local box, centred on the pivot.</summary>
        public Bounds bounds { get; private set; }

        public static Sprite Create(string name, Vector2 size) => new Sprite { name = name, bounds = new Bounds(Vector3.zero, size) };
    }

    /// <summary>
    /// A material asset: only its identity and name matter here.
    /// </summary>
    public class Material : Object { }

    /// <summary>
    /// Base of what draws: enabled, sorting layer and order, material and world bounds.
    /// </summary>
    public class Renderer : Component
    {
        static readonly Dictionary<string, int> LayerIds = new Dictionary<string, int> { ["Default"] = 0 };
        static readonly List<string> LayerNames = new List<string> { "Default" };

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        /// <summary>The material shared with other renderers; material is the same one here (no per-renderer copy).</summary>
        public Material sharedMaterial { get; set; }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        /// <summary>Sorting layers get ids in the order their names are first used ("Default" is 0).</summary>
        public string sortingLayerName
        {
            get => sortingLayerID >= 0 && sortingLayerID < LayerNames.Count ? LayerNames[sortingLayerID] : "";
            set
            {
                if (!LayerIds.TryGetValue(value ?? "", out int id))
                {
                    LayerIds[value ?? ""] = id = LayerNames.Count;
                    LayerNames.Add(value ?? "");
                }
                sortingLayerID = id;
            }
        }
    }

    /// <summary>
    /// Draws a sprite: keeps the sprite, colour, flips and draw size.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        static readonly Material DefaultMaterial = new Material { name = "Sprites-Default" };
        Vector2 _size;
        public SpriteRenderer() { sharedMaterial = DefaultMaterial; }
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        /// <summary>The draw size in local units: the sprite's size until one is set.</summary>
        public Vector2 size
        {
            get => _size != Vector2.zero || sprite == null ? _size : (Vector2)sprite.bounds.size;
            set => _size = value;
        }

        /// <summary>The world box around the drawn rectangle, through the transform.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector2 h = size * 0.5f, c = sprite == null ? Vector2.zero : (Vector2)sprite.bounds.center;
                var box = new Bounds(transform.TransformPoint(c - h), Vector3.zero);
                box.Encapsulate(transform.TransformPoint(c + h));
                box.Encapsulate(transform.TransformPoint(new Vector2(c.x - h.x, c.y + h.y)));
                box.Encapsulate(transform.TransformPoint(new Vector2(c.x + h.x, c.y - h.y)));
                return box;
            }
        }
    }

    /// <summary>
    /// Draws a mesh (the text meshes here): only the Renderer settings.
    /// </summary>
    public class MeshRenderer : Renderer { }
}
