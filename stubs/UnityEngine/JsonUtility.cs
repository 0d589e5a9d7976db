// Stand-in for UnityEngine.JsonUtility (the engine is not available here), with the engine's rules: the
// public and [SerializeField] fields of [Serializable] types, lists and arrays, no properties and no
// dictionaries, enums as numbers, object references as {"instanceID":n}.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Any type with a constructor is created here, MonoBehaviour and ScriptableObject
            // included, unlike Unity, whose FromJson throws ArgumentException for those types and
            // needs FromJsonOverwrite on an existing instance instead.
            object obj = Activator.CreateInstance(type, true);
            SerializedFields.InitFields(obj);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            ReadFields(doc.RootElement, objectToOverwrite);
        }

        // ---------------------------------------------------------------- writing

        static void Indent(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty) sb.Append('\n').Append(' ', depth * 4);
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in SerializedFields.Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                Indent(sb, pretty, depth + 1);
                sb.Append(JsonSerializer.Serialize(f.Name)).Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) Indent(sb, pretty, depth);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string)) sb.Append(JsonSerializer.Serialize((string)value ?? ""));
            else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (type.IsEnum) sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type == typeof(float)) sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double)) sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type.IsPrimitive) sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (typeof(Object).IsAssignableFrom(type))
                sb.Append("{\"instanceID\":").Append(value is Object o && o ? o.GetInstanceID() : 0).Append('}');
            else if (type.IsArray || value is IList)
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                sb.Append('[');
                int i = 0;
                foreach (var item in (IEnumerable)value ?? Array.Empty<object>())
                {
                    if (i++ > 0) sb.Append(',');
                    Indent(sb, pretty, depth + 1);
                    WriteValue(sb, item, element, pretty, depth + 1);
                }
                if (i > 0) Indent(sb, pretty, depth);
                sb.Append(']');
            }
            else if (depth > 10) sb.Append("{}");
            else WriteObject(sb, value ?? Activator.CreateInstance(type, true), pretty, depth);
        }

        // ---------------------------------------------------------------- reading

        static void ReadFields(JsonElement e, object target)
        {
            foreach (var f in SerializedFields.Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out var v))
                    f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
        }

        static object ReadValue(JsonElement e, Type type, object current)
        {
            try
            {
                if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : current;
                if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
                if (type.IsEnum) return Enum.ToObject(type, e.GetInt64());
                if (type.IsPrimitive) return Convert.ChangeType(e.GetDouble(), type, CultureInfo.InvariantCulture);
                if (typeof(Object).IsAssignableFrom(type))
                    return e.ValueKind == JsonValueKind.Object && e.TryGetProperty("instanceID", out var id) ? Object.FindById(id.GetInt32()) : null;
                if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)))
                {
                    if (e.ValueKind != JsonValueKind.Array) return current;
                    var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = e.EnumerateArray().Select(x => ReadValue(x, element, null)).ToList();
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                        return array;
                    }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items) list.Add(item);
                    return list;
                }
                if (e.ValueKind != JsonValueKind.Object) return current;
                object obj = current ?? Activator.CreateInstance(type, true);
                ReadFields(e, obj);
                return obj;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is OverflowException)
            {
                return current;
            }
        }
    }
}
