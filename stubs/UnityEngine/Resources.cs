// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject (Unity itself is absent).
// Load finds, in order: a prefab builder registered under the path; Resources/<path>.xml|.txt|.bytes as a TextAsset;
// Resources/<path>.json populated into a ScriptableObject of the asked type (or of the type its "$type" names);
// for art (textures, materials, sounds...) a blank placeholder with that name; else null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; } = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.FillSerialized(instance, 0);
            // Only OnEnable is named here; Unity also calls Awake on the new instance, before
            // OnEnable.
            Engine.Call(instance, "OnEnable", null, out _);
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static string root;

        static readonly string[] textExtensions = { ".xml", ".txt", ".bytes", ".xsd" };

        /// <summary>The Resources folder: LONEWOLF_RESOURCES, else the Resources folder beside LoneWolf.csproj above the working or program directory.</summary>
        public static string RootPath
        {
            get
            {
                if (root == null)
                {
                    root = Environment.GetEnvironmentVariable("LONEWOLF_RESOURCES");
                    if (string.IsNullOrEmpty(root))
                        root = FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory) ?? "Resources";
                }
                return root;
            }
            set { root = value; }
        }

        static string FindRoot(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "LoneWolf.csproj")))
                    return Path.Combine(dir.FullName, "Resources");
            return null;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string key = path + "|" + systemTypeInstance.FullName;
            if (assets.TryGetValue(key, out Object cached) && cached)
                return cached;
            Object asset = Find(path, systemTypeInstance);
            if (asset != null && !(asset is GameObject) && !(asset is Component))
                assets[key] = asset;
            return asset;
        }

        static Object Find(string path, Type type)
        {
            var prefab = (GameObject)Engine.LoadPrefab(path);
            if (prefab != null && type.IsInstanceOfType(prefab))
                return prefab;
            if (prefab != null && typeof(Component).IsAssignableFrom(type))
                return prefab.GetComponent(type);
            string file = Path.Combine(RootPath, path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string extension in textExtensions)
                    if (File.Exists(file + extension))
                        return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file + extension) };
            if (File.Exists(file + ".json") && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                return LoadJson(file + ".json", path, type);
            // A missing file still yields an object for these types, where Unity returns null;
            // Load caches it like other assets, so while it is alive the same path and type give
            // the same placeholder.
            if (IsArt(type))
            {
                var placeholder = (Object)Activator.CreateInstance(type, true);
                placeholder.name = Path.GetFileName(path);
                return placeholder;
            }
            return null;
        }

        static bool IsArt(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && !type.IsAbstract
                && type.Namespace == "UnityEngine" && type.Assembly == typeof(Resources).Assembly
                && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)
                && !typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(TextAsset);
        }

        static Object LoadJson(string file, string path, Type type)
        {
            JObject json = JObject.Parse(File.ReadAllText(file));
            if (json.TryGetValue("$type", out JToken typeName))
            {
                Type named = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType((string)typeName)).FirstOrDefault(t => t != null);
                if (named == null || !type.IsAssignableFrom(named))
                    return null;
                type = named;
                json.Remove("$type");
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(type))
                return null;
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            asset.name = Path.GetFileName(path);
            JsonSerializer.Create(JsonSettings).Populate(json.CreateReader(), asset);
            return asset;
        }

        /// <summary>JSON as Unity serialises: public and [SerializeField] fields; a string where an asset is expected is that asset's path.</summary>
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new AssetPathConverter() }
        };

        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                            members.Add(f);
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        sealed class AssetPathConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                if (reader.TokenType == JsonToken.String)
                    return Load((string)reader.Value, objectType);
                if (typeof(ScriptableObject).IsAssignableFrom(objectType))
                {
                    ScriptableObject inline = ScriptableObject.CreateInstance(objectType);
                    serializer.Populate(reader, inline);
                    return inline;
                }
                throw new JsonSerializationException("An asset of type " + objectType.Name + " must be given by its path");
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Nothing is unloaded and the assets cache keeps every entry, whereas Unity frees the
        /// assets that are no longer referenced while the operation runs.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { isDone = true, progress = 1f };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Only the cache entries are dropped, so the next Load of that path and type makes a
            // new object while the old one is not destroyed; Unity frees the asset's data from
            // memory.
            foreach (var pair in assets.Where(p => p.Value == assetToUnload).ToList())
                assets.Remove(pair.Key);
        }
    }
}
