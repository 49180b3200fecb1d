// Stand-in for Unity's rendering assets: Shader, Material, MaterialPropertyBlock, Texture2D,
// Sprite, Mesh and Bounds, and the rendering enums. Nothing is drawn: they hold what the game
// sets and give it back.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
    public enum BlendMode { One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
    public enum CullMode { Off = 0 }
}

namespace UnityEngine
{
    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1 }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    /// <summary>A shader is its name here; every shader the game asks for exists.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader(string name) { this.name = name; }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Any non-empty name gives a shader here. It is made on first request and reused after
            // that. Unity's Shader.Find gives null for a shader it cannot find.
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader(name);
            return s;
        }

        /// <summary>The same id for the same property name, for as long as the program runs.</summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    /// <summary>Named values (colours, floats, textures) by property id.</summary>
    internal sealed class PropertyValues
    {
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        internal void CopyFrom(PropertyValues o)
        {
            colors.Clear(); floats.Clear(); textures.Clear();
            foreach (var kv in o.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in o.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in o.textures) textures[kv.Key] = kv.Value;
        }
    }

    public class Material : Object
    {
        internal readonly PropertyValues values = new PropertyValues();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }

        public Shader shader { get; }
        /// <summary>
        /// Reads -1 here until it is set. In Unity the getter gives the shader's queue when the
        /// material has no queue of its own; rawRenderQueue is the one that gives -1.
        /// </summary>
        public int renderQueue { get; set; } = -1;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        /// <summary>The stand-in's shaders declare every property.</summary>
        public bool HasProperty(string name) => true;

        public void SetColor(string name, Color value) => values.colors[Shader.PropertyToID(name)] = value;
        public void SetFloat(string name, float value) => values.floats[Shader.PropertyToID(name)] = value;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetTexture(string name, Texture value) => values.textures[Shader.PropertyToID(name)] = value;

        public void SetOverrideTag(string tag, string val) => tags[tag] = val;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    /// <summary>Per-renderer overrides of material values (Renderer.Get/SetPropertyBlock copy it).</summary>
    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyValues values = new PropertyValues();

        public void SetColor(int nameID, Color value) => values.colors[nameID] = value;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            // The format and mipChain arguments are ignored here. Unity builds the texture in that
            // format, with or without mipmaps as asked.
            pixels = new Color[width * height];
        }

        /// <summary>Row by row from the bottom left, width × height colours.</summary>
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels: the array must hold width × height colours");
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>A sprite over the texture's rect; pivot is given normalised and kept in pixels, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
            };
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        /// <summary>The box around the points; empty (zero) for none.</summary>
        internal static Bounds Around(IEnumerable<Vector3> points)
        {
            bool any = false;
            Vector3 lo = default, hi = default;
            foreach (Vector3 p in points)
            {
                if (!any) { lo = hi = p; any = true; continue; }
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
            return any ? new Bounds((lo + hi) * 0.5f, hi - lo) : default;
        }
    }

    public sealed class Mesh : Object
    {
        readonly List<Vector3> verts = new List<Vector3>();
        readonly List<Color> cols = new List<Color>();
        readonly List<int> tris = new List<int>();

        public Vector3[] vertices { get => verts.ToArray(); set { verts.Clear(); if (value != null) verts.AddRange(value); } }
        /// <summary>
        /// This setter takes any index, unlike SetTriangles below. Unity rejects triangles that
        /// point past the vertex array.
        /// </summary>
        public int[] triangles { get => tris.ToArray(); set { tris.Clear(); if (value != null) tris.AddRange(value); } }
        public Bounds bounds { get; private set; }

        public void SetVertices(List<Vector3> inVertices) { verts.Clear(); verts.AddRange(inVertices); }
        public void SetColors(List<Color> inColors) { cols.Clear(); cols.AddRange(inColors); }

        /// <summary>
        /// Bounds keep their old value after this call here. In Unity, SetTriangles recalculates
        /// them by default.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            foreach (int i in inTriangles)
                if (i < 0 || i >= verts.Count) throw new ArgumentException("SetTriangles: index out of the vertex range");
            tris.Clear();
            tris.AddRange(inTriangles);
        }

        public void Clear() { verts.Clear(); cols.Clear(); tris.Clear(); bounds = default; }
        public void MarkDynamic() { }
        public void RecalculateBounds() { bounds = Bounds.Around(verts); }

        internal List<Vector3> Vertices => verts;
    }
}
