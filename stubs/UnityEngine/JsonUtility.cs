// Stand-in for Unity's JsonUtility over System.Text.Json: what Unity serializes — public fields and
// [SerializeField] non-public fields (base classes too), nested [Serializable] types, lists and
// arrays, enums (written as numbers, read by name or number); no properties; absent fields keep
// their defaults.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions compact = MakeOptions(false);
        static readonly JsonSerializerOptions pretty = MakeOptions(true);

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type) =>
            string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, compact);

        /// <summary>Sets the fields present in the JSON on an existing object; the others stay.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonProperty p in doc.RootElement.EnumerateObject())
            {
                FieldInfo f = SceneLoader.SerializedField(objectToOverwrite.GetType(), p.Name);
                if (f != null && Serializable(f.FieldType))
                    f.SetValue(objectToOverwrite, p.Value.Deserialize(f.FieldType, compact));
            }
        }

        static JsonSerializerOptions MakeOptions(bool indent) => new JsonSerializerOptions
        {
            WriteIndented = indent,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new EnumConverter() },
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } },
        };

        /// <summary>Replaces the members System.Text.Json would pick with Unity's serialized fields.</summary>
        static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            if (info.CreateObject == null && !info.Type.IsAbstract && !info.Type.IsInterface)
            {
                Type t = info.Type;
                info.CreateObject = () => Activator.CreateInstance(t, true);
            }
            var chain = new List<Type>();
            for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            var seen = new HashSet<string>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!SceneLoader.IsSerialized(f) || !Serializable(f.FieldType) || !seen.Add(f.Name)) continue;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    p.Get = f.GetValue;
                    p.Set = f.SetValue;
                    info.Properties.Add(p);
                }
        }

        /// <summary>Types Unity writes: primitives, strings, enums, [Serializable] types, lists/arrays of those.</summary>
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
            // Fields that reference a Unity Object are left out here, whereas Unity's JsonUtility
            // writes them as instance-ID references.
            if (typeof(Object).IsAssignableFrom(t)) return false;
            // A list or array of lists or arrays passes this check, whereas Unity does not
            // serialize nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        }

        sealed class EnumConverter : JsonConverterFactory
        {
            public override bool CanConvert(Type t) => t.IsEnum;
            public override JsonConverter CreateConverter(Type t, JsonSerializerOptions o) =>
                (JsonConverter)Activator.CreateInstance(typeof(Conv<>).MakeGenericType(t));

            sealed class Conv<T> : JsonConverter<T> where T : struct, Enum
            {
                public override T Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) =>
                    r.TokenType == JsonTokenType.String
                        ? Enum.Parse<T>(r.GetString(), true)
                        : (T)Enum.ToObject(typeof(T), r.GetInt64());

                public override void Write(Utf8JsonWriter w, T value, JsonSerializerOptions o) =>
                    w.WriteNumberValue(System.Convert.ToInt64(value));
            }
        }
    }
}
