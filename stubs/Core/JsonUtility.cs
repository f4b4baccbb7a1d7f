// Stand-in for the Unity engine's JsonUtility: public and [SerializeField] fields, [Serializable]
// nested classes, lists and arrays, written and read as JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Object to JSON and back, by the engine's serialization rules.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Any type is instantiated here, including ones derived from Object. Unity's
            // JsonUtility.FromJson throws an ArgumentException for MonoBehaviour and
            // ScriptableObject types, and those can be filled only through FromJsonOverwrite.
            object obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            using var _ = doc;
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            ReadObject(doc.RootElement, objectToOverwrite);
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Cloner.SerializedFields(obj.GetType()))
            {
                if (!Cloner.CanSerialize(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type type)
        {
            switch (v)
            {
                case null when type == typeof(string): w.WriteStringValue(""); return;
                case null when typeof(Object).IsAssignableFrom(type): w.WriteStartObject(); w.WriteNumber("instanceID", 0); w.WriteEndObject(); return;
                case null when typeof(IList).IsAssignableFrom(type): w.WriteStartArray(); w.WriteEndArray(); return;
                case null: WriteObject(w, Activator.CreateInstance(type, true)); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum e: w.WriteNumberValue(Convert.ToInt64(e)); return;
                case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case Object o: w.WriteStartObject(); w.WriteNumber("instanceID", o.GetInstanceID()); w.WriteEndObject(); return;
                case IList list:
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    w.WriteStartArray();
                    foreach (object item in list) WriteValue(w, item, element);
                    w.WriteEndArray();
                    return;
            }
            if (type.IsPrimitive) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            else WriteObject(w, v);
        }

        static void ReadObject(JsonElement e, object target)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
            {
                if (!Cloner.CanSerialize(f.FieldType) || !e.TryGetProperty(f.Name, out JsonElement value)) continue;
                f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target)));
            }
        }

        static object ReadValue(JsonElement e, Type type, object existing)
        {
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : existing;
            if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive)
                return Convert.ChangeType(type == typeof(float) || type == typeof(double) ? e.GetDouble() : Math.Round(e.GetDouble()),
                    type, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type)) return existing;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                if (e.ValueKind != JsonValueKind.Array) return existing;
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JsonElement item in e.EnumerateArray()) list.Add(ReadValue(item, element, null));
                if (!type.IsArray) return list;
                Array arr = Array.CreateInstance(element, list.Count);
                list.CopyTo(arr, 0);
                return arr;
            }
            if (e.ValueKind != JsonValueKind.Object) return existing;
            object obj = existing ?? Activator.CreateInstance(type, true);
            ReadObject(e, obj);
            return obj;
        }
    }
}
