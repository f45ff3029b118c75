// Stand-in for Unity's asset types (Unity itself is absent): blank placeholders that keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    /// <summary>A material keeps its shader properties in dictionaries: a Get returns what a Set stored, else the shader's
    /// declared default, else the type's default (texture scale defaults to one).</summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        internal Material()
        {
        }

        internal Renderer instanceOwner;

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        /// <summary>True where the material holds a value for the property or its shader declares it.</summary>
        public bool HasProperty(string propertyName)
        {
            return floats.ContainsKey(propertyName) || colors.ContainsKey(propertyName) || vectors.ContainsKey(propertyName)
                || textures.ContainsKey(propertyName) || (shader != null && shader.properties.ContainsKey(propertyName));
        }

        T Get<T>(Dictionary<string, T> values, string propertyName, T fallback)
        {
            if (values.TryGetValue(propertyName, out T value))
                return value;
            if (shader != null && shader.properties.TryGetValue(propertyName, out object declared) && declared is T typed)
                return typed;
            return fallback;
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            return Get(floats, propertyName, 0f);
        }

        public void SetColor(string propertyName, Color value)
        {
            colors[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            return Get(colors, propertyName, default(Color));
        }

        public void SetVector(string propertyName, Vector4 value)
        {
            vectors[propertyName] = value;
        }

        public Vector4 GetVector(string propertyName)
        {
            return Get(vectors, propertyName, default(Vector4));
        }

        public void SetTexture(string propertyName, Texture value)
        {
            textures[propertyName] = value;
        }

        public Texture GetTexture(string propertyName)
        {
            return Get(textures, propertyName, null);
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            offsets[propertyName] = offset;
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            return offsets.TryGetValue(propertyName, out Vector2 offset) ? offset : Vector2.zero;
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            scales[propertyName] = scale;
        }

        public Vector2 GetTextureScale(string propertyName)
        {
            return scales.TryGetValue(propertyName, out Vector2 scale) ? scale : new Vector2(1f, 1f);
        }
    }

    /// <summary>A shader by name; the global shader values set by scripts are kept and can be read back.</summary>
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        /// <summary>Stand-in only: the properties the shader declares, with their default values, for Material.HasProperty and Get.</summary>
        public readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public bool isSupported
        {
            get { return true; }
        }

        /// <summary>The shader of that name: the same object for the same name (no shader source is read).</summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader shader) || !shader)
                found[name] = shader = new Shader { name = name };
            return shader;
        }

        static T GetGlobal<T>(string propertyName)
        {
            return globals.TryGetValue(propertyName, out object value) && value is T typed ? typed : default(T);
        }

        public static void SetGlobalFloat(string propertyName, float value)
        {
            globals[propertyName] = value;
        }

        public static float GetGlobalFloat(string propertyName)
        {
            return GetGlobal<float>(propertyName);
        }

        public static void SetGlobalVector(string propertyName, Vector4 value)
        {
            globals[propertyName] = value;
        }

        public static Vector4 GetGlobalVector(string propertyName)
        {
            return GetGlobal<Vector4>(propertyName);
        }

        public static void SetGlobalColor(string propertyName, Color value)
        {
            globals[propertyName] = value;
        }

        public static Color GetGlobalColor(string propertyName)
        {
            return GetGlobal<Color>(propertyName);
        }

        public static void SetGlobalTexture(string propertyName, Texture value)
        {
            globals[propertyName] = value;
        }

        public static Texture GetGlobalTexture(string propertyName)
        {
            return GetGlobal<Texture>(propertyName);
        }

        public static void SetGlobalMatrix(string propertyName, Matrix4x4 value)
        {
            globals[propertyName] = value;
        }

        public static Matrix4x4 GetGlobalMatrix(string propertyName)
        {
            return GetGlobal<Matrix4x4>(propertyName);
        }
    }

    /// <summary>A texture's size and settings; a placeholder (made without a size) is 64 x 64.</summary>
    public class Texture : Object
    {
        public int width { get; set; } = 64;
        public int height { get; set; } = 64;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = new Color[width * height];
        }

        internal Texture2D()
        {
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        Color[] Pixels
        {
            get
            {
                if (pixels == null || pixels.Length != width * height)
                    pixels = new Color[width * height];
                return pixels;
            }
        }

        /// <summary>Sets the pixels row by row from the bottom left; extra colours are ignored, as Unity's size check would refuse them.</summary>
        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));
        }

        public Color[] GetPixels()
        {
            return (Color[])Pixels.Clone();
        }

        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply()
        {
        }
    }

    /// <summary>A render target: it keeps its size; nothing is rendered into it.</summary>
    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        bool created;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        internal RenderTexture()
        {
        }

        public int depth { get; set; }

        public static RenderTexture active { get; set; }

        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release()
        {
            created = false;
        }

        public bool IsCreated()
        {
            return created;
        }

        /// <summary>A texture from the pool of released temporaries of that size, else a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            RenderTexture texture = pool.Find(t => t && t.width == width && t.height == height && t.depth == depthBuffer);
            if (texture != null)
                pool.Remove(texture);
            else
                texture = new RenderTexture(width, height, depthBuffer) { name = "TempBuffer" };
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp && !pool.Contains(temp))
                pool.Add(temp);
        }
    }

    /// <summary>Mesh data as arrays; as in Unity, a get returns a copy and null sets an empty array.</summary>
    public class Mesh : Object
    {
        Vector3[] vertexList = new Vector3[0];
        Vector2[] uvList = new Vector2[0];
        Color[] colorList = new Color[0];
        int[] triangleList = new int[0];
        internal MeshFilter instanceOwner;

        static T[] Copy<T>(T[] values)
        {
            return values == null ? new T[0] : (T[])values.Clone();
        }

        public Vector3[] vertices
        {
            get { return Copy(vertexList); }
            set { vertexList = Copy(value); }
        }

        public Vector2[] uv
        {
            get { return Copy(uvList); }
            set { uvList = Copy(value); }
        }

        public Color[] colors
        {
            get { return Copy(colorList); }
            set { colorList = Copy(value); }
        }

        public int[] triangles
        {
            get { return Copy(triangleList); }
            set { triangleList = Copy(value); }
        }

        public int vertexCount
        {
            get { return vertexList.Length; }
        }
    }

    /// <summary>A sound: only its length is known (0 for a placeholder, so a clip ends as soon as it is played once).</summary>
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class Font : Object
    {
    }
}
