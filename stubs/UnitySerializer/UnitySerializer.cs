// Stand-in for UnitySerializer's Serialization.UnitySerializer (the plug-in is absent): hands on to Newtonsoft.Json,
// honouring [SerializeThis], [DoNotSerialize], [DoNotSerializePublic], type names and IDeserializationCallback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Serialization
{
    public static class UnitySerializer
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializerContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
        };

        /// <summary>The object as JSON text; the root carries its type name, so JSONDeserialize&lt;object&gt; gets it back.</summary>
        public static string JSONSerialize(object data)
        {
            var writer = new StringWriter();
            JsonSerializer.Create(settings).Serialize(writer, data, typeof(object));
            return writer.ToString();
        }

        /// <summary>Reads JSON text from the stream; then calls OnDeserialization(null) on the root if it is an
        /// IDeserializationCallback, which hands on to its own members as the game's classes do.</summary>
        public static T JSONDeserialize<T>(Stream stream)
        {
            object result;
            using (var reader = new JsonTextReader(new StreamReader(stream)))
                result = JsonSerializer.Create(settings).Deserialize(reader, typeof(T));
            (result as IDeserializationCallback)?.OnDeserialization(null);
            return (T)result;
        }
    }

    /// <summary>Public fields and read-write properties, unless [DoNotSerialize] or the class is [DoNotSerializePublic];
    /// non-public ones only with [SerializeThis]. Unity objects and delegates are left out.</summary>
    sealed class SerializerContractResolver : DefaultContractResolver
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public SerializerContractResolver()
        {
            IgnoreSerializableInterface = true;
        }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            bool publicOff = objectType.IsDefined(typeof(DoNotSerializePublic), true);
            for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsDefined(typeof(CompilerGeneratedAttribute)) && Wanted(f, f.IsPublic, f.FieldType, publicOff))
                        members.Add(f);
                foreach (PropertyInfo p in t.GetProperties(Declared))
                {
                    if (p.GetIndexParameters().Length > 0 || p.GetMethod == null || p.SetMethod == null)
                        continue;
                    if (p.GetMethod.GetBaseDefinition() != p.GetMethod)
                        continue;
                    if (Wanted(p, p.GetMethod.IsPublic && p.SetMethod.IsPublic, p.PropertyType, publicOff))
                        members.Add(p);
                }
            }
            return members;
        }

        static bool Wanted(MemberInfo member, bool isPublic, Type type, bool publicOff)
        {
            if (member.IsDefined(typeof(DoNotSerialize), true) || type.IsDefined(typeof(DoNotSerialize), true))
                return false;
            if (typeof(Delegate).IsAssignableFrom(type) || HoldsUnityObject(type))
                return false;
            if (member.IsDefined(typeof(SerializeThis), true))
                return true;
            return isPublic && !publicOff;
        }

        static bool HoldsUnityObject(Type type)
        {
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                return true;
            if (type.IsArray)
                return HoldsUnityObject(type.GetElementType());
            return type.IsGenericType && type.GetGenericArguments().Any(HoldsUnityObject);
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var properties = new List<JsonProperty>();
            var names = new HashSet<string>();
            foreach (MemberInfo member in GetSerializableMembers(type))
            {
                JsonProperty property = CreateProperty(member, memberSerialization);
                if (!names.Add(property.PropertyName))
                {
                    property.PropertyName = member.DeclaringType.Name + "." + member.Name;
                    names.Add(property.PropertyName);
                }
                properties.Add(property);
            }
            return properties;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            property.Ignored = false;
            return property;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
            {
                contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                contract.DefaultCreatorNonPublic = false;
            }
            return contract;
        }
    }
}
