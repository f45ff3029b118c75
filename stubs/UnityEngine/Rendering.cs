// Stand-in for Unity's MaterialPropertyBlock, Graphics and Gizmos (Unity itself is absent): values are kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Per-renderer shader values; Add* (Unity 4) and Set* (later Unity) both store, Get* reads back.</summary>
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool isEmpty
        {
            get { return values.Count == 0; }
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null)
                foreach (var pair in other.values)
                    values[pair.Key] = pair.Value;
        }

        T Get<T>(string name)
        {
            return values.TryGetValue(name, out object value) && value is T typed ? typed : default(T);
        }

        public void AddFloat(string name, float value)
        {
            values[name] = value;
        }

        public void AddColor(string name, Color value)
        {
            values[name] = value;
        }

        public void AddVector(string name, Vector4 value)
        {
            values[name] = value;
        }

        public void AddTexture(string name, Texture value)
        {
            values[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            values[name] = value;
        }

        public void SetColor(string name, Color value)
        {
            values[name] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            values[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            values[name] = value;
        }

        public float GetFloat(string name)
        {
            return Get<float>(name);
        }

        public Color GetColor(string name)
        {
            return Get<Color>(name);
        }

        public Vector4 GetVector(string name)
        {
            return Get<Vector4>(name);
        }

        public Texture GetTexture(string name)
        {
            return Get<Texture>(name);
        }

        public void Clear()
        {
            values.Clear();
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Nothing is rendered here; in Unity the mesh is drawn for the current frame.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null)
        {
        }

        /// <summary>
        /// Both Blit overloads leave dest as it was, whereas Unity copies source into dest, through
        /// mat's shader in the overload that takes one.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }
    }

    /// <summary>Editor drawing: the colour and matrix are kept, the shapes are not drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
