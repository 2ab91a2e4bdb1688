// Plain stand-in for Unity's renderers, materials, lights, textures and sprites: state only, nothing is drawn (written from what the game's scripts call).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[1];
        [NonSerialized] Material[] instances;

        // This renderer's own copies of its shared materials, made on first access.
        public Material[] materials
        {
            get
            {
                // On this first access, Unity also points the renderer's sharedMaterials at the
                // new copies. Here sharedMaterials keeps the originals, and copies made once are
                // kept even if sharedMaterials is reassigned later.
                if (instances == null)
                {
                    var shared = sharedMaterials != null && sharedMaterials.Length > 0 ? sharedMaterials : new Material[1];
                    instances = Array.ConvertAll(shared, m => m != null ? new Material(m) : new Material());
                }
                return instances;
            }
        }

        public Material material { get { return materials[0]; } }

        // There are no meshes: the mesh is the unit cube centered on the renderer's transform.
        public Bounds bounds { get { return OrientedBox.From(transform.localToWorldMatrix, Vector3.zero, Vector3.one).Aabb; } }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name + " (Instance)";
            color = source.color;
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
        }

        public void SetColor(string name, Color value)
        {
            if (name == "_Color") color = value;
            else colors[name] = value;
        }

        public Color GetColor(string name)
        {
            if (name == "_Color") return color;
            return colors.TryGetValue(name, out var c) ? c : default(Color);
        }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1;
        public LightShadows shadows = LightShadows.None;
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        int w, h;
        [NonSerialized] Color[] pixels;

        internal Texture(int width, int height) { w = Math.Max(0, width); h = Math.Max(0, height); }

        public int width { get { return w; } }
        public int height { get { return h; } }
        internal Color[] Pixels { get { return pixels ?? (pixels = new Color[w * h]); } }
    }

    public class Texture2D : Texture
    {
        public Texture2D() : this(256, 256) { }
        public Texture2D(int width, int height) : base(width, height) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != Pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels: " + (colors == null ? 0 : colors.Length) + " colors for " + width + "x" + height + " pixels");
            Array.Copy(colors, Pixels, colors.Length);
        }

        public void Apply() { }

        // Copies the source rectangle of RenderTexture.active (blank when none) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    bool inside = src != null && x >= 0 && y >= 0 && x < src.width && y < src.height;
                    Pixels[dy * width + dx] = inside ? src.Pixels[y * src.width + x] : default(Color);
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) : base(width, height) { }
    }

    public class Sprite : Object { }
}
