// Stand-in for the WyrmTale JSON class (plain, not the real library): a JSON object as a field dictionary,
// parsed and written with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace WyrmTale
{
    /// <summary>
    /// A JSON object. Values are JSON (objects), IList (arrays: List&lt;object&gt; when parsed), long (integers),
    /// double (other numbers), string, bool or null. Unity structs set through the indexer are stored as JSON
    /// objects (x,y[,z[,w]] / r,g,b,a / x,y,width,height) and read back with the explicit conversions.
    /// </summary>
    public class JSON
    {
        public Dictionary<string, object> fields = new Dictionary<string, object>();

        /// <summary>The value of a key, null when the key is missing; setting adds or replaces it.</summary>
        public object this[string key]
        {
            get
            {
                object value;
                return fields.TryGetValue(key, out value) ? value : null;
            }
            set { fields[key] = FromUnity(value); }
        }

        /// <summary>The object as JSON text; setting it parses the text (invalid text, or text that is not an
        /// object, leaves the fields as they were).</summary>
        public string serialized
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    {
                        Write(writer, this);
                    }
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            set
            {
                if (value == null)
                    return;
                try
                {
                    using (JsonDocument document = JsonDocument.Parse(value))
                    {
                        if (document.RootElement.ValueKind == JsonValueKind.Object)
                            fields = ((JSON)Read(document.RootElement)).fields;
                    }
                }
                catch (JsonException)
                {
                }
            }
        }

        /// <summary>"" when the key is missing, Convert.ToString of the value otherwise.</summary>
        public string ToString(string key)
        {
            object value;
            if (!fields.TryGetValue(key, out value))
                return "";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public int ToInt(string key)
        {
            return Convert.ToInt32(this[key], CultureInfo.InvariantCulture);
        }

        public float ToFloat(string key)
        {
            return Convert.ToSingle(this[key], CultureInfo.InvariantCulture);
        }

        public bool ToBoolean(string key)
        {
            return Convert.ToBoolean(this[key], CultureInfo.InvariantCulture);
        }

        /// <summary>An empty JSON when the key is missing, null when the value is null.</summary>
        public JSON ToJSON(string key)
        {
            object value;
            if (!fields.TryGetValue(key, out value))
                return new JSON();
            return (JSON)value;
        }

        /// <summary>The array under the key (an empty one when missing); null elements stay null.</summary>
        public T[] ToArray<T>(string key)
        {
            var list = (IList)this[key];
            if (list == null)
                return new T[0];

            var result = new T[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                object element = list[i];
                if (element == null)
                    result[i] = default(T);
                else if (element is T)
                    result[i] = (T)element;
                else if (typeof(T) == typeof(string))
                    result[i] = (T)(object)Convert.ToString(element, CultureInfo.InvariantCulture);
                else
                    result[i] = (T)Convert.ChangeType(element, typeof(T), CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>A key code stored by name (as a KeyCode is written) or by number; KeyCode.None when missing.</summary>
        public KeyCode ToKeyCode(string key)
        {
            object value = this[key];
            if (value == null)
                return default(KeyCode);
            if (value is string)
                return (KeyCode)Enum.Parse(typeof(KeyCode), (string)value, true);
            return (KeyCode)Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static explicit operator Vector2(JSON json)
        {
            return new Vector2(json.ToFloat("x"), json.ToFloat("y"));
        }

        public static explicit operator Vector3(JSON json)
        {
            return new Vector3(json.ToFloat("x"), json.ToFloat("y"), json.ToFloat("z"));
        }

        public static explicit operator Quaternion(JSON json)
        {
            return new Quaternion(json.ToFloat("x"), json.ToFloat("y"), json.ToFloat("z"), json.ToFloat("w"));
        }

        public static explicit operator Color(JSON json)
        {
            return new Color(json.ToFloat("r"), json.ToFloat("g"), json.ToFloat("b"), json.ToFloat("a"));
        }

        public static explicit operator Color32(JSON json)
        {
            return new Color32((byte)json.ToInt("r"), (byte)json.ToInt("g"), (byte)json.ToInt("b"), (byte)json.ToInt("a"));
        }

        public static explicit operator Rect(JSON json)
        {
            return new Rect(json.ToFloat("x"), json.ToFloat("y"), json.ToFloat("width"), json.ToFloat("height"));
        }

        /// <summary>Unity structs become JSON objects; anything else is stored as it is.</summary>
        private static object FromUnity(object value)
        {
            var json = new JSON();
            if (value is Vector2 v2)
            {
                json["x"] = v2.x; json["y"] = v2.y;
            }
            else if (value is Vector3 v3)
            {
                json["x"] = v3.x; json["y"] = v3.y; json["z"] = v3.z;
            }
            else if (value is Quaternion q)
            {
                json["x"] = q.x; json["y"] = q.y; json["z"] = q.z; json["w"] = q.w;
            }
            else if (value is Color c)
            {
                json["r"] = c.r; json["g"] = c.g; json["b"] = c.b; json["a"] = c.a;
            }
            else if (value is Color32 c32)
            {
                json["r"] = (int)c32.r; json["g"] = (int)c32.g; json["b"] = (int)c32.b; json["a"] = (int)c32.a;
            }
            else if (value is Rect r)
            {
                json["x"] = r.x; json["y"] = r.y; json["width"] = r.width; json["height"] = r.height;
            }
            else
            {
                return value;
            }
            return json;
        }

        private static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var json = new JSON();
                    foreach (JsonProperty property in element.EnumerateObject())
                        json.fields[property.Name] = Read(property.Value);
                    return json;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                        list.Add(Read(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    if (element.TryGetInt64(out integer))
                        return integer;
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is JSON json)
            {
                writer.WriteStartObject();
                foreach (KeyValuePair<string, object> field in json.fields)
                {
                    writer.WritePropertyName(field.Key);
                    Write(writer, field.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is string text)
            {
                writer.WriteStringValue(text);
            }
            else if (value is bool flag)
            {
                writer.WriteBooleanValue(flag);
            }
            else if (value is IList list)
            {
                writer.WriteStartArray();
                foreach (object item in list)
                    Write(writer, item);
                writer.WriteEndArray();
            }
            else if (value is float single)
            {
                writer.WriteNumberValue(single);
            }
            else if (value is double || value is decimal)
            {
                writer.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else if (value is Enum)
            {
                writer.WriteStringValue(value.ToString());
            }
            else if (IsInteger(value))
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static bool IsInteger(object value)
        {
            return value is int || value is long || value is short || value is byte
                || value is sbyte || value is ushort || value is uint || value is ulong;
        }
    }
}
