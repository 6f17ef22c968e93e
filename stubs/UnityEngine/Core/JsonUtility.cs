// Stand-in for UnityEngine.JsonUtility, with Unity's rules, on Newtonsoft.Json: public fields and [SerializeField]
// non-public fields (base class fields first), no properties, no dictionaries, no polymorphism, only fields of
// serializable types; ISerializationCallbackReceiver is called; the engine's structs (Vector3, Color...) are written as
// their fields; a UnityEngine.Object reference is written as {"instanceID": id}. As in Unity, null strings, arrays,
// lists and [Serializable] objects are written as empty ones, and reading into a field that holds a [Serializable]
// object fills that object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializer s_Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double
        });

        // Above 0 while ToJson writes (on this thread): only then does a null field read as an empty one.
        [ThreadStatic] private static int s_Writing;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                s_Writing++;
                try
                {
                    // A top-level array or List<T> is written here as a JSON array, unlike Unity,
                    // whose ToJson gives "{}" for them.
                    s_Serializer.Serialize(writer, obj);
                }
                finally
                {
                    s_Writing--;
                }
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            if (string.IsNullOrEmpty(json)) return null;
            using (var reader = new JsonTextReader(new StringReader(json)))
                return s_Serializer.Deserialize(reader, type);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            using (var reader = new JsonTextReader(new StringReader(json)))
                s_Serializer.Populate(reader, objectToOverwrite);
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            [ThreadStatic] private static int s_Depth;

            public UnityContractResolver()
            {
                IgnoreSerializableInterface = true;
                IgnoreSerializableAttribute = true;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || objectType.IsArray ||
                    objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>) ||
                    typeof(JToken).IsAssignableFrom(objectType) || objectType.Namespace?.StartsWith("System") == true)
                    return base.CreateContract(objectType);
                return CreateObjectContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsAbstract && !objectType.IsInterface)
                {
                    contract.DefaultCreator = () => Cloner.Construct(objectType);
                    contract.DefaultCreatorNonPublic = false;
                    contract.OverrideCreator = null;
                }
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                contract.OnSerializingCallbacks.Add((o, c) => s_Depth++);
                contract.OnSerializedCallbacks.Add((o, c) => s_Depth--);
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
                    chain.Insert(0, t);
                bool engineStruct = objectType.IsValueType && objectType.Namespace == "UnityEngine";
                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                for (int i = chain.Count - 1; i >= 0; i--)
                {
                    foreach (FieldInfo f in chain[i].GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!(engineStruct || SerializedFields.IsSerializedField(f)) || !names.Add(f.Name)) continue;
                        members.Add(f);
                    }
                }
                members.Sort((a, b) => chain.IndexOf(a.DeclaringType).CompareTo(chain.IndexOf(b.DeclaringType)));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                var field = (FieldInfo)member;
                Type type = field.FieldType;
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.ShouldSerialize = null;
                property.NullValueHandling = NullValueHandling.Include;
                if (typeof(Object).IsAssignableFrom(type))
                    property.Converter = ObjectReferenceConverter.Instance;
                Type element = SerializedFields.ElementType(type);
                if (element != null && typeof(Object).IsAssignableFrom(element))
                    property.ItemConverter = ObjectReferenceConverter.Instance;
                if (type == typeof(string) || element != null || !type.IsValueType && !typeof(Object).IsAssignableFrom(type))
                    property.ValueProvider = new NoNullValueProvider(property.ValueProvider, type);
                // As in Unity, a [Serializable] object that a field already holds is read into, not replaced (its
                // non-serialized and injected fields stay); strings, arrays and lists are replaced.
                if (type != typeof(string) && element == null && !type.IsArray && !type.IsValueType && !typeof(Object).IsAssignableFrom(type))
                    property.ObjectCreationHandling = ObjectCreationHandling.Reuse;
                return property;
            }

            // Gives an empty string, array, list or object for a null field when writing, as Unity does (objects only
            // down to a depth of 10, which also ends self-containing types).
            private sealed class NoNullValueProvider : IValueProvider
            {
                private readonly IValueProvider m_Inner;
                private readonly Type m_Type;

                public NoNullValueProvider(IValueProvider inner, Type type)
                {
                    m_Inner = inner;
                    m_Type = type;
                }

                public void SetValue(object target, object value) => m_Inner.SetValue(target, value);

                public object GetValue(object target)
                {
                    object value = m_Inner.GetValue(target);
                    if (value != null || s_Writing == 0) return value;
                    if (m_Type == typeof(string)) return "";
                    if (m_Type.IsArray) return Array.CreateInstance(m_Type.GetElementType(), 0);
                    if (SerializedFields.ElementType(m_Type) != null || s_Depth < 10) return Cloner.Construct(m_Type);
                    return null;
                }
            }
        }

        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();
            private static readonly Dictionary<int, WeakReference<Object>> s_Written = new Dictionary<int, WeakReference<Object>>();

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var o = value as Object;
                int id = o ? o.GetInstanceID() : 0;
                if (id != 0) s_Written[id] = new WeakReference<Object>(o);
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(id);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                int id = token is JObject jo && jo["instanceID"] != null ? (int)jo["instanceID"] : 0;
                if (id != 0 && s_Written.TryGetValue(id, out WeakReference<Object> weak) && weak.TryGetTarget(out Object o) && o && objectType.IsInstanceOfType(o))
                    return o;
                return null;
            }
        }
    }

    // Unity's rule for which fields are serialized (by JsonUtility, Instantiate and prefabs).
    internal static class SerializedFields
    {
        internal static bool IsSerializedField(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType, true);

        internal static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            Type element = ElementType(t);
            if (element != null) return allowCollection && IsSerializableType(element, false);
            if (t.IsArray || t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace?.StartsWith("System") == true) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsSerializable;
        }

        // The element type of a one-dimensional array or a List<T>, else null.
        internal static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }
    }
}
