// Stand-in for Unity's engine (UnityEngine): JsonUtility over the fields Unity serializes (public and [SerializeField]).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint }))
            {
                Write(w, obj, obj.GetType(), 0);
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static void Write(Utf8JsonWriter w, object v, Type t, int depth)
        {
            switch (v)
            {
                case null when t == typeof(string):
                    w.WriteStringValue("");
                    break;
                // A null array, list or serializable class field is written as JSON null here,
                // whereas Unity's serializer writes an empty array or an object with default
                // values.
                case null:
                    w.WriteNullValue();
                    break;
                case string s:
                    w.WriteStringValue(s);
                    break;
                case bool b:
                    w.WriteBooleanValue(b);
                    break;
                case Enum _:
                    w.WriteNumberValue(Convert.ToInt64(v));
                    break;
                case float f:
                    w.WriteNumberValue(f);
                    break;
                case double d:
                    w.WriteNumberValue(d);
                    break;
                // This case also catches the object passed to ToJson itself. A MonoBehaviour or
                // ScriptableObject passed to ToJson therefore comes out as just its instanceID,
                // while Unity writes that object's serialized fields.
                case Object o:
                    w.WriteStartObject();
                    w.WriteNumber("instanceID", o.GetInstanceID());
                    w.WriteEndObject();
                    break;
                case IList list:
                    Type et = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
                    w.WriteStartArray();
                    foreach (var x in list)
                    {
                        Write(w, x, et, depth + 1);
                    }
                    w.WriteEndArray();
                    break;
                default:
                    if (v.GetType().IsPrimitive)
                    {
                        w.WriteNumberValue(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
                        break;
                    }
                    w.WriteStartObject();
                    if (depth <= 10)
                    {
                        foreach (var f in Core.SerializedFields(v.GetType()))
                        {
                            w.WritePropertyName(f.Name);
                            Write(w, f.GetValue(v), f.FieldType, depth + 1);
                        }
                    }
                    w.WriteEndObject();
                    break;
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object obj = Core.New(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            using (var doc = JsonDocument.Parse(json))
            {
                Fill(objectToOverwrite, doc.RootElement);
            }
        }

        static void Fill(object obj, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object)
            {
                return;
            }
            foreach (var f in Core.SerializedFields(obj.GetType()))
            {
                if (e.TryGetProperty(f.Name, out var p))
                {
                    f.SetValue(obj, Read(p, f.FieldType, f.GetValue(obj)));
                }
            }
        }

        static object Read(JsonElement e, Type t, object current)
        {
            if (t == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText();
            }
            if (t == typeof(bool))
            {
                return e.ValueKind == JsonValueKind.True;
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, e.GetInt64());
            }
            if (t == typeof(float) || t == typeof(double))
            {
                return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType(e.GetDecimal(), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t) || e.ValueKind == JsonValueKind.Null)
            {
                return typeof(Object).IsAssignableFrom(t) ? current : null;
            }
            if (e.ValueKind == JsonValueKind.Array)
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new ArrayList();
                foreach (var item in e.EnumerateArray())
                {
                    items.Add(Read(item, et, null));
                }
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(et, items.Count);
                    items.CopyTo(arr);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var x in items)
                {
                    list.Add(x);
                }
                return list;
            }
            object o = current ?? Core.New(t);
            Fill(o, e);
            return o;
        }
    }
}
