// Stand-in for Unity's JsonUtility: public and [SerializeField] fields, enums as numbers, arrays and lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            return WriteObject(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json)
        {
            JsonObject node;
            try
            {
                node = JsonNode.Parse(json) as JsonObject;
            }
            catch (JsonException ex)
            {
                throw new ArgumentException("JSON parse error: " + ex.Message, ex);
            }
            if (node == null)
                throw new ArgumentException("JSON parse error: The document root must be an object.");
            // T is always built through its own constructor, even when it derives from
            // MonoBehaviour; Unity's FromJson instead throws an ArgumentException for
            // MonoBehaviour types.
            return (T)ReadObject(typeof(T), node);
        }

        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The serialized fields of a type, looked up once: messages are written every frame.</summary>
        static FieldInfo[] Fields(Type type)
        {
            if (!fields.TryGetValue(type, out FieldInfo[] found))
                fields[type] = found = FindFields(type).ToArray();
            return found;
        }

        static IEnumerable<FieldInfo> FindFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)))
                        continue;
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        if (IsSerializable(field.FieldType))
                            yield return field;
                }
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                return true;
            if (type.IsArray)
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(type.GetGenericArguments()[0]);
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
                return false;
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        static JsonObject WriteObject(object obj)
        {
            JsonObject node = new JsonObject();
            foreach (FieldInfo field in Fields(obj.GetType()))
                node[field.Name] = WriteValue(field.FieldType, field.GetValue(obj));
            return node;
        }

        static JsonNode WriteValue(Type type, object value)
        {
            if (type == typeof(string))
                return JsonValue.Create((string)value ?? "");
            if (type.IsEnum)
                return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(bool))
                return JsonValue.Create((bool)value);
            if (type == typeof(float))
                return JsonValue.Create((float)value);
            if (type == typeof(double))
                return JsonValue.Create((double)value);
            if (type.IsPrimitive)
                return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                JsonArray array = new JsonArray();
                if (value != null)
                    foreach (object item in (IList)value)
                        array.Add(WriteValue(element, item));
                return array;
            }
            // A field of serializable class type is written even when null, as an object of defaults.
            return WriteObject(value ?? Activator.CreateInstance(type, true));
        }

        static object ReadObject(Type type, JsonObject node)
        {
            object obj = Activator.CreateInstance(type, true);
            foreach (FieldInfo field in Fields(type))
                if (node.TryGetPropertyValue(field.Name, out JsonNode value) && value != null)
                    field.SetValue(obj, ReadValue(field.FieldType, value));
            return obj;
        }

        static object ReadValue(Type type, JsonNode node)
        {
            if (type == typeof(string))
                return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (type == typeof(bool))
                return node.GetValue<bool>();
            if (type.IsEnum)
                return Enum.ToObject(type, node.GetValue<long>());
            if (type.IsPrimitive)
                return Convert.ChangeType(node.GetValue<double>(), type, CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                JsonArray array = node.AsArray();
                Array result = Array.CreateInstance(type.GetElementType(), array.Count);
                for (int i = 0; i < array.Count; i++)
                    result.SetValue(ReadValue(type.GetElementType(), array[i]), i);
                return result;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in node.AsArray())
                    list.Add(ReadValue(type.GetGenericArguments()[0], item));
                return list;
            }
            return ReadObject(type, node.AsObject());
        }
    }
}
